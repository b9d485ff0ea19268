/*
 * Owns the main camera object and the active camera mode. It builds the camera from a prefab with
 * quality-dependent effects and per-layer culling distances. It passes fixed and frame updates to
 * the current mode and swaps modes behind a screen fade. The saved state holds the transform, a
 * reference pose, and the height and pitch the modes read and write. Modes act on the camera
 * through its transform accessors, placeOnFloor and updateTerrainOcclusion. init must run before
 * any update, since it creates the first mode.
 */
using MeldeMex;
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

namespace DawnOfMan
{
    public class GameCamera : TransientSingleton<GameCamera>, SelfSerializable
    {
        private GameObject mCameraObject;
        private Camera mCameraComponent;
        
        /// <summary>
        /// These are the limits the interactive mode holds x and z within; their y is not used.
        /// </summary>
        private Vector3 mBoundsMin;
        private Vector3 mBoundsMax;

        private CameraMode mCameraMode;
        /// <summary>
        /// The mode waiting to replace the current one, non-null exactly while a transition is in
        /// progress.
        /// </summary>
        private CameraMode mNextCameraMode;
        /// <summary>
        /// mModeTimer counts seconds since a mode was requested but advances only once no switch is
        /// pending, driving the fade back in. mModeTransition drives the fade out from 0 to 1.
        /// </summary>
        private float mModeTimer = 0.0f;
        private float mModeTransition = 0.0f;

        private State mState = new State();

        private class State
        {
            public SerializableTransform Transform;
            public float CurrentHeight = CameraModeInteractive.DefaultHeight;
            public float CurrentPitch = 0.0f;
            /// <summary>
            /// The pose recorded by updateReferencePositionAndRotation, used to measure horizontal
            /// displacement and view-angle change.
            /// </summary>
            public Vector3 ReferencePosition;
            public Vector3 ReferenceRotation;
        }

        public GameCamera()
        {
            mCameraObject = ResourceUtil.instantiate<GameObject>("Main/Camera/PrefabMainCamera");
            mCameraObject.GetComponentInChildren<Antialiasing>().enabled = Singleton<Settings>.Instance.getAntiAliasing();
            mCameraObject.name = "GameCamera";
            mCameraComponent = mCameraObject.GetComponent<Camera>();

            mState.Transform = new SerializableTransform();
            mCameraComponent.useOcclusionCulling = true;
            mCameraComponent.allowHDR = false;
            mCameraComponent.GetComponent<BloomAndFlares>().enabled = ExtraQualitySettingsBehaviour.Instance.getCurrent().Bloom;
            // HDR ends up following the quality setting's Hdr value.
            mCameraComponent.allowHDR = ExtraQualitySettingsBehaviour.Instance.getCurrent().Hdr;

            setDefaultLayerDistances();
        }

        public void setDefaultLayerDistances()
        {
            // There is one entry per Unity layer, and entries left at 0 use the camera's far clip
            // plane, so only the listed layers are culled early. Markers use a fixed 150 not
            // scaled by quality, while at factor 0.5, for example, humans cull at 100.
            float[] distances = new float[32];
            float distanceFactor = ExtraQualitySettingsBehaviour.Instance.getCurrent().LayerDistanceFactor;
            distances[GameConstants.HumansLayerIndex] = 200.0f * distanceFactor;
            distances[GameConstants.AnimalsLayerIndex] = 250.0f * distanceFactor;
            distances[GameConstants.FlyingAnimalsLayerIndex] = 400.0f * distanceFactor;
            distances[GameConstants.StructuresLayerIndex] = 350.0f * distanceFactor;
            distances[GameConstants.StructurePropsLayerIndex] = 200.0f * distanceFactor;
            distances[GameConstants.MarkersLayerIndex] = 150.0f;
            distances[GameConstants.BillboardMarkersLayerIndex] = 150.0f;
            distances[TerrainConstants.SmallPropsLayerIndex] = 200.0f * distanceFactor;
            distances[TerrainConstants.MediumPropsLayerIndex] = 300.0f * distanceFactor;
            distances[TerrainConstants.LargePropsLayerIndex] = 400.0f * distanceFactor;
            mCameraComponent.layerCullDistances = distances;
        }

