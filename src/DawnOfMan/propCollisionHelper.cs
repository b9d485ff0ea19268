/*
 * Tracks which one-unit ground cells are blocked by props, in a square grid indexed by floored
 * world x and z. Props stamp a disc of blocked cells, and point queries read a single cell.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
	public class PropCollisionHelper {
		private bool[,] mPropCollisions;

		public PropCollisionHelper(int size) {
			mPropCollisions = new bool[size, size];
		}

		/// <summary>
		/// No clamping is done, so the position must fall inside the grid or the array index
		/// throws.
		/// </summary>
		public bool isBlocked(Vector3 position) {
			Vector2i cell = worldPositionToCell (position);
			return mPropCollisions [cell.x, cell.y];
		}

		/// <summary>
		/// Cells that are already blocked stay blocked; nothing in this class clears them. The scan
		/// covers the bounding square, and only in-grid cells whose index distance from the centre
		/// cell is below radius are marked. For example, radius 1.5 at (10.5, y, 10.5) scans cells
		/// 9 through 12 on both axes.
		/// </summary>
		public void setBlocked(Vector3 position, float radius) {
			Vector2i cell = worldPositionToCell (position);
			Vector2i minCell = worldPositionToCell (position - new Vector3 (radius, 0.0f, radius));
			Vector2i maxCell = worldPositionToCell (position + new Vector3 (radius, 0.0f, radius));
			int size = mPropCollisions.GetLength (0);

			for (int x = minCell.x; x <= maxCell.x; x++) {
				for (int y = minCell.y; y <= maxCell.y; y++) {
					if (x >= 0 && y >= 0 && x < size && y < size) {
						float distance = (cell - new Vector2i (x, y)).magnitude ();
						if (distance < radius) {
							mPropCollisions [x, y] = true;
						}
					}
				}
			}
		}

		Vector2i worldPositionToCell(Vector3 position) {
			return new Vector2i(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.z));
		}
	}
}
