namespace DawnOfMan
{
	/// <summary>
	/// Water near one heightmap cell: how wet the ground is (0..255), which water sound is heard
	/// there and how loud (0..1). A struct, so a new map holds dry, silent cells.
	/// </summary>
	public struct WaterData
	{
		private byte mHumidity;
		private WaterSound mWaterSound;
		private float mSoundIntensity;

		public WaterData(byte humidity, WaterSound waterSound, float soundIntensity)
		{
			mHumidity = humidity;
			mWaterSound = waterSound;
			mSoundIntensity = soundIntensity;
		}

		public byte getHumidity()
		{
			return mHumidity;
		}

		public void setHumidity(byte humidity)
		{
			mHumidity = humidity;
		}

		public WaterSound getWaterSound()
		{
			return mWaterSound;
		}

		public float getSoundIntensity()
		{
			return mSoundIntensity;
		}
	}
}
