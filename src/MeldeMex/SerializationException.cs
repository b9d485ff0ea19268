/*
 * Exception carrying the source path: Message prefixes the text with "Error at path: ", the path
 * and a line break, while getMessage returns the bare text.
 */
using System;

namespace MeldeMex {
	public class SerializationException : Exception {
		#region attributes...
		private string mPath;
		private string mMessage;
		#endregion
		#region public methods...
		public SerializationException(string path, string message) {
			mPath = path;
			mMessage = message;
		}
		public override string Message {
			get {
				return "Error at path: " + mPath + "\n" + mMessage;
			}
		}
		public string getMessage() {
			return mMessage;
		}
		#endregion
	}
}
