/*
 * Item subcategories spanning food, materials, tools and weapons; Count equals 16.
 */
namespace DawnOfMan
{
public enum                 SubCategory
	{
	Meat,
	Fish,
	Vegetables,
	Construction,
	Raw,
	Metal,
	Textile,
	Spear,
	Knife,
	Fishing,
	Axe,
	Sickle,
	Pick,
	Sword,
	Bow,
	Other,

	Count
	};
}
