/*
 * Shows one on-screen game notification as a clickable panel that slides in, stacks by slot index,
 * flashes or pulses, plays a sound, and slides out before removal. The owner builds the message,
 * calls init to create the GUI panel, and then calls update each frame with the message's stack
 * slot. Timing drives everything: mTimeElapsed triggers the sound and the flash, and mTimeLeft
 * decides when the panel is dismissed and when it is up. Dismissal only lowers mTimeLeft to at
 * most DismissTime, which moves the target position off-screen so the panel slides away. Clicking
 * focuses or opens whatever the target object refers to.
 */
using MeldeMex;
using System;
using UnityEngine;

namespace DawnOfMan
{
    public class Message
    {
        // --- PROPERTIES ---

        private Texture2D mActionIcon;
        private Texture2D mTargetIcon;
        private string mText;
        private string mCondensedText;
        private MessageFlags mFlags;
        private object mTarget;
        private float mTimeLeft;
        private float mTimeElapsed;
        /// <summary>
        /// Count of identical condensable messages merged into this one; above 1, the label shows
        /// the condensed text with a multiplier.
        /// </summary>
        private int mRepeat = 1;
        private bool mSoundPlayed;
        private GuiPanel mPanel;
        private GuiLabel mDescriptionLabel;
        private GuiImage mOverlay;
        private GuiModifier mOverlayModifier;

        private const float PanelWidth = 320;
        private const float PanelHeight = 64;
        /// <summary>
        /// Multiplier on the label width used as the leftward offset for off-screen positions, both
        /// for sliding in and for sliding out.
        /// </summary>
        private const float OutOfScreenFactor = 2.5f;
        private const float SoundDelay = 0.25f;
        /// <summary>
        /// Remaining time at or below which a message counts as dismissed and starts sliding out;
        /// the slide-out lasts about this long before isTimeUp removes it.
        /// </summary>
        private const float DismissTime = 0.5f;
        private const float MessageTime = 20.0f;
        private const float MessageTimeImportant = 120.0f;

        // --- METHODS ---

        public Message(string text, string condensedText, Texture2D actionIcon, Texture2D targetIcon, object target, MessageFlags flags = MessageFlags.None)
        {
            mText = text;
            mCondensedText = condensedText;
            mFlags = flags;
            mTargetIcon = targetIcon;
            mActionIcon = actionIcon;
            mTarget = target;

            // Important, Warning and Hint messages stay 120 seconds; all others stay 20.
            if (hasAnyFlag(MessageFlags.Important | MessageFlags.Warning | MessageFlags.Hint))
            {
                mTimeLeft = MessageTimeImportant;
            }
            else
            {
                mTimeLeft = MessageTime;
            }
        }

        public void init()
        {
            createPanel();
        }

        public void destroy()
        {
            Singleton<GuiManager>.Instance.removePanel(mPanel);
        }

        public string getText()
        {
            return mText;
        }

        public string getCondensedText()
        {
            return mCondensedText;
        }

        public string getDescription()
        {
            // A repeat count of 3 gives the condensed text followed by " x3"; a count of 1 shows
            // the full text.
            if (mRepeat == 1)
            {
                return mText;
            }
            else
            {
                return mCondensedText + " x" + mRepeat;
            }
        }

