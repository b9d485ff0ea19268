/*
 * Pairs a help topic with a sort order, so HelpManager can sort entity help groups by ascending
 * order and read their topic ids.
 */
using MeldeMex;
using System;

namespace DawnOfMan {

	public class HelpCategory: IComparable<HelpCategory> {
		private HelpTopic mTopic;
		private int mOrder;

		public HelpCategory(HelpTopic topic, int order) {
			mTopic = topic;
			mOrder = order;
		}

		public int CompareTo(HelpCategory other) {
			return mOrder - other.mOrder;
		}

		public string getId() {
			return mTopic.getId();
		}

		public HelpTopic getTopic() {
			return mTopic;
		}
	}
}
