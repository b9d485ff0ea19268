namespace MeldeMex
{
	// Base class for singletons
	public abstract class Singleton<T> where T : Singleton<T>, new()
	{
		// The instance of the singleton
		public static T mInstance;
		// ---------------------------------

		protected Singleton()
		{
		}

		// Retrieves the instance of this singleton
		public static T Instance
		{
			get
			{
				// Created lazily and not thread-safe. After destroy, the next access creates a new
				// instance.
				if(mInstance == null)
					mInstance = new T();
				
				return mInstance;
			}
		}

		// Destroys this singleton
		public virtual void destroy()
		{
			mInstance = null;
		}
	}
}
