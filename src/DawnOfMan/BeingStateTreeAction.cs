/*
 * Base for timed actions a human performs on a tree, with the outcome left to onTreeActionDone in
 * subclasses. initState rejects a busy tree, resumes from the tree's stored progress, copies the
 * produced resources and possibly a random bonus, and marks the tree busy; end clears that flag.
 * Each tick adds time scaled by the speed factor and efficiency and writes the progress back to
 * the terrain. The action completes once time reaches the total. Out of season, the stored
 * progress is reset and the human stops. Every 10 s, the human's needs are checked and may end the
 * action.
 */
using System;
using System.Linq;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  public abstract class BeingStateTreeAction: BeingState
  {
    public BeingStateTreeAction()
    {
      mSaveState.DerivedState = mTreeActionSaveState;
    }

    public void initState(TreeRef treeRef, float totalTime, GameplayParameters gameplayParameters)
    {
      mTreeActionSaveState.Tree = treeRef;
      if (treeRef.isBusy())
      {
        throw new Exception("Trying to perform action: " + GetType().Name + " on tree that is busy: " + treeRef);
      }
      // Resumes from stored progress; for example, a stored 0.4 of a 30 s total starts at 12 s.
      mTreeActionSaveState.Time = TransientSingleton<TerrainManager>.CurrentInstance.treeActionProgress(treeRef) * totalTime;
      mTreeActionSaveState.TotalTime = totalTime;
      mTreeActionSaveState.GameplayParameters = gameplayParameters;
      mTreeActionSaveState.ProducedResources = new EntityAmounts(gameplayParameters.ProducedResources);
      // The bonus is rolled once at init and only when the chance is positive, and it is merged
      // into the produced amounts.
      if (gameplayParameters.BonusResourcesChance > 0.0f && Singleton<RandomGenerator>.Instance.randomBool(gameplayParameters.BonusResourcesChance))
      {
        mTreeActionSaveState.ProducedResources.add(new EntityAmounts(gameplayParameters.BonusResources));
      }
      TransientSingleton<TerrainManager>.CurrentInstance.setTreeBusy(mTreeActionSaveState.Tree, true);
    }

    public override void end()
    {
      base.end();

      TransientSingleton<TerrainManager>.CurrentInstance.setTreeBusy(mTreeActionSaveState.Tree, false);
    }

    public override void tick(float timeStep)
    {
      // Once ActionDone is set, later ticks do nothing until the state changes.
      if (!mTreeActionSaveState.ActionDone)
      {
        // Time accrues before the season check. For example, a 0.1 s step with speed factor 1 and
        // efficiency 0.8 adds 0.08.
        mTreeActionSaveState.Time += timeStep * mTreeActionSaveState.SpeedFactor * mBeing.getEfficiencyRatio();
        Human human = (Human)mBeing;
        if (validSeason())
        {
          // The GUI refresh for the tree is requested only on the first in-season tick of this
          // object.
          if (mFirstTick)
          {
            TransientSingleton<GameGuiManager>.CurrentInstance.requestRefresh(mTreeActionSaveState.Tree);
            mFirstTick = false;
          }
          if (mTreeActionSaveState.Time >= mTreeActionSaveState.TotalTime)
          {
            // Progress on the tree is reset to zero on completion, so a later action starts fresh.
            TransientSingleton<TerrainManager>.CurrentInstance.setTreeActionProgress(mTreeActionSaveState.Tree, 0.0f);
            mTreeActionSaveState.ActionDone = true;
            onTreeActionDone();
          }
          else
          {
            // The fraction is clamped to the 0 to 1 range before being stored on the tree.
            TransientSingleton<TerrainManager>.CurrentInstance.setTreeActionProgress(mTreeActionSaveState.Tree, Mathf.Clamp01(mTreeActionSaveState.Time / mTreeActionSaveState.TotalTime));

            mEvaluationTimer += timeStep;
            // The needs check runs only after 10 s of tick time have built up, and the timer then
            // restarts.
            if (mEvaluationTimer > EvaluationTime)
            {
              mEvaluationTimer = 0.0f;
              if (!canContinueAction(human))
              {
                human.setIdle(AnimationType.Count);
              }
            }
          }
        }
        else
        {
          // Out of season, the tree's stored progress is cleared rather than kept.
          TransientSingleton<TerrainManager>.CurrentInstance.setTreeActionProgress(mTreeActionSaveState.Tree, 0.0f);
          human.setIdle(AnimationType.Count);
        }
      }
    }

    private bool canContinueAction(Human human)
    {
      // Only the first produced entry is checked. An edible product lets a human with low
      // nutrition continue even when other needs are critical.
      bool edible = mTreeActionSaveState.ProducedResources.getEntry(0).getResourceType().hasAnyFlag(EntityFlags.Edible);
      if (edible && human.getNutrition().isLow())
      {
        return true;
      }

      if (human.getNutrition().isCritical() || human.getHydration().isCritical() || human.getTemperature().isCritical() || human.getRest().isCritical())
      {
        return false;
      }

      return true;
    }

    private bool validSeason()
    {
      string requiredSeason = mTreeActionSaveState.GameplayParameters.SeasonalAvailability;
      // An empty season string means the action is available in every season.
      if (requiredSeason.Length > 0 && requiredSeason != TransientSingleton<SeasonManager>.CurrentInstance.getSeasonId())
      {
        return false;
      }

      return true;
    }

    public override string getTargetDescription()
    {
      // Describes the target by the first produced resource only.
      return mTreeActionSaveState.ProducedResources.getEntry(0).getResourceType().getName();
    }

    public abstract void onTreeActionDone();

    protected class TreeActionSaveState
    {
      public GameplayParameters GameplayParameters;
      public EntityAmounts     ProducedResources;
      public EntityAmounts     BonusResources;
      public float      Time;
      public float      TotalTime;
      public TreeRef    Tree;
      public object     DerivedState; 
      public bool       ActionDone;
      public float      SpeedFactor = 1.0f;
    }

    protected TreeActionSaveState        mTreeActionSaveState = new TreeActionSaveState();
    private bool       mFirstTick = true;
    private float mEvaluationTimer = 0.0f;
    private float EvaluationTime = 10.0f;
  }
}
