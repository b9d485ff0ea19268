/*
 * A limit is a fixed amount, unbounded, or a percentage.
 */
namespace DawnOfMan
{
public enum                     LimitType
    {
	Amount,
	Infinity,
	Percentage
	};
}
