/*
 * Describes one UI hint by its marker type plus an entity type, a context action or a work area
 * id, with optional goal conditions and a danger limit, all saved together. isValid decides
 * whether the hint applies now. SpeedUp markers also drive the goal manager's hint id through
 * updateSpeedHint, called once by the type-only constructor and again on every tick.
 */
using MeldeMex;

namespace DawnOfMan
{

public class UiMarker : SelfSerializable
{
	private class SaveState
	{
		public UiMarkerType MarkerType;
		public EntityTypeRef<EntityType> EntityType;
		public string WorkAreaId = null;
		/// <summary>
		/// Count stands for no context action, so markers made by other constructors match
		/// anyContextMarkers only when it is asked for Count.
		/// </summary>
		public ContextActionType ContextActionType = ContextActionType.Count;
		public GoalRef RequiredGoal = new GoalRef();
		public GoalRef ExcludedGoal = new GoalRef();
		/// <summary>
		/// Read only by isValid, and only for ContextAction markers.
		/// </summary>
		public DangerLevel MaxDangerLevel = DangerLevel.VeryHigh;
	}

	private SaveState mSaveState = new SaveState();

	public UiMarker()
	{
	}

	/// <summary>
	/// Only this constructor calls updateSpeedHint, so a SpeedUp marker can set the hint as soon as
	/// it is created.
	/// </summary>
	public UiMarker(UiMarkerType type)
	{
		mSaveState.MarkerType = type;
		updateSpeedHint();
	}

	public UiMarker(UiMarkerType type, EntityType entityType)
	{
		mSaveState.MarkerType = type;
		mSaveState.EntityType = new EntityTypeRef<EntityType>(entityType);
	}

	public UiMarker(UiMarkerType type, ContextActionType contextActionType)
	{
		mSaveState.MarkerType = type;
		mSaveState.ContextActionType = contextActionType;
	}

	public UiMarker(UiMarkerType type, string workAreaType)
	{
		mSaveState.MarkerType = type;
		mSaveState.WorkAreaId = workAreaType;
	}

	public UiMarkerType getType()
	{
		return mSaveState.MarkerType;
	}

	public EntityType getEntityType()
	{
		return mSaveState.EntityType.Value;
	}

	public ContextActionType getContextActionType()
	{
		return mSaveState.ContextActionType;
	}

	public string getWorkAreaId()
	{
		return mSaveState.WorkAreaId;
	}

	public void setRequiredGoal(Goal goal)
	{
		mSaveState.RequiredGoal.Value = goal;
	}

	public void setExcludedGoal(Goal goal)
	{
		mSaveState.ExcludedGoal.Value = goal;
	}

	public void setMaxDangerLevel(DangerLevel dangerLevel)
	{
		mSaveState.MaxDangerLevel = dangerLevel;
	}

	/// <summary>
	/// Fails when an excluded goal is set and not completed. A SpeedUp marker then returns true
	/// only while the time scale is at most 1, skipping the required-goal check. A ContextAction
	/// marker fails if any selected entity's danger level is above the limit. Otherwise it passes
	/// when the required goal is unset or not yet completed.
	/// </summary>
	public bool isValid()
	{
		if (mSaveState.ExcludedGoal.Value != null &&
			!TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.ExcludedGoal.Value))
		{
			return false;
		}

		if (mSaveState.MarkerType == UiMarkerType.SpeedUp)
		{
			return TransientSingleton<TimeManager>.CurrentInstance.getTimeScale() <= 1.0f;
		}
		else if (mSaveState.MarkerType == UiMarkerType.ContextAction)
		{
			Selection selection = TransientSingleton<Selection>.CurrentInstance;

			for (int entityI = 0, entityCount = selection.getCount(); entityI < entityCount; ++entityI)
			{
				if (selection.getEntity(entityI).getDangerLevel() > mSaveState.MaxDangerLevel)
				{
					return false;
				}
			}
		}

		return mSaveState.RequiredGoal.Value == null || !TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.RequiredGoal.Value);
	}

	public void serialize(Serializer serializer, SerializerState serializerState)
	{
		serializer.serialize(mSaveState, serializerState);
	}
	public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
	{
		deserializer.deserialize(mSaveState, deserializerState);
	}

	public void tick()
	{
		updateSpeedHint();
	}

	/// <summary>
	/// Sets the hint to speed_hint when no hint is shown and the marker is valid, and clears the
	/// hint id, whatever it holds, once the marker is no longer valid.
	/// </summary>
	private void updateSpeedHint()
	{
		if (mSaveState.MarkerType == UiMarkerType.SpeedUp)
		{
			string hintId = TransientSingleton<GoalManager>.CurrentInstance.getHintId();

			if (hintId == null)
			{
				if (isValid())
				{
					TransientSingleton<GoalManager>.CurrentInstance.setHintId("speed_hint");
				}
			}
			else
			{
				if (!isValid())
				{
					TransientSingleton<GoalManager>.CurrentInstance.setHintId(null);
				}
			}
		}
	}
}

} // namespace DawnOfMan
