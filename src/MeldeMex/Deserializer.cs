/*
 * Fills existing objects from XML by reflection: each public field is matched to a child element,
 * or else an attribute, named by Util.camelCaseToLowerCase of the field name. The XML is read from
 * given bytes, a file or a Unity TextAsset, passed through Util.decompressData and parsed once
 * into mDocument, which close() clears. deserializeField picks a handler by field type. Nested
 * objects, arrays and lists recurse through deserializeObject, while SelfSerializable types take
 * over via their own deserialize and call back into deserializeCondensed or deserializeData. Items
 * may name a concrete type in a "type" attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;

namespace MeldeMex {
	public class Deserializer {
		#region attributes...
		/// <summary>
		/// Raw XML bytes given to the second constructor; when null, loadXmlDocument reads from
		/// mPath instead.
		/// </summary>
		private byte[] mData;
		/// <summary>
		/// File path or resource name to load from, and the path reported in every
		/// SerializationException built here, even when mData is the source.
		/// </summary>
		private string mPath;
		/// <summary>
		/// Name of an element cut out of the raw text before parsing, or null to parse the text as
		/// is.
		/// </summary>
		private string mStripNode;
		/// <summary>
		/// Parsed document, built on the first deserialize call and reused by later calls until
		/// close() sets it back to null.
		/// </summary>
		private XmlDocument mDocument;
		/// <summary>
		/// Aliases for "type" attribute values, filled by registerType and checked by getNodeType
		/// before Type.GetType.
		/// </summary>
		private Dictionary<string, Type> mTypes = new Dictionary<string, Type>();
		#endregion
		#region public methods
		public Deserializer (string path, string stripNode = null) {
			// The check runs at construction, so a culture whose decimal separator is not a dot
			// fails before any data is read.
			if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".") {
				throw new GameException("Current culture has to have a dot as decimal separator, otherwise deserialization will fail");
			}
			mPath = path;
			mStripNode = stripNode;
		}
		public Deserializer (byte[] data, string path, string stripNode = null) {
			if (CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator != ".") {
				throw new GameException("Current culture has to have a dot as decimal separator, otherwise derialization will fail");
			}
			mData = data;
			mPath = path;
			mStripNode = stripNode;
		}
		/// <summary>
		/// One-shot helper: load from path, fill serializable, then drop the cached document.
		/// </summary>
		public static void deserializePath(string path, object serializable, DeserializerState deserializerState = default(DeserializerState)) {
			Deserializer deserializer = new Deserializer(path);
			deserializer.deserialize(serializable, deserializerState);
			deserializer.close();
		}
		public static void deserializeData(byte[] data, string id, object serializable, DeserializerState deserializerState = default(DeserializerState)) {
			Deserializer deserializer = new Deserializer(data, id);
			deserializer.deserialize(serializable, deserializerState);
			deserializer.close();
		}
		/// <summary>
		/// Loading is lazy, so constructing a Deserializer does no I/O. The three exception types
		/// caught below are rewrapped with mPath, while others such as GameException pass through
		/// unchanged.
		/// </summary>
		public void deserialize(object serializable, DeserializerState deserializerState = default(DeserializerState)) {
			try {
				if (mDocument == null) {
					mDocument = loadXmlDocument(mData, mPath, mStripNode);
				}
				// A state without a node starts at the document root; a state built for a
				// SelfSerializable points at that object's own element.
				XmlNode node = deserializerState.getNode();
				if (node == null) {
					node = mDocument.DocumentElement;
				}
				deserializeObject(serializable, node);
			}
			catch (ValidationException e) {
				throw new SerializationException(mPath, e.Message);
			}
			catch (XmlException e) {
				throw new SerializationException(mPath, e.Message);
			}
			catch (ConversionException e) {
				throw new SerializationException(mPath, e.Message);
			}
		}
		/// <summary>
		/// Reads public fields from attributes of the state's node only, the form written by
		/// Serializer.serializeCondensed. It does not load the document, so it is meant to run
		/// inside a deserialize pass. Fields with no matching attribute keep their value.
		/// </summary>
		public void deserializeCondensed(object serializable, DeserializerState deserializerState = default(DeserializerState)) {
			XmlNode node = deserializerState.getNode();
			Type type = serializable.GetType();
			FieldInfo[] fields = type.GetFields();
			for (int i = 0; i < fields.Length; i++) {
				string attributeId = Util.camelCaseToLowerCase(fields[i].Name);
				XmlAttribute attribute = node.Attributes[attributeId];
				if (attribute != null) {
					object value = BaseTypeUtil.stringToValue(fields[i].FieldType, attribute.Value);
					fields[i].SetValue(serializable, value);
				}
			}
		}
		/// <summary>
		/// Expects the node's first child to be the CDATA section written by
		/// Serializer.serializeData and returns its Base64 contents as bytes.
		/// </summary>
		public byte[] deserializeData (DeserializerState deserializerState) {
			XmlCDataSection node = (XmlCDataSection)deserializerState.getNode().ChildNodes[0];
			return Convert.FromBase64String(node.Data);
		}
		public void close() {
			mDocument = null;
		}
		/// <summary>
		/// Reads a resource whose root lists entries and returns the "path" attribute of each
		/// element child in document order; text, whitespace and comment nodes are skipped.
		/// </summary>
		public static List<string> getPathList(string path) {
			List<string> pathList = new List<string>();
			XmlDocument document = new XmlDocument();
			document.XmlResolver = null;
			document.LoadXml(ResourceUtil.load<TextAsset>(path).text);
			XmlElement documentElement = document.DocumentElement;
			foreach (XmlNode node in documentElement.ChildNodes) {
				if (node is XmlElement) {
					pathList.Add(node.Attributes["path"].Value);
				}
			}
			return pathList;
		}
		public static XmlElement getDocumentElement(string path) {
			try {
				XmlDocument document = loadXmlDocument(null, path);
				return document.DocumentElement;
			}
			catch (XmlException e) {
				throw new SerializationException(path, e.Message);
			}
		}
		/// <summary>
		/// Checks the file system first, then Unity resources, the same order loadXmlDocument uses.
		/// </summary>
		public static bool pathExists(string path) {
			return File.Exists(path) || Resources.Load<TextAsset>(path) != null;
		}
		#endregion
		#region private methods
		/// <summary>
		/// Source priority is explicit bytes, then a file at path, then a TextAsset resource.
		/// Whichever is used goes through Util.decompressData and is decoded as UTF-8 before
		/// parsing.
		/// </summary>
		private static XmlDocument loadXmlDocument(byte[] data, string path, string stripNode = null) {
			XmlDocument document = new XmlDocument();
			// With no resolver, the parser fetches no external DTDs or entities.
			document.XmlResolver = null;
			if (data == null) {
				if (File.Exists(path)) {
					data = File.ReadAllBytes(path );
				} else {
					// load from resources
					TextAsset text = Resources.Load<TextAsset>(path);
					if (text == null) {
						throw new SerializationException(path, "Could not find file or resource");
					}
					data = text.bytes; 
				}
			}
			data = Util.decompressData(data);
			// load xml and strip deprecated node
			string xmlString = System.Text.Encoding.UTF8.GetString(data);
			// A stripNode that is not found makes removeNode return null, which is reported as a
			// corrupted file.
			if (stripNode != null) {
				xmlString = removeNode(xmlString, stripNode);
				if (xmlString == null) {
					throw new SerializationException(path, "Corrupted file");					
				}
			}
			document.LoadXml(xmlString);
			return document;
		}
		/// <summary>
		/// Cuts from the first opening tag to the end of the last closing tag, plus the one
		/// character just before the opening tag. Example: with text "a\n&lt;x&gt;1&lt;/x&gt;b" and
		/// stripNode "x", start is 2 and the closing tag is at 6. The end becomes 6+1+3=10, and the
		/// result is "a"+"b" = "ab". Opening tags with attributes, like &lt;x a="1"&gt;, are not
		/// matched.
		/// </summary>
		private static string removeNode(string text, string stripNode) {
			int startPosition = text.IndexOf("<" + stripNode + ">");
			int endPosition = text.LastIndexOf("</" + stripNode + ">");
			if (startPosition == -1 || endPosition == -1) {
				return null;
			}
			endPosition += stripNode.Length + 3;
			return text.Substring(0, startPosition - 1) + text.Substring(endPosition);
		}
		/// <summary>
		/// Visits public fields in reflection order. Fields with neither an element nor an
		/// attribute keep their current value, so defaults set by the constructor survive.
		/// </summary>
		public void deserializeObject(object serializable, XmlNode node) {
			Type type = serializable.GetType();
			FieldInfo[] fields = type.GetFields();
			for (int i = 0; i < fields.Length; i++) {
				deserializeField(serializable, fields[i], node);
			}
		}
		private void deserializeField(object serializable, FieldInfo field, XmlNode node) {
			string elementId = Util.camelCaseToLowerCase(field.Name);
			// A child element takes precedence over an attribute of the same name.
			XmlNode element = node[elementId];
			Type elementType = field.FieldType;
			if (element != null) {
				// Branches are tried in order, so SelfSerializable wins over the array, IList and
				// IDictionary branches, and the final branch treats any remaining class as a
				// nested object.
				if (BaseTypeUtil.isBaseType(elementType) || elementType.IsEnum) {
					deserializeBaseType(element, serializable, field);
				}
				else if (BaseTypeUtil.isBaseTypeCollection(elementType)) {
					deserializeBaseTypeCollection(element, serializable, field);
				}
				else if (AssetUtil.isAssetType(elementType)) {
					deserializeAsset(element, serializable, field);
				}
				else if (AssetUtil.isAssetTypeArray(elementType)) {
					deserializeAssetArray(element, serializable, field);
				}
				else if (typeof(SelfSerializable).IsAssignableFrom(elementType)) {
					deserializeSelfSerializable(element, serializable, field);
				}
				else if (elementType.IsArray) {
					deserializeArray(element, serializable, field);
				}
				else if (typeof(IList).IsAssignableFrom(elementType)) {
					deserializeList(element, serializable, field);
				}
				else if (typeof(IDictionary).IsAssignableFrom(elementType)) {
					deserializeDictionary(element, serializable, field);
				}
				else {
					// An existing instance is filled in place, keeping values for fields the XML
					// leaves out; only a null field gets a new instance from the parameterless
					// constructor.
					object propertyValue = field.GetValue(serializable);
					if (propertyValue == null) {
						propertyValue = Activator.CreateInstance(elementType);
						field.SetValue(serializable, propertyValue);
					}
					deserializeObject(propertyValue, element);
				}
			}
			else {
				// Attribute form, as written by Serializer.serializeCondensed; arrays go through
				// BaseTypeUtil.stringToValueCollection, everything else through stringToValue.
				XmlAttribute attribute = node.Attributes[elementId];
				if (attribute != null) {
					if (elementType.IsArray) {
						field.SetValue(serializable, BaseTypeUtil.stringToValueCollection(elementType, attribute.Value));
					}
					else {
						field.SetValue(serializable, BaseTypeUtil.stringToValue(elementType, attribute.Value));
					}
				}
			}
		}
		private void deserializeBaseType(XmlNode node, object serializable, FieldInfo field) {
			object value = BaseTypeUtil.deserializeBaseType(node, field.FieldType);
			if (value == null) {
				throw new SerializationException(mPath, "Could not deserialize base type in node: " + node.Name);
			}
			field.SetValue(serializable, value);
		}
		private void deserializeBaseTypeCollection(XmlNode node, object serializable, FieldInfo field) {
			IList value = BaseTypeUtil.deserializeBaseTypeCollection(node, field.FieldType);
			if (value == null) {
				throw new SerializationException(mPath, "Could not deserialize base type collection in node: " + node.Name);
			}
			field.SetValue(serializable, value);
		}
		private void deserializeAsset(XmlNode node, object serializable, FieldInfo field) {
			UnityEngine.Object value = AssetUtil.deserializeAsset (node);
			field.SetValue(serializable, value);
		}
		private void deserializeAssetArray(XmlNode node, object serializable, FieldInfo field) {
			Array value = AssetUtil.deserializeAssetArray(node, field.FieldType);
			if (value == null) {
				throw new SerializationException(mPath, "Could not deserialize asset array in node: " + node.Name);
			}
			field.SetValue(serializable, value);
		}
		private void deserializeSelfSerializable(XmlNode node, object serializable, FieldInfo field) {
			// The "type" attribute may name a subclass; it only matters when the field is null and
			// a new instance must be created.
			Type propertyType = getNodeType(node, field.FieldType);
			// create a new instance if not already present
			SelfSerializable selfSerializable = (SelfSerializable)field.GetValue(serializable);
			if (selfSerializable == null) {
				selfSerializable = (SelfSerializable)Activator.CreateInstance(propertyType);
				field.SetValue(serializable, selfSerializable);
			}
			selfSerializable.deserialize(this, new DeserializerState(node));
		}
		private void deserializeArray(XmlNode node, object serializable, FieldInfo field) {
			// The first pass counts element children only, so whitespace and comment nodes produce
			// no empty slots; the second pass fills the slots in the same order.
			int localNodeCount = 0;
			foreach (XmlNode childNode in node.ChildNodes) {
				if (childNode.NodeType == XmlNodeType.Element) {
					++localNodeCount;
				}
			}
			// The field always gets a new array; any previous array and its items are discarded.
			object[] value = (object[])Activator.CreateInstance(field.FieldType, localNodeCount);
			int i = 0;
			foreach (XmlNode childNode in node.ChildNodes) {
				if (childNode.NodeType == XmlNodeType.Element) {
					value[i] = Activator.CreateInstance(getNodeType(childNode, field.FieldType.GetElementType()));
					deserializeCollectionElement(value[i], childNode);
					++i;
				}
			}
			field.SetValue(serializable, value);
		}
		private void deserializeList(XmlNode node, object serializable, FieldInfo field) {
			// Unlike arrays, the existing list is reused: child element i fills item i if present,
			// otherwise a new item is appended. Example: a list of 3 items read from 2 child
			// elements leaves the third item untouched.
			IList value = (IList)field.GetValue(serializable);
			if (value == null) {
				value = (IList)Activator.CreateInstance(field.FieldType);
				field.SetValue(serializable, value);
			}
			int i = 0;
			foreach (XmlNode childNode in node.ChildNodes) {
				if (childNode is XmlElement) {
					// The item type comes from the list's first generic argument, so the field
					// must hold a generic list.
					Type valueType = getNodeType(childNode, value.GetType().GetGenericArguments()[0]);
					if (i >= value.Count) {
						value.Add(Activator.CreateInstance(valueType));
					}
					deserializeCollectionElement(value[i], childNode);
					++i;
				}
			}
		}
		private void deserializeDictionary(XmlNode node, object serializable, FieldInfo field) {
			// Always builds a new dictionary: each element child's name becomes a key and its
			// "value" attribute string the value. A repeated element name makes Add throw for the
			// standard dictionary types.
			IDictionary value = (IDictionary)Activator.CreateInstance(field.FieldType);
			foreach (XmlNode childNode in node.ChildNodes) {
				if (childNode is XmlElement) {
					value.Add(childNode.Name, childNode.Attributes["value"].Value);
				}
			}
			field.SetValue(serializable, value);
		}
		private void deserializeCollectionElement(object element, XmlNode elementNode) {
			if (element is SelfSerializable) {
				((SelfSerializable)element).deserialize(this, new DeserializerState(elementNode));
			}
			else {
				deserializeObject(element, elementNode);
			}
		}
		/// <summary>
		/// Resolution order is a registered alias first, then Type.GetType, which for a name
		/// without an assembly searches only the calling assembly and the core library. The
		/// resolved type must be assignable to defaultType; with no "type" attribute, defaultType
		/// is returned.
		/// </summary>
		private Type getNodeType (XmlNode node, Type defaultType) {
			Type type = null;
			if (node.Attributes != null) {
				XmlAttribute attribute = node.Attributes["type"];
				if (attribute != null) {
					if (!mTypes.TryGetValue(attribute.Value, out type)) {
						type = Type.GetType(attribute.Value);
					}
					if (type == null) {
						throw new GameException("Could not find type: '" + attribute.Value + "'");
					}
					if (defaultType != null && !defaultType.IsAssignableFrom(type)) {
						throw new GameException("Type '" + attribute.Value + "' is not assignable to '" + defaultType + "'");
					}
				} else {
					type = defaultType;
				}
			}
			return type;
		}
		#endregion
		#region public events...
		/// <summary>
		/// Registers an alias usable in "type" attributes. It must run before the deserialize calls
		/// that need it, and registering the same id twice throws.
		/// </summary>
		public void registerType<T>(string id) {
			mTypes.Add(id, typeof(T));
		}
		#endregion
	}
}
