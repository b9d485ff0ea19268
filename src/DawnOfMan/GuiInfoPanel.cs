/*
 * Base for modal info panels. A subclass supplies the content layout, title, icon and game action,
 * and this class wraps the content with a title bar and puts it in a GuiManager panel.
 * setVisible(true) must run before refresh, since it creates mMainLayout and mTopLayout; refresh
 * then swaps in fresh content under the same title bar. The panel counts as visible while mPanel
 * is non-null, and close, hide and the panel's own close callback all clear it.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public abstract class GuiInfoPanel
    {
        private GuiGridLayout mMainLayout;

        private GuiGridLayout mTopLayout;

        private Texture2D mIcon;

        private GuiPanel mPanel;

        protected abstract GuiLayout createLayout();

        public abstract string getTitle();

        public abstract Texture2D getIcon();

        public abstract GameAction getGameAction();

        public GuiInfoPanel()
        {
        }

        /// <summary>
        /// Always removes any current panel first, so calling with true twice rebuilds rather than
        /// stacking panels, and false just hides.
        /// </summary>
        public void setVisible(bool visible)
        {
            hide();
            if (visible)
            {
                GuiLayout layout = createLayout();
                GuiPanelFlags flags = GuiPanelFlags.Modal;
                // Title extra layout
                GuiLayout extraLayout = getTitleExtra();
                // Title and close button
                mTopLayout = new GuiGridLayout(-1, GuiFlags.None);
                float extraLayoutWith = extraLayout != null ? (extraLayout.getWidth() + mTopLayout.getInnerMargin()) : 0;
                mTopLayout.setOuterMargin(0);
                GuiLabel titleLabel = GuiUtil.createMenuTitle(getTitle(), GuiFlags.None);
                mTopLayout.add(titleLabel);
                // Free width in the title row: the content width less the title, one Small icon,
                // three inner margins and the extra layout. Five percent goes before the extra
                // layout and 95% after it, so 400 free gives 20 and 380, which places the help and
                // close buttons at the right.
                float space = layout.getWidth() - titleLabel.getWidth() - GuiConstants.getIconSize(GuiElementSize.Small) - mTopLayout.getInnerMargin() * 3 - extraLayoutWith;
                mTopLayout.add(new GuiSpacing(space * 0.05f, 1));
                if (extraLayout != null)
                {
                    mTopLayout.add(extraLayout);
                }
                mTopLayout.add(new GuiSpacing(space * 0.95f, 1));
                string helpId = getHelpId();
                if (helpId != null)
                {
                    GuiButton helpButton = new GuiButton(GlobalResources.getIcon(Icon.Help), null, GuiElementSize.Small, new VoidCallback(help), 0, GuiFlags.None);
                    mTopLayout.add(new GuiModifier(helpButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));
                }
                GuiButton closeButton = new GuiButton(GuiManager.Instance.getSkin().getTexture(SkinTexture.CloseWindow), null, GuiElementSize.Small, new VoidCallback(close), 0, GuiFlags.CancelSound);
                mTopLayout.add(new GuiModifier(closeButton, GuiSettings.Instance.ButtonIconColor, ColorModifierType.ContentColor));

                // Main layout
                mMainLayout = new GuiGridLayout(GuiConstants.LayoutSingle, GuiFlags.None);
                mMainLayout.add(mTopLayout);
                mMainLayout.add(layout);
                // Create panel
                mPanel = GuiManager.Instance.createPanel(mMainLayout, AlignmentFlags.None, flags);
                mPanel.setOnCloseCallback(new VoidCallback(onClose));
                mPanel.setTitleColor(GuiSettings.Instance.TextColorTitles);
                mPanel.setBackgroundDetails(SkinTexture.BoxPanelDetailLeft, SkinTexture.BoxPanelDetailRight);
            }
        }

        public void close()
        {
            if (mPanel != null)
            {
                GuiManager.Instance.removePanel(mPanel);
                mPanel = null;
            }
        }

        /// <summary>
        /// Closes this panel before asking GameGuiManager to open the help panel at this panel's
        /// help id.
        /// </summary>
        private void help()
        {
            close();
            GameGuiManager.CurrentInstance.showHelpPanel(getHelpId());
        }

        /// <summary>
        /// Called by the panel itself when it closes. It clears mPanel without removing the panel
        /// again and tells GameGuiManager the info panel is gone.
        /// </summary>
        private void onClose()
        {
            mPanel = null;
            GameGuiManager.CurrentInstance.onInfoPanelClosed();
        }

        private void hide()
        {
            if (mPanel != null)
            {
                GuiManager.Instance.removePanel(mPanel);
                mPanel = null;
            }
        }

        /// <summary>
        /// Rebuilds only the content under the kept title bar; the panel itself is not recreated.
        /// </summary>
        public void refresh()
        {
            mMainLayout.clear();
            mMainLayout.add(mTopLayout);
            mMainLayout.add(createLayout());
        }

        public bool isVisible()
        {
            return mPanel != null;
        }

        /// <summary>
        /// These overridable hooks have empty defaults: no help id means no help button, and no
        /// title extra means nothing extra is added.
        /// </summary>
        public virtual string getHelpId()
        {
            return null;
        }

        public virtual void update()
        {
        }

        public virtual GuiLayout getTitleExtra()
        {
            return null;
        }
    }
}
