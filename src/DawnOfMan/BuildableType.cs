/*
 * Base for placeable structure types. After the shared entity load, it gathers the model variants
 * found beside the definition file. It then reads build settings from the same file into a private
 * state: costs, build time, builder limits, exclusion values and rotation. Most getters either
 * read that state or forward to the variant at a given index, so load must run before any of them.
 * Wall pieces are requested through WallModel, with WallModel.Count asking for the plain model.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using MeldeMex;

namespace DawnOfMan
{
	public abstract class BuildableType : PhysicalEntityType
	{
		private BuildableVariantData[] mVariants;

		public abstract BuildableCategory getCategory();
		
		/// <summary>
		/// Allowed values for RotationAngle; load throws for any other value, so 45 passes while 30
		/// fails.
		/// </summary>
		static int[] ValidRotationAngles = new int[] { 0, 45, 90, 180 };

		/// <summary>
		/// These defaults hold when the definition file omits a field; Costs stays null unless the
		/// file sets it, so getCosts can return null.
		/// </summary>
		private class State
		{
			public EntityAmounts Costs;
			public TimeValue BuildTime;
			public TimeValue ConditionDecayTime;

			public int PeoplePerBuildTask = 10;
			public int MaxBuilders = 3;
			public float ExclusionDistance = 10.0f;
	        public int RotationAngle = 90;
			
			public EntityFlags ExclusionFlags;
			public float ExtraConstructionDistance;
			
			public State()
			{
				BuildTime = new TimeValue(10, TimeUnit.Seconds);
				Costs = null;
				ConditionDecayTime = new TimeValue( 0, TimeUnit.Seconds);
			}
		}

		private State mState = new State();

		protected BuildableType()
		{
			
		}

		public override void load( string path )
		{
			// Runs first so that the id and names are set before getId is used in the rotation
			// error below.
			base.load( path );

			string id = Path.GetFileNameWithoutExtension(path);
			string structurePath = Path.GetDirectoryName( path );

			List<BuildableVariantData> variants = new List<BuildableVariantData>();

			// Variant 0 comes from the structure's own folder with no suffix; if it is absent,
			// index 0 ends up holding Variant1.
			BuildableVariantData v0 = BuildableVariantData.create( structurePath, id, string.Empty );
			if( v0 != null )
			{
				variants.Add( v0 );
			}

			int count = 1;
			// Probes Variant1, Variant2 and so on, stopping at the first folder without a prefab,
			// so with only Variant1 and Variant3 present just Variant1 is loaded.
			while( true )
			{
				BuildableVariantData v = BuildableVariantData.create( structurePath+"/Variant"+count, id, count.ToString() );
				if( v != null )
				{
					variants.Add( v );
				}
				else
				{
					break;
				}
				count += 1;
			}

			if( variants.Count == 0 )
			{
				throw new Exception( "Could not find any models for structure: "+path );
			}

			mVariants = variants.ToArray();
			mModels = new GameObject[mVariants.Length];
			for( int i=0; i<mVariants.Length; ++i )
			{
				mModels[i] = mVariants[i].getModel();
			}

			// Fills the build settings from the same file that base.load already read.
			Deserializer.deserializePath( path, mState, new DeserializerState() );

			if (Array.IndexOf(ValidRotationAngles, mState.RotationAngle) == -1)
				throw new GameException("Invalid rotation anngle in " + getId() + ": " + mState.RotationAngle);
		}

		public float getBuildTime()
		{
			return mState.BuildTime.Value;
		}

		public EntityAmounts getCosts()
		{
			return mState.Costs;
		}

		public override GuiLayout getTooltipLayout()
		{
			GuiLayout layout = base.getTooltipLayout();

			GuiLabel description = new GuiLabel(getShortDescription(), GuiElementSize.Small, GuiFlags.AutoHeight, GuiConstants.getAdjustedSize(320.0f));
			description.setTextColor(GuiSettings.Instance.TextColorDark);
			layout.add(description);

			// The costs line appears only when costs exist and hold at least one entry.
			if (mState.Costs != null && mState.Costs.getEntryCount() > 0)
			{
				layout.add(new GuiCostsLabel(mState.Costs));
			}

			return layout;
		}

		public UnityEngine.GameObject getConstructionModel( float progress, int variant, WallModel wallModel )
		{
			return mVariants[variant].getConstructionModel( progress, wallModel );
		}

		public UnityEngine.GameObject getDamagedModel( float condition, int variant )
		{
			return mVariants[variant].getDamagedModel( condition );
		}
				
		public UnityEngine.GameObject getFillModel( int fill, int variant )
		{
			return mVariants[variant].getFillModel( fill );
		}
		
		public BuildableVariantData getVariantData( int i )
		{
			return mVariants[i];
		}

		public UnityEngine.GameObject getModel( int variant, WallModel wallModel )
		{
			BuildableVariantData vd = mVariants[variant];
			
			if( wallModel == WallModel.Count )
			{
				return vd.getModel();
			}
			return vd.getWallModel( wallModel );
		}
		
		public bool hasFillModel()
		{
			// Only variant 0 is checked; the other variants are not consulted.
			return mVariants[0].hasFillModel();
		}
		
		public float getConditionDecayTime()
		{
			return mState.ConditionDecayTime.Value;
		}
		public int getPeoplePerBuildTask()
		{
			return mState.PeoplePerBuildTask;
		}
		public int getMaxBuilders()
		{
			return mState.MaxBuilders;
		}
		public EntityFlags getExclusionFlags()
		{
			return mState.ExclusionFlags;
		}
		public float getExclusionDistance()
		{
			return mState.ExclusionDistance;
		}
		public float getExtraConstructionDistance()
		{
			return mState.ExtraConstructionDistance;
		}
        public int getRotationAngle()
        {
            return mState.RotationAngle;
        }
	}
}
