/*
 * Implements the bounding-volume operations for a box by delegating to Unity's axis-aligned Bounds
 * struct. Ray, point and size queries act in whatever space the caller supplies, so any
 * orientation must come from transforming the inputs beforehand.
 */
using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// Box class which can contain any oriented bounding box.
    /// </summary>
    public class BoundingBox : BoundingVolume
    {
        /// <summary>
        /// Holds both center and size. setPosition and setSize edit it in place, and clone copies
        /// it because Bounds is a value type.
        /// </summary>
        private Bounds mBounds;


        public BoundingBox(Vector3 position, Vector3 size)
        {
            mBounds = new Bounds(position, size);

        }

        public BoundingBox(Bounds bounds)
        {
            mBounds = bounds;
        }

        public override BoundingVolume clone()
        {
            return new BoundingBox(mBounds);
        }

        public override bool intersectsRay(Ray ray, out float distance)
        {
            return mBounds.IntersectRay(ray, out distance);
        }

        public override bool contains(Vector3 position)
        {
            return mBounds.Contains(position);
        }

        public override GameObject createDebugMesh()
        {
            GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
            gameObject.name = "BoundingBox";
            gameObject.transform.localPosition = mBounds.center;
            gameObject.transform.localScale = mBounds.size;
            gameObject.GetComponent<Renderer>().sharedMaterial = getDebugMeshMaterial();
            // Removes the primitive's collider so the debug shape does not take part in physics
            // queries.
            GameObject.Destroy(gameObject.GetComponent<Collider>());
            return gameObject;
        }

        public override void setPosition(Vector3 position)
        {
            mBounds.center = position;
        }

        public override void setSize(Vector3 size)
        {
            mBounds.size = size;
        }

        public override Vector3 getPosition()
        {
            return mBounds.center;
        }

        public override Vector3 getCenter()
        {
            return mBounds.center;
        }

        public override Vector3 getSize()
        {
            return mBounds.size;
        }
    }
}
