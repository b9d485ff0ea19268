/*
 * Previews and places a rectangular grid of plants between two ground points the player picks.
 * updatePosition snaps and stores the first corner. Each updateSecondaryPosition snaps the second
 * corner; when that corner moves to a new grid cell, it rebuilds the candidate spots and a fresh
 * set of terrain-aligned markers under one parent object. place then spawns a plant at every spot
 * that passed the location check, and destroy removes the preview parent.
 */
using UnityEngine;
using System.Collections.Generic;
using MeldeMex;
using DawnOfMan;

namespace DawnOfMan
{
    public class PlacedField : PlacedEntity
    {
        /// <summary>
        /// Keeps the plant prototype, whose SpacingMultiplier sets both the grid spacing and the
        /// marker size.
        /// </summary>
        public PlacedField( TreePrototypeParameters treeProotypeParameters )
        {
            mTreePrototypeParameters = treeProotypeParameters;
        }

        public override void destroy()
        {
            GameObject.Destroy( mUi );
        }

        public override void updatePosition( Vector3 position )
        {
            mStartPosition = roundPosition2D( position );
        }

        public override void updateSecondaryPosition( Vector3 position )
        {
            // Does nothing until a start corner exists, since an unset Vector2 field is zero.
            if ( mStartPosition != Vector2.zero )
            {
                Vector2 endPosition = roundPosition2D( position );
                // Rebuilding only when the snapped end cell changes keeps the markers from being
                // destroyed and recreated on every pointer move.
                if ( mEndPosition != endPosition )
                {                      
                    mEndPosition = endPosition;

                    GameObject.Destroy( mUi );
                    mUi = new GameObject();
                    mUi.name = "FieldUI";

                    // Spacing is four times the multiplier, the same stride roundPosition snaps
                    // to, so both corners sit on grid points.
                    float stride = mTreePrototypeParameters.CultivationParameters.SpacingMultiplier * 4;
                    mPositions.Clear();
                    // Spots per axis cover the span inclusively and are capped at MaxSize. With
                    // stride 4, start x 9 and end x 21: 12/4 is 3, ceil 3, plus 1 gives 4 spots at
                    // 9, 13, 17 and 21. A span of 40 would give 11, which is cut to 5.
                    int countX = Mathf.Min( Mathf.CeilToInt( Mathf.Abs( mEndPosition.x - mStartPosition.x ) / stride ) + 1, MaxSize );
                    int countY = Mathf.Min( Mathf.CeilToInt( Mathf.Abs( mEndPosition.y - mStartPosition.y ) / stride ) + 1, MaxSize );
                    // The signs let the grid grow toward the end corner in any quadrant;
                    // Mathf.Sign returns 1 for zero, so an unchanged axis still yields its single
                    // row.
                    float directionX = Mathf.Sign( mEndPosition.x - mStartPosition.x );
                    float directionY = Mathf.Sign( mEndPosition.y - mStartPosition.y );
                    for ( int x = 0; x < countX; ++x )
                    {
                        for ( int y = 0; y < countY; ++y )
                        {
                            Vector3 currentPosition = new Vector3( mStartPosition.x + stride * x * directionX, 0, mStartPosition.y + stride * y * directionY );
                            currentPosition = GameUtil.floorPosition( currentPosition );

                            // Validity is tested at the floored ground position before the small
                            // lift. Invalid spots are kept so they can show the invalid marker.
                            bool isValid = EntityManager.CurrentInstance.isValidPlantLocation( currentPosition, stride );
                            currentPosition.y += 0.25f;
                            mPositions.Add( new FieldPosition( currentPosition, isValid ) );
                        }
                    }

                    int positionCount = mPositions.Count;                    
                    for ( int i = 0; i < positionCount; ++i )
                    {
                        FieldPosition position1 = mPositions[i];
                        GlobalModel globalModel = position1.isValid() ? GlobalModel.PlacementMarker : GlobalModel.PlacementMarkerInvalid;
                        GameObject markerObject = GameObject.Instantiate( GlobalResources.getModel( globalModel ) );
                        markerObject.transform.parent = mUi.transform;
                        markerObject.transform.position = position1.getPosition();

                        // Align to the terrain.
                        RaycastHit hit;
                        // Casts from 50 units above, 100 units down, against terrain only; on a
                        // miss the marker keeps its unaligned grid height and default scale.
                        if ( Physics.Raycast( markerObject.transform.position + Constants.Vector3Up*50.0f, Constants.Vector3Down, out hit, 100.0f, TerrainConstants.TerrainLayerMask ) )
                        {
                            markerObject.transform.position = hit.point + 0.2f*Constants.Vector3Up;
                            markerObject.transform.up       = hit.normal;

                            // Marker width follows spacing: a multiplier of 1.5 gives scale 3 on x
                            // and z.
                            float scale = 2.0f*mTreePrototypeParameters.CultivationParameters.SpacingMultiplier;
                            markerObject.transform.localScale = new Vector3( scale, 1.0f, scale );
                        }
                    }
                }
            }
        }

        private float roundPosition( float position )
        {
            float stride = mTreePrototypeParameters.CultivationParameters.SpacingMultiplier * 4;
            // Snaps down to the stride grid and adds 1. With stride 4, 9.7 becomes floor(2.425)*4
            // + 1 = 9, and -0.5 becomes -4 + 1 = -3.
            return Mathf.Floor( position/stride )*stride + 1;
        }

        private Vector2 roundPosition2D( Vector3 position )
        {
            return new Vector2( roundPosition( position.x ), roundPosition( position.z ) );
        }

        public override bool isValid()
        {
            // Any spot counts, even if none passed the location check; in that case place creates
            // nothing.
            return mPositions.Count > 0;
        }

        public override bool place( ref string errorMessage )
        {
            string typeName = PlantType.getPlantEntityTypeName( mTreePrototypeParameters );
            PlantType plantType = EntityTypeManager.CurrentInstance.findById<PlantType>( typeName );
            if ( plantType == null )
            {
                // A prototype with no registered plant type aborts placement with an exception
                // rather than a false result.
                throw new System.Exception( "Could not find plant entity type: " + typeName );
            }

            EntityManager entityManager = EntityManager.CurrentInstance;
            int positionCount = mPositions.Count;
            for ( int i = 0; i < positionCount; ++i )
            {
                FieldPosition position = mPositions[i];
                // Spots that failed the location check during preview are skipped.
                if ( position.isValid() )
                {
                    entityManager.createEntity<Plant>( plantType, new EntityParameters( position.getPosition(), default( Quaternion ), Age.Count, Gender.Count, null ) );
                }
            }

            return true;
        }

        public Vector3 getPosition()
        {
            // Requires at least one spot, that is, isValid() true.
            return mPositions[0].getPosition();
        }
        
        public override bool isDoublePosition()
        {
            return true;
        }

        public override string getHint()
        {
            return MeldeMex.StringList.get( "field_placement_text" );
        }
        
        public override SfxDefinition2D getPlaceSound()
        {
            return AudioList<AudioListGameUi>.Instance.FieldPlaced;
        }

        private List<FieldPosition> mPositions = new List<FieldPosition>();
        /// <summary>
        /// Upper bound on spots per axis, so a field holds at most 25 plants.
        /// </summary>
        public const int MaxSize = 5;
        private TreePrototypeParameters mTreePrototypeParameters;
        private Vector2 mStartPosition;
        private Vector2 mEndPosition;
        private GameObject mUi;
    }
}
