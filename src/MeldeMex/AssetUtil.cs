/*
 * Writes Unity asset references into XML through SerializationWriter as short paths relative to a
 * Resources folder, and reads them back by loading those paths. A single asset uses a "value"
 * attribute, and an array uses a comma-joined "values" attribute. Both are produced by
 * cleanObjectPath, so the written text is the form the Resources loaders take. The type checks
 * match exact types only, so a Mesh field does not qualify even though UnityEngine.Object is
 * listed.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Xml;

namespace MeldeMex
{
    public static class AssetUtil
    {
        private static readonly Type[] AssetTypes = { typeof(GameObject), typeof(Texture2D), typeof(UnityEngine.Object), typeof(Cubemap), typeof(Material) };

        public static bool isAssetType(Type type)
        {
            return Array.IndexOf(AssetTypes, type) != -1;
        }

        public static bool isAssetTypeArray(Type type)
        {
            return type.IsArray && isAssetType(type.GetElementType());
        }

        public static void serializeAssetType(SerializationWriter writer, string name, UnityEngine.Object value)
        {
            writer.writeElementStart(name);
            writer.writeAttribute("value", cleanObjectPath(value));
            writer.writeElementEnd();
        }

        public static void serializeAssetTypeArray(SerializationWriter writer, string name, IList values)
        {
            string valueStr = string.Empty;
            // Every element except the last gets a trailing comma, and the last is added alone, so
            // three assets give "A,B,C" and an empty list gives an empty attribute.
            for (int i = 0; i < values.Count - 1; i++)
            {
                valueStr += cleanObjectPath((UnityEngine.Object)values[i]) + ",";
            }
            if (values.Count > 0)
            {
                valueStr += cleanObjectPath((UnityEngine.Object)values[values.Count - 1]);
            }
            writer.writeElementStart(name);
            writer.writeAttribute("values", valueStr);
            writer.writeElementEnd();
        }


        public static UnityEngine.Object deserializeAsset(XmlNode node)
        {
            string value = node.Attributes["value"].Value;
            if (value == string.Empty)
            {
                return null;
            }
            else
            {
                return ResourceUtil.load<UnityEngine.Object>(value);
            }
        }

        public static Array deserializeAssetArray(XmlNode node, Type type)
        {
            XmlAttribute values = node.Attributes["values"];
            // A missing attribute and an empty one both give null rather than a zero-length array;
            // an empty array is written as an empty attribute.
            if (values == null || values.Value == string.Empty)
            {
                return null;
            }

            Type elementType = type.GetElementType();
            string[] valuesStr = values.Value.Split(',');
            Array result = Array.CreateInstance(elementType, valuesStr.Length);
            for (int i = 0; i < valuesStr.Length; i++)
            {
                // Each entry is loaded as a plain object and stored with SetValue, which throws if
                // the loaded asset is not of the array's element type.
                UnityEngine.Object element = Resources.Load(valuesStr[i]);
                result.SetValue(element, i);
            }
            return result;
        }

        /// <summary>
        /// Get first part of the string until '/Resources/' and the part after the .
        /// We are doing this because it is easier to write these references in code, you don't need the absolute path or
        /// the extension, just the name followed by the Resources and whatever is inside; this is how Unity expects it to be 
        /// anyway 
        /// </summary>
        private static string cleanObjectPath(UnityEngine.Object value)
        {
            string path = EditorUtil.getAssetPath(value);
            // Example: "Assets/Art/Resources/Textures/Wood.png" drops everything through
            // "/Resources/" to give "Textures/Wood.png", and the dot cut below then gives
            // "Textures/Wood". A path without the marker keeps its full prefix.
            int index = path.IndexOf("/Resources/");
            if (index != -1)
            {
                path = path.Substring(index + "/Resources/".Length);
            }
            // The cut is at the first dot in what remains, so a dot in a folder name ends the path
            // there.
            index = path.IndexOf(".");
            if (index != -1)
            {
                path = path.Substring(0, index);

            }
            return path;
        }
    }
}
