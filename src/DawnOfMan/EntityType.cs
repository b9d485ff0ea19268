/*
 * Common base for entity definitions. load takes the id from the file name, looks up the display
 * name in the string list and loads a normal and a small icon from the same folder. It then
 * deserializes requirements, flags, trade value, storage category and help id from the file, while
 * init sets the type index separately. The tooltip and help methods build GUI layouts and strings
 * from these values, and subclasses override the virtual members to add details or change
 * defaults.
 */
using UnityEngine;
using System;
using System.IO;
using MeldeMex;

namespace DawnOfMan
{
	public abstract class EntityType
	{
		private class State
		{
			public EntityTypeRef<TechType>[] Requirements;
			public EntityFlags Flags;
			public int TradeValue;
			/// <summary>
			/// StorageCategory.Count is the value left in place when the file names no category.
			/// </summary>
			public StorageCategory StorageCategory = StorageCategory.Count;
			public string HelpId;
		}

		protected string mId;
		protected string mName;
		protected string mDescription;
		protected int mTypeIndex;
		
		protected UnityEngine.Texture2D mIcon;
		protected UnityEngine.Texture2D mRescaledIcon;

		protected UnityEngine.Texture2D mSmallIcon;
		protected UnityEngine.Texture2D mRescaledSmallIcon;

		private State mState = new State();

		protected EntityType()
		{
			
		}
		
		public virtual void load( string path )
		{
			string id = Path.GetFileNameWithoutExtension(path);
			string dir = Path.GetDirectoryName( path );
			
			mId = id;

			// Older ids did not incorporate the suffix into the entity's name. For the new entities, we
			// need to manually add it.
			string searchKey = id;
			// The class name, with every "Type" removed and then converted by
			// Util.camelCaseToLowerCase, becomes the prefix for the name key whenever the id does
			// not already start with it.
			string suffix = Util.camelCaseToLowerCase( GetType().Name.Replace( "Type", string.Empty ) );
			if( !searchKey.StartsWith( suffix ) )
			{
				searchKey = suffix + "_" + searchKey;
			}

			mName = StringList.get( searchKey );
			mDescription = string.Empty;
						
			loadIcon( ref mIcon, ref mRescaledIcon, dir+"/icon_"+id );
			loadIcon( ref mSmallIcon, ref mRescaledSmallIcon, dir+"/icon_"+id+"_small" );

			Deserializer.deserializePath( path, mState, new DeserializerState() );

			// The help id defaults to the entity id, so help strings are looked up under keys such
			// as the id followed by "_help_description".
			if( mState.HelpId == null )
			{
				mState.HelpId = mId;
			}
		}

		/// <summary>
		/// A missing resource sets icon to null. When Util.rescaleIcon returns a different texture,
		/// that texture replaces the icon and is also kept in rescaledIcon; otherwise rescaledIcon
		/// is left as it was.
		/// </summary>
		public static void loadIcon( ref UnityEngine.Texture2D icon, ref UnityEngine.Texture2D rescaledIcon, string iconPath )
		{
			icon = ResourceUtil.tryLoad<UnityEngine.Texture2D>( iconPath );
			if(icon != null )
			{
				Texture2D rescaled = Util.rescaleIcon( icon );
				if( rescaled != icon )
				{
					icon = rescaled;
					rescaledIcon = rescaled;
				}
			}
		}
		
		public void init( int typeIndex )
		{
			mTypeIndex = typeIndex;
		}

		public virtual void destroy()
		{
			UnityEngine.Object.Destroy( mRescaledIcon );
		}
		
		public string getId()
		{
			return mId;
		}

		public string getName()
		{
			return mName;
		}

		public string getDescription()
		{
			return mDescription;
		}
		
		public virtual GuiLayout getTooltipLayout()
		{
			GuiGridLayout layout = new GuiGridLayout( 1, GuiFlags.None );
			layout.setOuterMargin( GuiConstants.getMargin() );

			layout.add( GuiUtil.createEntityLabel( this ) );
			
			return layout;
		}
		
		public GuiLayout getUpgradeLayout()
		{
			GuiLayout layout = getTooltipLayout();
			
			GuiLabel title = new GuiLabel( StringList.get( "context_action_upgrade", getName() ), GuiElementSize.Medium, GuiFlags.AutoSize );
			title.setTextColor( GuiSettings.Instance.TextColor );

			// Relies on getTooltipLayout placing the entity label at index 0, which is then
			// replaced by the upgrade title.
			layout.remove( 0 );
			layout.insert( 0, title );

			return layout;
		}
		
