/*
 * Connects the game platform layer to Steam through Steamworks. It starts the Steam API, tracks
 * unlocked achievements, sets rich presence, lists installed workshop items and opens the workshop
 * in the overlay. When initialization fails, achievement, presence and workshop calls to Steam are
 * skipped, and the class keeps a placeholder user and local achievement tracking. Steam results
 * arrive only through callbacks registered in the constructor, and those run only when update
 * calls SteamAPI.RunCallbacks. So update must be called regularly for achievement state and
 * workshop notifications to arrive, and destroy shuts the API down.
 */
using System.Collections.Generic;
using UnityEngine;
using Steamworks;

namespace MeldeMex
{
    public class GameApiSteam : GameApiGenericBase
    {
        public GameApiSteam(ParamsSteam parameters)
            : base(parameters)
        {
            // mAvailable records whether Init succeeded and gates the achievement, presence and
            // workshop calls below.
            mAvailable = SteamAPI.Init();
            if (mAvailable)
            {
                mAppId = SteamUtils.GetAppID();
                Debug.Log("SteamWorks initialized, AppId: " + mAppId);
                // The request is asynchronous; its result arrives later through
                // onUserStatsReceived, which fills mCompletedAchievements.
                if (!SteamUserStats.RequestCurrentStats())
                {
                    Debug.LogWarning("Failed requesting steam user stats");
                }

                // The callback objects are kept in fields so the registrations stay referenced for
                // as long as this object lives.
                mItemInstalled = Callback<ItemInstalled_t>.Create(onItemInstalled);
                mItemSubscribed = Callback<RemoteStoragePublishedFileSubscribed_t>.Create(onItemSubscribed);
                mItemUnsubscribed = Callback<RemoteStoragePublishedFileUnsubscribed_t>.Create(onItemUnsubscribed);
                mUserStatsReceived = Callback<UserStatsReceived_t>.Create(onUserStatsReceived);
                mAchievementStored = Callback<UserAchievementStored_t>.Create(onAchievementStored);
                mUser = new UserSteam(SteamFriends.GetPersonaName(), parameters.RegisteredFolders);
            }
            else
            {
                mUser = new UserSteam("Not signed in", parameters.RegisteredFolders);
            }
        }

        public override string getName()
        {
            return "Steam";
        }

        public override void unlockAchievement(string id)
        {
            checkReady();
            // The id is recorded locally before any Steam call, so isAchievementUnlocked reports
            // it even when Steam is unavailable or the upload fails.
            mCompletedAchievements.Add(id);
            if (mAvailable)
            {
                // SetAchievement only changes the local stats, and StoreStats then uploads them.
                if (!SteamUserStats.SetAchievement(id))
                {
                    Debug.LogWarning("Failed to send achievement to steam: " + id);
                }
                if (!SteamUserStats.StoreStats())
                {
                    Debug.LogWarning("Faled to store stats");
                }
            }
            else
            {
                Debug.LogWarning("Steam not initialized, can not set achievement: " + id);
            }
        }

        public override bool isAchievementUnlocked(string id)
        {
            checkReady();
            // Answers from the local set only, which holds ids unlocked this session plus those
            // reported in the stats callback; until that callback arrives, earlier unlocks read as
            // false.
            return mCompletedAchievements.Contains(id);
        }

        protected override void setRichPresenceInternal(string id)
        {
            checkReady();
            if (mAvailable)
            {
                // steam_display takes a localization token, hence the "#" prefix: the id "InMenu"
                // is sent as "#InMenu".
                SteamFriends.SetRichPresence("steam_display", "#" + id);
            }
        }

        private void onUserStatsReceived(UserStatsReceived_t callback)
        {
            Debug.Log("Steam user stats received, game: " + callback.m_nGameID + ", status: " + callback.m_eResult);
            // Callbacks for other games or failed requests are ignored. On success, each
            // achievement that Steam reports as completed is added to the local set.
            if (callback.m_nGameID == mAppId.m_AppId && callback.m_eResult == EResult.k_EResultOK)
            {
                uint numAchievements = SteamUserStats.GetNumAchievements();

                for (uint i = 0; i < numAchievements; ++i)
                {
                    string achievementName = SteamUserStats.GetAchievementName(i);
                    bool completed = false;
                    SteamUserStats.GetAchievement(achievementName, out completed);
                    if (completed)
                    {
                        mCompletedAchievements.Add(achievementName);
                    }
                }
            }
        }

