// Stand-in for the Steam client API (Steamworks.NET, namespace Steamworks): a signed-in local client.
// Achievements are kept in memory for the run and reported through the callbacks that
// SteamAPI.RunCallbacks dispatches; there are no workshop items.
using System;
using System.Collections.Generic;

namespace Steamworks
{
	/// <summary>
	/// Result structs posted by the stat calls wait in a queue until SteamAPI.RunCallbacks hands
	/// each one to every handler registered through Callback&lt;T&gt;.Create for its exact type;
	/// Shutdown drops handlers and queued results alike.
	/// </summary>
	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultFail = 2
	}

	public struct AppId_t
	{
		public uint m_AppId;

		public AppId_t(uint value)
		{
			m_AppId = value;
		}

		public override string ToString()
		{
			return m_AppId.ToString();
		}
	}

	public struct PublishedFileId_t
	{
		public ulong m_PublishedFileId;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
	}

	public struct ItemInstalled_t
	{
		public AppId_t m_unAppID;
		public PublishedFileId_t m_nPublishedFileId;
	}

	public struct RemoteStoragePublishedFileSubscribed_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public AppId_t m_nAppID;
	}

	public struct RemoteStoragePublishedFileUnsubscribed_t
	{
		public PublishedFileId_t m_nPublishedFileId;
		public AppId_t m_nAppID;
	}

	public class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		private DispatchDelegate mHandler;

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> callback = new Callback<T>();
			callback.mHandler = func;
			SteamAPI.register(typeof(T), param => callback.mHandler((T)param));
			return callback;
		}
	}

	public static class SteamAPI
	{
		// The SDK's test app id.
		internal static readonly AppId_t AppId = new AppId_t(480);

		private static readonly Dictionary<Type, List<Action<object>>> mHandlers = new Dictionary<Type, List<Action<object>>>();
		private static readonly Queue<object> mPending = new Queue<object>();

		/// <summary>
		/// This always returns true here, whereas the real Init returns false when the Steam client
		/// isn't running.
		/// </summary>
		public static bool Init()
		{
			return true;
		}

		public static void RunCallbacks()
		{
			while(mPending.Count > 0)
			{
				object result = mPending.Dequeue();
				List<Action<object>> handlers;
				if(mHandlers.TryGetValue(result.GetType(), out handlers))
				{
					foreach(Action<object> handler in handlers.ToArray())
					{
						handler(result);
					}
				}
			}
		}

		public static void Shutdown()
		{
			mHandlers.Clear();
			mPending.Clear();
		}

		internal static void register(Type type, Action<object> handler)
		{
			if(!mHandlers.ContainsKey(type))
			{
				mHandlers[type] = new List<Action<object>>();
			}
			mHandlers[type].Add(handler);
		}

		internal static void post(object result)
		{
			mPending.Enqueue(result);
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			return SteamAPI.AppId;
		}
	}

	public static class SteamUserStats
	{
		// Achievement names in the order they were first set, with their state.
		private static readonly List<string> mNames = new List<string>();
		private static readonly Dictionary<string, bool> mAchieved = new Dictionary<string, bool>();
		private static readonly List<string> mUnstored = new List<string>();

		public static bool RequestCurrentStats()
		{
			SteamAPI.post(new UserStatsReceived_t { m_nGameID = SteamAPI.AppId.m_AppId, m_eResult = EResult.k_EResultOK });
			return true;
		}

		/// <summary>
		/// Any name is accepted and counted here; the real call returns false for a name the app
		/// doesn't define.
		/// </summary>
		public static bool SetAchievement(string pchName)
		{
			if(!mAchieved.ContainsKey(pchName))
			{
				mNames.Add(pchName);
			}
			mAchieved[pchName] = true;
			mUnstored.Add(pchName);
			return true;
		}

		public static bool StoreStats()
		{
			foreach(string name in mUnstored)
			{
				SteamAPI.post(new UserAchievementStored_t { m_nGameID = SteamAPI.AppId.m_AppId, m_rgchAchievementName = name });
			}
			mUnstored.Clear();
			return true;
		}

		public static uint GetNumAchievements()
		{
			return (uint)mNames.Count;
		}

		public static string GetAchievementName(uint iAchievement)
		{
			return iAchievement < mNames.Count ? mNames[(int)iAchievement] : "";
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			return mAchieved.TryGetValue(pchName, out pbAchieved);
		}
	}

	public static class SteamFriends
	{
		private static readonly Dictionary<string, string> mRichPresence = new Dictionary<string, string>();

		public static string GetPersonaName()
		{
			return Environment.UserName;
		}

		public static bool SetRichPresence(string pchKey, string pchValue)
		{
			mRichPresence[pchKey] = pchValue;
			return true;
		}

		public static void ActivateGameOverlayToWebPage(string pchURL)
		{
			Console.WriteLine("Steam overlay: " + pchURL);
		}
	}

	public static class SteamUGC
	{
		public static uint GetNumSubscribedItems()
		{
			return 0;
		}

		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
		{
			return 0;
		}

		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			punSizeOnDisk = 0;
			pchFolder = null;
			punTimeStamp = 0;
			return false;
		}
	}
}
