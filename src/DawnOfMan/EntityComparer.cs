/*
 * Orders entities by distance from a fixed position. Each method has the shape of a Comparison
 * delegate for List.Sort and returns a negative value when the first argument is nearer.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan {

public class EntityComparer {

	public EntityComparer (Vector3 position) {
		mPosition = position;
	}

	/// <summary>
	/// Measures both terrain refs from the storage structure nearest the stored position, or else
	/// from the nearest regular structure. If neither exists, every pair compares equal.
	/// </summary>
	public int villageDistance (TerrainRef a, TerrainRef b) {
		Structure village = EntityManager.CurrentInstance.findNearestStructure (mPosition, EntityFlags.Storage);
		if (village == null) {
			village = EntityManager.CurrentInstance.findNearestRegularStructure (mPosition);
		}
  	    if (village != null) {
      	    // Scaling by 100 before rounding keeps sub-unit differences: 2.3 and 2.4 become 230
      	    // and 240 rather than 2 and 2.
      	    int distanceA = Mathf.RoundToInt (100.0f * Vector3.Distance (village.getPosition (), a.getPosition ()));
      	    int distanceB = Mathf.RoundToInt (100.0f * Vector3.Distance (village.getPosition (), b.getPosition ()));
   	        return distanceA - distanceB;
        } else {
        	return 0;
        }
    }

    public int distance (PhysicalEntity a, PhysicalEntity b) {
     	int distanceA = Mathf.RoundToInt (100.0f * Vector3.Distance (mPosition, a.getPosition ()));
      	int distanceB = Mathf.RoundToInt (100.0f * Vector3.Distance (mPosition, b.getPosition ()));
      	return distanceA - distanceB;
    }

	private Vector3 mPosition;

}

}