        /// <summary>
        /// messageIndex is the stack slot the panel moves toward. The sound plays once, on the
        /// first update after 0.25 s have elapsed.
        /// </summary>
        public void update(float timeStep, int messageIndex)
        {
            mTimeLeft -= timeStep;
            mTimeElapsed += timeStep;

            updatePosition(timeStep, messageIndex);

            if (!mSoundPlayed && mTimeElapsed > SoundDelay)
            {
                Singleton<SfxPlayer>.Instance.play2D(getSound(mFlags));
                mSoundPlayed = true;
            }
 
            // Important and Hint messages pulse for their whole life: cos(t*5)*0.5+0.5 swings
            // between 0 and 1 about every 1.26 s. Other flagged messages flash once instead.
            if (hasAnyFlag(MessageFlags.Important | MessageFlags.Hint))
            {
                float color = Mathf.Cos(mTimeElapsed * 5.0f) * 0.5f + 0.5f;
                mOverlayModifier.setColor(new Color(color, color, color, color));
            }
            else
            {
                doFlash(MessageFlags.Era, GuiSettings.Instance.MessageTextColor);
                doFlash(MessageFlags.Warning, GuiSettings.Instance.MessageTextColor);
                doFlash(MessageFlags.Negative, GuiSettings.Instance.MessageTextColor);
                doFlash(MessageFlags.Knowledge, GuiSettings.Instance.MessageTextColor);
            }
        }

        private void doFlash(MessageFlags flags, Color color)
        {
            if ((mFlags & flags) != 0)
            {
                // Triangle ramp peaking at t = 0.5 s: t = 0.25 gives 1 - 0.25*2 = 0.5, and t = 0
                // or t >= 1 gives 0. The overlay is therefore transparent outside the first
                // second.
                float overlayColor = Mathf.Clamp01(1.0f - Math.Abs(0.5f - mTimeElapsed) * 2.0f);
                mOverlayModifier.setColor(color * new Color(overlayColor, overlayColor, overlayColor, overlayColor));
            }
        }

        public bool isTimeUp()
        {
            return mTimeLeft <= 0.0f;
        }

        public Texture2D getActionIcon()
        {
            return mActionIcon;
        }

        public Texture2D getTargetIcon()
        {
            return mTargetIcon;
        }

        public float getTimeLeft()
        {
            return mTimeLeft;
        }

        /// <summary>
        /// Refreshes the label at once so the new count is visible. The timer is not reset.
        /// </summary>
        public void incRepeat()
        {
            mRepeat++;

            mDescriptionLabel.setText(getDescription());
        }

        public int getRepeat()
        {
            return mRepeat;
        }

        public object getTarget()
        {
            return mTarget;
        }

        public void dismiss()
        {
            // Taking the minimum keeps a message that is already closer to expiry from getting
            // more time back.
            mTimeLeft = Mathf.Min(DismissTime, mTimeLeft);
        }

        public bool hasAnyFlag(MessageFlags flags)
        {
            return (mFlags & flags) != 0;
        }

        public void setPanel(GuiPanel panel)
        {
            mPanel = panel;
        }

        public GuiPanel getPanel()
        {
            return mPanel;
        }

        /// <summary>
        /// Checked in priority order: Important and Era share the important sound, then Negative,
        /// Hint, Warning and Knowledge, and a message with none of these gets the normal sound.
        /// </summary>
        private SfxDefinition getSound(MessageFlags flags)
        {
            AudioListGameUi audio = AudioList<AudioListGameUi>.Instance;
            
            if ((flags & MessageFlags.Important) != 0)
            {
                return audio.MessageImportant;
            }

            if ((flags & MessageFlags.Era) != 0)
            {
                return audio.MessageImportant;
            }

            if ((flags & MessageFlags.Negative) != 0)
            {
                return audio.MessageNegative;
            }

            if ((flags & MessageFlags.Hint) != 0)
            {
                return audio.MessageHint;
            }

            if ((flags & MessageFlags.Warning) != 0)
            {
                return audio.MessageWarning;
            }

            if ((flags & MessageFlags.Knowledge) != 0)
            {
                return audio.MessageKnowledge;
            }

            return audio.MessageNormal;
        }

