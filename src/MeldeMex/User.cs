/*
 * Abstract account on the current platform that gives a name, an avatar, per-user file access,
 * readiness and a per-frame update hook.
 */
using UnityEngine;

namespace MeldeMex
{
	public abstract class User
	{
		public abstract bool isReady();
		public abstract void update();

		public abstract string getName();
		public abstract Texture2D getAvatar();
		public abstract FileHelper getFileHelper();
	}
}
