/*
 * Base class for camera behaviours bound to one GameCamera. Subclasses implement init and end
 * around their active period plus per-frame and fixed-step updates. By default a mode is not
 * interactive, offers no speed controls and ignores focus requests.
 */
using UnityEngine;

namespace DawnOfMan
{
    public abstract class CameraMode
    {
        protected GameCamera mCamera;

        public CameraMode(GameCamera camera)
        {
            mCamera = camera;
        }

        public abstract void init();

        public abstract void end();

        public abstract void update(float timeStep);

        public abstract void fixedUpdate(float timeStep);

        public virtual bool isInteractive()
        {
            return false;
        }

        public virtual bool areSpeedControlsAvailable()
        {
            return false;
        }

        public virtual void focus(Vector3 position, float distance, float rotation)
        {
        }
    }
}
