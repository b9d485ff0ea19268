/*
 * Defines the title-screen state base and an achievements screen built on it. A state gets its
 * owning GameStateTitle through setGameStateTitle. init, update, onGui and destroy are its
 * lifecycle hooks, all empty by default, and setState asks the owner to switch to another state.
 * The achievements state builds one panel of achievement tiles and a back button in init, clears
 * the GUI in destroy and returns to the main title state on back.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public abstract class TitleState
    {
        protected TitleState()
        {
        }

        public virtual void init()
        {
        }

        public virtual void destroy()
        {
        }

        public virtual void update( float timeStep )
        {
        }

        public virtual void onGui()
        {
        }

        public virtual void onWorkshopItemsChanged()
        {

        }

        protected void setState( TitleState titleState )
        {
            // Needs setGameStateTitle to have run first; the owner performs the actual switch.
            mGameStateTitle.setTitleState( titleState );
        }

        public void setGameStateTitle( GameStateTitle gameStateTitle )
        {
            mGameStateTitle = gameStateTitle;
        }

        protected GameStateTitle mGameStateTitle;
    }
    
    public class TitleStateAchievements : TitleState
    {
        public override void init()
        {
            GuiGridLayout page = new GuiGridLayout( 1 );
            // Three tiles per row, with the list's own outer margin zeroed.
            GuiGridLayout list = new GuiGridLayout( 3 );
            list.setOuterMargin( 0.0f );

            AchievementManager manager = Singleton<AchievementManager>.Instance;
            int count = manager.getAchievementCount();
            for ( int i = 0; i < count; ++i )
            {
                list.add( createAchievementLayout( manager.getAchievement( i ) ) );
            }

            page.add( list );
            page.add( GuiUtil.createBackButton( onBack ) );

            GuiPanel panel = Singleton<GuiManager>.Instance.createPanel( page, StringList.get( "menu_achievements" ), AlignmentFlags.None, GuiPanelFlags.None );
            panel.setBackgroundDetails( SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight );
            panel.setTitleColor( GuiSettings.Instance.TextColorTitles );
        }

        private GuiElement createAchievementLayout( Achievement achievement )
        {
            bool isUnlocked = GameApi.Instance.isAchievementUnlocked( achievement.getId() );
            // Locked achievements load their icon with a _locked suffix, so the path becomes
            // icon_achievement_ plus the id plus _locked.
            string postFix = isUnlocked ? string.Empty : "_locked";

            GuiGridLayout result = new GuiGridLayout( 2 );
            result.add( new GuiImage( ResourceUtil.load<Texture2D>( "Main/Achievements/Icons/icon_achievement_" + achievement.getId() + postFix ), GuiElementSize.Large ) );
            result.setOuterMargin( GuiConstants.getMargin() );
            result.setInnerMargin( GuiConstants.getMargin() );    
            result.setBackground( Singleton<GuiManager>.Instance.getSkin().getTexture( SkinTexture.BoxLayout ), BackgroundType.Mosaic );

            GuiGridLayout text = new GuiGridLayout( 1 );
            text.setMargin( 0.0f );
            GuiLabel title = new GuiLabel( achievement.getName(), GuiElementSize.Medium, GuiFlags.AutoSize );
            title.setSkinFont( SkinFont.Title );
            title.setTextColor( GuiSettings.Instance.TextColor );
            text.add( title );
            GuiLabel description = new GuiLabel( achievement.getDescription(), GuiElementSize.VerySmall, GuiFlags.None );
            // Sized from the screen height: at 1080 pixels the description is 324 by about 37.8.
            description.setSize( Screen.height*0.3f, Screen.height*0.035f );
            description.setTextColor( GuiSettings.Instance.TextColorDark );
            text.add( description );

            if ( isUnlocked )
            {
                result.add( text );
            }
            else
            {                
                // Locked text is wrapped in a GuiModifier with false before it is added; unlocked
                // text goes in as is.
                result.add( new GuiModifier( text, false ) );
            }

            return result;
        }

        public override void destroy()
        {
            // Leaving the state clears the GUI manager, which removes the panel built in init.
            Singleton<GuiManager>.Instance.clear();
        }

        public void onBack()
        {
            setState( new TitleStateMain() );
        }
    }
}
