/*
 * Sets up a winter blizzard. It places a snow particle effect that follows the camera, switches
 * terrain weather and wind, and lowers the temperature. DisasterManager calls init when the
 * blizzard starts and destroy when it ends. Between those calls it drives update every frame and
 * tick while the disaster is active. The particle emission reads the manager's current intensity,
 * so the effect fades in and out.
 */
namespace DawnOfMan
{
  using MeldeMex;
  using UnityEngine;

  public class DisasterBlizzard : Disaster
  {
    private ParticleWrapper mBlizzardParticles;
    private const float FadeTime = 10;
    private const float ZOffset = 20;
    private const float Temperature = -15;

    public DisasterBlizzard()
    {
    }

    public override void init()
    {
      base.init();

      // The emitter sits 20 units in front of the camera, along its view direction.
      var camera = TransientSingleton<GameCamera>.CurrentInstance;
      mBlizzardParticles = TransientSingleton<ParticleManager>.CurrentInstance.create(
          GlobalResources.getParticles(GlobalParticles.Blizzard), camera.getPosition() + camera.getDirection() * ZOffset,
                ParticleTimeScale.Partial);
      // Emission starts at zero, so nothing shows until update applies the rising intensity.
      mBlizzardParticles.setEmissionRatio(0);

      TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Blizzard);
      TransientSingleton<TerrainManager>.CurrentInstance.setWind(Wind.VeryWindy);

      TransientSingleton<SeasonManager>.CurrentInstance.setTemperature(-10);
    }

    public override void update(float timeStep)
    {
      var camera = TransientSingleton<GameCamera>.CurrentInstance;
      // The emitter is moved every frame so the snow stays around the viewer.
      mBlizzardParticles.setPosition(camera.getPosition() + camera.getDirection() * ZOffset);

      mBlizzardParticles.setEmissionRatio(TransientSingleton<DisasterManager>.CurrentInstance.getIntensity());
    }

    public override void tick(float timeStep)
    {
      // Called repeatedly while the blizzard lasts, so the temperature is held there even if
      // something else changes it.
      TransientSingleton<SeasonManager>.CurrentInstance.setTemperature(Temperature);
    }

    public override void destroy()
    {
      TransientSingleton<TerrainManager>.CurrentInstance.setWeather(Weather.Sunny);

      // Only weather is set back to sunny; the emitter is stopped and its reference dropped.
      mBlizzardParticles.stop(0);
      mBlizzardParticles = null;
    }

    public override SfxDefinitionAmbient getAmbientSound()
    {
      return AudioList<AudioListGameAmbient>.Instance.Blizzard;
    }

    public override string getAllowedSeason()
    {
      // DisasterManager compares this against SeasonManager.getSeasonId() before triggering.
      return "Winter";
    }

    public override Texture2D getIcon()
    {
      return GlobalResources.getIcon(Icon.Blizzard);
    }

    public override float getTotalTime()
    {
      // Base length; trigger adds up to ±60 from getTotalTimeVariance, so a blizzard lasts between
      // 240 and 360.
      return 300;
    }

    public override float getTotalTimeVariance()
    {
      return 60;
    }

  }
}
