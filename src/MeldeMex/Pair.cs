/*
 * Generic mutable holder of two values of possibly different types, readable through the public
 * fields or the two getters.
 */
namespace MeldeMex
{
	public class Pair<T, U>
	{
		public T mFirst;
		public U mSecond;
		// --------------------------------------------------
		
		public Pair()
		{
		}
		
		public Pair (T first, U second)
		{
			mFirst = first;
			mSecond = second;
		}
		
		public T getFirst ()
		{
			return mFirst;
		}
		
		public U getSecond ()
		{
			return mSecond;
		}
	}
}
