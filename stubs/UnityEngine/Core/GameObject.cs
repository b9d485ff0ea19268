// Stand-in for the Unity engine (UnityEngine): GameObject; holds components and children, answers component look-ups and activation, and stands in as a placeholder for missing prefabs.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> mComponents = new List<Component>();
		internal bool mActive = true;
		// a prefab that is not in the scene (gets no messages; its clones do)
		internal bool mAsset;
		// a blank stand-in for a missing prefab: adds any component asked for
		internal bool mPlaceholder;
		Transform mTransform;

		public int layer;
		public string tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name)
		{
			this.name = name;
			mTransform = new Transform();
			mTransform.mGameObject = this;
			mComponents.Add(mTransform);
			Engine.sObjects.Add(this);
		}

		public Transform transform { get { return mTransform; } }
		public bool activeSelf { get { return mActive; } }
		public bool activeInHierarchy { get { return mActive && (mTransform.parent == null || mTransform.parent.gameObject.activeInHierarchy); } }
		internal bool inScene { get { return !mTransform.root.gameObject.mAsset; } }

		public void SetActive(bool value)
		{
			if (mActive == value) return;
			List<Behaviour> behaviours = new List<Behaviour>(GetComponentsInChildren<Behaviour>(true));
			List<bool> wasLive = behaviours.ConvertAll(Engine.isLive);
			mActive = value;
			for (int i = 0; i < behaviours.Count; i++) Engine.liveChanged(behaviours[i], wasLive[i]);
		}

		public T AddComponent<T>() where T : Component { return (T)addComponent(typeof(T)); }

		internal Component addComponent(Type type)
		{
			Component c = (Component)Resources.create(type);
			c.mGameObject = this;
			mComponents.Add(c);
			Engine.track(c);
			if (c is MonoBehaviour b) Engine.wake(b);
			return c;
		}

		// a missing model: one blank mesh, a metre cube standing on the ground, and its renderer
		internal static GameObject placeholderModel()
		{
			GameObject go = new GameObject { mAsset = true, mPlaceholder = true };
			go.AddComponent<MeshFilter>().sharedMesh = placeholderMesh();
			go.AddComponent<MeshRenderer>();
			return go;
		}

		internal static Mesh placeholderMesh() { return new Mesh { bounds = new Bounds(new Vector3(0f, 0.5f, 0f), Vector3.one) }; }

		// as a prefab's component comes from the engine's serializer: its public arrays, lists and serializable objects are never null
		T placeholderComponent<T>()
		{
			if (!mPlaceholder || !typeof(Component).IsAssignableFrom(typeof(T))) return default(T);
			return (T)(object)serialized(addComponent(typeof(T)));
		}

		// at every depth, down to the engine serializer's limit of 7
		internal static object serialized(object c, int depth = 0)
		{
			foreach (System.Reflection.FieldInfo f in c.GetType().GetFields())
			{
				Type t = f.FieldType;
				if (f.IsStatic || f.IsInitOnly || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || depth > 6) continue;
				if (f.GetValue(c) == null && t.IsArray) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
				else if (f.GetValue(c) == null && t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(Type.EmptyTypes) != null) f.SetValue(c, Activator.CreateInstance(t));
				if (f.GetValue(c) is System.Collections.IEnumerable items && !(items is string))
				{
					foreach (object item in items)
						if (item != null && !(item is Object) && item.GetType().IsClass && item.GetType().IsDefined(typeof(SerializableAttribute), false)) serialized(item, depth + 1);
				}
				else if (t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && f.GetValue(c) != null) serialized(f.GetValue(c), depth + 1);
			}
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in mComponents)
				if (c is T t) return t;
			return placeholderComponent<T>();
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in mComponents)
				if (c is T t) found.Add(t);
			return found.ToArray();
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : placeholderComponent<T>();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			collect(found, includeInactive);
			return found.ToArray();
		}

		void collect<T>(List<T> found, bool includeInactive)
		{
			if (!includeInactive && !mActive) return;
			foreach (Component c in mComponents)
				if (c is T t) found.Add(t);
			foreach (Transform child in mTransform.mChildren)
				child.gameObject.collect(found, includeInactive);
		}

		// an active object by name, or by path ("/Root/Child", a leading slash naming a root object)
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in Engine.sObjects)
			{
				if (go.name != parts[0] || !go.activeInHierarchy || !go.inScene || (name.StartsWith("/") && go.transform.parent != null)) continue;
				Transform t = go.transform;
				for (int i = 1; t != null && i < parts.Length; i++) t = t.Find(parts[i]);
				if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
			}
			return null;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			if (type == PrimitiveType.Cube) go.AddComponent<BoxCollider>();
			else if (type == PrimitiveType.Sphere) go.AddComponent<SphereCollider>();
			else if (type == PrimitiveType.Quad) go.AddComponent<MeshCollider>();
			return go;
		}

		// a copy of this object, its components and its children, in the scene
		GameObject copyTree()
		{
			GameObject go = (GameObject)MemberwiseClone();
			go.mDestroyed = go.mAsset = false;
			go.mComponents = new List<Component>();
			Engine.sObjects.Add(go);
			foreach (Component c in mComponents)
			{
				Component copy = c.cloneComponent();
				copy.mGameObject = go;
				go.mComponents.Add(copy);
				if (c == mTransform) go.mTransform = (Transform)copy;
			}
			go.mTransform.mParent = null;
			go.mTransform.mChildren = new List<Transform>();
			foreach (Transform child in mTransform.mChildren)
			{
				Transform copy = child.gameObject.copyTree().transform;
				copy.mParent = go.mTransform;
				go.mTransform.mChildren.Add(copy);
			}
			foreach (Component c in go.mComponents) Engine.track(c);
			return go;
		}

		internal override Object cloneObject() { return cloneTree(); }

		// as the engine does, a clone's skinned meshes use the clone's own bones
		internal GameObject cloneTree()
		{
			GameObject go = copyTree();
			Transform[] from = GetComponentsInChildren<Transform>(true), to = go.GetComponentsInChildren<Transform>(true);
			Func<Transform, Transform> map = t => Array.IndexOf(from, t) is int i && i >= 0 ? to[i] : t;
			foreach (SkinnedMeshRenderer r in go.GetComponentsInChildren<SkinnedMeshRenderer>(true))
			{
				r.bones = Array.ConvertAll(r.bones, b => map(b));
				r.rootBone = map(r.rootBone);
			}
			return go;
		}

		// Awake and OnEnable for a new clone's behaviours
		internal void awakeAll()
		{
			foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(true)) Engine.wake(b);
		}

		internal override void destroyNow()
		{
			if (mDestroyed) return;
			foreach (Transform child in mTransform.mChildren.ToArray()) child.gameObject.destroyNow();
			foreach (Component c in mComponents.ToArray())
				if (c != mTransform) c.destroyNow();
			mTransform.SetParent(null);
			mDestroyed = mTransform.mDestroyed = true;
			Engine.sObjects.Remove(this);
		}
	}
}
