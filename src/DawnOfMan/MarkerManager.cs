/*
 * Holds the game's UI markers and location markers in one saved state and ticks both kinds on each
 * tick call. Its queries tell other code, such as the tech panel, whether a matching valid marker
 * exists by marker type, building category, entity type, context action, work area or tech. Both
 * lists stay null until the first marker of their kind is added, and each method that reads a list
 * checks for null first.
 */
using System.Collections.Generic;
using UnityEngine;

using MeldeMex;

namespace DawnOfMan
{

public class MarkerManager : TransientSingleton<MarkerManager>, SelfSerializable
{
	private class SaveState
	{
		public List<UiMarker> UiMarkers = null;
		public List<LocationMarker> LocationMarkers = null;
	}

	private SaveState mSaveState = new SaveState();

	public MarkerManager()
	{
	}

	/// <summary>
	/// After the base teardown, destroys the scene objects of the location markers; UI markers
	/// create no scene objects.
	/// </summary>
	public override void destroy()
	{
		base.destroy();

		if (mSaveState.LocationMarkers != null)
		{
			for (int markerI = 0; markerI < mSaveState.LocationMarkers.Count; ++markerI)
			{
				mSaveState.LocationMarkers[markerI].destroy();
			}
		}
	}

	/// <summary>
	/// Location markers are ticked first so their objects appear or vanish, then UI markers update
	/// the speed hint.
	/// </summary>
	public void tick()
	{
		if (mSaveState.LocationMarkers != null)
		{
			for (int markerI = 0; markerI < mSaveState.LocationMarkers.Count; ++markerI)
			{
				mSaveState.LocationMarkers[markerI].tick();
			}
		}

		if (mSaveState.UiMarkers != null)
		{
			for (int markerI = 0; markerI < mSaveState.UiMarkers.Count; ++markerI)
			{
				mSaveState.UiMarkers[markerI].tick();
			}
		}
	}

	public void serialize(Serializer serializer, SerializerState serializerState)
	{
		serializer.serialize(mSaveState, serializerState);
	}
	public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
	{
		deserializer.deserialize(mSaveState, deserializerState);
	}

	/// <summary>
	/// Destroys each marker's scene object before dropping the list, so none of the cleared markers
	/// stay in the scene.
	/// </summary>
	public void clearLocationMarkers()
	{
		if (mSaveState.LocationMarkers != null)
		{
			for (int markerI = 0; markerI < mSaveState.LocationMarkers.Count; ++markerI)
			{
				mSaveState.LocationMarkers[markerI].destroy();
			}
		}

		mSaveState.LocationMarkers = null;
	}

	public void setLocationMarker(LocationMarker marker)
	{
		if (mSaveState.LocationMarkers == null)
		{
			mSaveState.LocationMarkers = new List<LocationMarker>();
		}

		mSaveState.LocationMarkers.Add(marker);
	}

	/// <summary>
	/// Drops the list without calling anything on the markers.
	/// </summary>
	public void clearUiMarkers()
	{
		if (mSaveState.UiMarkers != null)
		{
			mSaveState.UiMarkers = null;
		}
	}

	public void setUiMarker(UiMarker marker)
	{
		if (mSaveState.UiMarkers == null)
		{
			mSaveState.UiMarkers = new List<UiMarker>();
		}

		mSaveState.UiMarkers.Add(marker);
	}

