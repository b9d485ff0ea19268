using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// The summary of a save, as its Savegame wrote it, read from the file with the game state
	/// left out.
	/// </summary>
	public class SavegameMetadata
	{
		/// <summary>
		/// The version that Savegame writes now; older saves are not valid.
		/// </summary>
		private const int CurrentVersion = 28;

		public int Version;
		public string ScenarioId;
		public int Population;
		public Era Era;
		public double GameTime;
		public SerializableData Screenshot;

		/// <summary>
		/// Reads the save file at this path, skipping its state node.
		/// </summary>
		public void load(string path)
		{
			Deserializer deserializer = new Deserializer(path, "state");
			deserializer.deserialize(this);
			deserializer.close();
		}

		public bool isValid()
		{
			return Version == CurrentVersion;
		}
	}
}
