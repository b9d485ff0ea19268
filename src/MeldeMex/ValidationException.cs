/*
 * Message-only exception that Deserializer.deserialize rewraps as a SerializationException
 * carrying the path.
 */
using System;

namespace MeldeMex {
	public class ValidationException : Exception {
		public ValidationException(string s) : base(s) {
		}
	}
}
