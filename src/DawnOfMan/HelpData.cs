using System.Collections.Generic;

namespace DawnOfMan {

	/// <summary>
	/// All help topics by id, and the main topic the help panel opens on. When two topics share
	/// an id, the first one added is kept.
	/// </summary>
	public class HelpData {
		private Dictionary<string, HelpTopic> mTopics = new Dictionary<string, HelpTopic>();
		private HelpTopic mMainTopic;

		public void addTopic(HelpTopic topic) {
			mTopics.TryAdd(topic.getId(), topic);
		}

		/// <summary>
		/// Null when no topic has this id (entities made on a click, such as details, have none).
		/// </summary>
		public HelpTopic findTopic(string id) {
			HelpTopic topic = null;
			if (id != null) mTopics.TryGetValue(id, out topic);
			return topic;
		}

		public HelpTopic getMainTopic() {
			return mMainTopic;
		}

		public void setMainTopic(HelpTopic topic) {
			mMainTopic = topic;
		}
	}
}
