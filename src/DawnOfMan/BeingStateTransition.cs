/*
 * Plays one animation, held on its last frame, for a set time, then hands the being over to the
 * follow-up state supplied at creation. While waiting, it reports the follow-up state's
 * description and returns false from requiresAlive.
 */
using UnityEngine;

namespace DawnOfMan
{
  public class BeingStateTransition: BeingState
  {
    public BeingStateTransition()
    {
      mSaveState.DerivedState = mTransitionSaveState;
    }

    public static BeingStateTransition create(AnimationType animationType, float time, BeingState transitionState)
    {
      BeingStateTransition stateTansition = new BeingStateTransition();
      stateTansition.initState(animationType, time, transitionState);
      return stateTansition;
    }

    private void initState(AnimationType animationType, float time, BeingState transitionState)
    {
      mTransitionSaveState.AnimationType = animationType;
      mTransitionSaveState.TransitionState = transitionState;
      mTransitionSaveState.Time = 0.0f;
      mTransitionSaveState.TotalTime = time;
    }

    public override void onInit()
    {
      // ClampForever holds the final frame when the clip is shorter than the total time.
      mBeing.playAnimation(mTransitionSaveState.AnimationType, WrapMode.ClampForever);
    }

    public override void update(float timeStep)
    {
      mTransitionSaveState.Time += timeStep;
      // The switch happens only once time exceeds the total; for example, with a 2 s total and 0.5
      // s steps, it happens on the fifth step, at 2.5 s.
      if (mTransitionSaveState.Time > mTransitionSaveState.TotalTime)
      {
        mBeing.setState(mTransitionSaveState.TransitionState);
      }
    }

    public BeingState getTransitionState()
    {
      return mTransitionSaveState.TransitionState;
    }

    public override string getDescription()
    {
      // Delegates to the follow-up state, so it assumes one was supplied.
      return mTransitionSaveState.TransitionState.getDescription();
    }

    public override bool requiresAlive()
    {
      return false;
    }
        
    private class TransitionSaveState
    {
      public BeingState    TransitionState;
      public AnimationType     AnimationType;
      public float      Time;
      public float      TotalTime;
    }

    private TransitionSaveState        mTransitionSaveState = new TransitionSaveState();
  }
}
