/*
 * Central store of UI fonts, colours and selection widths, kept as serialized fields on a prefab
 * component. Instance loads that prefab from resources on first use and caches the component, so
 * later calls get the same object. The values in use are those saved on the prefab; the field
 * initializers here only give defaults for the component.
 */
using UnityEngine;
using System.CodeDom;
using MeldeMex;

namespace DawnOfMan
{
public class GuiSettings : MonoBehaviour
{
	/// <summary>
	/// Font definitions, assigned on the prefab.
	/// </summary>
	[Header("Fonts")]
	public FontDefinition TitleFont;
	public FontDefinition MainFont;
	public FontDefinition MainFontBold;
	public FontDefinition MainFontItalic;
	public FontDefinition SmallFont;

	const int ColorAlpha = 150;

	[Header("General UI colors")]
	public Color32 TextColor = Constants.ColorWhite;
	public Color32 TextColorDark = Constants.ColorWhite;
	public Color32 TextColorTitles = Constants.ColorWhite;
	public Color32 TextColorBright = Constants.ColorWhite;
	public Color32 TextColorSelectedLocation = Constants.ColorWhite;
	public Color32	IconColor = Constants.ColorWhite;
	public Color32	ButtonIconColor = Constants.ColorWhite;
	public Color32	ButtonTextColor = Constants.ColorWhite;
	public Color32	ButtonTextColorHover = Constants.ColorWhite;

	[Header("Specific UI colors")]
	public Color32 StatIconColor = Constants.ColorWhite;
	public Color32 MessageTextColor = Constants.ColorWhite;
	public Color32 MessageIconColor = Constants.ColorWhite;

	[Header("Techs Panel")]
	public Color32 TechPanelTextUnlockedColor = Constants.ColorWhite;
	public Color32 TechPanelTextCurrentColor = Constants.ColorWhite;
	public Color32 TechPanelTextLockedColor = Constants.ColorWhite;
	public Color32 TechPanelIconUnlockedColor = Constants.ColorWhite;
	public Color32 TechPanelIconLockedColor = Constants.ColorWhite;
	public Color32 TechPanelKnowledgeIconColor = Constants.ColorWhite;
	public Color32 TechPanelKnowledgeTextColor = Constants.ColorWhite;

	[Header("Bar colors")]
	public Color32 BarNeutral = Constants.ColorWhite;
	public Color32 BarBlue = Constants.ColorCyan;
	public Color32 BarGreen = Constants.ColorGreen;
	public Color32 BarRed = Constants.ColorRed;
	public Color32 BarOrange = Constants.ColorOrange;
	public Color32 BarYellow= Constants.ColorYellow;

	[Header("Selection")]
	public float SelectionOutlineWidth = 0.25f;
	public float SelectionCircleWidth = 0.4f;
	/// <summary>
	/// Work-area objects use the same outline hue with alpha 32 instead of 96, so their outline is
	/// fainter.
	/// </summary>
	public Color32 SelectionOutlineColor = new Color32(208, 189, 50, 96);
	public Color32 SelectionOutlineWorkAreaObjects = new Color32(208, 189, 50, 32);
	public Color32 MarkerColor = Color.yellow;
	public Color32 DirectTaskColor = Color.white;
	/// <summary>
	/// Orange at full opacity.
	/// </summary>
	public Color32 HighPriorityTaskColor = new Color32(255, 128, 0, 255);
	public Color32 InvalidTaskColor = Color.red;

	[Header("Primal Vision")]
	public Color[] EntityDangerColors = new Color[5];
	/// <summary>
	/// Resident, resource and tree colours share one default of light cyan at alpha 150.
	/// </summary>
	public Color32 ResidentColor = new Color32(128, 255, 255, 150);
	public Color32 ResourceColor = new Color32(128, 255, 255, 150);
	public Color32 TreeColor = new Color32(128, 255, 255, 150);
	public Color32 WorkAreaColor = new Color32(139, 69, 19, 150);         // SaddleBrown
	public Color32 WorkAreaSecondaryColor = new Color32(255, 255, 128, 150);

	/// <summary>
	/// Cached component, shared by every caller of Instance.
	/// </summary>
	private static GuiSettings mGuiSettings;

	public static GuiSettings Instance
	{
		get
		{
			// Only the first access, or any access while the cache is still null, loads the
			// prefab; later calls return the cached component.
			if(mGuiSettings == null)
			{
				string path = "Gui/PrefabGuiSettings"; 
				GameObject asset = ResourceUtil.load<GameObject>(path);

				mGuiSettings = asset.GetComponent<GuiSettings>();
			}

			return mGuiSettings;
		}
	}
}
}
