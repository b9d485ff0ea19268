/*
 * Player-driven camera control. fixedUpdate turns keyboard, middle-mouse and screen-edge input
 * into damped, clamped velocities for pan, zoom, turn, orbit and pitch. update applies those
 * velocities to the GameCamera transform each frame, holds it inside the map bounds and re-seats
 * it above the terrain. Height and pitch live in GameCamera's state, so they carry across mode
 * switches and saves. A call to focus stores a target pose; while it is set, update ignores input
 * and glides the camera there. The scroll-wheel value is read in update and is consumed and
 * cleared by the next fixedUpdate.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class CameraModeInteractive : CameraMode
    {
        public const float DefaultHeight = 18.5f;

        /// <summary>
        /// These multipliers turn velocities into world units per second: a velocity of 1 pans 80
        /// units per second and changes height by 60 per second.
        /// </summary>
        private const float TranslationStep = 80.0f;
        private const float ZoomStep = 60.0f;
        /// <summary>
        /// This is the base downward tilt in degrees. The current pitch, kept within
        /// MinPitch..MaxPitch, is added to it, so the camera looks down at between 15 and 35
        /// degrees.
        /// </summary>
        private const float VerticalAngle = 25.0f;
        private const float MinPitch = -10.0f;
        private const float MaxPitch = 10.0f;

        /// <summary>
        /// These limit the camera's height above the terrain surface, applied when zooming.
        /// </summary>
        public const float MinHeight = 8.0f;
        public const float MaxHeight = 30.0f;

        /// <summary>
        /// A velocity at or below this size counts as zero, so the decaying tail of a movement
        /// stops moving the camera and stops triggering floor and occlusion updates.
        /// </summary>
        private const float MinDisplacement = 0.001f;

        /// <summary>
        /// Degrees per second at velocity 1; RotationStep is also the turn rate used while gliding
        /// to a focus target.
        /// </summary>
        private const float RotationStep = 120.0f;
        private const float PitchStep = 60.0f;

        /// <summary>
        /// Per-axis velocities are built in fixedUpdate and consumed in update. x pans sideways, z
        /// pans along the flattened view and y changes height. Each stays within ±1, or ±0.25 with
        /// Left Shift.
        /// </summary>
        private Vector3 mAcceleration = Constants.Vector3Zero;
        private float mRotationAcceleration = 0.0f;
        /// <summary>
        /// The orbit velocity is capped at 1.5 times the translation cap and is applied with
        /// reversed sign in update.
        /// </summary>
        private float mOrbitAcceleration = 0.0f;
        private float mPitchAcceleration = 0.0f;
        /// <summary>
        /// Holds the scroll value carried from update to the next fixedUpdate, which adds it to the
        /// zoom velocity and then clears it.
        /// </summary>
        private float mZoomAxis = 0.0f;
        private Quaternion mRotationTarget;
        /// <summary>
        /// This is where the camera is gliding to. The zero vector marks that no focus is in
        /// progress, and updateFocus resets it to zero on arrival.
        /// </summary>
        private Vector3 mFocusTarget = Constants.Vector3Zero;

        public CameraModeInteractive(GameCamera camera)
            : base(camera)
        {
        }

        public override bool isInteractive()
        {
            return true;
        }

        public override bool areSpeedControlsAvailable()
        {
            return true;
        }

        public override void init()
        {
            // Rebuilds the tilt from the stored pitch and puts the camera CurrentHeight above the
            // terrain, so entering this mode restores the height and tilt kept in GameCamera's
            // state.
            refreshVerticalRotation();
            mCamera.placeOnFloor();
        }

        public override void end()
        {
        }

        private void refreshVerticalRotation()
        {
            // Keeps the yaw and roll of the current rotation and replaces only the x (tilt) angle.
            Vector3 eulerAngles = mCamera.getTransform().rotation.eulerAngles;
            eulerAngles.x = getVerticalAngle();
            mCamera.getTransform().rotation = Quaternion.Euler(eulerAngles);
        }

        public override void fixedUpdate(float timeStep)
        {
            // Accelerations
            float rotationAcceleration = timeStep * 10.0f;
            // Input adds gain × axis each step, and the clamping below removes velocity × gain, so
            // a held key settles at a steady value. Example at timeStep 0.02: the gain is 0.12 and
            // each step gives v = (v + 0.12) × 0.88, which settles at 0.88 below the cap of 1.
            float translationAcceleration = timeStep * 6.0f;
            float pitchAcceleration = timeStep * 10.0f;
            float zoomAcceleration = timeStep * 10.0f;

            CameraRotationMode rotationMode = Settings.Instance.getCameraRotationMode();

            mAcceleration.x += GameUtil.getInputAxis(GameAction.CameraMoveLeft, GameAction.CameraMoveRight) * translationAcceleration;
            mAcceleration.z += GameUtil.getInputAxis(GameAction.CameraMoveBack, GameAction.CameraMoveForward) * translationAcceleration;
            // Zoom-in input gives a positive axis, which lowers y and so lowers the height in
            // update.
            mAcceleration.y -= mZoomAxis * zoomAcceleration;
            mAcceleration.y -= GameUtil.getInputAxis(GameAction.CameraZoomOut, GameAction.CameraZoomIn) * zoomAcceleration;

            float rotationAxis = GameUtil.getInputAxis(GameAction.CameraRotateLeft, GameAction.CameraRotateRight);
            // A middle-mouse drag adds horizontal mouse motion to the rotation axis. In Orbit mode
            // the motion is negated because update applies the orbit velocity with the opposite
            // sign.
            if (Input.GetMouseButton(2))
            {
                float mouseAxis = Input.GetAxis("MouseX");
                if (rotationMode == CameraRotationMode.Orbit)
                {
                    mouseAxis = -mouseAxis;
                }

                rotationAxis += mouseAxis;
            }
            // The rotation-mode setting sends the same input either to turning in place or to
            // orbiting a point ahead. The velocity that gets no input just decays in the clamping
            // step.
            if (rotationMode == CameraRotationMode.Turn)
            {
                mRotationAcceleration += rotationAxis * rotationAcceleration;
            }
            else
            {
                mOrbitAcceleration += rotationAxis * rotationAcceleration;
            }

            float pitchAxis = GameUtil.getInputAxis(GameAction.CameraPitchDown, GameAction.CameraPitchUp);
            mPitchAcceleration += pitchAxis * pitchAcceleration;

            // Paning using the mouse
            if (!Application.isEditor && !Input.GetMouseButton(2))
            {
                float panMargin = Screen.height * 0.01f; // 1% of the screen height
                Vector3 mousePosition = Input.mousePosition;
                // Edge panning applies only while the cursor is inside the window, and is skipped
                // in the editor and during a middle-button drag. At 1080 pixels high the margin is
                // 10.8 pixels. Touching the left or bottom edge pushes x or z negative.
                if ((mousePosition.x >= 0.0f) && (mousePosition.y >= 0.0f) &&
                    (mousePosition.y <= Screen.height) && (mousePosition.x <= Screen.width))
                {
                    if (mousePosition.x < panMargin)
                    {
                        mAcceleration.x -= translationAcceleration;
                    }
                    else if (mousePosition.x > Screen.width - panMargin)
                    {
                        mAcceleration.x += translationAcceleration;
                    }
                    if (mousePosition.y < panMargin)
                    {
                        mAcceleration.z -= translationAcceleration;
                    }
                    else if (mousePosition.y > Screen.height - panMargin)
                    {
                        mAcceleration.z += translationAcceleration;
                    }
                }
            }

            // Clamping
            float maxTranslationAcceleration = Input.GetKey(KeyCode.LeftShift) ? 0.25f : 1.0f;
            // Left Shift lowers every cap to a quarter. The orbit cap is 1.5 times the translation
            // cap: 1.5 normally, 0.375 with Shift.
            float maxZoomAcceleration = maxTranslationAcceleration * 1.5f;
            // Each velocity is damped, then clamped. It loses gain × itself every step, so it
            // decays toward zero once input stops: 0.88 at timeStep 0.02 falls to about 0.77 after
            // one idle step. The height velocity uses the translation cap.
            mAcceleration.x = Mathf.Clamp(mAcceleration.x - (mAcceleration.x * translationAcceleration), -maxTranslationAcceleration, maxTranslationAcceleration);
            mAcceleration.z = Mathf.Clamp(mAcceleration.z - (mAcceleration.z * translationAcceleration), -maxTranslationAcceleration, maxTranslationAcceleration);
            mAcceleration.y = Mathf.Clamp(mAcceleration.y - (mAcceleration.y * zoomAcceleration), -maxTranslationAcceleration, maxTranslationAcceleration);
            mRotationAcceleration = Mathf.Clamp(mRotationAcceleration - (mRotationAcceleration * rotationAcceleration), -maxTranslationAcceleration, maxTranslationAcceleration);
            mOrbitAcceleration = Mathf.Clamp(mOrbitAcceleration - (mOrbitAcceleration * rotationAcceleration), -maxZoomAcceleration, maxZoomAcceleration);
            mPitchAcceleration = Mathf.Clamp(mPitchAcceleration - (mPitchAcceleration * pitchAcceleration), -maxTranslationAcceleration, maxTranslationAcceleration);

            // Scroll input is consumed once per fixed step; update refills it from the Zoom axis
            // only while it is zero.
            mZoomAxis = 0.0f;
        }

        public override void update(float timeStep)
        {
            bool needsTerrainOcclusionUpdate = false;

            // Modal panel
            GuiManager guiManager = Singleton<GuiManager>.Instance;
            // While a modal panel is open the camera does not move, but fixedUpdate keeps building
            // and damping velocities.
            if (guiManager.anyModalPanels())
            {
                return;
            }

            // A pending focus overrides all input-driven motion until updateFocus reaches the
            // target.
            if (mFocusTarget != Constants.Vector3Zero)
            {
                updateFocus(timeStep);
                return;
            }

            // A nonzero scroll value is kept until fixedUpdate consumes it, so a zero reading in a
            // later frame does not erase a wheel movement made before the next fixed step.
            if (mZoomAxis == 0.0f)
            {
                mZoomAxis = Input.GetAxis("Zoom");
            }

            // forwardDisplacement carries the x velocity and is applied along transform.right
            // below. lateralDisplacement carries z and is applied along the flattened forward.
            float forwardDisplacement = mAcceleration.x;
            float lateralDisplacement = mAcceleration.z;

            float currentHeight = mCamera.getCurrentHeight();
            if (Mathf.Abs(mAcceleration.y) > MinDisplacement)
            {
                // Zoom changes the height and also pushes the camera along its view, converting
                // the height change into z velocity. Example at timeStep 0.016: the step is 0.96,
                // and height 18.5 with y velocity -0.5 becomes 18.02. That adds 0.48 / 0.96 = 0.5
                // to the z velocity, so zooming in also moves forward. At the 8 or 30 limit the
                // height stops and no push is added.
                float verticalDisplacement = Mathf.Clamp(ZoomStep * timeStep, 0.01f, 100.0f);
                float newHeight = Mathf.Clamp(currentHeight + (mAcceleration.y * verticalDisplacement), MinHeight, MaxHeight);
                lateralDisplacement += (currentHeight - newHeight) / verticalDisplacement;
                mCamera.setCurrentHeight(newHeight);
                refreshVerticalRotation();
                needsTerrainOcclusionUpdate = true;
            }

            Transform transform = mCamera.getTransform();
            if (Mathf.Abs(lateralDisplacement) > MinDisplacement)
            {
                // The flattened forward is not renormalized, so with the 25-degree tilt a z pan
                // covers about 0.906 of the speed an equal x pan gets.
                transform.position += new Vector3(transform.forward.x, 0.0f, transform.forward.z) * lateralDisplacement * timeStep * TranslationStep;
                needsTerrainOcclusionUpdate = true;
            }

            if (Mathf.Abs(forwardDisplacement) > MinDisplacement)
            {
                transform.position += new Vector3(transform.right.x, 0.0f, transform.right.z) * forwardDisplacement * timeStep * TranslationStep;
                needsTerrainOcclusionUpdate = true;
            }

            // Turning rotates about a vertical axis through the camera itself; velocity 1 gives
            // 120 degrees per second.
            if (Mathf.Abs(mRotationAcceleration) > 0.01f)
            {
                transform.RotateAround(transform.position, new Vector3(0.0f, 1.0f, 0.0f), mRotationAcceleration * timeStep * RotationStep);
                needsTerrainOcclusionUpdate = true;
            }
            if (Mathf.Abs(mOrbitAcceleration) > 0.01f)
            {
                // Orbiting pivots on a point ahead along the view at 1.5 × height, for example
                // 27.75 units at the default height 18.5, so that point stays in front while the
                // camera circles it.
                transform.RotateAround(transform.position + (transform.forward * mCamera.getCurrentHeight() * 1.5f),
                    new Vector3(0.0f, 1.0f, 0.0f), -mOrbitAcceleration * timeStep * RotationStep);
                needsTerrainOcclusionUpdate = true;
            }
            if (Mathf.Abs(mPitchAcceleration) > MinDisplacement)
            {
                // A positive pitch velocity lowers the pitch, and the result is clamped to ±10
                // degrees around the 25-degree base.
                float pitchDisplacement = -mPitchAcceleration * timeStep * PitchStep;
                float newPitch = Mathf.Clamp(mCamera.getCurrentPitch() + pitchDisplacement, MinPitch, MaxPitch);
                mCamera.setCurrentPitch(newPitch);
                refreshVerticalRotation();
                needsTerrainOcclusionUpdate = true;
            }

            // Bounds
            Vector3 boundsMin = mCamera.getBoundsMin();
            Vector3 boundsMax = mCamera.getBoundsMax();
            // Only x and z are held inside the map bounds; the height is left to placeOnFloor.
            transform.position = new Vector3(
                Mathf.Clamp(transform.position.x, boundsMin.x, boundsMax.x),
                transform.position.y,
                Mathf.Clamp(transform.position.z, boundsMin.z, boundsMax.z)
            );

            // Terrain occlusion
            if ((Mathf.Abs(lateralDisplacement) > MinDisplacement) ||
                (Mathf.Abs(forwardDisplacement) > MinDisplacement) ||
                (Mathf.Abs(mOrbitAcceleration) > 0.01f)
            )
            {
                // The camera is re-seated on the terrain after any pan, zoom push or orbit, but
                // not after turning or pitch alone. Holding Left Control keeps the current
                // altitude.
                if (!Input.GetKey(KeyCode.LeftControl))
                {
                    mCamera.placeOnFloor();
                }
            }

            // Occlusion is refreshed at most once per frame, after all moves and the bounds clamp.
            if (needsTerrainOcclusionUpdate)
            {
                mCamera.updateTerrainOcclusion();
            }
        }

        public override void focus(Vector3 position, float distance, float rotation)
        {
            // The target rotation uses the current tilt (base plus pitch), the requested yaw and
            // no roll.
            mRotationTarget = Quaternion.Euler(getVerticalAngle(), rotation, 0.0f);
            // The target sits distance units behind the point along the flattened target view.
            // Example: yaw 0 and distance 30 place it 30 units toward -z from the point.
            mFocusTarget = position - MathUtil.flatten(mRotationTarget * Constants.Vector3Forward).normalized * distance;
            // The camera's current altitude is the fallback if the ray cast down from 1000 units
            // above hits nothing. Otherwise the target sits CurrentHeight above the hit.
            mFocusTarget.y = mCamera.getPosition().y;
            RaycastHit hit;
            if (Physics.Raycast(new Ray(mFocusTarget + Constants.Vector3Up * 1000.0f, Constants.Vector3Down), out hit))
            {
                mFocusTarget.y = hit.point.y + mCamera.getCurrentHeight();
            }
        }

        private void updateFocus(float timeStep)
        {
            Vector3 displacement = mFocusTarget - mCamera.getPosition();
            float magnitude = displacement.magnitude;
            if (magnitude > 0.1f)
            {
                // Speed scales with the remaining distance from 5 to 1000 units per second and
                // reaches the maximum at 200 or more. At 100 units away it is 502.5. The step
                // never overshoots the remaining distance.
                float speed = Mathf.Lerp(5.0f, 1000.0f, Mathf.Clamp01(magnitude / 200.0f));
                mCamera.getTransform().position += displacement.normalized * Mathf.Min(speed * timeStep, magnitude);

                RaycastHit hit;
                if (Physics.Raycast(new Ray(mCamera.getPosition() + Constants.Vector3Up * 1000.0f, Constants.Vector3Down), out hit))
                {
                    Vector3 position = mCamera.getPosition();
                    float minY = hit.point.y + mCamera.getCurrentHeight();
                    // During the glide the altitude stays between CurrentHeight above the ground
                    // and a ceiling of 10% of the remaining distance above that, e.g. up to 10
                    // extra units when 100 units away.
                    float maxY = minY + magnitude * 0.1f;
                    if (position.y < minY)
                    {
                        position.y = minY;
                        mCamera.setPosition(position);
                    }
                    else if (position.y > maxY)
                    {
                        position.y = maxY;
                        mCamera.setPosition(position);
                    }
                }
            }

            // The rotation turns toward the target at 120 degrees per second alongside the move.
            float angleToTarget = Quaternion.Angle(mRotationTarget, mCamera.getRotation());
            if (angleToTarget > 0.1f)
            {
                mCamera.setRotation(Quaternion.RotateTowards(mCamera.getRotation(), mRotationTarget, timeStep * RotationStep));
            }

            // magnitude is the distance before this frame's step, so arrival is detected the frame
            // after the camera gets within 0.1. Position and rotation then snap exactly, and the
            // zero marker ends the focus.
            if ((magnitude < 0.1f) && (angleToTarget < 0.1f))
            {
                mCamera.setPosition(mFocusTarget);
                mCamera.setRotation(mRotationTarget);
                mFocusTarget = Constants.Vector3Zero;
            }

            mCamera.updateTerrainOcclusion();
        }

        private float getVerticalAngle()
        {
            // Returns the tilt in degrees: the 25-degree base plus the pitch, so a pitch within
            // ±10 gives 15 to 35.
            return VerticalAngle + mCamera.getCurrentPitch();
        }
    }
}
