/*
 * An orbit camera that follows a single entity. init clears the selection, hides the UI and starts
 * 10 units along x looking at the entity, and end shows the UI again. update turns zoom, rotation
 * and tilt input into distance and angles, and returns to interactive mode on Escape or once the
 * entity becomes inactive. updateCamera rebuilds the position from those angles and keeps it at
 * least 1 unit above the terrain.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class CameraModeFocusEntity : CameraMode
    {
        private PhysicalEntity mEntity;
        private float mHorizontalRotation;
        private float mVerticalRotation = -15.0f;
        private float mDistance = 15.0f;
        private float mZoomAxis;
        private const float MaxDistance = 40.0f;
        private const float FloorHeight = 1.0f;

        public CameraModeFocusEntity(GameCamera camera, PhysicalEntity entity)
            : base(camera)
        {
            mEntity = entity;
        }

        public override void init()
        {
            TransientSingleton<Selection>.CurrentInstance.clear(false);
            TransientSingleton<GameGuiManager>.CurrentInstance.setUiVisible(false);
            Transform transform = mCamera.getTransform();
            transform.position = mEntity.getPosition() + new Vector3(10.0f, 0.0f, 0.0f);
            transform.forward = (mEntity.getPosition() - transform.position).normalized;
            if (mEntity.isActive())
            {
                // The start distance scales with the entity; a half-size of 2 gives 9 units.
                mDistance = mEntity.getMaxHalfSize() * 2.0f + 5.0f;
            }
        }

        public override bool areSpeedControlsAvailable()
        {
            return true;
        }

        public override void end()
        {
            TransientSingleton<GameGuiManager>.CurrentInstance.setUiVisible(true);
        }

        public override void update(float timeStep)
        {
            if (mEntity.isActive())
            {
                // The camera is placed with last frame's angles, so this frame's input shows up on
                // the next update.
                updateCamera();
                // The zoom axis is read once, scaled by 10, and held until fixedUpdate clears it.
                if (mZoomAxis == 0.0f)
                {
                    mZoomAxis = Input.GetAxis("Zoom") * 10.0f;
                }
                // With a half-size of 2, the distance stays between 3 and 40.
                mDistance = Mathf.Clamp(mDistance - timeStep * mZoomAxis, mEntity.getMaxHalfSize() + 1.0f, MaxDistance);
                float rotateSpeed = 80.0f;
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    // Holding either Shift key halves rotation and tilt speed.
                    rotateSpeed *= 0.5f;
                }
                float rotationAxis = GameUtil.getInputAxis(GameAction.CameraRotateLeft, GameAction.CameraRotateRight);
                rotationAxis += GameUtil.getInputAxis(GameAction.CameraMoveLeft, GameAction.CameraMoveRight);
                if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
                {
                    rotationAxis += Input.GetAxis("MouseX");
                }
                mHorizontalRotation += rotationAxis * timeStep * rotateSpeed;
                float tiltAxis = GameUtil.getInputAxis(GameAction.CameraPitchUp, GameAction.CameraPitchDown);
                tiltAxis += GameUtil.getInputAxis(GameAction.CameraMoveForward, GameAction.CameraMoveBack);
                if (Input.GetMouseButton(0) || Input.GetMouseButton(1) || Input.GetMouseButton(2))
                {
                    tiltAxis += Input.GetAxis("MouseY") * 0.5f;
                }
                mVerticalRotation += tiltAxis * timeStep * rotateSpeed;
                // Pitch is kept between -80 and 10 degrees.
                mVerticalRotation = Mathf.Clamp(mVerticalRotation, -80.0f, 10.0f);
            }

            // Once the entity is inactive, the block above stops running and this check hands
            // control back to interactive mode.
            if (Input.GetKeyDown(KeyCode.Escape) || !mEntity.isActive())
            {
                mCamera.setInteractive();
            }
        }

        public override void fixedUpdate(float timeStep)
        {
            // Clearing here allows a fresh zoom read on the next update.
            mZoomAxis = 0.0f;
        }

        public void updateCamera()
        {
            Transform transform = mCamera.getTransform();

            Quaternion rotation = Quaternion.Euler(mVerticalRotation, mHorizontalRotation, 0.0f);
            // The view direction is the reversed rotated forward, so the camera sits out along
            // that forward vector and looks back at the entity.
            transform.forward = -(rotation * Constants.Vector3Forward);
            // The aim point is 75% of the entity's height above its position; a height of 2 gives
            // 1.5. The camera then backs off mDistance from that point.
            transform.position = mEntity.getPosition() + mEntity.getHeight() * Constants.Vector3Up * 0.75f - transform.forward * mDistance;
            RaycastHit hit;
            // The vertical ray starts 200 units above the camera and runs 400 units down on the
            // terrain layer only, so it still finds ground when the camera is below the surface.
            if (Physics.Raycast(new Ray(transform.position + Constants.Vector3Up * 200.0f, Constants.Vector3Down), out hit, 400.0f, TerrainConstants.TerrainLayerMask))
            {
                Vector3 hitPos = hit.point;
                if (hitPos.y + FloorHeight > transform.position.y)
                {
                    // The hit point lies directly under the camera, so only the height changes, to
                    // 1 unit above the ground.
                    transform.position = hitPos + Constants.Vector3Up * FloorHeight;
                }
            }
        }
    }
}
