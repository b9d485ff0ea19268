using System;
using UnityEngine;

namespace MeldeMex
{
	public static class ResourceUtil
	{
		// Loads the specific resource, logging a warning in case of failure
		public static T load<T>(string path) where T : UnityEngine.Object
		{
			T obj = tryLoad<T>(path);

			// A missing resource only logs a warning, so callers must handle the null.
			if(obj == null)
				Debug.LogWarning("Resource of type " + typeof(T).Name + " not found: " + path);

			return obj;
		}

		// Attempts to load the resource at that path, returns null in case of failure
		public static T tryLoad<T>(string path) where T : UnityEngine.Object
		{
			T t = Resources.Load<T>(path);
			return t;
		}

		// Loads the resource at the given path and instantiates it.
		public static T instantiate<T>(string path) where T : UnityEngine.Object
		{
			T prefab = tryLoad<T>(path);

			// Unlike load, a missing prefab throws here.
			if(prefab == null)
				throw new Exception("Trying to instantiate " + typeof(T).Name + " that doesn't exist: " + path);

			return UnityEngine.Object.Instantiate(prefab);
		}
	}
}
