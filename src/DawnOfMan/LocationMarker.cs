/*
 * Keeps one world-space marker. Its position, scale and goal conditions are saved, while tick
 * creates and destroys its scene object as the goal conditions change.
 */
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{

public class LocationMarker : SelfSerializable
{
	private GameObject mMarkerOject;
	private Material mMaterial;

	/// <summary>
	/// serialize writes only these fields, so after loading the scene object and material are
	/// created again by tick.
	/// </summary>
	private class SaveState
	{
		public Vector3 Position = new Vector3();
		public float Scale = 0.0f;
		public GoalRef RequiredGoal = new GoalRef();
		public GoalRef ExcludedGoal = new GoalRef();
	}

	private SaveState mSaveState = new SaveState();

	public LocationMarker()
	{
	}

	public LocationMarker(Vector3 position, float scale)
	{
		mSaveState.Position = position;
		mSaveState.Scale = scale;
	}

	public Vector3 getPosition()
	{
		return mSaveState.Position;
	}

	public float getScale()
	{
		return mSaveState.Scale;
	}

	public void setRequiredGoal(Goal goal)
	{
		mSaveState.RequiredGoal.Value = goal;
	}

	public void setExcludedGoal(Goal goal)
	{
		mSaveState.ExcludedGoal.Value = goal;
	}

	public void tick()
	{
		if (mMarkerOject == null)
		{
			if (isValid())
			{
				// Created on the first tick where the marker is valid, placed 4 units above the
				// saved position, with the saved scale passed to its material's shader.
				mMarkerOject = Object.Instantiate(GlobalResources.getModel(GlobalModel.LocationMarker)) as GameObject;
				mMarkerOject.transform.position = getPosition() + Constants.Vector3Up * 4.0f;
				mMarkerOject.transform.name = "LocationMarker";
				mMaterial = mMarkerOject.GetComponent<Renderer>().material;
				mMaterial.SetFloat(ShaderId.Scale, mSaveState.Scale);
			}
		}
		else
		{
			if (isValid() == false)
			{
				Object.Destroy(mMarkerOject);
			}
		}
	}

	/// <summary>
	/// Destroys the material as well as the object, because Renderer.material gives back a
	/// per-renderer material instance.
	/// </summary>
	public void destroy()
	{
		Object.Destroy(mMarkerOject);
		Object.Destroy(mMaterial);
	}

	/// <summary>
	/// Valid only when an excluded goal, if set, is completed and a required goal, if set, is not
	/// yet completed. An unset goal adds no condition.
	/// </summary>
	private bool isValid()
	{
		if (mSaveState.ExcludedGoal.Value != null &&
			!TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.ExcludedGoal.Value))
		{
			return false;
		}

		return mSaveState.RequiredGoal.Value == null || !TransientSingleton<GoalManager>.CurrentInstance.isGoalCompleted(mSaveState.RequiredGoal.Value);
	}

	public void serialize(Serializer serializer, SerializerState serializerState)
	{
		serializer.serializeCondensed(mSaveState, serializerState);
	}
	public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
	{
		deserializer.deserializeCondensed(mSaveState, deserializerState);
	}
}

} // namespace DawnOfMan
