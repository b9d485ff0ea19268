/*
 * Quick panel layouts; Count equals 10, one per layout above.
 */
namespace DawnOfMan
{
public enum                 QuickPanelLayout
    {
	General,
	Resources,
	GroupedResources,
	Transports,
	Animals,
	Speed,
	Defense,
	FoodChart,
	StrawChart,
	Selector,

	Count
	};
}
