/*
 * Status flags that begin at bit one, so no member uses the value 1.
 */
namespace DawnOfMan
{
public enum         	StatusFlags
	{
	None                		= 0,
	AttackingSettlement   		= 1<<1,
	Victorious        			= 1<<2,
	}
}
