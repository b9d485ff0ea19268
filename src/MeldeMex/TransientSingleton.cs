/*
 * Lets at most one instance of each subclass T exist at a time: the constructor registers it as
 * CurrentInstance, and destroy frees the slot for the next one.
 */
using UnityEngine;

namespace MeldeMex
{
	public abstract class TransientSingleton<T> where T : TransientSingleton<T>
	{
		private static T mCurrentInstance;
			
		public TransientSingleton()
		{
			if (mCurrentInstance != null)
			{
				throw new GameException("Transient singleton is probably not calling destroy on the base class: " + GetType().Name);
			}
				
			mCurrentInstance = (T)this;
		}
			
		public static T CurrentInstance
		{
			get { return mCurrentInstance; }
		}
			
		public virtual void destroy()
		{
			mCurrentInstance = null;
		}
	}
}
