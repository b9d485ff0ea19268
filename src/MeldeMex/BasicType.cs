/*
 * Holds two small serialization helpers: a struct that hands an XmlNode to callers through a
 * getter, and the exception thrown when text cannot be converted to a target type.
 */
using System;
using UnityEngine;
using System.Xml;

namespace MeldeMex
{
	//The only reason for this struct is to avoid exposing the XmlNode directly
	public struct DeserializerState
	{
		public DeserializerState(XmlNode node)
		{
			mNode=node;
		}

		public XmlNode getNode() 
		{
			return mNode;
		}

		private XmlNode mNode;
	}

    public class ConversionException : Exception
    {
        public ConversionException(Type type, string value)
        {
            mType = type;
            mValue = value;
        }

        public override string Message
        {
            get
            {
                // The message is built on each read, for example "Value 'abc' can not be converted
                // to type: Vector3".
                return "Value '" + mValue + "' can not be converted to type: " + mType.Name;
            }
        }

        private Type mType;
        private string mValue;
    }
}