        /// <summary>
        /// Builds a frame with three layers: the button that supplies the background and the
        /// clicks, the three-column grid with icon, label and icon, and a full-size overlay.
        /// Flashing recolours the overlay, and it starts fully transparent.
        /// </summary>
        private void createPanel()
        {
            Color iconColor = GuiSettings.Instance.MessageIconColor;
            Color textColor = GuiSettings.Instance.MessageTextColor;

            GuiFrameLayout frame = new GuiFrameLayout(GuiFlags.None);
            frame.setMargin(0);

            float margin = getMargin();

            GuiGridLayout layout = new GuiGridLayout(3, GuiFlags.CenterVertically);
            layout.setMargin(margin);

            float iconSize = GuiConstants.getAdjustedSize(40);

            // Action icon
            if (mTargetIcon == null && hasAnyFlag(MessageFlags.ColoredTexture))
            {
                layout.add(new GuiImage(mActionIcon, iconSize, GuiFlags.None));
            }
            else
            {
                layout.add(new GuiModifier(new GuiImage(mActionIcon, iconSize, GuiFlags.None), iconColor));
            }

            // Description
            float labelWidth = getLabelWidth();
            string description = getDescription();

            mDescriptionLabel = new GuiLabel(description, GuiElementSize.VerySmall, GuiFlags.None, float.MaxValue);
            mDescriptionLabel.setSize(labelWidth, iconSize);
            mDescriptionLabel.setTextColor(textColor);
            mDescriptionLabel.setAlignment(TextAnchor.MiddleLeft);
            mDescriptionLabel.setTextClipping(TextClipping.Overflow);

            layout.add(mDescriptionLabel);

            // Target icon
            if (mTargetIcon != null)
            {
                if (hasAnyFlag(MessageFlags.ColoredTexture))
                {
                    layout.add(new GuiImage(mTargetIcon, iconSize, GuiFlags.None));
                }
                else
                {
                    layout.add(new GuiModifier(new GuiImage(mTargetIcon, iconSize, GuiFlags.None), iconColor));
                }
            }
            else
            {
                // A spacer keeps the grid at three columns when there is no target icon.
                layout.add(new GuiSpacing(iconSize));
            }

            GuiButton panel = new GuiButton(null, StringList.get("tooltip_message"), GuiElementSize.Large, onTargetClick);
            panel.setRightClickCallback(onRightClick);
            panel.setSize(GuiConstants.getAdjustedSize(PanelWidth), GuiConstants.getAdjustedSize(PanelHeight));
            panel.setBackground(GlobalResources.getUiImage(UiImage.MessageBackground));
            panel.setHoverBackground(GlobalResources.getUiImage(UiImage.MessageBackgroundActive));
            panel.setActiveBackground(GlobalResources.getUiImage(UiImage.MessageBackgroundHover));

            frame.add(panel);
            frame.add(layout);

            mOverlay = new GuiImage(GlobalResources.getUiImage(UiImage.MessageOverlay), panel.getWidth(), panel.getHeight());
            mOverlayModifier = new GuiModifier(mOverlay);
            mOverlayModifier.setColor(new Color(0, 0, 0, 0));

            frame.add(mOverlayModifier);

            mPanel = Singleton<GuiManager>.Instance.createPanel(frame, string.Empty, AlignmentFlags.Left | AlignmentFlags.Bottom, GuiPanelFlags.NoBackground);

            // The panel starts at slot 0 shifted left off-screen, so the first updates slide it
            // in. A new message has at least 20 s left, so getTargetPosition adds no second shift
            // here.
            Vector2 pos = getTargetPosition(0);
            pos.x -= labelWidth * OutOfScreenFactor;

            mPanel.setPosition(pos);
        }

