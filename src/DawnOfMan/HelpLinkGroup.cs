using MeldeMex;
using System.Collections.Generic;

namespace DawnOfMan {

	/// <summary>
	/// A named list of links, each the id of a help topic, resolved through HelpManager.findTopic
	/// when the page is shown. The name is a string id; an unnamed group shows no heading. The
	/// panel lists groups in the order they were added to the topic, so the order given here is
	/// not used.
	/// </summary>
	public class HelpLinkGroup {
		private string mName;
		private List<string> mLinks = new List<string>();

		public HelpLinkGroup(string name = null, int order = 0) {
			mName = name;
		}

		public void addLink(string id) {
			mLinks.Add(id);
		}

		public string getLink(int i) {
			return mLinks[i];
		}

		public int getLinkCount() {
			return mLinks.Count;
		}

		/// <summary>
		/// The heading in the current language, or null for an unnamed group.
		/// </summary>
		public string getName() {
			return mName != null ? StringList.get(mName) : null;
		}
	}
}
