// Stand-in for the Unity engine (UnityEngine): Resources and TextAsset; reads text assets from Engine.resourcesPath and answers other assets with blank placeholders named after their path.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] mBytes;

		public byte[] bytes { get { return mBytes; } }
		public string text { get { return new StreamReader(new MemoryStream(mBytes), true).ReadToEnd(); } }

		internal static TextAsset read(string file)
		{
			return new TextAsset { name = Path.GetFileNameWithoutExtension(file), mBytes = File.ReadAllBytes(file) };
		}
	}

	public sealed class Resources
	{
		static Dictionary<string, Object> sLoaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)load(path, typeof(T)); }

		// a text asset, or a blank placeholder (a prefab placeholder adds any component asked of it)
		internal static Object load(string path, Type type)
		{
			string key = type.FullName + ":" + path;
			if (sLoaded.TryGetValue(key, out Object loaded)) return loaded;
			string file = type.IsAssignableFrom(typeof(TextAsset)) || type == typeof(GameObject) ? find(path) : null;
			if (file != null && type == typeof(GameObject)) loaded = Prefab.read(path, TextAsset.read(file));
			else if (file != null) loaded = TextAsset.read(file);
			// of art that comes in numbered series (Variant1, Head01, walk_01), the placeholders stand for the first only;
			// clips for a female or young model (walk_female, walk_young) are extras that a model may lack: none stand for them
			else if ((type == typeof(GameObject) || type == typeof(AnimationClip)) && System.Text.RegularExpressions.Regex.IsMatch(path, "(Variant|Head|_)0*([2-9]|[1-9][0-9]+)(/|$)")) return null;
			else if (type == typeof(AnimationClip) && System.Text.RegularExpressions.Regex.IsMatch(path, "_(female|young)(_[0-9]+)?$")) return null;
			else if (type == typeof(GameObject)) loaded = (file = find(path, "_prefab")) != null ? Prefab.read(path, TextAsset.read(file)) : GameObject.placeholderModel();
			else if (type == typeof(Mesh)) loaded = GameObject.placeholderMesh();
			else if (type != typeof(Object) && type != typeof(TextAsset)) loaded = (Object)create(type);
			if (loaded == null) return null;
			if (file == null || loaded is GameObject) loaded.name = path.Substring(path.LastIndexOf('/') + 1);
			sLoaded[key] = loaded;
			return loaded;
		}

		// a new object with its defaults; for an abstract engine type (Texture, Renderer...) its first plain kind in the stand-in
		internal static object create(Type type)
		{
			if (type.IsAbstract)
				foreach (Type t in type.Assembly.GetTypes())
					if (!t.IsAbstract && type.IsAssignableFrom(t)) { type = t; break; }
			return Activator.CreateInstance(type, true);
		}

		// the file of a folder that stands for all missing prefabs in it and below
		static string find(string path, string name)
		{
			for (string folder = Path.GetDirectoryName(path); !string.IsNullOrEmpty(folder); folder = Path.GetDirectoryName(folder))
				if (find(folder + "/" + name) is string file) return file;
			return null;
		}

		static string find(string path)
		{
			string folder = Path.Combine(Engine.resourcesPath, Path.GetDirectoryName(path));
			if (!Directory.Exists(folder)) return null;
			string[] files = Array.FindAll(Directory.GetFiles(folder), f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path));
			Array.Sort(files, StringComparer.Ordinal);
			return files.Length > 0 ? files[0] : null;
		}

		// the text assets in a folder and below it; art is missing, so other types find none
		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string folder = Path.Combine(Engine.resourcesPath, path);
			if (systemTypeInstance != typeof(TextAsset) || !Directory.Exists(folder)) return new Object[0];
			string[] files = Directory.GetFiles(folder, "*", SearchOption.AllDirectories);
			Array.Sort(files, StringComparer.Ordinal);
			return Array.ConvertAll(files, f => (Object)TextAsset.read(f));
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> entry in new List<KeyValuePair<string, Object>>(sLoaded))
				if (ReferenceEquals(entry.Value, assetToUnload)) sLoaded.Remove(entry.Key);
		}

		internal static void reset() { sLoaded.Clear(); }
	}
}
