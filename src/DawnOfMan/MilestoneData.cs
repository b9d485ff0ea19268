/*
 * Records one unlocked milestone by id, together with the game mode it was unlocked in.
 */
namespace DawnOfMan
{
	internal class MilestoneData
	{
		public string Id;
		public GameModeType GameModeType;

		public MilestoneData()
		{
		}
		
		public MilestoneData(string id, GameModeType gameModeType)
		{
			Id = id;
			GameModeType = gameModeType;
		}
	}
}
