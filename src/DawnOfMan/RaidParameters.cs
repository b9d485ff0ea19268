/*
 * Holds raid tuning: candidate raider types, count bounds, extra raiders per population, a grace
 * period, an attack period with variance and a hardcore timer. All of it sits in one private State
 * object that is serialized as a unit.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public class RaidParameters : SelfSerializable
	{
		public RaidParameters(EntityTypeRef<PhysicalEntityType>[] entityTypes, TimeValue hardcoreTimer, int min, int max, int extraRaiderPerPopulation, TimeValue gracePeriod, TimeValue period, TimeValue variance)
		{
			mState.HardcoreTimer = hardcoreTimer;
			mState.EntityTypes = entityTypes;
			mState.Min = min;
			mState.Max = max;
			mState.ExtraRaiderPerPopulation = extraRaiderPerPopulation;
			mState.GracePeriod = gracePeriod;
			mState.Period = period;
			mState.Variance = variance;
		}

		/// <summary>
		/// Leaves every field at its default, including a null EntityTypes array.
		/// </summary>
		public RaidParameters()
		{
		}

		public TimeValue getHardcoreTimer()
		{
			return mState.HardcoreTimer;
		}

		/// <summary>
		/// Returns null when no types are set; otherwise one configured entry picked at random.
		/// </summary>
		public PhysicalEntityType getRandomEntityType()
		{
			if(mState.EntityTypes != null && mState.EntityTypes.Length > 0)
			{
				return mState.EntityTypes[Singleton<RandomGenerator>.Instance.range(mState.EntityTypes.Length)].Value;
			}
			return null;
		}

		/// <summary>
		/// Period shifted by a random offset between -Variance and +Variance, e.g. period 100 and
		/// variance 20 give about 80..120.
		/// </summary>
		public float getRandomAttackTime()
		{
			return mState.Period.Value + Singleton<RandomGenerator>.Instance.range(-mState.Variance.Value, mState.Variance.Value);
		}

		public float getGracePeriod()
		{
			return mState.GracePeriod.Value;
		}

		public int getMin()
		{
			return mState.Min;
		}

		public int getMax()
		{
			return mState.Max;
		}

		public int getExtraRaiderPerPopulation()
		{
			return mState.ExtraRaiderPerPopulation;
		}

		public void serialize(Serializer serializer, SerializerState serializerState)
		{
			serializer.serialize(mState, serializerState);
		}

		public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
		{
			deserializer.deserialize(mState, deserializerState);
		}

		private class State
		{
			public TimeValue HardcoreTimer;
			public EntityTypeRef<PhysicalEntityType>[] EntityTypes;
			public int Min;
			public int Max;
			public int ExtraRaiderPerPopulation;
			public TimeValue GracePeriod;
			public TimeValue Period;
			public TimeValue Variance;
		}

		private State mState = new State();
	}
}
