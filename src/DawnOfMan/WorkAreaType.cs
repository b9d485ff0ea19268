/*
 * Base class for work area kinds. Each kind holds an id, the task classes it generates, the
 * resource types it targets and an optional required tech, and loads its icon and overlay from
 * resource paths built from the id. Subclasses must implement createTask and may override location
 * validation, terrain reference lookup and the radius limits. getName also derives its string key
 * from the id.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan {

public abstract class WorkAreaType {
	
	public WorkAreaType (string id, System.Type taskType, string resourceTypeId, string requiredTech = null) {
		init (id, new System.Type[] { taskType }, new string[] { resourceTypeId }, requiredTech);
	}

	public WorkAreaType (string id, System.Type taskType, string[] targetEntityTypeIds, string requiredTech = null) {
		init (id, new System.Type[] { taskType }, targetEntityTypeIds, requiredTech);
	}

	public WorkAreaType (string id, System.Type[] taskTypes, string[] targetEntityTypeIds, string requiredTech = null) {
		init (id, taskTypes, targetEntityTypeIds, requiredTech);
	}

	public WorkAreaType (string id, System.Type[] taskTypes, string resourceTypeId, string requiredTech = null) {
		init (id, taskTypes, new string[] { resourceTypeId }, requiredTech);
	}

	/// <summary>
	/// All four constructors end up here, with single task types or resource ids wrapped in
	/// one-element arrays. Targets and the tech are stored as EntityTypeRef wrappers whose Value is
	/// read later by the getters. A null requiredTech is passed to the wrapper as-is.
	/// </summary>
	private void init (string id, System.Type[] taskTypes, string[] targetEntityTypeIds, string requiredTech = null) {
		mId = id;
		mTaskTypes = taskTypes;
		mTargetResourceTypes = new EntityTypeRef<ResourceType>[targetEntityTypeIds.Length];
		for (int i = 0; i < targetEntityTypeIds.Length; i++) {
			mTargetResourceTypes [i] = new EntityTypeRef<ResourceType> (targetEntityTypeIds [i]);
		}
		EntityType.loadIcon (ref mIcon, ref mRescaledIcon, "Main/WorkAreas/icon_work_area_" + id);
		mOverlay = ResourceUtil.load<Texture2D> ("Main/WorkAreas/overlay_work_area_" + id);
		mRequiredTech = new EntityTypeRef<TechType> (requiredTech);
	}

	/// <summary>
	/// Destroys only the rescaled icon; mIcon and mOverlay are left alone.
	/// </summary>
	public void destroy () {
		Object.Destroy (mRescaledIcon);
	}

	public abstract Task createTask (Vector3 position, float radius, out bool exhausted);

	public string getId () {
		return mId;
	}

	public Texture2D getIcon () {
		return mIcon;
	}

	public Texture2D getOverlay () {
		return mOverlay;
	}

	public TechType getRequiredTech () {
		return mRequiredTech.Value;
	}

	public int getTargetResourceTypeCount () {
		return mTargetResourceTypes.Length;
	}

	public ResourceType getTargetResourceType (int i) {
		return mTargetResourceTypes [i].Value;
	}

	public string getName () {
		return StringList.get ("work_area_" + mId);
	}

	public virtual bool isGeneratedTask (Task task) {
		for (int i = 0; i < mTaskTypes.Length; i++) {
			// Compares exact runtime types, so an instance of a subclass of a listed task type
			// does not match.
			if (task.GetType () == mTaskTypes [i]) {
				return true;
			}
		}
		return false;
	}

	public virtual bool isValidLocation (Vector3 position, float radius) {
		return true;
	}

	/// <summary>
	/// The base version returns null, which updatePerimeter treats as having no references to
	/// outline.
	/// </summary>
	public virtual TerrainRef[] getTerrainRefs (Vector3 position, float radius) {
		return null;
	}

    /// <summary>
    /// Copies the list into a plain TerrainRef array. A null list yields null, and an empty list
    /// yields an empty array.
    /// </summary>
    protected static TerrainRef[] convertToTerrainRefs<T> (List<T> subclassRefs) where T : TerrainRef {
        TerrainRef[] terrainRefs = null;
        if (subclassRefs != null) {
			terrainRefs = new TerrainRef[subclassRefs.Count];
			for (int i = 0; i < subclassRefs.Count; i++) {
				terrainRefs [i] = subclassRefs [i];
			}
		}
		return terrainRefs;
	}

	// Minimum radius that will cover at least one terrain reference targeted by this area type, based on
	// the assumption that at least one terrain reference is located exactly on the work area position (at
	// ground level).
	public virtual float getMinRadius () {
		return 15;
	}

	// The suggested radius when creating a work area of this type.
	public virtual float getDefaultRadius () {
		return 25;
	}

	// The maximum radius.
	public virtual float getMaxRadius () {
		return 40;
	}

	protected string mId;
	protected System.Type[] mTaskTypes;
	protected EntityTypeRef<ResourceType>[] mTargetResourceTypes;
	protected EntityTypeRef<TechType> mRequiredTech;
	protected Texture2D mIcon;
	protected Texture2D mRescaledIcon;
	protected Texture2D mOverlay;

}

}
