// Stand-in for the Unity engine (UnityEngine): UnityEngine.Object; names, clones and destroys objects, and compares destroyed ones equal to null.
namespace UnityEngine
{
	public class Object
	{
		string mName = "";
		internal bool mDestroyed;

		public virtual string name { get { return mName; } set { mName = value; } }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

		public static implicit operator bool(Object obj) { return (object)obj != null && !obj.mDestroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null || a.mDestroyed, bNull = (object)b == null || b.mDestroyed;
			if (aNull || bNull) return aNull && bNull;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		// a copy of this object; GameObject and Component override it to copy their hierarchy
		internal virtual Object cloneObject() { return (Object)MemberwiseClone(); }

		internal virtual void destroyNow() { mDestroyed = true; }

		// the object goes at the end of the current step of the frame, as in Unity
		public static void Destroy(Object obj) { if (obj) Engine.scheduleDestroy(obj); }

		static Object instantiate(Object original, Transform parent, Vector3? position, Quaternion rotation)
		{
			Object clone = original.cloneObject();
			clone.mName = original.name + "(Clone)";
			GameObject go = clone as GameObject ?? (clone as Component)?.gameObject;
			if (go == null) return clone;
			if (parent != null) go.transform.SetParent(parent, false);
			if (position.HasValue)
			{
				go.transform.position = position.Value;
				go.transform.rotation = rotation;
			}
			go.awakeAll();
			return clone;
		}

		public static Object Instantiate(Object original) { return instantiate(original, null, null, Quaternion.identity); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) { return instantiate(original, parent, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)instantiate(original, null, null, Quaternion.identity); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)instantiate(original, parent, position, rotation); }
	}
}
