/*
 * Has a human kill a target being with one attack animation and then butcher it. First init starts
 * a countdown equal to the attack animation's length, and each update subtracts time. When the
 * countdown reaches zero, a target that is still active and alive is slaughtered, and the human
 * goes idle either way. Slaughtering plays blood particles and a hit sound and deals damage
 * greater than the target's current health. It also cancels tasks on the target, gives the human a
 * new butcher task on the body, and wears its butchering tool by one use.
 */
using System;
using System.Linq;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  public class BeingStateSlaughtering: BeingState
  {
    public BeingStateSlaughtering()
    {
      mSaveState.DerivedState = mSlaughteringSaveState;
    }

    public static BeingStateSlaughtering create(Being being)
    {
      BeingStateSlaughtering stateTansition = new BeingStateSlaughtering();
      stateTansition.initState(being);
      return stateTansition;
    }

    public void initState(Being being)
    {
      mSlaughteringSaveState.SlaughteredBeing = new EntityRef<Being>(being);
    }

    public override void onFirstInit()
    {
      // The countdown starts at the full attack animation length, so the kill lands when one
      // attack plays out.
      mSlaughteringSaveState.TimeLeft = mBeing.getAnimationTime(AnimationType.Attacking);
    }

    public override void onInit()
    {
      mBeing.playAnimation(AnimationType.Attacking);
    }

    public override void update(float timeStep)
    {
      base.update(timeStep);

      mSlaughteringSaveState.TimeLeft -= timeStep;
      if (mSlaughteringSaveState.TimeLeft <= 0.0f)
      {
        Being target = mSlaughteringSaveState.SlaughteredBeing.Value;
        if (target != null && target.isActive() && target.isAlive())
        {
          slaughter(target);
        }
        // The human goes idle whether or not the target was still valid to slaughter.
        mBeing.setIdle(AnimationType.Count);
      }
    }

    private void slaughter(Being targetAnimal)
    {
      Human human = (Human)mBeing;
      ParticleWrapper particleBlood = TransientSingleton<ParticleManager>.CurrentInstance.create(targetAnimal.getBeingType().getImpactParticles(), targetAnimal.getPosition(), mBeing.getRotation(), ParticleTimeScale.Full);
      particleBlood.stop(2.0f);
      Singleton<SfxPlayer>.Instance.play3D(AudioList<AudioListGame>.Instance.MeleeWeaponHitBeing, targetAnimal.getPosition());
      // Health plus one always exceeds what remains; for example, 40 health takes 41 damage.
      targetAnimal.attackDamage(targetAnimal.getHealth().getValue() + 1.0f, mBeing);

      // Tasks on the target are cancelled before the butcher task is created for it.
      TransientSingleton<TaskManager>.CurrentInstance.cancelTasks(new TaskTarget(targetAnimal));
      TaskButcher task = TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskButcher>(targetAnimal);
      // The current task is cleared before the butcher task is assigned.
      human.clearTask();
      human.setTask(task);
      Resource axe = mBeing.findTool(ResourceAttribute.Butchering);
      if (axe != null)
      {
        axe.onUsage(1);
      }
    }

    public override PhysicalEntity getTargetEntity()
    {
      return mSlaughteringSaveState.SlaughteredBeing.Value;
    }
        
    private class SlaughteringSaveState
    {
      public float      TimeLeft;
      public EntityRef<Being>    SlaughteredBeing;
    }

    private SlaughteringSaveState        mSlaughteringSaveState = new SlaughteringSaveState();
  }
}