		public virtual GuiLayout getTooltipRequirementsLayout()
		{
			GuiGridLayout layout = new GuiGridLayout( 1, GuiFlags.None );
			layout.setOuterMargin( GuiConstants.getMargin() );

			layout.add( GuiUtil.createEntityLabel( this ) );
			
			layout.add( new GuiSpacing( 1.0f, GuiConstants.getMargin() * 0.5f ) );
			
			GuiLabel label = new GuiLabel( StringList.get( "requires" ), GuiElementSize.Small );
			label.setTextColor( GuiSettings.Instance.TextColor );
			layout.add( label );

			// Without requirements, the layout still shows the "requires" label with nothing
			// beneath it.
			if( mState.Requirements != null )
			{
				GuiGridLayout reqLayout = new GuiGridLayout( 1, GuiFlags.None );
				reqLayout.setMargin( 0.0f );

				for( int i=0; i<mState.Requirements.Length; ++i )
				{
					EntityType requirement = mState.Requirements[i].Value;
			
					reqLayout.add( GuiUtil.createRequirementLabel( requirement ) );
				}

				layout.add( reqLayout );
			}
			
			return layout;
		}

		public virtual GuiLayout getUnlockLayout()
		{
			return null;
		}
		
		public virtual GuiLayout getUnlockedLayout()
		{
			return null;
		}
		
		public string getHelpDescription()
		{
			return StringList.get( mState.HelpId + "_help_description" ).Trim();
		}
		
		public string getHelpContext()
		{
			string searchKey = mState.HelpId + "_help_context";
			// Unlike the description getters, a missing context key returns null instead of
			// calling StringList.get.
			if( StringList.exists( searchKey ) )
			{
				return StringList.get( searchKey ).Trim();
			}
			return null;
		}

		public string getShortDescription()
		{
			return StringList.get( mState.HelpId + "_short_description" ).Trim();
		}

		public virtual Texture2D getIcon()
		{
			return mIcon;
		}

		public Texture2D getSmallIcon()
		{
			// Falls back to the normal icon when no small icon was loaded.
			if( mSmallIcon != null )
			{
				return mSmallIcon;
			}

			return mIcon;
		}

		public virtual int getLayer()
		{
			return 0;
		}

		public virtual bool isEdible()
		{
			return false;
		}

		public bool hasAnyFlag( EntityFlags flags )
		{
			// True when flags shares at least one bit with the stored flags, so passing no bits
			// gives false.
			return (mState.Flags & flags) != 0;
		}

		public EntityFlags getCategoryFlags()
		{
			// Keeps only the five lowest flag bits, since 31 is binary 11111, so stored flags of
			// 37 give 5.
			return (EntityFlags) (((long) mState.Flags) & 31);
		}

		public int getRequirementCount()
		{
			if( mState.Requirements != null )
			{
				return mState.Requirements.Length;
			}
			return 0;
		}

		public TechType getRequirement( int i )
		{
			// There is no null check here, so call it only with an index below
			// getRequirementCount, which is 0 when the file lists no requirements.
			return mState.Requirements[i].Value;
		}
		
		public bool hasRequirement( TechType techType )
		{
			if( mState.Requirements != null )
			{
				int n = mState.Requirements.Length;
				for( int i=0; i<n; ++i )
				{
					if( mState.Requirements[i].Value == techType )
					{
						return true;
					}
				}
			}
			return false;
		}

		public override string ToString()
		{
			return mId;
		}

		public virtual int getTradeValue()
		{
			return mState.TradeValue;
		}

		public virtual string getHelpGroup()
		{
			return string.Empty;
		}
		public virtual Texture2D getHelpGroupIcon()
		{
			return null;
		}
		public virtual int getHelpGroupOrder()
		{
			return 0;
		}

		public StorageCategory getStorageCategory()
		{
			return mState.StorageCategory;
		}

		public int getTypeIndex()
		{
			return mTypeIndex;
		}

		public virtual bool isAlignedToFloor()
		{
			return false;
		}

		public virtual string getHelpTopicId()
		{
			return mId;
		}
	}
}
