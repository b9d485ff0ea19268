// Stand-in for the Unity engine (UnityEngine): Component, Behaviour and MonoBehaviour; the parts attached to a GameObject, and the scripts that the loop in Engine sends messages to.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject mGameObject;

		public GameObject gameObject { get { return mGameObject; } }
		public Transform transform { get { return mGameObject.transform; } }
		public override string name { get { return mGameObject.name; } set { mGameObject.name = value; } }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }

		// a copy for a cloned GameObject; the clone's state that the stand-in keeps starts afresh
		internal virtual Component cloneComponent() { Component c = (Component)MemberwiseClone(); c.mDestroyed = false; return c; }

		// instantiating a component clones its GameObject and answers the matching component of the clone
		internal override Object cloneObject()
		{
			GameObject clone = mGameObject.cloneTree();
			clone.name = mGameObject.name + "(Clone)";
			return clone.mComponents[mGameObject.mComponents.IndexOf(this)];
		}

		internal override void destroyNow()
		{
			if (mDestroyed || this is Transform) return;
			Engine.destroyed(this);
			mDestroyed = true;
			mGameObject.mComponents.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				bool wasLive = Engine.isLive(this);
				mEnabled = value;
				Engine.liveChanged(this, wasLive);
			}
		}
		public bool isActiveAndEnabled { get { return mEnabled && mGameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool mAwoken, mStarted;

		internal override Component cloneComponent()
		{
			MonoBehaviour c = (MonoBehaviour)base.cloneComponent();
			c.mAwoken = c.mStarted = false;
			return c;
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.startCoroutine(this, routine); }
	}
}
