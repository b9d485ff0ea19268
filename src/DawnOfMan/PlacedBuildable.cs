/*
 * Previews and places a single-point buildable, either a structure or a transport. An empty root
 * object follows the cursor and carries a child model of the chosen variant, whose renderer
 * materials are copied so they can be tinted, plus arrow markers at its door anchors. Each time
 * the cursor reaches a different navigation node, updateBuildableValidity raycasts the root onto
 * the terrain and runs a mine, water or ordinary location check, which sets validity, tint and
 * door arrow models. modify rotates in fixed steps, place creates the entity and its build task,
 * and destroy removes the preview and shows again any deposit it hid.
 */
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DawnOfMan
{
    public class PlacedBuildable : PlacedEntity
    {
        /// <summary>
        /// A deposit object hidden while a mine preview sits on it. It is shown again before each
        /// recheck and on destroy.
        /// </summary>
        private GameObject mDeposit;
        /// <summary>
        /// One slot per door anchor. A slot is null where its anchor shares the previous anchor's
        /// arrow.
        /// </summary>
        private GameObject[] mDoorArrowModels;
        /// <summary>
        /// Per-renderer material copies of the current child model, tinted for validity and
        /// destroyed by this object.
        /// </summary>
        private Material[] mMaterials;
        /// <summary>
        /// The last snapped node position; when it changes, validity is checked again.
        /// </summary>
        private Vector3 mNodePosition;
        private int mVariant;
        private BuildableType mBuildableType;
        private GameObject mObject;
        /// <summary>
        /// Terrain hit point from the last successful raycast. Rotating a gate moves the root back
        /// here.
        /// </summary>
        private Vector3 mOriginalPosition;
        private GameObject mChildObject;
        private bool mValid;

        public PlacedBuildable(BuildableType buildableType)
        {
            mBuildableType = buildableType;

            // The root is an empty object, so the child model can keep its own offset while
            // position and rotation are set on the root.
            mObject = new GameObject();
            mObject.name = "Placement" + Util.lowerCaseToCamelCase(buildableType.getId());

            initVariant();
        }

        private void initVariant()
        {
            // Only StructureType has variants; other types always use model 0.
            mVariant = 0;
            if (mBuildableType is StructureType)
            {
                mVariant = Singleton<RandomGenerator>.Instance.range(0, ((StructureType)mBuildableType).getVariantCount());
            }

            setChildModel((GameObject)Object.Instantiate(mBuildableType.getModel(mVariant)));
        }

        public override void resetVariant()
        {
            initVariant();
            // setChildModel leaves the new materials untinted, and this recheck positions and
            // tints the new model.
            updateBuildableValidity();
        }

        private void setChildModel(GameObject childObject)
        {

            if (mChildObject != null)
            {
                // The previous child model is destroyed before the new one takes its place.
                Object.Destroy(mChildObject);
            }
            mChildObject = childObject;
            // With worldPositionStays set to false, the child keeps its local layout at the root's
            // origin. StructureType then applies its child offset.
            mChildObject.transform.SetParent(mObject.transform, false);
            mChildObject.name = "Child" + Util.lowerCaseToCamelCase(mBuildableType.getId());

            var structureType = mBuildableType as StructureType;
            if (structureType != null)
            {
                mChildObject.transform.localPosition = structureType.getChildOffset();
            }

            var renderers = mChildObject.GetComponentsInChildren<Renderer>();
            mMaterials = new Material[renderers.Length];
            for (int i = 0; i < renderers.Length; i++)
            {
                // In Unity, renderer.material returns a per-renderer copy, so tinting never
                // touches the shared asset. These copies are destroyed in destroy.
                mMaterials[i] = renderers[i].material;
            }

            var doorAnchorObjects = Util.getObjectsWithTextTag(mChildObject, "DoorAnchor");
            if (doorAnchorObjects != null)
            {
                mDoorArrowModels = new GameObject[doorAnchorObjects.Length];
                GameObject lastDoorArrowModel = null;
                for (int i = 0; i < doorAnchorObjects.Length; i++)
                {
                    // Consecutive anchors facing the same way share one arrow: the earlier arrow
                    // moves to the midpoint of the two anchors and this slot stays null. For
                    // example, matching anchors at x 0 and x 2 give one arrow at x 1.
                    if (lastDoorArrowModel != null && Vector3.Angle(doorAnchorObjects[i].transform.forward, lastDoorArrowModel.transform.forward) < Mathf.Epsilon)
                    {
                        var towards = (lastDoorArrowModel.transform.position + doorAnchorObjects[i].transform.position) * 0.5f;
                        lastDoorArrowModel.transform.position = towards;
                        mDoorArrowModels[i] = null;
                    }
                    else
                    {
                        var variantModel = (GameObject)Object.Instantiate(GlobalResources.getModel(GlobalModel.Arrow));
                        // Otherwise a new arrow is attached to this anchor, keeping its local
                        // transform.
                        variantModel.transform.SetParent(doorAnchorObjects[i].transform, false);
                        mDoorArrowModels[i] = variantModel;
                        lastDoorArrowModel = variantModel;
                    }
                }
            }
        }

        public override void updatePosition(Vector3 position)
        {
            NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
            // The cursor position snaps to the nearest navigation node, and the heavier validity
            // check runs only when that node changes.
            var nodePosition = navigationGraph.findNearestAnyNode(position).getPosition();
            if (mNodePosition != nodePosition)
            {
                mNodePosition = nodePosition;
                updateBuildableValidity();
            }
        }

        private void updateBuildableValidity()
        {
            var structureType = mBuildableType as StructureType;

            var buildablePosition = mNodePosition;
            if (structureType != null)
            {
                // An even cell width has no center cell, so the position shifts by 2 units
                // depending on facing. Facing +x adds 2 along the forward constant; facing -z adds
                // 2 along both the right and forward constants; facing -x adds 2 along right;
                // facing +z adds nothing.
                if (structureType.getCellSize().x % 2 == 0)
                {
                    var forward = mObject.transform.forward;
                    if (forward.x > 0.5f)
                    {
                        buildablePosition += Constants.Vector3Forward * 2f;
                    }
                    if (forward.z < -0.5f)
                    {
                        buildablePosition += Constants.Vector3Right * 2f;
                        buildablePosition += Constants.Vector3Forward * 2f;
                    }
                    if (forward.x < -0.5f)
                    {
                        buildablePosition += Constants.Vector3Right * 2f;
                    }
                }
                // The type's own placement offset, oriented to the current rotation, is added
                // last.
                buildablePosition += structureType.getOrientedPlacementOffset(mObject.transform.rotation);
            }

            RaycastHit hit;
            // Casts down from 100 units above, over 200 units, against the terrain layer only. If
            // nothing is hit, the position and validity keep their previous values.
            if (Physics.Raycast(buildablePosition + Constants.Vector3Up * 100, Constants.Vector3Down, out hit, 200f, TerrainConstants.TerrainLayerMask))
            {
                mOriginalPosition = hit.point;
                mObject.transform.position = mOriginalPosition;
                if (mBuildableType.hasAnyFlag(EntityFlags.Mine))
                {
                    // Mines tilt to the terrain normal; other buildables stay upright.
                    mObject.transform.up = hit.normal;
                }

                // Collects the indices of blocked doors from the water and ordinary checks; the
                // mine path does not fill it.
                var blockedIndices = new List<int>(4);
                if (mBuildableType.hasAnyFlag(EntityFlags.Mine))
                {
                    if (mDeposit != null)
                    {
                        // The previously hidden deposit is shown again before the check, because
                        // the check may choose a different deposit.
                        mDeposit.SetActive(true);
                        mDeposit = null;
                    }
                    // The mine check can change the variant and returns the deposit to hide
                    // through its ref parameters. On success the child model is rebuilt with that
                    // variant.
                    var valid = TransientSingleton<EntityManager>.CurrentInstance.isValidMineLocation((StructureType)getBuildableType(), mObject, ref mVariant, ref mDeposit);
                    setValid(valid);
                    if (valid)
                    {
                        setChildModel((GameObject)Object.Instantiate(mBuildableType.getModel(mVariant)));
                    }
                    if (mDeposit != null)
                    {
                        mDeposit.SetActive(false);
                    }
                }
                else if (mBuildableType.hasAnyFlag(EntityFlags.WaterPlacement))
                {
                    float angle = 0f;
                    // The water check returns a yaw angle. On success the root is turned to that
                    // angle and dropped to the water surface height.
                    var valid = TransientSingleton<EntityManager>.CurrentInstance.isValidWaterBuildableLocation((StructureType)getBuildableType(), mObject, blockedIndices, ref angle);
                    if (valid)
                    {
                        mObject.transform.rotation = Quaternion.Euler(0, angle, 0);

                        var pos = mObject.transform.position;
                        pos.y = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight();
                        mObject.transform.position = pos;
                    }
                    setValid(valid);
                }
                else
                {
                    var valid = TransientSingleton<EntityManager>.CurrentInstance.isValidBuildableLocation(getBuildableType(), mObject, blockedIndices);
                    // Only this path passes blocked door indices on, so only ordinary placements
                    // can mark individual doors as blocked.
                    setValid(valid, blockedIndices);
                }
                // Make sure everything is on the ground
                Buildable.snapPartsToFloor(mChildObject);
            }

            // Update each doorway arrow to be on top of the ground
            for (int i = 0; i < mDoorArrowModels.Length; i++)
            {
                // Each arrow takes its height from the terrain one unit ahead along its facing and
                // keeps its own x and z. On a raycast miss it stays where it is.
                var doorModel = mDoorArrowModels[i];
                if (doorModel != null)
                {
                    var anchorPos = doorModel.transform.position;
                    var awayFromAnchor = anchorPos + doorModel.transform.forward;
                    if (Physics.Raycast(awayFromAnchor + Constants.Vector3Up * 100, Constants.Vector3Down, out hit, 200f, TerrainConstants.TerrainLayerMask))
                    {
                        anchorPos.y = hit.point.y;
                        doorModel.transform.position = anchorPos;
                    }
                    doorModel.transform.position = anchorPos;
                }
            }
        }

        public BuildableType getBuildableType()
        {
            return mBuildableType;
        }

        public override void destroy()
        {
            if (mDeposit != null)
            {
                // A deposit hidden by a mine preview is made visible again.
                mDeposit.SetActive(true);
            }
            mDeposit = null;

            // Destroying the root also removes the child model parented under it. The material
            // copies have to be destroyed separately.
            Object.Destroy(mObject);
            for (int i = 0; i < mMaterials.Length; i++)
            {
                Object.Destroy(mMaterials[i]);
            }
            mObject = null;
            mBuildableType = null;
        }

        private void setValid(bool valid, List<int> blockedDoorIndices = null)
        {
            mValid = valid;
            Color tint = valid ? Constants.ColorWhite : Constants.ColorRed;
            for (int i = 0; i < mMaterials.Length; i++)
            {
                mMaterials[i].color = tint;
            }

            if (mDoorArrowModels != null)
            {
                for (int i = 0; i < mDoorArrowModels.Length; i++)
                {
                    if (mDoorArrowModels[i] != null)
                    {
                        // A door counts as blocked when its index is in the list; with no list,
                        // every door counts as clear.
                        var validDoor = blockedDoorIndices == null || !blockedDoorIndices.Contains(i);
                        // If this is not the last door, but the two doors don't match
                        //   or this is the last door and the previous door doesn't match, this door is invalid
                        if (i < mDoorArrowModels.Length - 1 && mDoorArrowModels[i + 1] == null && blockedDoorIndices != null && blockedDoorIndices.Contains(i + 1))
                        {
                            // For example, if anchors 2 and 3 share arrow 2 and index 3 is
                            // blocked, arrow 2 is shown as invalid.
                            validDoor = false;
                        }
                        var arrow = GlobalResources.getModel(validDoor ? GlobalModel.Arrow : GlobalModel.ArrowInvalid);
                        // The arrow is replaced only when its name differs from the chosen
                        // prefab's name, and the replacement keeps the same parent and world
                        // position.
                        if (arrow.name != mDoorArrowModels[i].name)
                        {
                            var pos = mDoorArrowModels[i].transform.position;
                            var parent = mDoorArrowModels[i].transform.parent;
                            Object.Destroy(mDoorArrowModels[i]);
                            var doorArrowModel = (GameObject)Object.Instantiate(arrow);
                            doorArrowModel.transform.SetParent(parent, false);
                            doorArrowModel.transform.position = pos;
                            mDoorArrowModels[i] = doorArrowModel;
                        }
                    }
                }
            }
        }

        public override bool isValid()
        {
            return mValid;
        }

        public Vector3 getPosition()
        {
            return mObject.transform.position;
        }

        public override void modify(float direction)
        {
            // Mines and water buildables get their orientation from their location checks, so
            // manual rotation does nothing for them.
            if (!mBuildableType.hasAnyFlag(EntityFlags.Mine | EntityFlags.WaterPlacement))
            {
                var currentRotation = mObject.transform.rotation.eulerAngles.y * Mathf.Deg2Rad;
                // Turns one step of the type's rotation angle in the sign of direction, wrapped
                // once into 0..2π. For example, at 0° with a 90° step and a negative direction,
                // -π/2 wraps to 3π/2, which is 270°.
                currentRotation += Mathf.Sign(direction) * Mathf.Deg2Rad * mBuildableType.getRotationAngle();
                if (currentRotation < 0)
                {
                    currentRotation += Mathf.PI * 2;
                }
                else if (currentRotation >= Mathf.PI * 2)
                {
                    currentRotation -= Mathf.PI * 2;
                }
                mObject.transform.rotation = Quaternion.Euler(0, currentRotation * Mathf.Rad2Deg, 0);

                if (mBuildableType.hasAnyFlag(EntityFlags.Gate))
                {
                    // Gates move back to the last terrain hit point and rebuild their child model
                    // before revalidation.
                    mObject.transform.position = mOriginalPosition;
                    setChildModel((GameObject)Object.Instantiate(mBuildableType.getModel(mVariant)));
                }
                Singleton<SfxPlayer>.Instance.play2D(AudioList<AudioListGameUi>.Instance.StructureModify);

                // Revalidation runs even though the node is unchanged, because rotation changes
                // the footprint shift and the oriented offset.
                updateBuildableValidity();
            }
        }

        public override bool place(ref string errorMessage)
        {
            // Structure types become Structure entities; every other type becomes a Transport.
            var typeofEntity = mBuildableType is StructureType ? typeof(Structure) : typeof(Transport);
            EntityManager entityManager = TransientSingleton<EntityManager>.CurrentInstance;
            // The area colour count is compared before and after creation, and a rise that leaves
            // more than one area undoes the placement. For example, 1 to 2 is rejected, while 2
            // staying at 2 is accepted.
            var colorCountBefore = entityManager.calculateAreaColorCount();
            Buildable entity = entityManager.createBuildable(typeofEntity, mBuildableType, getPosition(), getRotation(), getVariant(), 0f, mBuildableType.getCosts());
            var colorCountAfter = entityManager.calculateAreaColorCount();
            if (colorCountAfter > colorCountBefore && colorCountAfter > 1)
            {
                entityManager.destroyPhysicalEntity(entity);
                errorMessage = StringList.get("toast_invalid_entity_location_isolated");
                return false;
            }
            // The build task is generated only after the placement passes the area check.
            entity.generateBuildTask();

            return true;
        }

        public Quaternion getRotation()
        {
            return mObject.transform.rotation;
        }

        public int getVariant()
        {
            return mVariant;
        }

        public override bool isModifiable()
        {
            return true;
        }

        public override string getHint()
        {
            if (mBuildableType.hasAnyFlag(EntityFlags.Mine))
            {
                // Mine hints name the resource the structure produces instead of listing rotation
                // keys.
                return StringList.get("mine_placement_text", ((StructureType)mBuildableType).getProducedResource().getResourceType().getName(), GuiConstants.HighlightColor);
            }
            string button1 = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierMinus).getDescription();
            string button2 = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierPlus).getDescription();
            return StringList.get("structure_placement_text", button1, button2, GuiConstants.HighlightColor);
        }

        private Vector3 getGateDiagonalOffset()
        {
            // Each component is scaled by √2/2, giving a unit-length vector on the diagonal
            // between forward and right.
            return mObject.transform.forward * (MathUtil.Sqrt2 * 0.5f) + mObject.transform.right * (MathUtil.Sqrt2 * 0.5f);
        }
    }
}