        public void setPrimalVisionLayerDistances()
        {
            float[] distances = new float[32];
            // Only animals and small props are limited here; every other layer reverts to the far
            // clip plane.
            distances[GameConstants.AnimalsLayerIndex] = 250.0f;
            distances[TerrainConstants.SmallPropsLayerIndex] = 250.0f;
            mCameraComponent.layerCullDistances = distances;
        }

        public void initState(Vector3 position)
        {
            // The reference pose and occlusion are set right after placing the camera, so later
            // displacement and angle checks start from this spot.
            mCameraObject.transform.position = position + getInitialTransform();
            updateReferencePositionAndRotation();
            updateTerrainOcclusion();
        }

        public void updateReferencePositionAndRotation()
        {
            mState.ReferencePosition = mCameraObject.transform.position;
            mState.ReferenceRotation = mCameraObject.transform.forward;
        }

        private Vector3 getInitialTransform()
        {
            Vector3 forward = mCameraObject.transform.forward;
            forward.y = 0.0f;
            // The flattened forward is not renormalized, so a view tilted 25 degrees down places
            // the camera about 18.1 units back rather than 20.
            return -forward * 20.0f;
        }

        public float getDisplacementFromReferencePosition()
        {
            // Measures distance on the horizontal plane only, so height changes do not count.
            return (MathUtil.flatten(getPosition()) - MathUtil.flatten(mState.ReferencePosition)).magnitude;
        }

        public float getAngleFromReferenceRotation()
        {
            return Vector3.Angle(mState.ReferenceRotation, mCameraObject.transform.forward);
        }

        public void init(Vector3 boundsMin, Vector3 boundsMax)
        {
            mBoundsMin = boundsMin;
            mBoundsMax = boundsMax;
            mCameraMode = new CameraModeInteractive(this);
            mCameraMode.init();
        }

        public void setInteractive()
        {
            setCameraMode(new CameraModeInteractive(this));
        }
        public void setCameraModeFocusEntity(PhysicalEntity entity)
        {
            setCameraMode(new CameraModeFocusEntity(this, entity));
        }
        public void setCameraModeMilestone(Milestone milestone)
        {
            setCameraMode(new CameraModeMilestone(this, milestone));
        }

        private void setCameraMode(CameraMode cameraMode)
        {
            // A request is ignored while a mode of the same type is already pending. A different
            // type replaces the pending one and restarts the fade.
            if ((mNextCameraMode == null) || (mNextCameraMode.GetType() != cameraMode.GetType()))
            {
                mNextCameraMode = cameraMode;
                mModeTransition = 0.0f;
                mModeTimer = 0.0f;
            }
        }

        public override void destroy()
        {
            base.destroy();
            UnityEngine.Object.Destroy(mCameraObject);
        }

        public void fixedUpdate(float timeStep)
        {
            mCameraMode.fixedUpdate(timeStep);
        }

        public void update(float timeStep)
        {
            // Capping the step at 0.1 seconds keeps a long frame from jumping the camera or
            // skipping most of a fade.
            timeStep = Mathf.Min(timeStep, 0.1f);

            mCameraMode.update(timeStep);

            updateCameraMode(timeStep);
        }

        private void updateCameraMode(float timeStep)
        {
            GuiManager guiManager = Singleton<GuiManager>.Instance;
            if (mNextCameraMode != null)
            {
                // On the fade out the overlay rises with elapsed time. When it reaches 1, the old
                // mode ends and the new one starts in the same frame at full fade. At 0.1-second
                // steps the swap happens on the tenth frame.
                mModeTransition += timeStep;
                if (mModeTransition >= 1.0f)
                {
                    mCameraMode.end();
                    mCameraMode = mNextCameraMode;
                    mCameraMode.init();
                    mNextCameraMode = null;
                    mModeTransition = 1.0f;
                }
                guiManager.setFade(mModeTransition);
            }
            else
            {
                // On the fade in after the swap the overlay falls from 1 to 0 over one second,
                // then stays at 0.
                mModeTimer += timeStep;
                if (mModeTimer <= 1.0f)
                {
                    guiManager.setFade(1.0f - mModeTimer);
                }
                else
                {
                    guiManager.setFade(0.0f);
                }
            }
        }

