/*
 * Represents one point in a navigation graph, with outgoing links to other nodes and a cost for
 * each link, held in two parallel arrays that are resized on every add and remove. A node also
 * carries terrain flags, an active switch, color entries by type and pathfinding data. A search
 * stamps that data with an execution id, so state left by an earlier search reads as neither open
 * nor closed without any reset.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
	public class NavigationNode
	{
		/// <summary>
		/// Limit on outgoing links; adding a seventeenth link throws.
		/// </summary>
		private const int MaxLinks = 16;

		/// <summary>
		/// Null when the node has no links, never an empty array. mLinkCosts always has the same
		/// length, with matching indices.
		/// </summary>
		private NavigationNode[] mLinks;
		private float[] mLinkCosts;
		private Vector3 mPosition;
		private AStarData mAStarData;
		private NodeFlags mFlags;
		private bool mActive = true;

		private NavigationColor[] mNavigationColors = new NavigationColor[2];

		public NavigationNode(Vector3 position, NodeFlags flags)
		{
			mPosition = position;
			mFlags = flags;
		}

		/// <param name="link">Pointer to the link</param>
		/// <param name="cost">Accumulated g value</param>
		public void addLink(NavigationNode link, float cost)
		{
			if (mLinks == null)
			{
				// Only this node is changed, so a link runs one way unless the caller also adds it
				// on the other node. Duplicate links are not checked.
				mLinks = new NavigationNode[] { link };
				mLinkCosts = new float[] { cost };
			}
			else
			{
				int count = mLinks.Length;
				if (count >= MaxLinks)
				{
					throw new Exception("Trying to add too many links to node, it already has: " + count + ", position: " + mPosition + ", flags: " + mFlags);
				}

				// Growing by exactly one each time keeps Length equal to the number of links.
				Array.Resize(ref mLinks, count + 1);
				mLinks[count] = link;
				Array.Resize(ref mLinkCosts, count + 1);
				mLinkCosts[count] = cost;
			}
		}

		public void removeLink(NavigationNode link)
		{
			// A node with no links has a null mLinks, so this line throws a NullReferenceException
			// rather than the exception at the end.
			int count = mLinks.Length;
			for (int i = 0; i < count; i++)
			{
				if (mLinks[i] == link)
				{
					if (count == 1)
					{
						mLinks = null;
						mLinkCosts = null;
					}
					else
					{
						// Link order is not preserved: removing A from [A, B, C] gives [C, B], and
						// removing C gives [A, B].
						if (i < count - 1)
						{
							// The element is not the last element in the array, move the last one into its place first
							mLinks[i] = mLinks[count - 1];
							mLinkCosts[i] = mLinkCosts[count - 1];
						}

						// Shrink array
						Array.Resize(ref mLinks, count - 1);
						Array.Resize(ref mLinkCosts, count - 1);
					}
					return;
				}
			}

			throw new Exception("Could not find link to remove");
		}

		public Vector3 getPosition()
		{
			return mPosition;
		}

		public void setPosition(Vector3 position)
		{
			mPosition = position;
		}

		public NavigationNode[] getLinks()
		{
			return mLinks;
		}

		public float[] getLinkCosts()
		{
			return mLinkCosts;
		}

		public bool isActive()
		{
			return mActive;
		}

		public void setActive(bool active)
		{
			mActive = active;
		}

		// PathFinding related utility.
		public AStarData getAStarData()
		{
			return mAStarData;
		}

		public bool isOpen(int executionId)
		{
			// A node opened under a different execution id reports false both here and in
			// isClosed.
			return mAStarData != null && mAStarData.isOpen() && mAStarData.getExecutionId() == executionId;
		}

		public bool isClosed(int executionId)
		{
			return mAStarData != null && !mAStarData.isOpen() && mAStarData.getExecutionId() == executionId;
		}

		public void open(int executionId)
		{
			if (mAStarData == null)
			{
				// Pathfinding data is allocated on the first open and reused afterwards.
				mAStarData = new AStarData();
			}

			mAStarData.init(executionId);
		}

		public void close()
		{
			// Must come after open; on a node that was never opened mAStarData is null.
			mAStarData.close();
		}

		public bool hasAnyFlag(NodeFlags flags)
		{
			// True if any bit of flags is set on this node; passing None always gives false.
			return (mFlags & flags) != NodeFlags.None;
		}

		public void clearFlags()
		{
			mFlags = NodeFlags.None;
		}

		public void addFlags(NodeFlags flags)
		{
			mFlags |= flags;
		}

		public void removeFlags(NodeFlags flags)
		{
			mFlags &= ~flags;
		}

		public bool isInWater()
		{
			return hasAnyFlag(NodeFlags.Water | NodeFlags.ShallowWater);
		}

		public float calculateSlope()
		{
			float result = 0.0f;

			if (mLinks == null)
			{
				throw new GameException("Node at: " + mPosition + " with flags " + mFlags + " has no links");
			}

			int numLinks = mLinks.Length;
			for (int i = 0; i < numLinks; ++i)
			{
				// The slope to each neighbor is the height difference divided by the straight-line
				// distance, and the steepest one is kept. A neighbor 3 higher and 4 away
				// horizontally is 5 away, so 3/5 = 0.6.
				result = Mathf.Max(result, Mathf.Abs(mLinks[i].getPosition().y - mPosition.y) / (mLinks[i].getPosition() - mPosition).magnitude);
			}

			return result;
		}

		public override string ToString()
		{
			return mPosition + ", " + mFlags;
		}

		public int getColorIndex(NavigationColorType navigationColorType = NavigationColorType.Regular)
		{
			NavigationColor navigationColor = mNavigationColors[(int)navigationColorType];
			// -1 means no color is set for that type.
			return navigationColor != null ? navigationColor.getIndex() : -1;
		}

		public void setNavigationColor(NavigationColorType navigationColorType, NavigationColor navigationColor)
		{
			// The array has two slots, so the cast type must be 0 or 1.
			mNavigationColors[(int)navigationColorType] = navigationColor;
		}

		public void setY(float y)
		{
			mPosition.y = y;
		}

		/// <summary>
		/// Only this node's own links are cleared; links that other nodes hold to it stay in place,
		/// and the node now reads as inactive.
		/// </summary>
		public void destroy()
		{
			mLinks = null;
			mLinkCosts = null;
			mActive = false;
		}
	}
}
