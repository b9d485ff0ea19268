/*
 * Previews and places a circular work area of one type. The marker follows the pointer by snapping
 * to the nearest navigation node, dropping onto the terrain, facing away from the camera and
 * re-checking the location. A perimeter object is rebuilt from the current radius and validity
 * whenever either one changes. modify grows or shrinks the radius within the type's limits, and
 * place hands the position, radius and task limit to the task manager.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class PlacedWorkArea : PlacedEntity
    {
        public PlacedWorkArea( int workAreaTypeIndex )
        {
            // Uses the type's default radius and a limit of one task.
            privateInit( workAreaTypeIndex, TaskManager.CurrentInstance.getWorkAreaType( workAreaTypeIndex ).getDefaultRadius(), 1 );
        }

        public PlacedWorkArea( int workAreaTypeIndex, float radius, int maxTasks )
        {
            privateInit( workAreaTypeIndex, radius, maxTasks );
        }

        private void privateInit( int workAreaTypeIndex, float radius, int maxTasks )
        {
            mWorkAreaTypeIndex = workAreaTypeIndex;
            mRadius = radius;
            mMaxTasks = maxTasks;

            // The marker must exist before updatePerimeter runs, because that method copies the
            // marker's position and name.
            mObject = WorkArea.createMarker( workAreaTypeIndex );
            updatePerimeter();
        }

        public override void updatePosition( Vector3 position )
        {
            NavigationGraph navigationGraph = EntityManager.CurrentInstance.getNavigationGraph();
            NavigationNode node = navigationGraph.findNearestAnyNode( position );
            // Work is redone only when the nearest node changes, so small pointer moves within one
            // node cost nothing.
            if ( node != mPreviousNode )
            {
                // First place the thing on the nearest node, determining the height.
                Vector3 nodePosition = node.getPosition();

                RaycastHit hit;
                // Casts from 100 units above the node, 200 units down, against terrain. On a miss
                // the marker, validity and perimeter keep their previous state, but the node is
                // still recorded.
                if ( Physics.Raycast( nodePosition + Constants.Vector3Up*100.0f, Constants.Vector3Down, out hit, 200.0f, TerrainConstants.TerrainLayerMask ) )
                {
                    mObject.transform.position = hit.point;

                    // Then orientate the marker in direction the camera is facing.
                    GameCamera camera = GameCamera.CurrentInstance;
                    // Points the marker's forward axis opposite the camera's flat viewing
                    // direction.
                    mObject.transform.forward = -camera.getFlatDirection();

                    // Check validity.
                    WorkAreaType type = TaskManager.CurrentInstance.getWorkAreaType( mWorkAreaTypeIndex );
                    // mValid stays false from construction until the first successful raycast, so
                    // a fresh area is not placeable.
                    mValid = EntityManager.CurrentInstance.isValidWorkAreaLocation( type, mObject.transform.position, mRadius );

                    GameObject.Destroy( mPerimeterObject );
                    mPerimeterObject = new GameObject();
                    mPerimeterObject.name = mObject.name + "Perimeter";
                    mPerimeterObject.transform.position = mObject.transform.position;
                    updatePerimeter();
                }                    

                mPreviousNode = node;
            }
        }

        public override void modify( float modifer )
        {
            WorkAreaType type = TaskManager.CurrentInstance.getWorkAreaType( mWorkAreaTypeIndex );
            float minRadius = type.getMinRadius();
            float maxRadius = type.getMaxRadius();
            // Changes the radius only when there is room in the requested direction; each unit of
            // modifier moves it 5 units, clamped. With a range of 10 to 40, radius 38 and modifier
            // 1 give 40. A further +1 is then ignored and plays no sound.
            if ( ( mRadius > minRadius && modifer < 0.0f ) || ( mRadius < maxRadius && modifer > 0.0f ) )
            {
                mRadius = Mathf.Clamp( mRadius + modifer*5.0f, minRadius, maxRadius );
                updatePerimeter();
                Singleton<SfxPlayer>.Instance.play2D( AudioList<AudioListGameUi>.Instance.StructureModify, AudioFlags.None, 1.0f, 0.0f );
            }
        }
        
        private void updatePerimeter()
        {
            WorkAreaType type = TaskManager.CurrentInstance.getWorkAreaType( mWorkAreaTypeIndex );
            GameObject.Destroy( mPerimeterObject );
            mPerimeterObject = new GameObject();
            mPerimeterObject.name = mObject.name + "Perimeter";
            mPerimeterObject.transform.position = mObject.transform.position;
            // Passes the type, radius and validity, so the drawn perimeter reflects all three.
            WorkArea.updatePerimeter( type, mPerimeterObject, mRadius, mValid );
        }

        public override void destroy()
        {
            GameObject.Destroy( mObject );
            // References are cleared once their objects are destroyed.
            mObject = null;

            GameObject.Destroy( mPerimeterObject );
            mPerimeterObject = null;
        }

        public override bool place( ref string errorMessage )
        {
            WorkArea workArea = TaskManager.CurrentInstance.createWorkArea( mObject.transform.position, mRadius, mWorkAreaTypeIndex );
            // The created area hides its own perimeter and takes the task limit chosen here.
            workArea.setPerimeterVisible( false );
            workArea.setMaxTasks( mMaxTasks );
            return true;
        }

        public override bool isValid()
        {
            return mValid;
        }

        public Vector3 getPosition()
        {
            return mObject.transform.position;
        }

        public override bool isModifiable()
        {
            return true;
        }
        
        public override string getHint()
        {
            string minus = Singleton<Settings>.Instance.getBinding( GameAction.PlacementModifierMinus ).getDescription();
            string plus  = Singleton<Settings>.Instance.getBinding( GameAction.PlacementModifierPlus ).getDescription();
            return MeldeMex.StringList.get( "work_area_placement_text", minus, plus, GuiConstants.HighlightColor );
        }

        private int mMaxTasks = 1;
        private int mWorkAreaTypeIndex;
        private float mRadius;
        private GameObject mPerimeterObject;
        private GameObject mObject;
        private bool mValid;
        private NavigationNode mPreviousNode;
    }
}