        public Vector3 getPosition()
        {
            return mCameraObject.transform.position;
        }

        public Vector3 getDirection()
        {
            return mCameraObject.transform.forward;
        }

        public Transform getTransform()
        {
            return mCameraObject.transform;
        }

        public Quaternion getRotation()
        {
            return mCameraObject.transform.rotation;
        }

        public void setPosition(Vector3 position)
        {
            mCameraObject.transform.position = position;
        }

        public void setRotation(Quaternion rotation)
        {
            mCameraObject.transform.rotation = rotation;
        }

        public Vector3 getFlatDirection()
        {
            Vector3 temp = mCameraObject.transform.forward;
            temp.y = 0.0f;
            return temp.normalized;
        }

        public void placeOnFloor()
        {
            RaycastHit hit;
            // The ray starts 100 units above the camera and is 200 units long, so it finds terrain
            // or water within 100 units above or below. With no hit the height is left unchanged.
            if (Physics.Raycast(mCameraObject.transform.position + Constants.Vector3Up * 100.0f, Constants.Vector3Down, out hit,
                200f, TerrainConstants.TerrainLayerMask | TerrainConstants.WaterPlaneLayerMask))
            {
                Vector3 temp = mCameraObject.transform.position;
                mCameraObject.transform.position = new Vector3(temp.x, hit.point.y + mState.CurrentHeight, temp.z);
            }
        }

        public void focus(PhysicalEntity physicalEntity)
        {
            // The default framing is 30 units away, keeping the current yaw.
            mCameraMode.focus(physicalEntity.getPosition(), 30.0f, getRotation().eulerAngles.y);
        }

        public void focus(Vector3 position, float distance, float rotation)
        {
            mCameraMode.focus(position, distance, rotation);
        }

        public void focus(Vector3 position)
        {
            mCameraMode.focus(position, 30.0f, getRotation().eulerAngles.y);
        }

        public void serialize(Serializer serializer, SerializerState serializerState)
        {
            // The live transform is copied into the state before writing and back onto the camera
            // after reading, so position and rotation persist along with height and pitch.
            mState.Transform.copyFrom(mCameraObject.transform);
            serializer.serialize(mState, serializerState);
        }

        public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
        {
            deserializer.deserialize(mState, deserializerState);
            mState.Transform.copyTo(mCameraObject.transform);
        }

        public void updateTerrainOcclusion()
        {
            TerrainManager terrainManager = TransientSingleton<TerrainManager>.CurrentInstance;
            terrainManager.updateTerrainOclussion(mCameraObject.transform.position, mCameraObject.transform.forward);
        }

        public float getCurrentHeight()
        {
            return mState.CurrentHeight;
        }

        public void setCurrentHeight(float currentHeight)
        {
            mState.CurrentHeight = currentHeight;
        }

        public float getCurrentPitch()
        {
            return mState.CurrentPitch;
        }

        public void setCurrentPitch(float currentPitch)
        {
            mState.CurrentPitch = currentPitch;
        }

        public Vector3 getBoundsMin()
        {
            return mBoundsMin;
        }

        public Vector3 getBoundsMax()
        {
            return mBoundsMax;
        }

        public bool isInteractive()
        {
            return mCameraMode.isInteractive();
        }

        public bool areSpeedControlsAvailable()
        {
            // A real pause, which the milestone mode sets, turns speed controls off whatever the
            // mode reports.
            if (TransientSingleton<TimeManager>.CurrentInstance.isRealPaused())
            {
                return false;
            }
            return mCameraMode.areSpeedControlsAvailable();
        }

        public bool isHdr()
        {
            return mCameraComponent.allowHDR;
        }

        public Camera getCameraComponent()
        {
            return mCameraComponent;
        }

        public GameObject getCameraObject()
        {
            return mCameraObject;
        }

        public bool isTransitioning()
        {
            return mNextCameraMode != null;
        }
    }
}
