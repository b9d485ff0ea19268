namespace MeldeMex
{
	/// <summary>
	/// Turns a game's whole state into the bytes of a save file: the Serializer's XML, compressed.
	/// Deserializer reads them back, as it unpacks compressed data itself.
	/// </summary>
	public static class GameSerializer
	{
		/// <summary>
		/// Where a save stands: asked for, then written and not yet reported.
		/// </summary>
		public enum SaveState
		{
			Idle,
			Requested,
			Saved
		};

		public static byte[] serialize(object state)
		{
			Serializer serializer = new Serializer();
			serializer.serialize(state);
			serializer.close();
			return Util.compressData(serializer.getData());
		}
	}
}
