/*
 * Schedules and runs random disasters, with at most one active at a time. While no disaster is
 * active, tick counts down a timer per disaster from the scenario's period and variance. When a
 * timer reaches zero in an allowed season, it triggers that disaster. While one is active, update
 * advances its elapsed time and calls its per-frame update. tick forwards to the disaster's tick,
 * and once the randomised total time passes the disaster is destroyed. The disaster list is
 * rebuilt in a fixed order on each init, while State holds indexes into it and is serialized.
 * Reordering initDisasters would therefore make saved indexes point to different disasters.
 */
namespace DawnOfMan
{
  using MeldeMex;

  public class DisasterManager : TransientSingleton<DisasterManager>, SelfSerializable
  {
    private State mState = new State();

    private class State
    {
      /// <summary>
      /// One countdown per entry of mDisasters, created lazily on the first idle tick; entries for
      /// disasters the scenario lacks stay 0 and are never decremented.
      /// </summary>
      public float[] NextDisasters;
      public float Time;
      public float TotalTime = 10;
      public int DisasterIndex = InvalidDisasterIndex;
    }

    private Disaster[] mDisasters;

    // Scenario disasters are 1:1 with mDisasters
    private ScenarioDisaster[] mScenarioDisasters;
    public const int InvalidDisasterIndex = -1;


    public DisasterManager()
    {
    }

    public void initState()
    {
    }

    public void init()
    {
      initDisasters();

      mScenarioDisasters = new ScenarioDisaster[mDisasters.Length];
      for (int n = 0; n < mDisasters.Length; n++)
      {
        // The class name with "Disaster" removed is the lookup key, e.g. DisasterStorm becomes
        // "Storm"; a null result means the scenario never schedules that disaster.
        mScenarioDisasters[n] = TransientSingleton<Scenario>.CurrentInstance.findDisaster(mDisasters[n].GetType().Name.Replace("Disaster", string.Empty));
      }

      if (mState.DisasterIndex != InvalidDisasterIndex)
      {
        // A loaded save may hold an active disaster; it must be re-initialised to rebuild its
        // effects, without resetting Time.
        mDisasters[mState.DisasterIndex].init();
      }
    }

    public void destory()
    {
      if (mState.DisasterIndex != InvalidDisasterIndex)
      {
        mDisasters[mState.DisasterIndex].destroy();
      }
    }

    private void initDisasters()
    {
      var list = new System.Collections.Generic.List<Disaster>();
      list.Add(new DisasterBlizzard());
      list.Add(new DisasterStorm());

      mDisasters = list.ToArray();
    }

    public int getDisasterIndex(string name)
    {
      var lower = name.ToLower();
      for (int n = 0; n < mDisasters.Length; n++)
      {
        // Case-insensitive, so "blizzard" and "Blizzard" both return 0.
        if (mDisasters[n].GetType().Name.Replace("Disaster", string.Empty).ToLower() == lower)
        {
          return n;
        }
      }

      return InvalidDisasterIndex;
    }

    public void update(float timeStep)
    {
      if (mState.DisasterIndex != InvalidDisasterIndex)
      {
        var disaster = mDisasters[mState.DisasterIndex];

        mState.Time += timeStep;
        disaster.update(timeStep);

        // Time runs from 0 to TotalTime; getIntensity fades in and out at both ends of that span.
        if (mState.Time > mState.TotalTime)
        {
          disaster.destroy();
          mState.Time = 0;
          mState.DisasterIndex = InvalidDisasterIndex;
        }
      }
    }

    public void tick(float timeStep)
    {
      if (isDisasterActive())
      {
        var disaster = mDisasters[mState.DisasterIndex];
        disaster.tick(timeStep);
      }
      else
      {
        updateNextDisasters(timeStep);
      }
    }

    public bool isDisasterActive()
    {
      return mState.DisasterIndex != InvalidDisasterIndex;
    }

