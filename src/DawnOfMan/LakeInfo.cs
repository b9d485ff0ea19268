using MeldeMex;

namespace DawnOfMan
{
	/// <summary>
	/// A generated lake: its centre and its half extents, in heightmap cells.
	/// </summary>
	public class LakeInfo
	{
		private Vector2i mPosition;
		private Vector2i mSize;

		public LakeInfo(Vector2i position, Vector2i size)
		{
			mPosition = position;
			mSize = size;
		}

		public Vector2i getPosition()
		{
			return mPosition;
		}

		public Vector2i getSize()
		{
			return mSize;
		}
	}
}
