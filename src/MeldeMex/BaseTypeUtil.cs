/*
 * Converts simple values to and from the text of XML attributes written through
 * SerializationWriter. These are enums, primitives, strings, Unity vectors, quaternions and
 * colors, Vector2i, FloatRange and StringSerializable types. A single value goes in a "value"
 * attribute; arrays and generic lists go in a "values" attribute with elements joined by spaces,
 * which is why multi-part values such as vectors use commas inside each element. Every path goes
 * through the pair valueToString and stringToValue, so a format added to one needs a matching
 * branch in the other.
 */
using System;
using UnityEngine;
using System.Xml;
using System.Collections;
using System.ComponentModel;

namespace MeldeMex
{    
    /// <summary>
    /// List of built in basic types and their serializer
    /// </summary>
    public static class BaseTypeUtil
    {
        public static bool isBaseType(Type type)
        {
            // A type qualifies if it is any enum, exactly one of the listed types, or assignable
            // to StringSerializable; int and a custom enum pass, while long does not.
            return type.IsEnum
                || Array.IndexOf(BaseTypes, type) != -1
                || typeof(StringSerializable).IsAssignableFrom(type);
        }

        public static bool isBaseTypeDictionary(Type type)
        {
            if (type.IsArray && isBaseType(type.GetElementType()))
            {
                return true;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && isBaseType(type.GetGenericArguments()[0]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts arrays and generic IList types whose first type argument is a base type, so
        /// int[] and List&lt;Vector3&gt; pass, but the non-generic ArrayList does not.
        /// </summary>
        public static bool isBaseTypeCollection(Type type)
        {
            if (type.IsArray && isBaseType(type.GetElementType()))
            {
                return true;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType && isBaseType(type.GetGenericArguments()[0]))
            {
                return true;
            }
            return false;
        }

        public static void serializeBaseType(SerializationWriter writer, string name, object value)
        {
            writer.writeElementStart(name);
            writer.writeAttribute("value", valueToString(value));
            writer.writeElementEnd();
        }

        public static void serializeBaseTypeCollection(SerializationWriter writer, string name, IList values)
        {
            string valueStr = string.Empty;
            // Elements are joined with single spaces, so a list of two Vector3 values becomes
            // "1,2,3 4,5,6". Element text that contains a space reads back as more than one
            // element.
            for (int i = 0; i < values.Count - 1; i++)
            {
                valueStr += valueToString(values[i]) + " ";
            }
            if (values.Count > 0)
            {
                valueStr += valueToString(values[values.Count - 1]);
            }

            writer.writeElementStart(name);
            writer.writeAttribute("values", valueStr);
			writer.writeElementEnd();
        }

        public static object deserializeBaseType(XmlNode node, Type type)
        {
            XmlAttribute value = node.Attributes["value"];
            // A missing attribute gives null instead of throwing, unlike the collection reader
            // below, which requires its attribute.
            if (value == null)
            {
                return null;
            }

            string valueStr = value.Value;
			object obj = stringToValue(type, valueStr);
            return obj;
        }

        public static IList deserializeBaseTypeCollection(XmlNode node, Type type)
        {
            XmlAttribute values = node.Attributes["values"];
            if (values == null)
            {
                throw new Exception("Could not find 'values' attribute in node: " + node.Name);
            }
            return stringToValueCollection(type, values.Value);
        }

        public static IList stringToValueCollection(Type type, string value)
        {
            Type elementType = type.GetElementType();
            if(elementType == null)
            {
                elementType = type.GetGenericArguments()[0];
            }

            // Splitting an empty string would yield one empty element, so an empty attribute maps
            // to no elements, and the result is a zero-length array or an empty list rather than
            // null.
            string[] values = value.Length>0?value.Split(' '):new string[0];
            IList returnValue = null;
            //Array or List
            if (type.IsArray)
            {
                returnValue = Array.CreateInstance(elementType, values.Length);
                if (value.Length > 0)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        returnValue[i] = stringToValue(elementType, values[i]);
                    }
                }
            }
            else
            {
                // Lists are built with Activator.CreateInstance, so the list type needs a public
                // parameterless constructor.
                returnValue = (IList)Activator.CreateInstance(type);
                if (value.Length > 0)
                {
                    for (int i = 0; i < values.Length; i++)
                    {
                        returnValue.Add(stringToValue(elementType, values[i]));
                    }
                }
            }
            return returnValue;
        }

        public static string valueToString(object value)
        {
            // Types are compared exactly and checked in order. The value must not be null, since
            // GetType is called on it.
            if(value.GetType() == typeof(Color))
            {
                // Color is stored as 0-255 bytes through Color32, so Color(1,0,0,1) becomes
                // "255,0,0,255" and each channel is limited to 256 steps.
                Color32 c = (Color32)(Color)value;
                return c.r + "," + c.g + "," + c.b + "," + c.a;
            }
            else if(value.GetType() == typeof(Color32))
            {
                Color32 c = (Color32)value;
                return c.r + "," + c.g + "," + c.b + "," + c.a;
            }
            if (value.GetType() == typeof(Vector2))
            {
                Vector2 vec2 = (Vector2)value;
                return vec2.x + "," + vec2.y;
            }
            if (value.GetType() == typeof(Vector3))
            {
                Vector3 vec3 = (Vector3)value;
                return vec3.x + "," + vec3.y + "," + vec3.z;
            }
            if (value.GetType() == typeof(Vector2i))
            {
                Vector2i vec2i = (Vector2i)value;
                return vec2i.x + "," + vec2i.y;
            }
            if (value.GetType() == typeof(Quaternion))
            {
                Quaternion quat = (Quaternion)value;
                return quat.x + "," + quat.y + "," + quat.z + "," + quat.w;
            }
            if (value.GetType() == typeof(FloatRange))
            {
                FloatRange range = (FloatRange)value;
                return range.Min + "," + range.Max;
            }
            if(typeof(StringSerializable).IsAssignableFrom(value.GetType()))
            {
                return ((StringSerializable)value).toString();
            }
            // Primitives, strings and enums fall back to ToString; an enum writes its member name,
            // which Enum.Parse reads back.
            return value.ToString();
        }

        public static object stringToValue(Type type, string value)
        {
            if (type == typeof(Vector2))
            {
                string[] values = value.Split(',');
                float x = float.Parse(values[0]);
                float y = float.Parse(values[1]);
                return new Vector2(x, y);
            }
            else if (type == typeof(Vector3))
            {
                string[] values = value.Split(',');
                // Only Vector3 checks its part count and throws ConversionException. The other
                // comma formats index the split parts directly, so too few parts throw
                // IndexOutOfRangeException.
                if (values.Length < 3)
                {
                    throw new ConversionException(typeof(Vector3), value);
                }
                float x = float.Parse(values[0]);
                float y = float.Parse(values[1]);
                float z = float.Parse(values[2]);
                return new Vector3(x, y, z);
            }
            else if(type == typeof(Vector2i))
            {
                string[] values = value.Split(',');
                int x = int.Parse(values[0]);
                int y = int.Parse(values[1]);
                return new Vector2i(x, y);
            }
            else if (type == typeof(Quaternion))
            {
                string[] values = value.Split(',');
                float x = float.Parse(values[0]);
                float y = float.Parse(values[1]);
                float z = float.Parse(values[2]);
                float w = float.Parse(values[3]);
                return new Quaternion(x, y, z, w);
            }
            else if (type == typeof(Color))
            {
                //If it is an Html simple format
                if (value[0] == '#')
                {
                    // A leading '#' selects HTML-style notation parsed by ColorUtility, such as
                    // "#FF0000". An empty string fails earlier, at value[0], with
                    // IndexOutOfRangeException.
                    Color color = new Color();
                    if (!ColorUtility.TryParseHtmlString(value, out color))
                    {
                        throw new ConversionException(typeof(Color), value);
                    }
                    else
                    {
                        return color;
                    }

                }
                else
                {
                    string[] values = value.Split(',');
                    byte r = byte.Parse(values[0]);
                    byte g = byte.Parse(values[1]);
                    byte b = byte.Parse(values[2]);
                    // Alpha is optional: "255,128,0" has three parts, so alpha defaults to 255.
                    // Each part must fit in a byte, so "256" throws from byte.Parse.
                    byte a = values.Length > 3 ? byte.Parse(values[3]) : (byte)255;

                    Color result = (Color32)new Color32(r, g, b, a);
                    return result;
                }
            }
            else if (type == typeof(Color32))
            {
                //If it is an Html simple format
                if (value[0] == '#')
                {
                    Color color = new Color();
                    if (!ColorUtility.TryParseHtmlString(value, out color))
                    {
                        throw new ConversionException(typeof(Color), value);
                    }
                    else
                    {
                        return (Color32)color;
                    }
                }
                else
                {
                    string[] values = value.Split(',');
                    byte r = byte.Parse(values[0]);
                    byte g = byte.Parse(values[1]);
                    byte b = byte.Parse(values[2]);
                    byte a = values.Length > 3 ? byte.Parse(values[3]) : (byte)255;
                    return new Color32(r, g, b, a);
                }
            }
            else if (type == typeof(FloatRange))
            {
                string[] values = value.Split(',');
                float min = float.Parse(values[0]);
                float max = float.Parse(values[1]);

                return new FloatRange(min, max);
            }
            else if (type.IsEnum)
            {
                // Enum.Parse is case-sensitive here. Any failure, such as an unknown name or empty
                // text, is rethrown as a ConversionException naming the enum type.
                try
                {
                    return Enum.Parse(type, value);
                }
                catch (Exception)
                {
					throw new ConversionException(type, value);
                }
            }
            else if(typeof(StringSerializable).IsAssignableFrom(type))
            {
                // The type must have a public parameterless constructor; the new instance fills
                // itself from the text through fromString.
                StringSerializable serializable = (StringSerializable)Activator.CreateInstance(type);
                serializable.fromString(value);
                return serializable;
            }
            //Fallback for primitives only
            try
            {
                // Reached for bool, int, float, double and string, and for any other type passed
                // in. The converter parses the text, and every failure is replaced by a plain
                // Exception that carries the text and the type name.
                TypeConverter converter = TypeDescriptor.GetConverter(type);
                return converter.ConvertFromString(value);
            }
            catch(Exception)
            {
                throw new Exception("Could not convert from string: '" + value + "' to " + type.Name);
            }
        }

		/// <summary>
		/// Exact-match list used by isBaseType; enums and StringSerializable types are accepted
		/// separately and need no entry.
		/// </summary>
		private static readonly Type[] BaseTypes={typeof(bool),
			typeof(int),typeof(float),typeof(double),typeof(string),
			typeof(Vector2),typeof(Vector3), typeof(Vector2i), typeof(Quaternion), typeof(Color), typeof(Color32), typeof(FloatRange)};
    }
}
