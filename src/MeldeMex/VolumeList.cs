using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// List of primitives which make up a selection area for a template.
    /// </summary>
    public class VolumeList
    {
        /// <summary>
        /// Tested in order, and the first hit returns, so no nearest distance is reported.
        /// </summary>
        private OrientedVolume[] mPrimitives;

        public VolumeList(OrientedVolume primitive)
        {
            mPrimitives = new OrientedVolume[1];
            mPrimitives[0] = primitive;
        }

        public VolumeList(OrientedVolume[] primitives)
        {
            mPrimitives = primitives;
        }

        public bool intersectsRay(Ray ray)
        {
            int total = mPrimitives.Length;
            for (int primIndex = 0; primIndex < total; primIndex++)
            {
                if (mPrimitives[primIndex].intersectsRay(ray))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines if a point is within the list of volumes.
        /// </summary>
        /// <param name="position">World position to check if it is within this volume list.</param>
        /// <returns>True if the point was inside these volumes.</returns>
        public bool contains(Vector3 position)
        {
            int total = mPrimitives.Length;
            for (int primIndex = 0; primIndex < total; primIndex++)
            {
                if (mPrimitives[primIndex].contains(position))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a list of gameobjects each one a debug graphic for one of the volumes in this VolumeList.
        /// Each gameobject is parented to a master game object which is also created to make it easy for the
        /// caller to show and hide all the volumes at once.
        /// 
        /// Note this transform's the volumes into world space, which isn't a neccessary operation.
        /// </summary>
        /// <returns>A list of game objects each one rendering the corresponding primitive.</returns>
        public GameObject createDebugMesh()
        {
            GameObject gameObject = new GameObject();
            gameObject.name = "SelectionPrimitives";
        
            int total = mPrimitives.Length;
            for (int primIndex = 0; primIndex < total; primIndex++)
            {
                GameObject primGameObject = mPrimitives[primIndex].createDebugMesh();
                // Setting parent keeps world pose, which equals the primitive pose because the new
                // root sits at the origin.
                primGameObject.transform.parent = gameObject.transform;
            }
            return gameObject;
        }   
    }
}
