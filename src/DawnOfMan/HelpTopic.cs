using MeldeMex;
using UnityEngine;
using System.Collections.Generic;

namespace DawnOfMan {

	/// <summary>
	/// One help page: its id (also an entity type or tree prototype id for those pages), the
	/// title and description already in the current language, an optional context line (null
	/// when there is none), an icon and the link groups shown under it. The panel reads no flags.
	/// </summary>
	public class HelpTopic {
		private string mId;
		private string mTitle;
		private string mDescription;
		private string mContext;
		private Texture2D mIcon;
		private List<HelpLinkGroup> mLinkGroups = new List<HelpLinkGroup>();

		public HelpTopic(string id, string title, string description, string context, Texture2D icon, HelpFlags flags) {
			mId = id;
			mTitle = title;
			mDescription = description;
			mContext = context;
			mIcon = icon;
		}

		public string getId() {
			return mId;
		}

		public string getTitle() {
			return mTitle;
		}

		public string getDescription() {
			return mDescription;
		}

		public string getContext() {
			return mContext;
		}

		public Texture2D getIcon() {
			return mIcon;
		}

		public void addLinkGroup(HelpLinkGroup linkGroup) {
			mLinkGroups.Add(linkGroup);
		}

		public HelpLinkGroup getLinkGroup(int i) {
			return mLinkGroups[i];
		}

		public int getLinkGroupCount() {
			return mLinkGroups.Count;
		}
	}
}
