/*
 * Shows one slot as a square icon: a background chosen by slot type, the icon of the first held
 * entity, a count when several are held, and a tooltip describing the contents. The constructor
 * fixes the size, the empty-slot background and the empty tooltip. render rereads the slot every
 * frame, so changes in contents show without rebuilding the control. With a callback, an occupied
 * slot acts as a button: render draws it, and onEvent detects the click, plays the skin click
 * sound and calls back with the stored parameter.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
  /// <summary>
  /// Gui control that displays information about a slot, and can react to user input.
  /// </summary>
  public class GuiSlot : GuiControl
  {
    /// <summary>
    /// Built lazily in createStyle during render.
    /// </summary>
    private GUIStyle mButtonStyle;
    private VoidParameterCallback mCallback;
    /// <summary>
    /// Passed unchanged to mCallback on each click.
    /// </summary>
    private object mCallbackParameter;
    private Texture2D mImage;
    private Texture2D mBackgroundImage;
    /// <summary>
    /// Background for an empty slot, picked by slot type in the constructor.
    /// </summary>
    private Texture2D mPreferredBackground;
    private GUIStyle mTextStyle;
    private Vector2 mShadowOffset;
    private GuiElementSize mElementSize;
    /// <summary>
    /// Tooltip shown while the slot holds nothing, picked by slot type in the constructor.
    /// </summary>
    private string mEmptyTooltip;
    private Slot mSlot;

    public GuiSlot(Slot slot, GuiElementSize elementSize, VoidParameterCallback callback = null, object callbackParameter = null)
    {
      mElementSize = elementSize;
      mCallback = callback;
      mCallbackParameter = callbackParameter;
      // Square control, one icon size on each side.
      mRect.width = GuiConstants.getIconSize(elementSize);
      mRect.height = mRect.width;
      // Checked top to bottom and the first match wins. Types without a branch here, such as Wood
      // or Rock, fall through to the capacity check.
      if( slot.getSlotType() == SlotType.Human )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotHuman);
      }
      else if( slot.getSlotType() == SlotType.Animal )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotAnimal);
      }
      else if( slot.getSlotType() == SlotType.Tool )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotTool);
      }
      else if( slot.getSlotType() == SlotType.Clothing )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotClothing);
      }
      else if( slot.getSlotType() == SlotType.Food )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotFood);
      }
      else if( slot.getSlotType() == SlotType.AnimalFood )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotFood);
      }
      else if( slot.getSlotType() == SlotType.SingleResource && slot.getSingleResourceType() == EntityTypeConstants.CurrentInstance.getLogType() )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotWood);
      }
      else if( slot.getCapacity() > 1 )
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.SlotMultiple);
      }
      else
      {
        mPreferredBackground = GlobalResources.getIcon(Icon.Slot);
      }
      // Initial value only; render recomputes it every frame.
      if( slot.getAmount() == 0 )
      {
        mBackgroundImage = mPreferredBackground;
      }
      else
      {
        mBackgroundImage = GlobalResources.getIcon(Icon.Slot);
      }
      mSlot = slot;
      // This chain differs from the background chain: Wood, Rock and every SingleResource slot get
      // their own text here.
      if( mSlot.getSlotType() == SlotType.Human )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_human");
      }
      else if( mSlot.getSlotType() == SlotType.Animal )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_animal");
      }
      else if( mSlot.getSlotType() == SlotType.Tool )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_tool");
      }
      else if( mSlot.getSlotType() == SlotType.Food )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_food");
      }
      else if( mSlot.getSlotType() == SlotType.AnimalFood )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_animal_food");
      }
      else if( mSlot.getSlotType() == SlotType.Clothing )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_clothing");
      }
      else if( mSlot.getSlotType() == SlotType.SingleResource )
      {
        // The resource type's name is inserted into the localized text.
        mEmptyTooltip = StringList.get("tooltip_slot_single_resource", mSlot.getSingleResourceType().getName());
      }
      else if( mSlot.getSlotType() == SlotType.Wood )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_wood");
      }
      else if( mSlot.getSlotType() == SlotType.Rock )
      {
        mEmptyTooltip = StringList.get("tooltip_slot_rock");
      }
      else if( mSlot.getCapacity() > 1 )
      {
        // Example: a generic slot with capacity 3 passes "3" into the multi-slot text.
        mEmptyTooltip = StringList.get("tooltip_slot_multi", mSlot.getCapacity().ToString());
      }
      else
      {
        mEmptyTooltip = StringList.get("tooltip_slot");
      }
      // Two pixels scaled by the GUI size helper, used as the text shadow offset.
      float shadowOffset = GuiConstants.getAdjustedSize(2);
      mShadowOffset = new Vector2(shadowOffset, shadowOffset);
    }

    override public void render()
    {
      createStyle();
      EntityType entityType = mSlot.getEntityType();
      if( mSlot.getAmount() > 0 )
      {
        mBackgroundImage = GlobalResources.getIcon(Icon.Slot);
        // Only the first entity's icon is shown, however many the slot holds.
        mImage = mSlot.getEntity(0).getIcon();
      }
      else
      {
        mBackgroundImage = mPreferredBackground;
        mImage = null;
      }
      GUI.DrawTexture(mRect, mBackgroundImage);
      if( mImage != null )
      {
        if( mCallback != null )
        {
          // Drawn as a button only for its hover and pressed backgrounds; the return value is
          // ignored here, and clicks are handled in onEvent.
          GUI.Button(mRect, mImage, mButtonStyle);
        }
        else
        {
          GUI.DrawTexture(mRect, mImage);
        }
      }
      string tooltip = string.Empty;
      string content = string.Empty;
      // Human and animal slots show the first occupant's entity tooltip and no count.
      if( mSlot.getSlotType() == SlotType.Human || mSlot.getSlotType() == SlotType.Animal )
      {
        tooltip = (mSlot.getAmount() > 0) ? "Entity:" + mSlot.getEntity(0).getId() : mEmptyTooltip;
        // Invisible label that only carries the tooltip.
        GUI.Label(mRect, new GUIContent(string.Empty, null, tooltip));
      }
      else if( entityType != null )
      {
        int count = mSlot.getAmount();
        // Example: type 2 holding entities 5, 6 and 7 gives
        // "EntityType:2,Entity:5,Entity:6,Entity:7" and the count text "3".
        tooltip = "EntityType:" + entityType.getId();
        for( int i = 0; i < count; i++ )
        {
          tooltip = tooltip + ",Entity:" + mSlot.getEntity(i).getId();
        }
        // A single item shows no number.
        if( count > 1 )
        {
          content = count.ToString();
        }
      }
      else
      {
        tooltip = mEmptyTooltip;
      }
      Color color = GUI.color;
      // The first pass, in black at the current rect, is the shadow; the color is restored before
      // the second pass.
      GUI.color = Constants.ColorBlack;
      GUI.Label(mRect, new GUIContent(content, null, tooltip), mTextStyle);
      GUI.color = color;
      // Moves mRect itself up and left by the shadow offset, so the black copy lies below and to
      // the right of the visible text.
      mRect.position -= mShadowOffset;
      GUI.Label(mRect, new GUIContent(content, null, tooltip), mTextStyle);
    }

    override public void onEvent()
    {
      // mImage is set by render, so a click only counts if the slot was occupied at the last
      // render; GUI.Button returns true in the event that completes the click.
      if( mImage != null && mCallback != null && GUI.Button(mRect, mImage, mButtonStyle) == true )
      {
        Singleton<SfxPlayer>.Instance.play2D(Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Click), AudioFlags.None);
        mCallback.Invoke(mCallbackParameter);
      }
    }

    private void createStyle()
    {
      if( mTextStyle == null )
      {
        mTextStyle = new GUIStyle(GUI.skin.label);
        mTextStyle.padding = new RectOffset(0, 0, 0, 0);
        mTextStyle.alignment = TextAnchor.LowerRight;
        mTextStyle.fontStyle = FontStyle.Bold;
        mTextStyle.fontSize = GuiConstants.getFontSize(mElementSize);
        // Overflow clipping lets the count extend past the icon square.
        mTextStyle.clipping = TextClipping.Overflow;
      }
      if( mButtonStyle == null )
      {
        GuiManager guiManager = Singleton<GuiManager>.Instance;
        GuiSkin skin = guiManager.getSkin();
        mButtonStyle = new GUIStyle(GUI.skin.button);
        mButtonStyle.padding = new RectOffset(0, 0, 0, 0);
        // With no normal background the button is invisible until hover or press shows the skin
        // textures.
        mButtonStyle.normal.background = null;
        mButtonStyle.hover.background = skin.getTexture(SkinTexture.SmallButtonHover);
        mButtonStyle.active.background = skin.getTexture(SkinTexture.SmallButtonActive);
      }
    }
  }
}
