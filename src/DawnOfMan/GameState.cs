/*
 * Abstract base for game states, whose lifecycle, update and GUI hooks default to doing nothing.
 * By default a state reports itself loaded, with progress 1.0, needing no loading screen, and
 * giving a null loading texture; subclasses override only the hooks they need.
 */
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
	public abstract class GameState
	{
		protected GameState()  {}

		public virtual void init()  {}
		public virtual void destroy()  {}
		public virtual void updateLoad()  {}
		public virtual void onReady() {}

		public virtual bool isLoaded()
		{
			return true;
		}

		public virtual float getLoadProgress()
		{
			return 1.0f;
		}

		public virtual bool requiresLoadingScreen()
		{
			return false;
		}

		public virtual void fixedUpdate(float timeStep, int frameIndex)  {}
		public virtual void update(float timeStep)  {}
		public virtual void onGui()	 {}

		public virtual void onPostRender() {}

		public virtual Texture2D getLoadingScreen()
		{
			return null;
		}
	}
}
