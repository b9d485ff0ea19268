/// <summary>
/// Define a Transform in a format that can be serialized.
/// </summary>
using UnityEngine;

namespace MeldeMex {
	public class SerializableTransform : SelfSerializable {
		#region class TransformState...
		/// <summary>
		/// Its public fields are what serializeCondensed and deserializeCondensed reflect over, so
		/// position and rotation become attributes of one element, and any new public field here
		/// becomes a new attribute.
		/// </summary>
		private class TransformState {
			public Vector3 Position;
			public Quaternion Rotation;
		}
		#endregion
		#region attributes...
		/// <summary>
		/// Created eagerly so every constructor and deserialize write into an existing instance.
		/// </summary>
		private TransformState mState = new TransformState();
		#endregion
		#region public methods
		/// <summary>
		/// Rotation stays default(Quaternion), with all components zero, unless set by the
		/// two-argument constructor, copyFrom or deserialize.
		/// </summary>
		public SerializableTransform() {
		}
		public SerializableTransform(Vector3 position) {
			mState.Position = position;
		}
		public SerializableTransform(Vector3 position, Quaternion rotation) {
			mState.Position = position;
			mState.Rotation = rotation;
		}
		public void copyTo (Transform transform) {
			transform.position = mState.Position;
			transform.rotation = mState.Rotation;
		}
		public void copyFrom(Transform transform) {
			mState.Position = transform.position;
			mState.Rotation = transform.rotation;
		}
		public void serialize (Serializer serializer, SerializerState serializerState) {
			serializer.serializeCondensed(mState, serializerState);
		}
		public void deserialize (Deserializer deserializer, DeserializerState deserializerState) {
			deserializer.deserializeCondensed(mState, deserializerState);
		}
		public Vector3 getPosition() {
			return mState.Position;
		}
		public Quaternion getRotation() {
			return mState.Rotation;
		}
		public void setPosition(Vector3 position) {
			mState.Position = position;
		}
		#endregion
	}
}
