using UnityEngine;

namespace DigitalRuby.ThunderAndLightning
{
    /// <summary>
    /// Creates a field (volume) of lightning between random points inside the bounds.
    /// </summary>
    public class LightningFieldScript : LightningBoltPrefabScriptBase
    {
        [Tooltip("The bounds to put the field in.")]
        public Bounds FieldBounds;

        [Tooltip("Optional light for the lightning field to emit")]
        public Light Light;

        /// <summary>
        /// Each axis is drawn on its own, so points spread evenly through the box. An axis of zero
        /// size always yields its min value.
        /// </summary>
        private Vector3 RandomPointInBounds()
        {
            float x = Random.Range(FieldBounds.min.x, FieldBounds.max.x);
            float y = Random.Range(FieldBounds.min.y, FieldBounds.max.y);
            float z = Random.Range(FieldBounds.min.z, FieldBounds.max.z);
            return new Vector3(x, y, z);
        }

        protected override void Start()
        {
            base.Start();
            if (Light != null)
            {
                // The light stays off from start-up until the first bolt is created, so the field
                // is dark until then.
                Light.enabled = false;
            }
        }

        protected override void Update()
        {
            base.Update();

            // update the light is set to flicker
            if (Light != null)
            {
                // The light is placed at the bounds centre every frame, so it follows any change
                // to FieldBounds.
                Light.transform.position = FieldBounds.center;
                // A new intensity each frame, between 2.8 and 3.2 (3 ± 0.2), gives the flicker.
                Light.intensity = Random.Range(2.8f, 3.2f);
            }
        }

        public override void CreateLightningBolt(LightningBoltParameters parameters)
        {
            parameters.Start = RandomPointInBounds();
            // Start and End are drawn independently, so a bolt can run in any direction inside the
            // box.
            parameters.End = RandomPointInBounds();
            
            // only turn on the light when we are actually creating a bolt
            if (Light != null)
            {
                Light.enabled = true;
            }

            // Endpoints are assigned before the base call, which receives this same parameters
            // object.
            base.CreateLightningBolt(parameters);
        }
    }
}