        private void onAchievementStored(UserAchievementStored_t callback)
        {
            if (callback.m_nGameID == mAppId.m_AppId)
            {
                Debug.Log("Steam achievement stored: " + callback.m_rgchAchievementName);
            }
        }

        /// <summary>
        /// All three item callbacks only forward to the single callback set through
        /// setWorkshopItemsChangedCallback, and they do nothing until one is set.
        /// </summary>
        private void onItemSubscribed(RemoteStoragePublishedFileSubscribed_t callback)
        {
            if (mItemsChangedCallback != null)
            {
                mItemsChangedCallback();
            }
        }

        private void onItemInstalled(ItemInstalled_t callback)
        {
            if (mItemsChangedCallback != null)
            {
                mItemsChangedCallback();
            }
        }

        private void onItemUnsubscribed(RemoteStoragePublishedFileUnsubscribed_t callback)
        {
            if (mItemsChangedCallback != null)
            {
                mItemsChangedCallback();
            }
        }

        public override bool isCommunityContentEnabled()
        {
            return true;
        }

        public override bool isWorkshopEnabled()
        {
            return true;
        }

        public override List<string> getWorkshopItems()
        {
            if (mAvailable)
            {
                int maxItems = (int)SteamUGC.GetNumSubscribedItems();
                // The buffer holds at least 256 ids, and more when more are subscribed; with 3
                // subscriptions it has 256 slots and GetSubscribedItems returns 3.
                PublishedFileId_t[] subscribedIds = new PublishedFileId_t[Mathf.Max(maxItems, 256)];
                List<string> returnPaths = new List<string>();
                int numSubscribed = (int)SteamUGC.GetSubscribedItems(subscribedIds, (uint)subscribedIds.Length);
                for (int i = 0; i < numSubscribed; i++)
                {
                    string path = null;
                    ulong size = 0;
                    uint timestamp = 0;
                    // Only installed items have a folder path, so items not yet installed are left
                    // out of the list.
                    if (SteamUGC.GetItemInstallInfo(subscribedIds[i], out size, out path, 4096, out timestamp))
                    {
                        returnPaths.Add(path);
                    }
                }
                return returnPaths;
            }

            // Null here means Steam is unavailable, which differs from an empty list meaning no
            // installed items.
            return null;
        }

        public override void setWorkshopItemsChangedCallback(VoidCallback callback)
        {
            mItemsChangedCallback = callback;
        }

        public override void openWorkshop(string tag)
        {
            if (mAvailable)
            {
                string url = "https://steamcommunity.com/app/" + mAppId + "/workshop/";
                // A null tag opens the game's workshop page; otherwise the overlay browses
                // workshop items filtered by that tag.
                if (tag != null)
                {
                    url = "http://steamcommunity.com/workshop/browse/?appid=" + mAppId + "&requiredtags[]=" + tag;
                }
                SteamFriends.ActivateGameOverlayToWebPage(url);
            }
        }

        public override void update(float timeStep)
        {
            // Pumps queued Steam callbacks on the calling thread before the base update runs.
            SteamAPI.RunCallbacks();
            base.update(timeStep);
        }

        public override void destroy()
        {
            // Shutdown is called whether or not Init succeeded.
            SteamAPI.Shutdown();
            Debug.Log("Shutting down steam");
            base.destroy();
        }

        public bool isSteamAvailable()
        {
            return mAvailable;
        }

        public class ParamsSteam : GameApi.Params
        {
            public ParamsSteam(string[] registeredFolders)
                : base(registeredFolders)
            { }
        }

        private AppId_t mAppId;
        private bool mAvailable = false;
        private VoidCallback mItemsChangedCallback;

        protected Callback<ItemInstalled_t> mItemInstalled;
        protected Callback<RemoteStoragePublishedFileSubscribed_t> mItemSubscribed;
        protected Callback<RemoteStoragePublishedFileUnsubscribed_t> mItemUnsubscribed;
        protected Callback<UserStatsReceived_t> mUserStatsReceived;
        protected Callback<UserAchievementStored_t> mAchievementStored;

        private HashSet<string> mCompletedAchievements = new HashSet<string>();
    }
}
