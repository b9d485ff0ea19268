/*
 * Collects text in one shared builder reached through Singleton<StringManipulator>: callers clear
 * it, append pieces and spaces, then read the joined string.
 */
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace MeldeMex {
	public class StringManipulator : Singleton<StringManipulator> {
		private const string Space = " ";
		private StringBuilder mStringBuilder = new StringBuilder ();
	
		public StringManipulator ()
		{
		}

		public void clear()
		{
			// Setting Length to zero empties the text and keeps the allocated buffer.
			mStringBuilder.Length = 0;
		}

		public void append(string str)
		{
			mStringBuilder.Append (str);
		}

		public void appendSpace()
		{
			mStringBuilder.Append (Space);
		}

		public string getString()
		{
			return mStringBuilder.ToString ();
		}
	}
}
