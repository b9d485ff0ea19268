/*
 * Slot types, ten in all, which is the value of Count.
 */
namespace DawnOfMan
{
public enum SlotType
	{
	Resource,
	Human,
	Animal,
	AnimalFood,
	Tool,
	Food,
	Clothing,
	SingleResource,
	Wood,
	Rock,

	Count
	};
}
