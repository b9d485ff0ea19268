/*
 * Four save kinds, valued 0 to 3 in declaration order.
 */
namespace DawnOfMan
{
public enum SaveType
	{
	Quick,
	Auto,
	Hardcore,
	Save
	};
}
