namespace MeldeMex
{
	/// <summary>
	/// Per-node search state: which search touched the node last, whether it is still open, the
	/// cost from the start and the node it was reached from.
	/// </summary>
	public class AStarData
	{
		private int mExecutionId;
		private bool mOpen;
		private float mCost;
		private NavigationNode mParent;

		public void init(int executionId)
		{
			mExecutionId = executionId;
			mOpen = true;
			mCost = float.MaxValue;
			mParent = null;
		}

		public bool isOpen()
		{
			return mOpen;
		}

		public void close()
		{
			mOpen = false;
		}

		public int getExecutionId()
		{
			return mExecutionId;
		}

		public float getCost()
		{
			return mCost;
		}

		public NavigationNode getParent()
		{
			return mParent;
		}

		public void setCost(float cost, NavigationNode parent)
		{
			mCost = cost;
			mParent = parent;
		}
	}
}
