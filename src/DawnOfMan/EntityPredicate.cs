/*
 * Generic test on one entity with an extra untyped parameter argument.
 */
namespace DawnOfMan
{
	public delegate bool EntityPredicate<T>(T entity, object parameter);
}
