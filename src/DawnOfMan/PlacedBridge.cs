/*
 * Previews and places a bridge drawn between two points over water. updatePosition stores the
 * first point and updateSecondaryPosition stores the second, which triggers refresh. refresh snaps
 * both points to navigation nodes, preferring active shallow-water ones, rebuilds a preview model
 * at water height between them and tints it white or red by validity. place then scales the bridge
 * type's costs by length and creates the bridge and its build task at the preview's transform.
 * This object owns its copied material and destroys it along with the preview.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class PlacedBridge : PlacedEntity
    {
        public float Stride = 2f;
        public const int MaxSize = 5;
        /// <summary>
        /// A bridge whose midpoint is closer than this to an existing bridge's center is rejected.
        /// </summary>
        private const float MinInterBridgeDistance = 10f;
        /// <summary>
        /// Measured horizontally: a shallow-water node this close to the midpoint invalidates the
        /// bridge.
        /// </summary>
        private const float MinShallowDistance = 2f;
        /// <summary>
        /// Height of the deck above the water. refresh also uses it as the 0.5 factor that turns
        /// the sum of the endpoints into their midpoint.
        /// </summary>
        private const float BridgeOffset = 0.5f;
        /// <summary>
        /// The endpoints must be strictly less than this far apart.
        /// </summary>
        private const float MaxLength = 30f;
        private float mLength;
        private Material mMaterial;
        private bool mValid;
        private StructureType mBridgeType;
        private Vector3 mStartPosition;
        private Vector3 mEndPosition;
        private GameObject mObject;

        public PlacedBridge(StructureType bridgeType)
        {
            mBridgeType = bridgeType;
            // The material is copied from the first model's renderer, so tinting the preview does
            // not change the shared asset.
            mMaterial = (Material) Object.Instantiate(bridgeType.getModel(0).GetComponentInChildren<Renderer>().sharedMaterial);
        }

        public override void destroy()
        {
            Object.Destroy(mObject);
            Object.Destroy(mMaterial);
        }

        public override void updatePosition(Vector3 position)
        {
            // Only stores the start point; nothing is rebuilt until a secondary position arrives.
            mStartPosition = position;
        }

        public override void updateSecondaryPosition(Vector3 position)
        {
            mEndPosition = position;
            refresh();
        }

        private void refresh()
        {
            // A point still equal to the zero vector counts as not yet set, so nothing is drawn
            // until both ends are given.
            if (mStartPosition != new Vector3() && mEndPosition != new Vector3())
            {
                // Every refresh drops the old preview and resets validity. If the node checks
                // below fail, no new preview is made and the bridge stays invalid.
                Object.Destroy(mObject);

                mValid = false;
                NavigationGraph navigationGraph = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph();
                NavigationNode startNode = navigationGraph.getNode(mStartPosition);
                NavigationNode endNode = navigationGraph.getNode(mEndPosition);
                // Both ends must land on navigation nodes, and on different ones, before any model
                // is built.
                if (startNode != null && endNode != null && startNode != endNode)
                {
                    startNode = findBestNode(startNode);
                    endNode = findBestNode(endNode);

                    Vector3 startPosition = startNode.getPosition();
                    Vector3 endPosition = endNode.getPosition();

                    // Both ends are set to water height plus 0.5, so the deck is flat whatever the
                    // nodes' own heights are.
                    startPosition.y = TransientSingleton<TerrainManager>.CurrentInstance.getWaterHeight() + BridgeOffset;
                    endPosition.y = startPosition.y;
                    var distance = Vector3.Distance(endPosition, startPosition);

                    // The model has width 1 and a length equal to the flat endpoint distance; it
                    // sits at the start point and faces the end.
                    mObject = mBridgeType.createBridgeModel(1f, distance, mMaterial);
                    mObject.name = "Placement" + mObject.name;
                    mObject.transform.position = startPosition;
                    mObject.transform.forward = (endPosition - startPosition).normalized;

                    // findBestNode can fall back to a node without the flag, so the shallow-water
                    // flag is checked again on both ends, along with a span under 30. For example,
                    // ends 12 apart on shallow nodes pass here and go on to the proximity checks.
                    mValid = startNode.hasAnyFlag(NodeFlags.ShallowWater) && endNode.hasAnyFlag(NodeFlags.ShallowWater) && Vector3.Distance(startPosition, endPosition) < MaxLength;
                    if (mValid)
                    {
                        //prevent the player from building too close to another bridge
                        var refPos = (startPosition + endPosition) * BridgeOffset;
                        if (isNearOtherBridge(refPos))
                        {
                            mValid = false;
                        }
                        //prevent the player from building too close to shallow water
                        if (isNearShallowWater(refPos))
                        {
                            mValid = false;
                        }
                    }

                    // mLength is recorded even for an invalid preview, and place uses it to scale
                    // costs.
                    mMaterial.color = mValid ? Constants.ColorWhite : Constants.ColorRed;
                    mLength = distance;
                }
            }
        }

        private bool isNearOtherBridge(Vector3 refPos)
        {
            // Only the single nearest bridge is checked, using the full 3D distance to its center.
            Structure nearestBridge = TransientSingleton<EntityManager>.CurrentInstance.findNearestBridge(refPos);
            if (nearestBridge != null && Vector3.Distance(nearestBridge.getCenter(), refPos) < MinInterBridgeDistance)
            {
                return true;
            }
            return false;
        }

        private bool isNearShallowWater(Vector3 refPos)
        {
            NavigationNode shallowWaterNode = TransientSingleton<EntityManager>.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(refPos, NodeFlags.ShallowWater);
            if (shallowWaterNode != null)
            {
                var diff = shallowWaterNode.getPosition() - refPos;
                // Unlike the bridge check, height is ignored here by zeroing y before measuring.
                diff.y = 0;
                return diff.magnitude < MinShallowDistance;
            }
            return false;
        }

        public override bool isValid()
        {
            return mValid;
        }

        public override bool place(ref string errorMessage)
        {
            // Costs are cloned, so scaling them leaves the bridge type's own cost list unchanged.
            var costs = mBridgeType.getCosts().clone();
            // The multiplier is round(length/3)+1. For example, length 14 gives round(4.67)=5, so
            // costs are multiplied by 6; any length under 1.5 still pays once.
            var sizeMultiplier = (Mathf.RoundToInt(mLength / 3f) + 1);
            for (int i = 0; i < costs.getEntryCount(); i++)
            {
                EntityAmount entry = costs.getEntry(i);
                entry.setAmount(entry.getAmount() * sizeMultiplier);
            }

            // Position, rotation and length come from the current preview, a build task is queued,
            // and success is always reported.
            Buildable bridge = TransientSingleton<EntityManager>.CurrentInstance.createBridge(mBridgeType, mObject.transform.position, mObject.transform.rotation, costs, mLength);
            TransientSingleton<TaskManager>.CurrentInstance.createEntityTask<TaskBuild>(bridge);
            return true;
        }

        public override bool isDoublePosition()
        {
            // Bridges need two positions, a start and an end.
            return true;
        }

        public override bool isModifiable()
        {
            return false;
        }

        public override string getHint()
        {
            string button1 = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierMinus).getDescription();
            string button2 = Singleton<Settings>.Instance.getBinding(GameAction.PlacementModifierPlus).getDescription();
            // The hint text is built from the descriptions of the minus and plus modifier bindings
            // and the highlight colour.
            var format = StringList.get("bridge_placement_text", button1, button2, GuiConstants.HighlightColor);
            return format;
        }

        private NavigationNode findBestNode(NavigationNode node)
        {
            // Returns the node itself if it is active shallow water, otherwise the first such link
            // in link order. If none qualifies, it returns the original node even though it fails
            // the test.
            if (isValidNode(node))
            {
                return node;
            }
            NavigationNode[] links = node.getLinks();
            for (int i = 0; i < links.Length; i++)
            {
                if (isValidNode(links[i]))
                {
                    return links[i];
                }
            }
            return node;
        }

        private bool isValidNode(NavigationNode node)
        {
            return node.isActive() && node.hasAnyFlag(NodeFlags.ShallowWater);
        }
    }
}
