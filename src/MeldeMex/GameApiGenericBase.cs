/*
 * Gives platform services a generic user whose file helper is built from the registered folders,
 * and makes readiness depend on that user. getUser and checkReady throw until the user reports
 * ready, and update forwards to the user only after that.
 */
using System;

namespace MeldeMex
{
	// This extra class is just for consistency with Steam
	public abstract class GameApiGenericBase : GameApi
	{
		protected User mUser;

		public GameApiGenericBase(Params parameters)
		{
			mUser = new UserGeneric(parameters.RegisteredFolders);
		}

		public override void destroy()
		{
		}

		public override void update(float timeStep)
		{
			if (!isReady())
			{
				return;
			}

			mUser.update();
		}

		public override bool isReady()
		{
			return mUser != null && mUser.isReady();
		}

		protected void checkReady()
		{
			if (!isReady())
			{
				throw new Exception("GameApi is not ready yet");
			}
		}

		public override User getUser()
		{
			checkReady();
			return mUser;
		}
	}
}
