using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {
/// <summary>
/// A placed work area: its saved position, radius, type and task limit, plus the marker and
/// optional perimeter objects built from them.
/// </summary>
public class WorkArea : SelfSerializable {

	public WorkArea () { }

	public WorkArea (Vector3 position, float radius, int workAreaTypeIndex, int id) {
		mSaveState.Position = position;
		mSaveState.Radius = radius;
		mSaveState.WorkAreaTypeIndex = workAreaTypeIndex;
		mSaveState.Id = id;
	}

	/// <summary>
	/// Must be called after construction or deserialization before any method that uses the marker,
	/// since mObject is only created here.
	/// </summary>
	public void init () {
		mObject = createMarker (mSaveState.WorkAreaTypeIndex);
		mObject.transform.position = mSaveState.Position;
		// Part of the marker object is tagged as a "placard". The place
		// where we show the work area type icon.
		GameObject placardObject = Util.getObjectWithTextTag (mObject, "Placard");
		if (placardObject != null) {
			Renderer renderer = placardObject.GetComponent<Renderer> ();
			// Reading renderer.material clones the shared material, which is why the clone is
			// handed to the cleanup component below.
			renderer.material.mainTexture = getWorkAreaType ().getOverlay ();

			// Register the overlay material with the support object
			// so it is destroyed when we are done with this marker.
			CleanupBehaviour cleanup = placardObject.AddComponent<CleanupBehaviour> ();
			cleanup.addMaterial (renderer.material);
		}
		faceCamera ();
	}

	public Bounds getBounds () {
		// Note that the returned bounds are not centered on the work area itself but on the marker stick.
		Vector3 center = mObject.transform.position;
		// Raises the box so its base sits on the ground at the marker position instead of being
		// half buried.
		center.y += BoundsSize.y * 0.5f;
		return new Bounds (center, BoundsSize);
	}

	public void setPerimeterVisible (bool visible) {
		if (mObject != null) {
			// Any previous perimeter is always destroyed first, so repeated calls never stack
			// outlines; hiding only needs this step.
			UnityEngine.Object.Destroy (mPerimeterObject);
			mPerimeterObject = null;
			if (visible) {
				mPerimeterObject = new GameObject ();
				mPerimeterObject.transform.position = mObject.transform.position;
				// Naming the object after the marker keeps it distinct from the child named
				// "Perimeter" that faceCamera looks up.
				mPerimeterObject.name = mObject.name + PerimeterObjectName;
				mPerimeterObject.transform.parent = mObject.transform.parent;
				WorkAreaType workAreaType = TaskManager.CurrentInstance.getWorkAreaType (mSaveState.WorkAreaTypeIndex);
				updatePerimeter (workAreaType, mPerimeterObject, mSaveState.Radius, true);
			}
		}
	}

	public void destroy () {
		UnityEngine.Object.Destroy (mObject);
		UnityEngine.Object.Destroy (mPerimeterObject);
		// mObject is cleared so setPerimeterVisible does nothing afterwards; methods that read
		// mObject directly must not be called after this.
		mObject = null;
	}

	public WorkAreaType getWorkAreaType () {
		return TaskManager.CurrentInstance.getWorkAreaType (mSaveState.WorkAreaTypeIndex);
	}

	public int getWorkAreaTypeIndex () {
		return mSaveState.WorkAreaTypeIndex;
	}

	public Vector3 getPosition () {
		return mSaveState.Position;
	}

	public float getRadius () {
		return mSaveState.Radius;
	}

	public int getMaxTasks () {
		return mSaveState.MaxTasks;
	}

	public void setMaxTasks (int maxTasks) {
		mSaveState.MaxTasks = maxTasks;
	}

	public void serialize (Serializer serializer, SerializerState serializerState) {
		serializer.serialize (mSaveState, serializerState);
	}

	public void deserialize (Deserializer deserializer, DeserializerState deserializerState) {
		deserializer.deserialize (mSaveState, deserializerState);
	}

	/// <summary>
	/// Static so a marker can be created for a type index without a WorkArea instance existing.
	/// </summary>
	public static GameObject createMarker (int workAreaTypeIndex) {
		GameObject markerObject = UnityEngine.Object.Instantiate<GameObject> (GlobalResources.getModel (GlobalModel.WorkAreaMarker));
		Util.setLayerRecursive (markerObject, GameConstants.MarkersLayerIndex);
		markerObject.name = "Marker WorkArea " + TaskManager.CurrentInstance.getWorkAreaType (workAreaTypeIndex).getName ();
		markerObject.transform.parent = TaskManager.CurrentInstance.getWorkAreasGameObject ().transform;
		GameObject placardObject = Util.getObjectWithTextTag (markerObject, "Placard");
		if (placardObject != null) {
			placardObject.GetComponent<Renderer> ().material.mainTexture = TaskManager.CurrentInstance.getWorkAreaType (workAreaTypeIndex).getOverlay ();
		}
		return markerObject;
	}

	public static void updatePerimeter (WorkAreaType workAreaType, GameObject gameObject, float radius, bool valid) {
		// Color the disc
		Color transparentRed = new Color (1, 0, 0, 0.3f);
		Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer> ();
		// Valid placement shows a translucent white fill and invalid placement a translucent red
		// one; the outline follows the same rule below.
		Color fillColor = valid ? new Color (1, 1, 1, 0.3f) : transparentRed;
		for (int i = 0; i < renderers.Length; i++) {
			renderers [i].material.color = fillColor;
		}
		// Generate outline
		GameObject selectionObject = Selection.createSelectionObject (gameObject.transform.position, radius, GuiSettings.Instance.SelectionOutlineColor);
		selectionObject.transform.parent = gameObject.transform;
		selectionObject.name = PerimeterObjectName;
		// Color the outline
		renderers = selectionObject.GetComponentsInChildren<Renderer> ();
		Color borderColor = valid ? GuiSettings.Instance.SelectionOutlineColor : transparentRed;
		for (int i = 0; i < renderers.Length; i++) {
			renderers [i].material.color = borderColor;
		}
		// Generate outline markers for effective work area terrain references
		if (valid) {
			// Generate a selection object for each effective reference
			TerrainRef[] terrainRefs = workAreaType.getTerrainRefs (gameObject.transform.position, radius);
			if (terrainRefs != null) {
				for (int i = 0; i < terrainRefs.Length; i++) {
					GameObject terrainObject = createSelectionObject (terrainRefs [i]);
					terrainObject.transform.parent = selectionObject.transform;
					terrainObject.name = TerrainRefObjectName;
				}
			}
		}
	}

	/// <summary>
	/// Chooses a highlight by reference kind: bank outline, outlined copy of the minable model,
	/// arrow for details, otherwise a circle at the reference.
	/// </summary>
	private static GameObject createSelectionObject (TerrainRef terrainRef) {
		// Note that we *are* instantiating all these objects. We don't need to manage the lifetime of this objects
		// as an unselect will destroy the parent object that contains these children.
        BankRef bankRef = terrainRef as BankRef;
        Color outlineColor = GuiSettings.Instance.SelectionOutlineWorkAreaObjects;
        if (bankRef != null) {
			return bankRef.getBank ().createSelectionObject (outlineColor, "Selection Object");
		}
		MinableRef minableRef = terrainRef as MinableRef;
		if (minableRef != null) {
			// Instantiate the object to create outline for
            GameObject outlinedObject = UnityEngine.Object.Instantiate (minableRef.getMinable ().getGameObject ());
            Renderer[] renderers = outlinedObject.GetComponentsInChildren<Renderer> ();
            if (renderers != null) {
				// Create outline material
				Material outlineMaterial = UnityEngine.Object.Instantiate (GlobalResources.getMaterial (GlobalMaterial.SelectionOutline));
                outlineMaterial.SetColor (ShaderId.SelectionOutlineColor, outlineColor);
                outlineMaterial.SetFloat (ShaderId.SelectionOutlineWidth, GuiSettings.Instance.SelectionOutlineWidth);
                // Set the outline material on the object
                for (int i = 0; i < renderers.Length; i++) {
                    renderers [i].material = outlineMaterial;
                }
                // Register the outline material with the support object for cleanup at destroy time
                CleanupBehaviour cleanup = outlinedObject.AddComponent<CleanupBehaviour> ();
                cleanup.addMaterial (outlineMaterial);
			}
			return outlinedObject;
		}
		DetailRef detailRef = terrainRef as DetailRef;
		if (detailRef != null) {
			return Selection.createSelectionArrowMarker (detailRef.getPosition (), outlineColor);
		}
		return Selection.createSelectionObject (terrainRef.getPosition (), terrainRef.getSelectionRadius (), outlineColor);
	}

	public void faceCamera () {
		// The orientation and position of a child named "Perimeter" are saved first because
		// turning the marker would otherwise carry that child with it.
		Transform perimeterTransform = mObject.transform.Find (PerimeterObjectName);
		Vector3 perimeterPosition = Constants.Vector3Forward;
		Vector3 perimeterForward = Constants.Vector3Forward;
		if (perimeterTransform != null) {
			perimeterForward = perimeterTransform.gameObject.transform.forward;
			perimeterPosition = perimeterTransform.gameObject.transform.position;
		}
		// The marker object faces away from the camera, while the perimeter object (if any) keeps
		// its orientation and position.
		mObject.transform.forward = -GameCamera.CurrentInstance.getFlatDirection ();
		if (perimeterTransform != null) {
			perimeterTransform.gameObject.transform.forward = perimeterForward;
			perimeterTransform.gameObject.transform.position = perimeterPosition;
		}
	}

	public int getId () {
		return mSaveState.Id;
	}

	public GameObject getGameObject () {
		return mObject;
	}

	// Making a bounds height intentionally shorter so it is harder to mis-click when placing a work
	// area overlapping another work area. We want it to be easy to place one above another within
	// the x/z limits of the pole, and harder to place a second one off to one side.
	public static readonly Vector3 BoundsSize = new Vector3 (1, 5, 1);

	private class SaveState {

		public Vector3 Position;
		public float Radius;
		public int WorkAreaTypeIndex;
		/// <summary>
		/// Defaults to one task and an id of -1 when the constructor that sets them is not used.
		/// </summary>
		public int MaxTasks = 1;
		public int Id = -1;

	}

	private SaveState mSaveState = new SaveState ();
	private GameObject mObject;
	private GameObject mPerimeterObject;

	private const string PerimeterObjectName = "Perimeter";
	private const string TerrainRefObjectName = "TerrainRef";

}

}
