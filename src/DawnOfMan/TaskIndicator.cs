/*
 * Task indicator kinds; None comes last with value 2, not zero.
 */
namespace DawnOfMan
{
public enum                 TaskIndicator
    {
	Permanent,
	Temporary,
	None
	};
}
