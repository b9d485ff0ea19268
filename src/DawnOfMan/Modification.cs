/*
 * A single node modification kind; Count, placed after it, equals 1.
 */
namespace DawnOfMan
{
public enum                 Modification
    {
	MakeNodeShallow,

	Count
    };
}
