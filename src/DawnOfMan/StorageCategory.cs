/*
 * Storage categories for wood and rock; Count equals 2.
 */
namespace DawnOfMan
{
public enum					StorageCategory
    {
	Wood,
	Rock,

	Count
    };
}
