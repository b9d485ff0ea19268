// Stand-in for the Unity engine (UnityEngine): prefab data; a prefab whose settings a job needs is
// a text asset at its Resources path, read into its components as the engine's serializer would
// (it has only the components and children that it lists). The format is this stand-in's own:
//   <prefab><ComponentType Field="value"><ListField><item Field="value"/></ListField></ComponentType></prefab>
// A field is set from the attribute or child element of its name; numbers, strings and enums from
// text; vectors and colours from comma-separated numbers; assets from their Resources path; arrays
// and lists from the child elements (an asset in a field of type Object says its type in a "type"
// attribute). Fields left out keep their defaults. A <child name="..."> element is a child object
// with its own components and children; a Transform names an object of the prefab. A file named
// _prefab in a folder stands for every missing prefab in it and below (the shape of a missing model).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace UnityEngine
{
	internal static class Prefab
	{
		static GameObject sRoot;
		// the component types by name, as the prefabs name them
		static System.Collections.Generic.Dictionary<string, Type> sTypes = new System.Collections.Generic.Dictionary<string, Type>();

		internal static GameObject read(string path, TextAsset text)
		{
			GameObject go = new GameObject { mAsset = true };
			XmlDocument document = new XmlDocument();
			document.LoadXml(text.text);
			sRoot = go;
			build(go, document.DocumentElement, path, false);
			build(go, document.DocumentElement, path, true);
			return go;
		}

		// first the objects, then the components (which may name the objects)
		static void build(GameObject go, XmlElement parent, string path, bool components)
		{
			foreach (XmlElement element in parent.ChildNodes.OfType<XmlElement>())
			{
				if (element.Name == "child")
				{
					Transform child = components ? go.transform.mChildren.First(c => c.name == element.GetAttribute("name")) : null;
					if (child == null) (child = new GameObject(element.GetAttribute("name")).transform).SetParent(go.transform, false);
					build(child.gameObject, element, path, components);
					continue;
				}
				if (!components) continue;
				if (!sTypes.TryGetValue(element.Name, out Type type))
					sTypes[element.Name] = type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
						.FirstOrDefault(t => t.Name == element.Name && typeof(Component).IsAssignableFrom(t));
				if (type == null) throw new Exception("Prefab " + path + ": no component type " + element.Name);
				GameObject.serialized(fill(type == typeof(Transform) ? go.transform : go.addComponent(type), element));
			}
		}

		static object fill(object target, XmlElement element)
		{
			foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				XmlNode node = (XmlNode)element.Attributes[field.Name] ?? element[field.Name];
				if (node != null) field.SetValue(target, value(field.FieldType, node, field.GetValue(target)));
			}
			// the engine's own components keep their settings in properties
			if (target is Component)
				foreach (PropertyInfo property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanWrite))
				{
					XmlNode node = (XmlNode)element.Attributes[property.Name] ?? element[property.Name];
					if (node != null) property.SetValue(target, value(property.PropertyType, node, property.GetValue(target)));
				}
			return target;
		}

		static object value(Type type, XmlNode node, object current)
		{
			string text = node.InnerText.Trim();
			if (type == typeof(string)) return node.InnerText;
			if (type.IsEnum) return Enum.Parse(type, text);
			if (type.IsPrimitive) return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
			// a field of type Object names the asset's own type: <Asset type="Texture2D">path</Asset>
			if (type == typeof(Object) && node is XmlElement typed && typed.HasAttribute("type")) type = type.Assembly.GetType("UnityEngine." + typed.GetAttribute("type"));
			if (type == typeof(Transform)) return sRoot.GetComponentsInChildren<Transform>(true).First(t => t.name == text);
			if (typeof(Object).IsAssignableFrom(type)) return text.Length == 0 ? null : Resources.load(text, type);
			XmlElement[] items = node.ChildNodes.OfType<XmlElement>().ToArray();
			if (type.IsArray)
			{
				Array array = Array.CreateInstance(type.GetElementType(), items.Length);
				for (int i = 0; i < items.Length; i++) array.SetValue(value(type.GetElementType(), items[i], null), i);
				return array;
			}
			if (typeof(IList).IsAssignableFrom(type))
			{
				IList list = (IList)Activator.CreateInstance(type);
				foreach (XmlElement item in items) list.Add(value(type.GetGenericArguments()[0], item, null));
				return list;
			}
			FieldInfo[] fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance);
			object result = current ?? Activator.CreateInstance(type);
			if (type.IsValueType && text.Length > 0 && fields.All(f => f.FieldType.IsPrimitive))
			{
				string[] parts = text.Split(',');
				for (int i = 0; i < parts.Length && i < fields.Length; i++) fields[i].SetValue(result, Convert.ChangeType(parts[i].Trim(), fields[i].FieldType, CultureInfo.InvariantCulture));
				return result;
			}
			return fill(result, (XmlElement)node);
		}
	}
}
