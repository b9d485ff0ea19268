/*
 * Previews and places a line of wall segments between two ground points snapped to Stride.
 * updatePosition stores the start and updateSecondaryPosition the end. Whenever the end cell
 * changes, or modify switches the shape, refresh rebuilds the segment positions along a stepped
 * path and redraws one flat, terrain-aligned marker per segment. place creates a buildable
 * structure at every position. It removes them all if they close off an area, and only otherwise
 * queues their build tasks.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
    public class PlacedWall : PlacedEntity
    {
        public PlacedWall( StructureType wallType )
        {
            mWallType = wallType;
        }

        public override void destroy()
        {
            GameObject.Destroy( mUi );
        }

        public override void updatePosition( Vector3 position )
        {
            mStartPosition = new Vector2( MathUtil.Quantize( position.x, Stride ), MathUtil.Quantize( position.z, Stride ) );
        }

        public override void updateSecondaryPosition( Vector3 position )
        {
            Vector2 endPosition = new Vector2( MathUtil.Quantize( position.x, Stride ), MathUtil.Quantize( position.z, Stride ) );
            if ( mEndPosition != endPosition )
            {
                mEndPosition = endPosition;
                refresh();
            }
        }

        private void refresh()
        {
            // Both corners must be set (non-zero) before any positions or markers are built.
            if ( mStartPosition != Vector2.zero && mEndPosition != Vector2.zero )
            {
                GameObject.Destroy( mUi );
                mUi = new GameObject();
                mUi.name = "WallUI";
                // Positions are rebuilt from scratch for the current shape.
                mPositions.Clear();
                if ( mWallShape == WallShape.LinearA )
                {
                    // LinearA walks from start to end and LinearB walks the reverse, which moves
                    // the bend of the stepped path to the other corner.
                    doShapeLinear( mStartPosition, mEndPosition );
                }
                else if ( mWallShape == WallShape.LinearB )
                {
                    doShapeLinear( mEndPosition, mStartPosition );
                }

                int positionCount = mPositions.Count;
                for ( int i = 0; i < positionCount; ++i )
                {
                    GameObject markerObject = GameObject.Instantiate( GlobalResources.getModel( GlobalModel.PlacementMarker ) );
                    // Markers are flattened to a tenth of their height so they read as footprints.
                    markerObject.transform.localScale = new Vector3( 1.0f, 0.1f, 1.0f );
                    markerObject.transform.parent = mUi.transform;
                    markerObject.transform.position = mPositions[i];

                    // Align to the terrain.
                    RaycastHit hit;
                    // Casts from 50 units above, 100 units down, against terrain only; on a miss
                    // the marker stays at the stored lifted position.
                    if ( Physics.Raycast( markerObject.transform.position + Constants.Vector3Up*50.0f, Constants.Vector3Down, out hit, 100.0f, TerrainConstants.TerrainLayerMask ) )
                    {
                        markerObject.transform.position = hit.point + 0.2f*Constants.Vector3Up;
                        markerObject.transform.up       = hit.normal;
                    }
                }
            }
        }

        /// <summary>
        /// Walks grid steps from start to end, each one Stride along whichever axis has more
        /// distance left, with ties going to y. From (0,0) to (6,2) it adds (0,0), (2,0), (4,0),
        /// (4,2), (6,2). From (6,2) to (0,0) it adds (6,2), (4,2), (2,2), (2,0), (0,0), so the
        /// corner lands elsewhere.
        /// </summary>
        private void doShapeLinear( Vector2 start, Vector2 end )
        {
            Vector2 delta = end - start;
            Vector2 current = start;
            addPosition( start );

            int loopCounter = 0;
            // Stops once both remaining offsets are within 0.1 of zero, which tolerates float
            // error on grid coordinates.
            while ( Mathf.Abs( delta.x ) > 0.1f || Mathf.Abs( delta.y ) > 0.1f )
            {
                float signX = Mathf.Sign( delta.x );
                float signY = Mathf.Sign( delta.y );
                if ( Mathf.Abs( delta.x ) > Mathf.Abs( delta.y ) )
                {
                    current.x += Stride*signX;
                }
                else
                {
                    current.y += Stride*signY;
                }

                addPosition( current );
                delta = end - current;

                ++loopCounter;
                // Caps the walk at 100 steps, so the loop ends even if the remaining offset never
                // settles under 0.1.
                if ( loopCounter > 100 )
                {
                    break;            
                }
            }
        }

        private void doShapeSemiCircle( Vector2 start, Vector2 end, float direction, float squashFactor )
        {
            Vector2 current = start;
            addPosition( start );

            Vector2 center  = ( start + end )*0.5f;
            Vector2 startCenter = ( start - center );
            Vector2 perpendicular = new Vector2( startCenter.y, -startCenter.x ).normalized;
                
            float radius = ( center - start ).magnitude;                        
            float delta = 0.1f/radius;
            float end2 = Mathf.PI;
            for ( float i = 0.0f; i < end2; i += delta )
            {
                Vector2 local = MathUtil.rotate( startCenter, i*direction );

                float distance = Vector2.Dot( local, perpendicular );
                Vector2 correctionVector = -perpendicular*distance*( 1.0f - squashFactor );

                Vector2 next = center + local + correctionVector;                
                next.x = MathUtil.Quantize( next.x, Stride );
                next.y = MathUtil.Quantize( next.y, Stride );
                if ( ( next - current ).sqrMagnitude > 0.1f )
                {
                    if ( Mathf.Abs( next.x - current.x ) > 0.1f && Mathf.Abs( next.y - current.y ) > 0.1f )
                    {
                        addPosition( new Vector2( next.x, current.y ) );
                    }                    
                    addPosition( next );
                    current = next;
                }
            }
        }

        /// <summary>
        /// Floors the point to the ground and drops it if the wall location check fails. Otherwise
        /// it lifts the point by 0.25 and skips exact duplicates. A rejected cell leaves a gap
        /// rather than stopping the rest of the wall.
        /// </summary>
        private void addPosition( Vector2 current )
        {
            Vector3 pos = GameUtil.floorPosition( new Vector3( current.x, 0, current.y ) );
            if ( EntityManager.CurrentInstance.isValidWallLocation( pos ) )
            {
                pos.y += 0.25f;
                if ( !mPositions.Contains( pos ) )
                {
                    mPositions.Add( pos );
                }
            }
        }

        public override bool isValid()
        {
            // True when at least one segment passed the location check.
            return mPositions.Count > 0;
        }

        public override bool place( ref string errorMessage )
        {
            EntityManager entityManager = EntityManager.CurrentInstance;
            RandomGenerator generator   = Singleton<RandomGenerator>.Instance;

            int positionCount  = mPositions.Count;
            int lastVariant    = -1;
            int variantCount   = mWallType.getVariantCount();
            // Region count before placement, compared afterwards to detect walls that split an
            // area.
            int areaColorCount = entityManager.calculateAreaColorCount();

            List<Buildable> placedWalls = new List<Buildable>( 16 );
            for ( int i = 0; i < positionCount; ++i )
            {
                int variant = generator.range( mWallType.getVariantCount() );
                // Variants are random, but a repeat of the previous one is bumped to the next
                // index. With 3 variants and a last variant of 2, a roll of 2 becomes 0.
                if ( variant == lastVariant )
                {
                    variant = ( lastVariant + 1 )%variantCount;
                }

                // Every segment is created with the wall type's costs and the chosen variant;
                // build tasks wait until validation.
                Buildable wall = entityManager.createBuildable( typeof(Structure), mWallType, mPositions[i], default( Quaternion ), variant, 0.0f, mWallType.getCosts(), WallModel.Count );
                placedWalls.Add( wall );
                
                lastVariant = variant;
            }

            // Validate.
            int newColorCount = entityManager.calculateAreaColorCount();
            // A higher count after placement means the new walls closed off a region. Every wall
            // just created is then destroyed, and the toast text is returned through errorMessage.
            if ( newColorCount > areaColorCount )
            {
                // We've isolated some areas! Remove walls.
                for ( int i = 0; i < placedWalls.Count; ++i )
                {
                    entityManager.destroyPhysicalEntity( placedWalls[i] );
                }

                errorMessage = MeldeMex.StringList.get( "toast_invalid_entity_location_isolated" );
                return false;
            }

            // Generate tasks.
            for ( int i = 0; i < placedWalls.Count; ++i )
            {
                // Tasks are generated only once the whole wall is kept, so a rejected wall leaves
                // none behind.
                placedWalls[i].generateBuildTask();
            }

            return true;
        }

        public override bool isDoublePosition()
        {
            return true;
        }

        public override bool isModifiable()
        {
            return true;
        }

        public override void modify( float direction )
        {
            if ( direction > 0.0f )
            {
                // Both directions cycle through the first two shape values by index and wrap
                // around; the +2 keeps the decrement non-negative before the modulo.
                mWallShape = (WallShape)( ( (int)mWallShape + 1 )%2 );
            }
            else
            {
                mWallShape = (WallShape)( ( (int)mWallShape - 1 + 2 )%2 );
            }

            // Redraws at once, so the preview shows the new bend without the pointer moving.
            refresh();
        }

        public Vector3 getPosition()
        {
            // Expects at least one segment, that is, isValid() true.
            return mPositions[0];
        }

        public override string getHint()
        {
            string minus = MeldeMex.Singleton<Settings>.Instance.getBinding( GameAction.PlacementModifierMinus ).getDescription();
            string plus  = MeldeMex.Singleton<Settings>.Instance.getBinding( GameAction.PlacementModifierPlus ).getDescription();
            // Fills the hint text with the current minus and plus key bindings and the highlight
            // colour.
            return MeldeMex.StringList.get( "wall_placement_text", minus, plus, GuiConstants.HighlightColor );
        }

        private WallShape mWallShape;
        private List<Vector3> mPositions = new List<Vector3>();
        private StructureType mWallType;
        /// <summary>
        /// Grid step in world units, used both for snapping and for each step of the walk.
        /// </summary>
        public float Stride = 2.0f;
        public const int MaxSize = 5;
        private Vector2 mStartPosition;
        private Vector2 mEndPosition;
        private GameObject mUi;
    }
}