    private void updateNextDisasters(float timeStep)
    {
      if (mState.NextDisasters == null)
      {
        mState.NextDisasters = new float[mDisasters.Length];
        for (int n = 0; n < mState.NextDisasters.Length; n++)
        {
          if (mScenarioDisasters[n] != null)
          {
            mState.NextDisasters[n] = calculateNextDisasterTime(n);
          }
        }
      }

      var scenario = TransientSingleton<Scenario>.CurrentInstance;
      for (int n = 0; n < mState.NextDisasters.Length; n++)
      {
        var scenarioDisaster = mScenarioDisasters[n];
        if (scenarioDisaster != null)
        {
          mState.NextDisasters[n] -= timeStep;

          // Timers keep going negative while the season is wrong, so the disaster fires on the
          // first idle tick when the season check passes.
          if (mState.NextDisasters[n] <= 0 && isValidTimeOfyear(mDisasters[n]))
          {
            trigger(n);
            // Runs after trigger, which set this entry to 0, so the fresh countdown replaces it.
            mState.NextDisasters[n] = calculateNextDisasterTime(n);
          }
        }
      }
    }

    private float calculateNextDisasterTime(int index)
    {
      var scenarioDisaster = mScenarioDisasters[index];
      // Never below 1; e.g. Period 600 and Variance 100 give a value between 500 and 700.
      return UnityEngine.Mathf.Max(1, scenarioDisaster.Period.Value + Singleton<RandomGenerator>.Instance.range(-scenarioDisaster.Variance.Value, scenarioDisaster.Variance.Value));
    }

    private bool isValidTimeOfyear(Disaster disaster)
    {
      if (TransientSingleton<TerrainManager>.CurrentInstance.anyTransitions())
      {
        return false;
      }

      // Blocks starts in the last quarter of a season, when a disaster could spill into the next
      // one.
      if (TransientSingleton<SeasonManager>.CurrentInstance.getSeasonProgress() > 0.75f)
      {
        return false;
      }

      var allowedSeason = disaster.getAllowedSeason();
      // A null allowed season means the disaster may start in any season.
      return allowedSeason == null || 
        allowedSeason == TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId();
    }

    public float getIntensity()
    {
      return getIntensty(mState.Time, mState.TotalTime, mDisasters[mState.DisasterIndex].getFadeTime());
    }

    public void debugTrigger(int index)
    {
      mState.NextDisasters[index] = 0;
    }

    public void trigger(int index)
    {
      // Ignored while another disaster runs, so a second trigger never overlaps or restarts the
      // current one.
      if (mState.DisasterIndex == InvalidDisasterIndex)
      {
        TransientSingleton<TimeManager>.CurrentInstance.setNormalSpeed();

        var disaster = mDisasters[index];
        disaster.init();
        mState.DisasterIndex = index;

        mState.Time = 0;
        // Example: a blizzard with 300 ± 60 gets a TotalTime between 240 and 360.
        mState.TotalTime = disaster.getTotalTime() + Singleton<RandomGenerator>.Instance.range(-disaster.getTotalTimeVariance(), disaster.getTotalTimeVariance());

        TransientSingleton<MessageLog>.CurrentInstance.add(StringList.get(Util.camelCaseToLowerCase(disaster.GetType().Name)), disaster.getIcon(), null);

        mState.NextDisasters[index] = 0;
      }
    }

    private float getIntensty(float time, float totalTime, float fadeTime)
    {
      // Simple linear function
      if (time < fadeTime)
      {
        // Example with fadeTime 10 and totalTime 300: time 5 gives 0.5, time 150 gives 1, and time
        // 295 gives 1 - (295 - 290) / 10 = 0.5.
        return time / fadeTime;
      }

      var end = totalTime - fadeTime;
      if (time > end)
      {
        return 1 - (time - end) / fadeTime;
      }

      return 1;
    }

    public void serialize(Serializer serializer, SerializerState serializerState)
    {
      serializer.serialize(mState, serializerState);
    }

    public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
    {
      deserializer.deserialize(mState, deserializerState);
    }

    public SfxDefinitionAmbient getAmbientSound()
    {
      if (mState.DisasterIndex != InvalidDisasterIndex)
      {
        return mDisasters[mState.DisasterIndex].getAmbientSound();
      }

      return null;
    }


    public Disaster getCurrentDisaster()
    {
      if (mState.DisasterIndex != InvalidDisasterIndex)
      {
        return mDisasters[mState.DisasterIndex];
      }

      return null;
    }
  }
}
