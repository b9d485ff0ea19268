/*
 * Implements a clickable immediate-mode button that shows text or an icon, with optional tooltip,
 * custom backgrounds, colors, sounds, and left- and right-click callbacks. render draws the button
 * and plays enter and exit sounds when the cursor crosses its rect. onEvent draws it again through
 * GUI.Button and dispatches a click according to the mouse button. Both call createStyle, which
 * builds the GUIStyle and the default click sound once from the skin. Style setters for colors,
 * alignment, fonts and backgrounds therefore only matter before the first draw, while text,
 * tooltip and callbacks are read on each draw or click.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
    public class GuiButton : GuiControl
    {
        /// <summary>
        /// Text buttons are this many times wider than tall, unless a width is passed in.
        /// </summary>
        public const float DefaultButtonAspect = 5.0f;

        private SfxDefinition2D mClickSound;
        private SfxDefinition2D mEnterSound;
        private SfxDefinition2D mExitSound;
        private Texture2D mBackground;
        private Texture2D mActivebackground;
        private Texture2D mHoverBackground;

        GUIContent mContent = new GUIContent();
        GUIStyle mGuiStyle;
        /// <summary>
        /// Whether the cursor was inside the rect at the last check, so processSound fires only
        /// when the cursor crosses the edge.
        /// </summary>
        private bool mWasInside;
        private object mTag;
        /// <summary>
        /// Holds a VoidCallback or a VoidParameterCallback; doClick picks the form by the
        /// delegate's type.
        /// </summary>
        private object mCallback;
        private Color mTextColor = Constants.ColorWhite;
        private Color mTextHoverColor = Constants.ColorWhite;
        private TextAnchor mTextAlignment = TextAnchor.MiddleCenter;
        private float mTextOffset = 0;
        private int mFontSize;
        private SkinFont mSkinFont;
        /// <summary>
        /// Argument for a VoidParameterCallback right-click handler. It is unused with a
        /// VoidCallback.
        /// </summary>
        private object mRightClickTag;
        private object mRightClickCallback;
        private GuiElementSize mElementSize;

        /// <summary>
        /// A width above zero replaces the computed width, and the height stays as calculateSize
        /// set it. mContent.image is still null here, so calculateSize uses the text button size: a
        /// size of 30 gives 150x30.
        /// </summary>
        public GuiButton(string text, GuiElementSize size, VoidCallback callback, float width = 0, GuiFlags flags = GuiFlags.None)
        {
            this.mFlags = flags;
            mContent.text = text;
            mRect.size = calculateSize(size);
            this.mElementSize = size;
            this.mCallback = callback;
            if(width > 0)
            {
                mRect.width = width;
            }
            mSkinFont = GuiConstants.getSkinFont(mElementSize);
            mFontSize = GuiConstants.getFontSize(mElementSize);
        }

        public GuiButton(string text, GuiElementSize size, VoidParameterCallback callback, object tag, float width = 0, GuiFlags flags = GuiFlags.None)
        {
            this.mFlags = flags;
            this.mContent.text = text;
            this.mRect.size = calculateSize(size);
            this.mElementSize = size;
            this.mCallback = callback;
            this.mTag = tag;
            if (width > 0)
            {
                this.mRect.width = width;
            }
            mSkinFont = GuiConstants.getSkinFont(mElementSize);
            mFontSize = GuiConstants.getFontSize(mElementSize);
        }

        /// <summary>
        /// Icon buttons are square at the icon size for the element size. A positive width
        /// stretches them horizontally only.
        /// </summary>
        public GuiButton(Texture2D image, string tooltip, GuiElementSize size, VoidCallback callback, float width = 0, GuiFlags flags = GuiFlags.None)
        {
            this.mFlags = flags;
            mContent.tooltip = tooltip;
            mContent.image = image;

            float textSize = GuiConstants.getIconSize(size);
            mRect.size = new Vector2(textSize, textSize);

            this.mElementSize = size;
            this.mCallback = callback;
            if (width > 0)
            {
                mRect.width = width;
            }
            mSkinFont = GuiConstants.getSkinFont(mElementSize);
            mFontSize = GuiConstants.getFontSize(mElementSize);
        }

        public GuiButton(Texture2D image, string tooltip, GuiElementSize size, VoidParameterCallback callback, object tag, float width = 0, GuiFlags flags = GuiFlags.None)
        {
            this.mFlags = flags;
            mContent.tooltip = tooltip;
            mContent.image = image;
            float textSize = GuiConstants.getIconSize(size);
            mRect.size = new Vector2(textSize, textSize);
            this.mElementSize = size;
            this.mCallback = callback;
            this.mTag = tag;
            if (width > 0)
            {
                mRect.width = width;
            }
            mFontSize = GuiConstants.getFontSize(mElementSize);
        }

        private void createStyle()
        {
            if (mGuiStyle == null)
            {
                // A sound set through setClickSound before the first draw is kept. Otherwise the
                // skin's Cancel or Click sound is used, depending on the CancelSound flag.
                if (mClickSound == null)
                {
                    mClickSound = GuiManager.Instance.getSkin().getSound(hasAnyFlag(GuiFlags.CancelSound) ? SkinSound.Cancel : SkinSound.Click);
                }
                GuiManager gui = GuiManager.Instance;
                GuiSkin skin = gui.getSkin();
                mGuiStyle = new GUIStyle(GUI.skin.button);
                mGuiStyle.margin = new RectOffset(0, 0, 0, 0);
                mGuiStyle.padding = new RectOffset(0, 0, 0, 0);
                mGuiStyle.normal.textColor = mTextColor;
                mGuiStyle.hover.textColor = mTextHoverColor;
                mGuiStyle.alignment = mTextAlignment;
                mGuiStyle.contentOffset = new Vector2(mTextOffset, 0);
                bool hasText = mContent.text != null && mContent.text.Length > 0;
                // Font size and skin font are applied only to buttons with text. Icon-only buttons
                // keep the default button font.
                if (hasText)
                {
                    mGuiStyle.fontSize = mFontSize;
                    skin.getFontDefinition(mSkinFont).applyToStyle(mGuiStyle);
                }
                mGuiStyle.padding = new RectOffset(0, 0, 0, 0);
                // Text or the Wide flag selects the wide textures, and SmallTexture selects the
                // small set. NoBackground clears only the normal state and keeps the hover and
                // active textures.
                if (hasText || hasAnyFlag(GuiFlags.Wide))
                {
                    if (hasAnyFlag(GuiFlags.SmallTexture))
                    {
                        if (hasAnyFlag(GuiFlags.NoBackground))
                        {
                            mGuiStyle.normal.background = null;
                        }
                        else
                        {
                            mGuiStyle.normal.background = skin.getTexture(SkinTexture.SmallWideButton);
                        }
                        mGuiStyle.hover.background = skin.getTexture(SkinTexture.SmallWideButtonHover);
                        mGuiStyle.active.background = skin.getTexture(SkinTexture.SmallWideButtonActive);
                    }
                    else
                    {
                        if(hasAnyFlag(GuiFlags.NoBackground))
                        {
                            mGuiStyle.normal.background = null;
                        }
                        else
                        {
                            mGuiStyle.normal.background = skin.getTexture(SkinTexture.WideButton);
                        }
                        mGuiStyle.hover.background = skin.getTexture(SkinTexture.WideButtonHover);
                        mGuiStyle.active.background = skin.getTexture(SkinTexture.WideButtonActive);
                    }
                }
                else
                {
                    if (hasAnyFlag(GuiFlags.SmallTexture))
                    {
                        if(hasAnyFlag(GuiFlags.NoBackground))
                        {
                            mGuiStyle.normal.background = null;
                        }
                        else
                        {
                            mGuiStyle.normal.background = skin.getTexture(SkinTexture.SmallButton);
                        }
                        mGuiStyle.hover.background = skin.getTexture(SkinTexture.SmallButtonHover);
                        mGuiStyle.active.background = skin.getTexture(SkinTexture.SmallButtonActive);

                    }
                    else
                    {
                        if (hasAnyFlag(GuiFlags.NoBackground))
                        {
                            mGuiStyle.normal.background = null;
                        }
                        else
                        {
                            mGuiStyle.normal.background = skin.getTexture(SkinTexture.Button);
                        }
                        mGuiStyle.hover.background = skin.getTexture(SkinTexture.ButtonHover);
                        mGuiStyle.active.background = skin.getTexture(SkinTexture.ButtonActive);
                    }
                }                

                // Textures given through the setters are applied last, so they win over the skin's
                // choice.
                if (mBackground != null)
                {
                    mGuiStyle.normal.background = mBackground;
                }

                if (mHoverBackground != null)
                {
                    mGuiStyle.hover.background = mHoverBackground;
                }

                if (mActivebackground != null)
                {
                    mGuiStyle.active.background = mActivebackground;
                }

                if (mContent.text != null)
                {
                    // Shrinks the font once to 90% when the text is wider than the rect minus the
                    // margin, using integer math: 20 becomes 18 and 15 becomes 13. Only this
                    // single step is taken.
                    if (mGuiStyle.CalcSize(new GUIContent(mContent.text)).x > (mRect.width - GuiConstants.getMargin()))
                    {
                        mGuiStyle.fontSize = mGuiStyle.fontSize * 9 / 10;
                    }
                }                
            }
        }

        public override void render()
        {
            createStyle();
            // The return value is ignored, because clicks are handled in onEvent and this call
            // only draws.
            GUI.Button(mRect, mContent, mGuiStyle);
            processSound();
        }

        /// <summary>
        /// Builds the style here too, since this can run before the first render.
        /// </summary>
        public override void onEvent()
        {
            createStyle();
            if (GUI.Button(mRect, mContent, mGuiStyle))
            {
                doClick();
            }
        }

        void processSound()
        {
            // Skips position tracking when no hover sound is set. While GUI is disabled,
            // mWasInside is left unchanged.
            if (mEnterSound != null || mExitSound != null)
            {
                if (GUI.enabled)
                {
                    // Input.mousePosition has its origin at the bottom left while GUI rects start
                    // at the top, so y is flipped: on a 1080-pixel screen, mouse y 100 becomes
                    // 980.
                    Vector2 position = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
                    bool isInside = mRect.Contains(position);
                    if (isInside && !mWasInside)
                    {
                        if (mEnterSound != null)
                        {
                            SfxPlayer.Instance.play2D(mEnterSound, AudioFlags.None, 1, 0);
                        }
                    }
                    else if (!isInside && mWasInside)
                    {
                        if (mExitSound != null)
                        {
                            SfxPlayer.Instance.play2D(mExitSound, AudioFlags.None, 1, 0);
                        }
                    }
                    mWasInside = isInside;
                }
            }
        }

        void doClick()
        {
            // Button 0 is the left mouse button and 1 the right, and other buttons do nothing. A
            // left click plays the click sound even when no callback is set.
            if (Event.current.button == 0)
            {
                if (mClickSound != null)
                {
                    SfxPlayer.Instance.play2D(mClickSound, AudioFlags.None, 1, 0);
                }

                if (mCallback != null)
                {
                    if (mCallback is VoidParameterCallback)
                    {
                        ((VoidParameterCallback)mCallback)(mTag);
                    }
                    else
                    {
                        ((VoidCallback)mCallback)();
                    }
                }
            }
            else if(Event.current.button == 1)
            {
                // A right click is silent unless a right-click callback exists, and then it reuses
                // the left-click sound.
                if(this.mRightClickCallback != null)
                {
                    if (mClickSound != null)
                    {
                        SfxPlayer.Instance.play2D(mClickSound, AudioFlags.None, 1, 0);
                    }
                    if (mRightClickCallback is VoidParameterCallback)
                    {
                        ((VoidParameterCallback)mRightClickCallback)(mRightClickTag);
                    }
                    else
                    {
                        ((VoidCallback)mRightClickCallback)();
                    }
                }
            }
        }
        
        /// <summary>
        /// Reads mContent.image, so the result depends on whether the image was set before the
        /// call. The height is the text button or icon size, and the width is DefaultButtonAspect
        /// times that height.
        /// </summary>
        private Vector2 calculateSize(GuiElementSize size)
        {
            float textSize = GuiConstants.getTextButtonSize(size);
            if(mContent.image != null)
            {
                textSize = GuiConstants.getIconSize(size);
            }
            float width = DefaultButtonAspect * textSize;

            return new Vector2(width, textSize);
        }

        public void setTooltip(string tooltip)
        {
            mContent.tooltip = tooltip;
        }

        public void setText(string text)
        {
            mContent.text = text;
        }

        /// <summary>
        /// Replaces the skin's normal-state texture, but only if set before the style is first
        /// built.
        /// </summary>
        public void setBackground(Texture2D background)
        {
            mBackground = background;
        }

        public void setHoverBackground(Texture2D hoverBackground)
        {
            mHoverBackground = hoverBackground;
        }

        public void setActiveBackground(Texture2D activebackground)
        {
            mActivebackground = activebackground;
        }

        public void setSkinFont(SkinFont skinFont)
        {
            mSkinFont = skinFont;
        }

        public void setRightClickCallback(VoidCallback callback)
        {
            mRightClickCallback = callback;
        }

        public void setRightClickCallback(VoidParameterCallback callback, object tag)
        {
            mRightClickCallback = callback;
            mRightClickTag = tag;
        }

        /// <summary>
        /// Set before the first draw, this replaces the skin default. Setting null after that
        /// silences clicks.
        /// </summary>
        public void setClickSound(SfxDefinition2D clickSound)
        {
            this.mClickSound = clickSound;
        }

        /// <summary>
        /// Enter and exit sounds are read on every render, so they can change at any time. Setting
        /// either one turns on hover tracking.
        /// </summary>
        public void setEnterSound(SfxDefinition2D enterSound)
        {
            this.mEnterSound = enterSound;
        }

        public void setExitSound(SfxDefinition2D exitSound)
        {
            this.mExitSound = exitSound;
        }

        /// <summary>
        /// Text colors, alignment, offset and font size are copied into the style when it is built,
        /// so later calls do not change an existing button.
        /// </summary>
        public void setTextColor(Color textColor)
        {
            this.mTextColor = textColor;
        }

        public void setTextHoverColor(Color hoverColor)
        {
            this.mTextHoverColor = hoverColor;
        }

        public void setTextAlignment(TextAnchor alignment)
        {
            this.mTextAlignment = alignment;
        }

        public void setTextOffset(float padding)
        {
            this.mTextOffset = padding;
        }

        public void setFontSize(int fontSize)
        {
            this.mFontSize = fontSize;
        }
    }
}
