/*
 * Runs a thunderstorm. It sets storm weather and wind, then strikes lightning at random terrain
 * points while the manager's intensity is above 0.5. Each strike instantiates a thunder prefab
 * under one shared parent object and points its lightning bolt from a source above the target down
 * to the target. It kills a being the entity manager finds near the target and plays a 3D thunder
 * sound. destroy removes the parent, and with it all strike objects still under it.
 */
namespace DawnOfMan
{
  using MeldeMex;
  using System.Collections.Generic;
  using UnityEngine;

  public class DisasterStorm : Disaster
  {
    private GameObject mThunderPrefab;
    private List<GameObject> mThunders = new List<GameObject>();
    private GameObject mThunderParent;
    /// <summary>
    /// Countdown to the next strike, in the same units as the timeStep passed to update.
    /// </summary>
    private float mTime = ThunderPeriod;
    private RandomGenerator mRandom;
    private int mIndex;
    private float mThunderPeriod;

    private const float ThunderPeriod = 2;
    private const float ThunderVariance = 1;
    private const float ThunderRadius = 5;

    public DisasterStorm()
    {

    }

    public override void init()
    {
      // One parent groups every strike, so destroy can remove them all with a single call.
      mThunderParent = new GameObject();
      mThunderParent.name = "Thunder";

      mThunderPeriod = ThunderPeriod;
      TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Storm);
      TransientSingleton<TerrainManager>.CurrentInstance.setWind(Wind.VeryWindy);

      // A private generator seeded from the elapsed game time, so strike positions do not consume
      // the shared RandomGenerator singleton.
      mRandom = new RandomGenerator(Mathf.RoundToInt((float)TransientSingleton<EventManager>.CurrentInstance.getGameTimeElapsed()));

      mThunderPrefab = ResourceUtil.load<GameObject>("Main/Prefabs/PrefabThunder");
    }

    public override void update(float timeStep)
    {
      var intensity = TransientSingleton<DisasterManager>.CurrentInstance.getIntensity();
      // Strikes only happen in the middle part of the storm, once the fade-in passes half
      // intensity and before the fade-out drops below it.
      if (intensity > 0.5f)
      {
        mTime -= timeStep;

        if (mTime < 0)
        {
          spawnThunder(intensity);
        }
      }
    }

    public void spawnThunder(float stormIntensity)
    {
      mIndex++;

      var size = TransientSingleton<TerrainManager>.CurrentInstance.getTerrainSize().x;
      var altitude = 200.0f;
      // x falls in [200, size - 200] and z in [0, size - 200], with a starting height of 200;
      // floorPosition later adjusts the height.
      var pos = new Vector3(mRandom.range(altitude, size - altitude), altitude, mRandom.range(0, size - altitude));
      spawnThunder(pos);

      // For intensities up to 1, Clamp01(2 - intensity) is 1; e.g. at 0.8 the next strike comes 2
      // ± 1 later.
      mTime = (mThunderPeriod * Mathf.Clamp01(2 - stormIntensity)) + mRandom.range(-ThunderVariance, ThunderVariance);
    }

    public void spawnThunder(Vector3 target)
    {
      var thunder = GameObject.Instantiate<GameObject>(mThunderPrefab);
      thunder.transform.parent = mThunderParent.transform;

      target = GameUtil.floorPosition(target);

      // Only one being within 5 units of the floored target is affected per strike.
      var being = TransientSingleton<EntityManager>.CurrentInstance.findThunderTarget(target, ThunderRadius);
      if (being != null)
      {
        being.thunderKill();
      }

      thunder.transform.position = target;
      thunder.name = "Thunder " + mIndex;

      var script = thunder.GetComponentInChildren<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript>();

      script.Destination = thunder;

      var source = new GameObject();
      source.name = "ThunderSource";
      source.transform.parent = thunder.transform;
      // The bolt starts 100 units above the strike point, shifted sideways by a random flat offset
      // of up to 50, so bolts are not perfectly vertical.
      source.transform.position = thunder.transform.position + Vector3.up * 100 + mRandom.rangeFlatVector(50);
      script.Source = source;

      mThunders.Add(thunder);

      Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGameAmbient>.Instance.Thunder, thunder.transform.position);
    }

    public void remove(GameObject thunder)
    {
      // Drops the list entry before destroying, so the list keeps no reference to a destroyed
      // object.
      mThunders.Remove(thunder);
      Object.Destroy(thunder);
    }

    public override void destroy()
    {
      TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Sunny);

      Object.Destroy(mThunderParent);
    }

    public override Texture2D getIcon()
    {
      return GlobalResources.getIcon(Icon.Storm);
    }

    public override float getMoraleDecrease()
    {
      // Scales inversely with the base duration, so a longer storm yields a smaller value from
      // this method.
      return 0.2f / getTotalTime();
    }

    public override SfxDefinitionAmbient getAmbientSound()
    {
      return AudioList<AudioListGameAmbient>.Instance.AmbientRainyVeryWindy;
    }
  }

}
