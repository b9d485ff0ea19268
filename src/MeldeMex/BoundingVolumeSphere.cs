/*
 * Implements the bounding-volume operations for a sphere given by center and radius, in the space
 * of whatever ray or point is passed in. Ray hits use the standard quadratic, and containment
 * compares squared distances. The size setters and getters treat the sphere as a cube whose side
 * equals its diameter.
 */
using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// Sphere class which can contain any oriented sphere.
    /// </summary>
    public class BoundingVolumeSphere : BoundingVolume
    {
        private Vector3 mPosition;
        private float mRadius;


        public BoundingVolumeSphere(Vector3 position, float radius)
        {
            mPosition = position;
            mRadius = radius;

        }

        public override BoundingVolume clone()
        {
            return new BoundingVolumeSphere(mPosition, mRadius);
        }

        public override bool intersectsRay(Ray ray, out float distance)
        {
            Vector3 mXmC = ray.origin - mPosition;
            Vector3 dir = ray.direction;
            float a = Vector3.Dot(dir, dir);
            float b = Vector3.Dot(mXmC, dir);
            float c = Vector3.Dot(mXmC, mXmC);
            // a = |d|^2, b = o·d and c = |o|^2. For example, origin (0,0,-5), direction (0,0,1)
            // and a unit sphere at the origin give disc = 25 - 24 = 1.
            float disc = b * b - a * (c - mRadius * mRadius);
            // The second test requires the far root (sqrt(disc) - b)/a to be non-negative, so
            // spheres entirely behind the origin miss. t is the near root, 4 in the example above,
            // and it is scaled by |dir| to give a length.
            if (disc >= 0 && Mathf.Sqrt(disc) - b >= 0)
            {
                float t = -(b + Mathf.Sqrt(disc)) / a;
                distance = t * dir.magnitude;
                return true;
            }
            distance = 0;
            return false;
        }

        public override bool contains(Vector3 position)
        {
            return (mPosition - position).sqrMagnitude < mRadius * mRadius;
        }

        public override GameObject createDebugMesh()
        {
            GameObject gameObject = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            gameObject.name = "BoundingSphere";
            gameObject.transform.localScale = new Vector3(mRadius, mRadius, mRadius) * 2.0f;
            gameObject.transform.localPosition = mPosition;
            gameObject.GetComponent<Renderer>().sharedMaterial = getDebugMeshMaterial();
            GameObject.Destroy(gameObject.GetComponent<Collider>());
            return gameObject;
        }

        public override void setPosition(Vector3 position)
        {
            mPosition = position;
        }

        public override void setSize(Vector3 size)
        {
            // Only size.x is used, as the diameter.
            mRadius = size.x * 0.5f;
        }

        public override Vector3 getPosition()
        {
            return mPosition;
        }

        public override Vector3 getCenter()
        {
            return mPosition;
        }

        public override Vector3 getSize()
        {
            return new Vector3(mRadius, mRadius, mRadius) * 2.0f;
        }
    }
}
