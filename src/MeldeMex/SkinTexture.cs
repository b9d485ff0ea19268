/*
 * Skin texture keys for boxes, selectors, bars, scroll bars and arrows, with most button kinds
 * given in base, hover and active triples.
 */
namespace MeldeMex
{
public enum                 	SkinTexture
	{ 
    BoxTooltip,
    BoxPanel,
	BoxPanelSmall,
    BoxLayout,
	BoxLayoutSmall,
    Button,
    ButtonHover,
    ButtonActive,
    SelectorLeft,
    SelectorRight,
	BigSelectorLeft,
	BigSelectorRight,
	WideButton,
	WideButtonHover,
	WideButtonActive,
	SmallButton,
	SmallButtonHover,
	SmallButtonActive,
	SmallWideButton,
	SmallWideButtonHover,
	SmallWideButtonActive,
	LoadButton,
	LoadButtonHover,
	LoadButtonActive,
    ScenarioButton,
    ScenarioButtonHover,
    ScenarioButtonActive,
	BoxPanelDetailLeft,
	BoxPanelDetailRight,
	Checkbox,
	CloseWindow,
	BarHorizontal,
	BarHorizontalNarrow,
	BarVertical,
	ButtonBar,
	ScrollBarBackground,
	ScrollBarMarker,
	ArrowHorizontal,
	ArrowVertical,

	/// <summary>
	/// Equals 39; inserting a key shifts every later value, including this one.
	/// </summary>
	Count
	};
}