	public bool anyMarkers(UiMarkerType uiMarkerType)
	{
		if (mSaveState.UiMarkers != null)
		{
			for (int uiMarkerI = 0; uiMarkerI < mSaveState.UiMarkers.Count; ++uiMarkerI)
			{
				if (mSaveState.UiMarkers[uiMarkerI].getType() == uiMarkerType)
				{
					if (mSaveState.UiMarkers[uiMarkerI].isValid())
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Only Build markers are checked, and their entity type is cast to StructureType, so every
	/// Build marker must carry a structure type.
	/// </summary>
	public bool anyMarkers(BuildableCategory buildableCategory)
	{
		if (mSaveState.UiMarkers != null)
		{
			for (int uiMarkerI = 0; uiMarkerI < mSaveState.UiMarkers.Count; ++uiMarkerI)
			{
				if (mSaveState.UiMarkers[uiMarkerI].getType() == UiMarkerType.Build)
				{
					StructureType structureType = (StructureType)mSaveState.UiMarkers[uiMarkerI].getEntityType();

					if (structureType.getCategory() == buildableCategory)
					{
						if (mSaveState.UiMarkers[uiMarkerI].isValid())
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	public bool anyMarkers(UiMarkerType uiMarkerType, EntityType entityType)
	{
		if (mSaveState.UiMarkers != null)
		{
			for (int uiMarkerI = 0; uiMarkerI < mSaveState.UiMarkers.Count; ++uiMarkerI)
			{
				if (mSaveState.UiMarkers[uiMarkerI].getType() == uiMarkerType && mSaveState.UiMarkers[uiMarkerI].getEntityType() == entityType)
				{
					if (mSaveState.UiMarkers[uiMarkerI].isValid())
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public bool anyContextMarkers(ContextActionType contextActionType)
	{
		if (mSaveState.UiMarkers != null)
		{
			for (int uiMarkerI = 0; uiMarkerI < mSaveState.UiMarkers.Count; ++uiMarkerI)
			{
				if (mSaveState.UiMarkers[uiMarkerI].getContextActionType() == contextActionType)
				{
					if (mSaveState.UiMarkers[uiMarkerI].isValid())
					{
						return true;
					}
				}
			}
		}

		return false;
	}

	public bool anyWorkAreaMarkers(UiMarkerType markerType, WorkAreaType workAreaType)
	{
		if (mSaveState.UiMarkers != null)
		{
			for (int uiMarkerI = 0; uiMarkerI < mSaveState.UiMarkers.Count; ++uiMarkerI)
			{
				if (mSaveState.UiMarkers[uiMarkerI].getType() == markerType)
				{
					string markerAreaType = mSaveState.UiMarkers[uiMarkerI].getWorkAreaId();

					// Markers with no work area id are skipped before any ids are compared.
					if (markerAreaType != null && workAreaType.getId() == markerAreaType)
					{
						if (mSaveState.UiMarkers[uiMarkerI].isValid())
						{
							return true;
						}
					}
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Unlike the other queries, this one matches research markers without calling isValid, so goal
	/// conditions do not hide them.
	/// </summary>
	public bool anyResearchMarkers(TechType tech)
	{
		if (mSaveState.UiMarkers != null)
		{
			for (int uiMarkerI = 0; uiMarkerI < mSaveState.UiMarkers.Count; ++uiMarkerI)
			{
				if (mSaveState.UiMarkers[uiMarkerI].getType() == UiMarkerType.Research && mSaveState.UiMarkers[uiMarkerI].getEntityType() == tech)
				{
					return true;
				}
			}
		}

		return false;
	}

	public bool anyLocationMarkers()
	{
		return mSaveState.LocationMarkers != null && mSaveState.LocationMarkers.Count > 0;
	}

	/// <summary>
	/// Throws when there are no location markers; check anyLocationMarkers first.
	/// </summary>
	public Vector3 getLastLocationMarkerPosition()
	{
		if (mSaveState.LocationMarkers == null || mSaveState.LocationMarkers.Count == 0)
		{
			throw new System.Exception("No location markers available");
		}

		return mSaveState.LocationMarkers[mSaveState.LocationMarkers.Count - 1].getPosition();
	}

	/// <summary>
	/// Arithmetic mean of all saved positions; throws on an empty list. Markers at (0,0,0) and
	/// (4,0,2) average to (2,0,1).
	/// </summary>
	public Vector3 getMarkerAveragePosition()
	{
		if (mSaveState.LocationMarkers == null || mSaveState.LocationMarkers.Count == 0)
		{
			throw new System.Exception("No location markers available");
		}

		Vector3 averagePosition = Constants.Vector3Zero;

		for (int markerI = 0; markerI < mSaveState.LocationMarkers.Count; ++markerI)
		{
			averagePosition += mSaveState.LocationMarkers[markerI].getPosition();
		}

		averagePosition /= mSaveState.LocationMarkers.Count;

		return averagePosition;
	}
}

} // namespace DawnOfMan
