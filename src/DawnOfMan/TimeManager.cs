/*
 * Holds the game's own time scale and pushes every change to the entity manager, SFX player and
 * particle manager. init must be called with the EntityManager before any scale change. fakePause
 * stops only this game scale, while realPause also sets Unity's Time.timeScale to 0. Both remember
 * the previous scale, raised to at least 1, for unpause.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
  public class TimeManager : TransientSingleton<TimeManager>
  {
    private EntityManager mEntityManager;

    private float mTimeScale = 1f;
    private float mPrePauseTimeScale = 1f;

    override public void destroy()
    {
      base.destroy();
      Time.timeScale = 1f;
    }

    public void init(EntityManager entityManager)
    {
      this.mEntityManager = entityManager;
    }

    public void setNormalSpeed()
    {
      setTimeScale(1f);
    }

    public void fakePause()
    {
      mPrePauseTimeScale = Mathf.Max(mTimeScale, 1f);
      setTimeScale(0f);
    }

    public void realPause()
    {
      mPrePauseTimeScale = Mathf.Max(mTimeScale, 1f);
      setTimeScale(0f);
      Time.timeScale = 0f;
    }

    public void unpause()
    {
      setTimeScale(mPrePauseTimeScale);
      Time.timeScale = 1f;
    }

    public float getTimeScale()
    {
      return mTimeScale;
    }

    public float getPartialTimeScale()
    {
      // Above 1, only half the excess counts: scale 8 gives 4.5 and scale 2 gives 1.5. This
      // softened value goes to the SFX player.
      return mTimeScale <= 1f ? mTimeScale : 1f + (mTimeScale - 1f) * 0.5f;
    }

    public bool isRealPaused()
    {
      return Time.timeScale == 0;
    }

    private void onTimeScaleChanged()
    {
      float timeScale = this.getTimeScale();
      mEntityManager.onTimeScaleChanged(timeScale);
      Singleton<SfxPlayer>.Instance.onTimeScaleChanged(this.getPartialTimeScale());
      TransientSingleton<ParticleManager>.CurrentInstance.onTimeScaleChanged(timeScale);
    }

    public void setTimeScale(float timeScale)
    {
      mTimeScale = timeScale;
      this.onTimeScaleChanged();
    }
  }
}
