/*
 * Interface image keys for backgrounds, overlays, boxes, buttons with active and hover variants,
 * separators and frames; Count equals 20.
 */
namespace DawnOfMan
{
public enum                 UiImage
	{
    ResourceBackground,
    AlertOverlay,
    MessageBackground,
	MessageBackgroundActive,
	MessageBackgroundHover,
    HelpButton,
	HelpButtonActive,
	HelpButtonHover,
    MessageOverlay,
	TitleBackground,
    AlphaGradient,
    BoxTask,
	BoxPanelMain,
	BoxQuickPanelGeneral,
    ButtonCraft,

	TitleSeparator,
	LocationSelectSeparator,
	ScenarioSelectSeparator,
	ImageFrame,
	UiMarker,
    
	Count
    };
}
