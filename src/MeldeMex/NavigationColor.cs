namespace MeldeMex
{
	/// <summary>
	/// A connected area of the navigation graph: nodes that share one can reach each other.
	/// </summary>
	public class NavigationColor
	{
		private int mIndex;

		public NavigationColor(int index)
		{
			mIndex = index;
		}

		public int getIndex()
		{
			return mIndex;
		}
	}
}