        private void onTargetClick()
        {
            // Clicks are ignored while any modal panel is open. Every handled click also dismisses
            // the message.
            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                if (mTarget is Vector3)
                {
                    Vector3 position = (Vector3)mTarget;
                    // A zero vector is treated as "no location", so there is nothing to focus.
                    if (position != Constants.Vector3Zero)
                    {
                        GameCamera.CurrentInstance.focus(position);
                    }
                }
                else if (mTarget is Milestone)
                {
                    if (!PrimalVisionManager.CurrentInstance.isEnabled())
                    {
                        GameCamera.CurrentInstance.setCameraModeMilestone(mTarget as Milestone);
                    }
                }
                else if (mTarget is PhysicalEntity)
                {
                    PhysicalEntity entity = mTarget as PhysicalEntity;
                    if (entity != null)
                    {
                        GameCamera.CurrentInstance.focus(entity.getPosition());

                        // Traders are focused by the camera but not selected.
                        if (!(entity is Trader))
                        {
                            Selection.CurrentInstance.select(entity);
                        }
                    }
                }
                else if (mTarget is Era)
                {
                    GameGuiManager.CurrentInstance.openPanel(GameAction.OpenPanelTechs);
                }
                else if (mTarget is TechType)
                {
                    TechType techType = mTarget as TechType;
                    GameGuiManager.CurrentInstance.showHelpPanel(techType.getId());
                }
                else if (hasAnyFlag(MessageFlags.Warning | MessageFlags.Hint))
                {
                    // For Warning or Hint messages without a recognised target type, mTarget is
                    // cast to string and used as the help panel id.
                    GameGuiManager.CurrentInstance.showHelpPanel((string)mTarget);
                }
                else if (hasAnyFlag(MessageFlags.Warning))
                {
                    GameGuiManager.CurrentInstance.showHelpPanel((string)mTarget);
                }

                dismiss();
            }
        }

        private void onRightClick()
        {
            if (!Singleton<GuiManager>.Instance.anyModalPanels())
            {
                dismiss();
            }
        }

        /// <summary>
        /// Moves the panel toward its slot without overshooting. It snaps into place once within 1
        /// px on both axes. Horizontal speed is Screen.height pixels per second, and vertical speed
        /// is 0.25 of that: at 1080 px and a 0.02 s step, that is up to 21.6 px in x and 5.4 px in
        /// y.
        /// </summary>
        private void updatePosition(float timeStep, int messageIndex)
        {
            Vector2 targetPos = getTargetPosition(messageIndex);
            Vector2 delta = targetPos - mPanel.getPosition();
            Vector2 absDelta = new Vector2(Mathf.Abs(delta.x), Mathf.Abs(delta.y));

            if (absDelta.x < 1.0f && absDelta.y < 1.0f)
            {
                mPanel.setPosition(targetPos);
            }
            else
            {
                Vector2 scale = new Vector2(
                    Mathf.Min(timeStep * Screen.height, absDelta.x),
                    Mathf.Min(timeStep * Screen.height * SoundDelay, absDelta.y));
                Vector2 direction = new Vector2(Mathf.Sign(delta.x), Mathf.Sign(delta.y));

                mPanel.setPosition(mPanel.getPosition() + Vector2.Scale(scale, direction));
            }
        }

        public Vector2 getTargetPosition(int messageIndex)
        {
            // Slot 0 has the largest y, and each further slot is one adjusted panel height plus
            // half a margin less. Slot 2 gives Screen.height - 3*(h + m/2).
            Vector2 targetPos = new Vector2(GuiConstants.getAdjustedSize(8), Screen.height - (GuiConstants.getAdjustedSize(PanelHeight) + GuiConstants.getMargin() * 0.5f) * (messageIndex + 1));

            if (mTimeLeft < DismissTime)
            {
                targetPos.x -= getLabelWidth() * OutOfScreenFactor;
            }

            return targetPos;
        }

        private float getMargin()
        {
            return GuiConstants.getAdjustedSize(12);
        }

        private float getLabelWidth()
        {
            // If getAdjustedSize returned its argument unchanged, this would be 240 - 4*12 = 192.
            return GuiConstants.getAdjustedSize(240) - getMargin() * 4;
        }

        /// <summary>
        /// Becomes true as soon as dismiss is called or the natural timer reaches 0.5 s, which is
        /// earlier than isTimeUp.
        /// </summary>
        public bool isDismissed()
        {
            return mTimeLeft <= DismissTime;
        }
    }
}
