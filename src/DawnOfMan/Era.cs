/*
 * Six eras in chronological order, Paleolithic 0 to IronAge 5; Count is 6.
 */
namespace DawnOfMan
{
	public enum Era
	{
		Paleolithic,
		Mesolithic,
		Neolithic,
		CopperAge,
		BronzeAge,
		IronAge,
		Count
	}
}
