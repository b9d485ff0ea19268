/*
 * Task scope choice: All is zero and DirectOnly is one.
 */
namespace DawnOfMan
{
public enum                 TaskType
    {
	All,
	DirectOnly
	};
}
