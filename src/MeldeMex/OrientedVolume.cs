/*
 * Tests world-space rays and points against a set of volumes defined in local space, mapping each
 * query into that space with an inverse transform from either a live Transform or a fixed matrix.
 * A ray reports the closest hit over all volumes, and a point is inside if any volume contains it.
 * When both a Transform and a matrix are set, the queries and getCenter use the Transform, while
 * createDebugMesh applies the matrix last so its pose wins. With neither set, inputs are used
 * unchanged.
 */
using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// Simple object to maintain a list of oriented bounding volumes - which represent volumes in local space
    /// that need to be transformed.  This class will take that transform and provides functions
    /// to test a world space positioned object against the bounding volumes.
    /// </summary>
    public class OrientedVolume
    {
        private Transform mTransform;
        /// <summary>
        /// Nullable so that "no matrix" can be told apart from a real one.
        /// </summary>
        private Matrix4x4? mMatrix;
        /// <summary>
        /// Only the first entry is used by getCenter and getSize.
        /// </summary>
        private BoundingVolume[] mVolumes;

        /// <summary>
        /// From a transform and volume.
        /// </summary>
        /// <param name="transform"></param>
        /// <param name="volume"></param>
        public OrientedVolume(Transform transform, BoundingVolume volume)
        {
            mTransform = transform;
            mVolumes = new BoundingVolume[1];
            mVolumes[0] = volume;
        }

        public OrientedVolume(Transform transform, BoundingVolume[] volumes)
        {
            mTransform = transform;
            mVolumes = volumes;
        }

        /// <summary>
        /// From a object to world matrix and volume.
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="volume"></param>
        public OrientedVolume(Matrix4x4 matrix, BoundingVolume volume)
        {
            mMatrix = matrix;
            mVolumes = new BoundingVolume[1];
            mVolumes[0] = volume;
        }

        public OrientedVolume(Matrix4x4 matrix, BoundingVolume[] volumes)
        {
            mMatrix = matrix;
            mVolumes = volumes;
        }

        /// <summary>
        /// From a position, rotation, scale and volume.
        /// </summary>
        /// <param name="position"></param>
        /// <param name="rotation"></param>
        /// <param name="scale"></param>
        /// <param name="volume"></param>
        public OrientedVolume(Vector3 position, Quaternion rotation, Vector3 scale, BoundingVolume volume)
        {
            mMatrix = Matrix4x4.TRS(position, rotation, scale);
            mVolumes = new BoundingVolume[1];
            mVolumes[0] = volume;
        }

        /// <summary>
        /// Leaves the volumes array null, so set must be called before intersectsRay, contains,
        /// createDebugMesh or the getters, which read it without a null check.
        /// </summary>
        public OrientedVolume()
        {
        }

        public void set(Matrix4x4 matrix, BoundingVolume volume)
        {
            mMatrix = matrix;
            // Reuses the array when it already has exactly one slot, avoiding a new allocation on
            // repeated calls. A multi-volume array is replaced by a single-slot one.
            if (mVolumes == null || mVolumes.Length != 1)
            {
                mVolumes = new BoundingVolume[1];
            }
            mVolumes[0] = volume;
        }

        public bool intersectsRay(Ray ray)
        {
            float closestDistance;
            return intersectsRay(ray, out closestDistance);
        }

        public bool intersectsRay(Ray ray, out float distance)
        {
            Ray volumeSpaceRay = inverseTransformRay(ray);
            // float.MaxValue marks "no hit yet". A volume wins only with a strictly smaller
            // distance, so when distances are equal the earlier volume is kept.
            float closestDistance = float.MaxValue;
            int total = mVolumes.Length;
            for (int volIndex = 0; volIndex < total; volIndex++)
            {
                float dist;
                if (mVolumes[volIndex].intersectsRay(volumeSpaceRay, out dist) && dist < closestDistance )
                {
                    closestDistance = dist;
                }
            }

            if (closestDistance != float.MaxValue)
            {
                distance = closestDistance;
                return true;
            }
            distance = 0.0f;
            return false;
        }

        public bool contains(Vector3 position)
        {
            // Volumes are tried in order, and the first that contains the point ends the search.
            Vector3 volumePos = inverseTransformPosition(position);
            int total = mVolumes.Length;
            for (int volIndex = 0; volIndex < total; volIndex++)
            {
                if (mVolumes[volIndex].contains(volumePos))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Creates a debug mesh that can be rendered to visualise the shape of the volumes.
        /// 
        /// Includes both the orientation and object size... which would have to be removed if using it as
        /// a picking object to select the deployable friendlyObject.
        /// </summary>
        /// <returns></returns>
        public GameObject createDebugMesh()
        {
            GameObject gameObject = new GameObject();
            gameObject.name = "OrientatedPrimitive";

            if (mTransform != null)
            {
                gameObject.transform.position = mTransform.position;
                gameObject.transform.rotation = mTransform.rotation;
                gameObject.transform.localScale = mTransform.lossyScale;
            }

            if ( mMatrix != null )
            {
                // Column 3 holds the translation of the matrix.
                gameObject.transform.position = mMatrix.Value.GetColumn(3);
                gameObject.transform.rotation = mMatrix.Value.rotation;
                gameObject.transform.localScale = mMatrix.Value.lossyScale;
            }

            int total = mVolumes.Length;
            for (int volIndex = 0; volIndex < total; volIndex++)
            {
                GameObject primGO = mVolumes[volIndex].createDebugMesh();
                // worldPositionStays false keeps each volume mesh's local position and scale, so
                // it sits in volume space under the world-posed root.
                primGO.transform.SetParent(gameObject.transform, false);
            }
            return gameObject;
        }

        public Vector3 getCenter()
        {
            // Takes the center of the first volume and maps it to world space, using the Transform
            // in preference to the matrix as the queries do.
            Vector3 center = mVolumes[0].getCenter();
            if (mTransform != null)
            {
                center = mTransform.TransformPoint(center);
            }
            else if (mMatrix != null)
            {
                center = mMatrix.Value.MultiplyPoint(center);
            }
            return center;
        }

        public Vector3 getSize()
        {
            // Size stays in volume space. getScale gives the factor needed to express it in world
            // units.
            return mVolumes[0].getSize();
        }

        public Vector3 getScale()
        {
            if (mTransform != null)
            {
                return mTransform.lossyScale;
            }

            if (mMatrix != null)
            {
                return mMatrix.Value.lossyScale;
            }

            return Constants.Vector3One;
        }

        public void setTransform(Transform transform)
        {
            mTransform = transform;
        }

        public void setMatrix(Matrix4x4 matrix)
        {
            mMatrix = matrix;
        }

        private Ray inverseTransformRay(Ray ray)
        {
            // Unity's Ray constructor normalises the direction, so volumes get a unit local
            // direction and return distances in volume-space units rather than world units. For
            // example, with uniform scale 2, a world hit 10 away is reported as 5.
            if (mTransform != null)
            {
                return new Ray(
                    mTransform.InverseTransformPoint(ray.origin),
                    mTransform.InverseTransformVector(ray.direction));
            }

            if (mMatrix != null)
            {
                return new Ray(
                    mMatrix.Value.inverse.MultiplyPoint(ray.origin),
                    mMatrix.Value.inverse.MultiplyVector(ray.direction));
            }

            return ray;
        }

        private Vector3 inverseTransformPosition(Vector3 position)
        {
            if (mTransform != null)
            {
                return mTransform.InverseTransformPoint(position);
            }

            if (mMatrix != null)
            {
                return mMatrix.Value.inverse.MultiplyPoint(position);
            }
            return position;
        }
    }
}
