using UnityEngine;

namespace MeldeMex
{
    /// <summary>
    /// An object which calculates intersect a local space boundary.
    /// </summary>
    public abstract class BoundingVolume
    {
        /// <summary>
        /// Shared by every volume's debug mesh and created on first use.
        /// </summary>
        private static Material mDebugMeshMaterial;

        protected BoundingVolume()
        {
        }

        public abstract BoundingVolume clone();

        /// <summary>
        /// Tests if a ray intersects this object.
        /// </summary>
        /// <param name="ray">World space ray to test against.</param>
        /// <returns>True if the ray intersects the volume.</returns>
        public bool intersects(Ray ray)
        {
            float distance = 0;
            return intersectsRay(ray, out distance);
        }

        /// <summary>
        /// Test if the hit volume intersects a ray.
        /// </summary>
        /// <param name="ray">World space ray to text against.</param>
        /// <param name="distance">The intersection distance calculated.</param>
        /// <returns>True if the ray intersects the volume.</returns>
        public abstract bool intersectsRay(Ray ray, out float distance);

        public abstract bool contains(Vector3 vector3);

        public abstract GameObject createDebugMesh();

        public abstract void setPosition(Vector3 position);
        public abstract void setSize(Vector3 position);
        public abstract Vector3 getPosition();
        public abstract Vector3 getCenter();
        public abstract Vector3 getSize();

        /// <summary>
        /// Semi-transparent blue so debug shapes don't hide the objects they cover.
        /// </summary>
        protected Material getDebugMeshMaterial()
        {
            if (mDebugMeshMaterial == null)
            {
                // Shader.Find returns null if the shader is not included in a build.
                mDebugMeshMaterial = new Material(Shader.Find("Legacy Shaders/Transparent/Diffuse"));
                mDebugMeshMaterial.color = new Color(0.2f, 0.2f, 1, 0.5f);
            }
            return mDebugMeshMaterial;
        }
    }
}
