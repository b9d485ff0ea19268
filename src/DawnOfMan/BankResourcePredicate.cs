/*
 * Delegate type for a yes-or-no test applied to one Bank.
 */
namespace DawnOfMan
{
	public delegate bool BankResourcePredicate(Bank bank);
}
