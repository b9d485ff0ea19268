/*
 * Models a half-ellipsoid standing on its base plane, made of points at or above the base, with
 * horizontal radius mRadius and vertical extent mHeight. Ray tests rescale the y axis so the shape
 * becomes a hemisphere of radius mRadius, solve the sphere quadratic, then reject hits below the
 * base plane. The setters reshape it from a box-like size vector, and the getters report that same
 * footprint.
 */
using UnityEngine;
namespace MeldeMex
{
    
    /// <summary>
    /// Hemi sphere class which can contain any oriented HemiSphere.
    /// </summary>
    public class BoundingHemiSphere : BoundingVolume
    {
        private Vector3 mPosition;
        private float mRadius;
        private float mHeight;

        public BoundingHemiSphere(Vector3 position, float radius)
        {
            mPosition = position;
            mRadius = radius;
            mHeight = radius;
  
        }

        public BoundingHemiSphere(Vector3 position, float baseRadius, float height)
        {
            mPosition = position;
            mRadius = baseRadius;
            mHeight = height;
        }

        public override BoundingVolume clone()
        {
            return new BoundingHemiSphere(mPosition, mRadius, mHeight);
        }

        public override bool intersectsRay(Ray ray, out float distance)
        {
            Vector3 mXmC = ray.origin - mPosition;
            Vector3 dir = ray.direction;

            // Last change to centre range conversion
            // in as early to avoid doing anything to the dir vector
            float centreRangeConversion = mRadius / mHeight;
            // Scaling y by radius/height turns the ellipsoid into a sphere of radius mRadius. For
            // example, radius 2 and height 4 give a factor of 0.5, so a point 4 above the base
            // maps to 2.
            mXmC.y *= centreRangeConversion;
            dir.y *= centreRangeConversion;

            float a = Vector3.Dot(mXmC, mXmC);
            float b = Vector3.Dot(mXmC, dir);
            float c = Vector3.Dot(dir, dir);
            // Discriminant of |o + t d|^2 = r^2 with a = |o|^2, b = o·d and c = |d|^2. A negative
            // value means the line misses the scaled sphere.
            float disc = b * b - c * (a - mRadius * mRadius);
            if (disc < 0)
            {
                distance = 0;
                return false;
            }

            disc = Mathf.Sqrt(disc);
            if ((-b + disc) / c < 0)
            {
                distance = 0;
                return false;
            }
            float t1 = (-b - disc) / c;
            float y1 = dir.y * t1 + mXmC.y;

            // A near hit on or above the base lies on the curved surface. y is divided back so
            // that the length is measured in unscaled volume space.
            if (y1 >= 0)
            {
                //world space - range conversion needs to be after calculating
                var projHit1 = dir * t1;
                projHit1.y /= centreRangeConversion;
                distance = projHit1.magnitude;
                return true;
            }

            float t2 = (-b + disc) / c;
            float y2 = dir.y * t2 + mXmC.y;

            // The near hit was below the base but the far hit is above it, so the ray passes
            // through the base plane. The distance is taken where the scaled y reaches zero,
            // falling back to the far root for a horizontal ray to avoid dividing by zero.
            if (y2 >= 0)
            {
                Vector3 projHit;
                if (Mathf.Abs(dir.y) <= float.Epsilon)
                {
                    projHit = dir * t2;
                }
                else
                {
                    float dist = -mXmC.y / dir.y;
                    projHit = dir * dist;
                    projHit.y /= centreRangeConversion;
                }
                distance = projHit.magnitude;
                return true;
            }

            distance = 0f;
            return false;
        }

        public override bool contains(Vector3 position)
        {
            // Equivalent to x²/r² + y²/h² + z²/r² < 1 after dividing both sides by r²h². For
            // example, with radius 2 and height 4, point (1,2,0) scales to (4,4,0), and 32 < 64,
            // so it is inside.
            Vector3 dir = Vector3.Scale(position - mPosition, new Vector3(mHeight, mRadius, mHeight));
            return dir.y >= 0 && dir.sqrMagnitude < mRadius * mRadius * mHeight * mHeight;
        }

        public override GameObject createDebugMesh()
        {
            GameObject gameObject = GameObject.Instantiate(Resources.Load<GameObject>("Main/Primitives/PrefabHemisphere"));
            gameObject.name = "BoundingHemiSphere";
            gameObject.transform.localScale = new Vector3(mRadius, mHeight, mRadius) * 2.0f;
            gameObject.transform.localPosition = mPosition;
            gameObject.GetComponent<Renderer>().sharedMaterial = getDebugMeshMaterial();
            GameObject.Destroy(gameObject.GetComponent<Collider>());
            return gameObject;
        }

        private Bounds getBounds()
        {
            var position = mPosition;
            position.y += mHeight * 0.5f;
            Bounds hemiBounds = new Bounds(position, new Vector3(mRadius * 2.0f, mHeight, mRadius * 2.0f));
            return hemiBounds;
        }

        public override void setPosition(Vector3 position)
        {
            mPosition = position;
        }

        public override void setSize(Vector3 size)
        {
            // Radius comes from the larger horizontal extent. For example, size (4,3,2) gives
            // radius 2 and height 3, and getSize then reports (4,3,4).
            mRadius = Mathf.Max(size.x, size.z) * 0.5f;
            mHeight = size.y;
        }

        public override Vector3 getCenter()
        {
            Vector3 center = mPosition;
            center.y += mHeight * 0.333f;
            return center;
        }

        public override Vector3 getSize()
        {
            return new Vector3(mRadius * 2.0f, mHeight, mRadius * 2.0f);
        }

        public override Vector3 getPosition()
        {
            return mPosition;
        }
    }

}
