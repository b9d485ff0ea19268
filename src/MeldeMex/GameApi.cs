/*
 * Provides one global platform service object. The constructor stores the first instance in a
 * static field and throws on a second, and Instance returns it or throws if none exists yet.
 * Subclasses supply user, achievement, readiness and rich presence behavior, while the base class
 * filters out repeated rich presence ids and reaches files through the current user. Workshop and
 * community content default to disabled, with no items.
 */
using System;
using System.Collections.Generic;

namespace MeldeMex
{
	public abstract class GameApi
	{
		public class Params
		{
			public readonly string[] RegisteredFolders;

			protected Params(string[] registeredFolders)
			{
				RegisteredFolders = registeredFolders;
			}
		}

		protected static GameApi mInstance = null;

		private string mRichPresenceId;

		protected GameApi()
		{
			// A second construction throws, even when it comes from a different subclass.
			if (mInstance != null)
			{
				throw new Exception("GameApi has already been instantiated");
			}

			mInstance = this;
		}

		public static GameApi Instance
		{ 
			get
			{
				if (mInstance == null)
				{
					throw new Exception("GameApi must be instantiated before use");
				}

				return mInstance;
			}
		}

		public abstract string getName();
		public abstract void destroy();
		public abstract void update(float timeStep);
		public abstract bool isReady();

		public abstract User getUser();

		public abstract void unlockAchievement(string id);
		public abstract bool isAchievementUnlocked(string id);

		protected abstract void setRichPresenceInternal(string id);

		public void setRichPresence(string id)
		{
			// Only a change of id reaches the platform. Because mRichPresenceId starts as null, a
			// first call with null does nothing.
			if (id != mRichPresenceId)
			{
				mRichPresenceId = id;
				setRichPresenceInternal(id);
			}
		}

		public FileHelper getFileHelper()
		{
			// Returns null when getUser returns null instead of throwing.
			FileHelper fileHelper = null;
			User user = getUser();
			if (user != null)
			{
				fileHelper = user.getFileHelper();
			}

			return fileHelper;
		}

		public virtual bool isCommunityContentEnabled()
		{
			return false;
		}

		public virtual bool isWorkshopEnabled()
		{
			return false;
		}

		public virtual System.Collections.Generic.List<string> getWorkshopItems()
		{
			return null;
		}

		public virtual void openWorkshop(string tag)
		{
		}

		public virtual void setWorkshopItemsChangedCallback(VoidCallback callback)
		{
		}
	}
}
