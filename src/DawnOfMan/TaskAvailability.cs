/*
 * Tri-state availability: Unknown is zero, followed by Yes and No.
 */
namespace DawnOfMan
{
public enum                 TaskAvailability
	{
	Unknown,
	Yes,
	No
	};
}
