/*
 * Wraps a byte array so it can be stored inside serialized XML: serialize gzip-compresses it
 * behind a 4-byte length prefix and hands it to Serializer.serializeData, which writes it as
 * Base64 CDATA, and deserialize reverses both steps through Deserializer.deserializeData.
 */
using System;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace MeldeMex {
	public class SerializableData : SelfSerializable {
		#region attributes...
		private byte[] mData;
		#endregion
		#region public methods...
		public SerializableData() {
		}
		public SerializableData(byte[] data) {
			mData = data;
		}
		public void serialize(Serializer serializer, SerializerState serializerState) {
			serializer.serializeData(compress(mData), serializerState);
		}
		public void deserialize(Deserializer deserializer, DeserializerState deserializerState) {
			mData = decompress(deserializer.deserializeData(deserializerState));
		}
		public byte[] getData(){
			return mData;
		}
		#endregion
		#region private methods
		public static byte[] compress(byte[] buffer) {
			MemoryStream outStream = new MemoryStream();
			// leaveOpen is true so that closing the gzip stream flushes its trailer without
			// closing outStream, which is read back afterwards.
			GZipStream zipStream = new GZipStream(outStream, CompressionMode.Compress, true);
			zipStream.Write(buffer, 0, buffer.Length);
			zipStream.Close();
			outStream.Position = 0;
			byte[] bufferCompressed = new byte[outStream.Length];
			outStream.Read(bufferCompressed, 0, bufferCompressed.Length);
			byte[] outBuffer = new byte[bufferCompressed.Length + 4];
			Buffer.BlockCopy(bufferCompressed, 0, outBuffer, 4, bufferCompressed.Length);
			// The prefix is the uncompressed length in BitConverter's machine byte order; a
			// 10-byte input compressing to N bytes yields N+4 bytes whose first four encode 10.
			Buffer.BlockCopy(System.BitConverter.GetBytes(buffer.Length), 0, outBuffer, 0, 4);
			return outBuffer;
		}
		public static byte[] decompress(byte[] gzBuffer) {
			MemoryStream inStream = new MemoryStream();
			// The prefix sizes the output; if the stream ends early the loop stops and the
			// remaining bytes stay zero.
			int size = BitConverter.ToInt32(gzBuffer, 0);
			inStream.Write(gzBuffer, 4, gzBuffer.Length - 4);
			byte[] buffer = new byte[size];
			inStream.Position = 0;
			GZipStream zipStream = new GZipStream(inStream, CompressionMode.Decompress);
			int offset = 0;
			while (offset < buffer.Length) {
				int read = zipStream.Read(buffer, offset, buffer.Length - offset);
				if (read <= 0) {
					break;
				}
				offset += read;
			}
			return buffer;
		}
		#endregion
	}
}
