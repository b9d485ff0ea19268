/*
 * Makes a being follow the human it is attached to, as long as a transport is also attached, such
 * as an animal hauling a load. Each update runs a two-phase loop. The Idle phase waits until the
 * human is farther than the follow distance plus a 0.1 margin, then switches to Moving. The Moving
 * phase steps toward a spot just behind the human until it is within the follow distance, then
 * switches back to Idle. The gap between the two thresholds keeps the phases from flipping back
 * and forth on every frame. If either attachment is missing, the being is sent to idle.
 */
using MeldeMex;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using UnityEngine;

namespace DawnOfMan
{
  public class BeingStatePulling: BeingState
  {
    /// <summary>
    /// Phase of the follow loop. It is a plain field rather than part of a save state, and it
    /// changes only in the two update helpers.
    /// </summary>
    private PullingState mPullingState;

    public BeingStatePulling()
    {
    }

    public static BeingStatePulling create()
    {
      BeingStatePulling stateTansition = new BeingStatePulling();
      return stateTansition;
    }

    public override void onInit()
    {
      mBeing.playAnimation(AnimationType.Idle);
    }

    public override void onFirstInit()
    {
      base.onFirstInit();

      Human human = mBeing.getAttached<Human>();
      if (human != null)
      {
        float distance = mBeing.distance(human);
        // The check only warns past 20 m and does not stop the state, so a distant human is still
        // followed by the moving phase.
        if (distance > 20.0f)
        {
          ErrorManager.visualWarning("Attached human is too far: (" + distance.ToString("n2") + "m), " + human + "(" + human.getTeam() + ", " + human.getAiRuleName() + ") " + mBeing + "(" + human.getTeam() + ", " + mBeing.getAiRuleName() + ")", 120.0f);
        }
      }
    }

    public override void update(float timeStep)
    {
      Human human = mBeing.getAttached<Human>();
      if (human != null && mBeing.getAttached<Transport>() != null)
      {
        switch (mPullingState)
        {
          case PullingState.Idle:
            {
              updateStateIdle();
              break;
            }
          case PullingState.Moving:
            {
              updateStateMoving(timeStep);
              break;
            }
        }

        // Copies the human's nearest active node every frame while pulling, so the being's node
        // tracks the human's.
        mBeing.setNearestActiveNode(human.getNearestActiveNode());
      }
      else
      {
        mBeing.setIdle(AnimationType.Count);
      }
    }

    private void updateStateMoving(float timeStep)
    {
      Human attachedHuman = mBeing.getAttached<Human>();
      float followDistance = getFollowDistance();
      Vector3 distance = attachedHuman.getPosition() - mBeing.getPosition();
      if (distance.magnitude > followDistance)
      {
        Vector3 normal = distance.normalized;
        // The target lies followDistance behind the human along the line to the being, nudged 0.05
        // sideways along the horizontal perpendicular, then floored. For example, with the human
        // at (10,0,0), the being at the origin and a follow distance of 1.25, the normal is
        // (1,0,0), the cross is (0,0,1), and the target is about (8.75,0,0.05).
        Vector3 cross = Vector3.Cross(normal, Constants.Vector3Up).normalized;
        Vector3 desiredPosition = GameUtil.floorPosition(attachedHuman.getPosition() - normal * followDistance + cross * 0.05f);
        Vector3 direction = desiredPosition - mBeing.getPosition();
        float distanceToDesired = direction.magnitude;

        // Within 0.1 of the target no step is taken, but the phase stays Moving until the outer
        // distance check passes.
        if (distanceToDesired > 0.1f)
        {
          // The step is capped by the remaining distance so it cannot overshoot, and by the
          // human's move speed per frame so the being never outruns the human.
          float moveDistance = Mathf.Min(distanceToDesired, timeStep * attachedHuman.getMoveSpeed());
          mBeing.setPosition(mBeing.getPosition() + direction.normalized * moveDistance);

          Vector3 moveDirection = direction.normalized;
          Vector3 currentDirection = mBeing.getDirection();
          // When the new heading is less than 90 degrees from the current facing, the facing
          // vector turns by at most timeStep per frame. Otherwise it snaps to the new heading at
          // once.
          if (Vector3.Dot(moveDirection, currentDirection) > 0.0f)
          {
            mBeing.setDirection(Vector3.MoveTowards(currentDirection, moveDirection, timeStep));
          }
          else
          {
            mBeing.setDirection(moveDirection);
          }
        }
      }
      else
      {
        mPullingState = PullingState.Idle;
        mBeing.playAnimation(AnimationType.Idle);
      }

    }

    private void updateStateIdle()
    {
      Human attachedHuman = mBeing.getAttached<Human>();
      float followDistance = getFollowDistance();
      Vector3 distanceToTarget = attachedHuman.getPosition() - mBeing.getPosition();
      // The extra 0.1 margin over the Moving phase's stop distance is what prevents rapid toggling
      // between phases.
      if (distanceToTarget.magnitude > followDistance + 0.1f)
      {
        mPullingState = PullingState.Moving;
        mBeing.playAnimation(AnimationType.Moving);
      }
    }

    private float getFollowDistance()
    {
      // Half the being's largest extent plus 0.75; for example, a half-size of 0.5 gives 1.25.
      return mBeing.getMaxHalfSize() + 0.75f;
    }

    public override bool isMoving()
    {
      // Reports moving even while the pull loop is in its Idle phase.
      return true;
    }
  }
}
