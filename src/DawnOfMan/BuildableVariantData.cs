/*
 * Holds the models and textures for one variant of a structure, all loaded by create from resource
 * paths built from a folder, an id and a suffix. Besides the full prefab, it gathers partial
 * models for construction, damage and fill stages, plus optional wall pieces with their own
 * construction stages. It also loads a regular and a snow texture set, whose missing maps fall
 * back to defaults. Stage lookups return the first partial model whose threshold reaches the
 * requested value and otherwise the full model, so partial children must come in ascending order.
 */
using System;
using System.Collections.Generic;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
	public class BuildableVariantData
	{
		private GameObject mModel;
		private PartialModel[] mConstructionModels;
		private PartialModel[] mDamagedModels;
		private PartialModel[] mFillModels;
		/// <summary>
		/// Indexed by WallModel; create fills only the Diagonal, Corner90 and Triple slots, and any
		/// other slot stays null.
		/// </summary>
		private GameObject[] mWallModels = new GameObject[(int)WallModel.Count];
		private PartialModel[][] mWallConstructionModels = new PartialModel[(int)WallModel.Count][];
		
		private Texture2D[] mAlbedoTextures = new Texture2D[(int)TextureSet.Count];
		private Texture2D[] mNormalTextures = new Texture2D[(int)TextureSet.Count];
		private Texture2D[] mDataTextures = new Texture2D[(int)TextureSet.Count];
		private Texture2D[] mSpecularTextures = new Texture2D[(int)TextureSet.Count];

		public BuildableVariantData()
		{

		}

		/// <summary>
		/// Returns null only when the main prefab is missing, which is what ends the variant
		/// probing loop in BuildableType.load; every other asset is optional.
		/// </summary>
		public static BuildableVariantData create( string variantPath, string id, string suffix )
		{
			string m = "Prefab" + Util.lowerCaseToCamelCase( id ) + suffix;
			string mp = variantPath + "/" + m;
			GameObject model = ResourceUtil.tryLoad<GameObject>( mp );
			
			if( model != null )
			{
				BuildableVariantData buildableVariantData = new BuildableVariantData();

				// The default albedo and normal come from the first Renderer in the prefab's
				// hierarchy, so the prefab needs one.
				Material sharedMat = model.GetComponentInChildren<Renderer>().sharedMaterial;

				Texture defaultAlbedo = sharedMat.mainTexture;
				Texture defaultNormal = sharedMat.GetTexture(ShaderId.Normal );
				Texture defaultBlack  = Texture2D.blackTexture;

				buildableVariantData.mModel = model;
				buildableVariantData.mConstructionModels = buildableVariantData.loadPartialModels( mp+"Construction", "Construction" );
				buildableVariantData.mDamagedModels = buildableVariantData.loadPartialModels( mp+"Damaged", "Condition" );
				buildableVariantData.mFillModels = buildableVariantData.loadPartialModels( mp+"Fill", "Fill" );
				
				buildableVariantData.mWallModels[(int)WallModel.Diagonal] = ResourceUtil.tryLoad<GameObject>( mp+"Diagonal" );
				buildableVariantData.mWallModels[(int)WallModel.Corner90] = ResourceUtil.tryLoad<GameObject>( mp+"Corner90" );
				buildableVariantData.mWallModels[(int)WallModel.Triple] = ResourceUtil.tryLoad<GameObject>( mp+"Triple" );

				buildableVariantData.mWallConstructionModels[(int)WallModel.Diagonal] = buildableVariantData.loadPartialModels( mp+"DiagonalConstruction", "Construction" );
				buildableVariantData.mWallConstructionModels[(int)WallModel.Corner90] = buildableVariantData.loadPartialModels( mp+"Corner90Construction", "Construction" );
				buildableVariantData.mWallConstructionModels[(int)WallModel.Triple] = buildableVariantData.loadPartialModels( mp+"TripleConstruction", "Construction" );

				// Texture names use the id as given plus the suffix, not the converted prefab
				// name.
				string tp = variantPath + "/" + id + suffix;				

				loadTexture( buildableVariantData.mAlbedoTextures, TextureSet.Regular, tp+"_albedo", defaultAlbedo );
				loadTexture( buildableVariantData.mNormalTextures, TextureSet.Regular, tp+"_normal", defaultNormal );
				loadTexture( buildableVariantData.mDataTextures, TextureSet.Regular, tp+"_data", defaultBlack );
				loadTexture( buildableVariantData.mSpecularTextures, TextureSet.Regular, tp+"_specular", defaultBlack );

				// Snow maps fall back to the same prefab defaults and black texture, not to the
				// regular set loaded just above.
				loadTexture( buildableVariantData.mAlbedoTextures, TextureSet.Snow, tp+"_snow_albedo", defaultAlbedo );
				loadTexture( buildableVariantData.mNormalTextures, TextureSet.Snow, tp+"_snow_normal", defaultNormal );
				loadTexture( buildableVariantData.mDataTextures, TextureSet.Snow, tp+"_snow_data", defaultBlack );
				loadTexture( buildableVariantData.mSpecularTextures, TextureSet.Snow, tp+"_snow_specular", defaultBlack );
				
				return buildableVariantData;
			}
			return null;
		}

		private static void loadTexture( Texture2D[] textures, TextureSet textureSet, string path, Texture defaultTexture )
		{
			int index = (int)textureSet;
			textures[index] = ResourceUtil.tryLoad<Texture2D>( path );
			// A missing resource is replaced by the given default, so a slot stays null only when
			// that default is null too.
			if( textures[index] == null )
			{
				textures[index] = (Texture2D)defaultTexture;
			}
		}

		private PartialModel[] loadPartialModels( string path, string tag )
		{
			GameObject m = ResourceUtil.tryLoad<GameObject>( path );

			if( m != null )
			{
				return loadPartialModels( m, tag );
			}
			return null;
		}

		private PartialModel[] loadPartialModels( GameObject gameObject, string tag )
		{
			List<PartialModel> partialModels = new List<PartialModel>();

			int n = gameObject.transform.childCount;

			// A child named, for example, "Wall (Construction:40)" matches the Construction tag;
			// the text after the first colon up to the next ')' is parsed, giving 40. The first
			// colon in the name must therefore belong to the tag, and int.Parse throws on anything
			// but an integer.
			string lookUp = "(" + tag + ":";
			
			for( int i=0; i<n; ++i )
			{
				GameObject child = gameObject.transform.GetChild( i ).gameObject;
				
				if( child.name.Contains( lookUp ) )
				{
					string totalString = child.name.Split( ':' )[1];
					string value = totalString.Split( ')' )[0];

					// Children are kept in hierarchy order, which is the order the lookups search.
					partialModels.Add( new PartialModel( child, int.Parse( value ) ) );
					
					float scale = child.transform.localScale.x;

					// Only the x scale is checked; a value outside 0.95 to 1.05 raises a visual
					// warning, but the model is still used.
					if( scale < 0.95f || scale > 1.05f )
					{
						ErrorManager.visualWarning( "Model " + child.name+", has scale: "+child.transform.localScale.x, 120.0f );
					}
				}
			}
			return partialModels.ToArray();
		}
				
		public GameObject getConstructionModel( float progress, WallModel wallModel )
		{
			PartialModel[] constructionModels = mConstructionModels;
			if( wallModel != WallModel.Count )
			{
				// Wall pieces use their own construction stages and, by passing wallModel, fall
				// back to the finished wall piece instead of the main prefab.
				constructionModels = mWallConstructionModels[(int)wallModel];
			}

			return getPartialModel( constructionModels, progress, wallModel );
		}

		public GameObject getDamagedModel( float condition )
		{
			// condition is a float, so this call takes the ratio overload, while getFillModel's
			// int takes the amount overload.
			return getPartialModel( mDamagedModels, condition );
		}
		
		public GameObject getFillModel( int fill )
		{
			return getPartialModel( mFillModels, fill );
		}
		
		public GameObject getPartialModel( PartialModel[] partialModels, float ratio, WallModel wallModel = WallModel.Count )
		{
			// At a ratio of 1 or above no stage is searched. With stage ratios 0.3 and 0.6, a
			// ratio of 0.45 returns the second stage, while 0.7 matches none and gets the full
			// model.
			if( partialModels != null && ratio < 1.0f && partialModels != null )
			{
				int n = partialModels.Length;
				for( int i=0; i<n; ++i )
				{
					if( partialModels[i].getRatio() >= ratio )
					{
						return partialModels[i].getModel();
					}
				}
			}

			if( wallModel != WallModel.Count )
			{
				return mWallModels[(int)wallModel];
			}
			return mModel;
		}

		public GameObject getPartialModel( PartialModel[] partialModels, int amount, WallModel wallModel = WallModel.Count )
		{
			// Unlike the ratio overload there is no upper cut-off, so any amount up to the largest
			// stage amount returns a stage.
			if( partialModels != null && partialModels != null )
			{
				int n = partialModels.Length;
				for( int i=0; i<n; ++i )
				{
					if( partialModels[i].getAmount() >= amount )
					{
						return partialModels[i].getModel();
					}
				}
			}

			if( wallModel != WallModel.Count )
			{
				return mWallModels[(int)wallModel];
			}
			return mModel;
		}

		public GameObject getModel()
		{
			return mModel;
		}

		public GameObject getWallModel( WallModel wallModel )
		{
			return mWallModels[(int)wallModel];
		}
		
		public Texture2D getAlbedoTexture( TextureSet textureSet )
		{
			return mAlbedoTextures[(int)textureSet];
		}
		
		public Texture2D getNormalTexture( TextureSet textureSet )
		{
			return mNormalTextures[(int)textureSet];
		}
		
		public Texture2D getDataTexture( TextureSet textureSet )
		{
			return mDataTextures[(int)textureSet];
		}
		
		public Texture2D getSpecularTexture( TextureSet textureSet )
		{
			return mSpecularTextures[(int)textureSet];
		}
		
		public bool hasFillModel()
		{
			// True whenever a Fill prefab was found, even if none of its children carried a Fill
			// tag.
			return mFillModels != null;
		}
		
		public bool hasConstructionModel()
		{
			return mConstructionModels != null;
		}
	}
}
