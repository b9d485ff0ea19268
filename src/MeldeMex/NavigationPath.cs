/*
 * Holds the result of a path search: an ordered list of nodes, plus a parallel list of world
 * positions that can differ from the node positions. Nodes are added at the front, and popNode
 * removes from the front as the path is followed. Once the node list is complete, init shifts the
 * inner positions, adds a small random offset and drops the final node.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	public class NavigationPath
	{
		public enum Status
		{
			Processing,
			Full,
			Partial,
			Blocked
		}

		private List<NavigationNode> mNodes = new List<NavigationNode>();
		private List<Vector3> mPositions = new List<Vector3>();
		private Vector3 mTargetPosition;
		private NavigationNode mTargetNode;
		private PathingFlags mPathingFlags;
		/// <summary>
		/// Starts as Full; isComputed returns false only while the status is Processing.
		/// </summary>
		private Status mStatus = Status.Full;

		public NavigationPath(Vector3 targetPosition, NavigationNode targetNode, PathingFlags flags)
		{
			mTargetPosition = targetPosition;
			mTargetNode = targetNode;
			mPathingFlags = flags;
		}

		public void setStatus(Status status)
		{
			mStatus = status;
		}

		public void addNodeFront(NavigationNode node)
		{
			mNodes.Insert(0, node);
			// Vector3 is a struct, so the position is copied here; moving the node later does not
			// change the stored position.
			mPositions.Insert(0, node.getPosition());
		}

		public List<NavigationNode> getNodes()
		{
			return mNodes;
		}

		public List<Vector3> getPositions()
		{
			return mPositions;
		}

		public bool contains(NavigationNode node)
		{
			return mNodes.Contains(node);
		}

		public bool anyNodes()
		{
			return mNodes.Count > 0;
		}

		public int getNodeCount()
		{
			return mNodes.Count;
		}

		public NavigationNode getFirstNode()
		{
			// Throws on an empty path, so check anyNodes first.
			return mNodes[0];
		}

		public Vector3 getFirstPosition()
		{
			return mPositions[0];
		}

		public Vector3 getTargetPosition()
		{
			return mTargetPosition;
		}

		public NavigationNode getTargetNode()
		{
			return mTargetNode;
		}

		public void popNode()
		{
			mNodes.RemoveAt(0);
			mPositions.RemoveAt(0);
		}

		public Status getStatus()
		{
			return mStatus;
		}

		public bool isPartial()
		{
			return mStatus == Status.Partial;
		}

		public bool isComputed()
		{
			return mStatus != Status.Processing;
		}

		public void init()
		{
			// The first item is the start position and the last item is the target position, so these two don't need to be moved
			for (int i = 1; i < mNodes.Count - 1; i++)
			{
				// The common link is a neighbor that both the previous and the next node link to,
				// other than this node itself.
				NavigationNode commonLink = findCommonLink(mNodes[i - 1], mNodes[i], mNodes[i + 1]);

				// True when this node lies within about 0.707 units of the midpoint of its two
				// neighbors (squared distance below 0.5). With neighbors at (0,0,0) and (2,0,0)
				// and this node at (1,0,0.5), the squared distance is 0.25, so the shift below is
				// skipped.
				bool isCornerNode = ((mNodes[i - 1].getPosition() + mNodes[i + 1].getPosition()) * 0.5f - mNodes[i].getPosition()).sqrMagnitude < 0.5f;
				if (!isCornerNode && commonLink != null && commonLink.isActive())
				{
					Vector3 normal = (commonLink.getPosition() - mNodes[i].getPosition()).normalized;
					// Moves the path position 0.75 units from the node toward the common link.
					mPositions[i] += normal * 0.75f;
				}
			}

			for (int i = 1; i < mNodes.Count - 1; i++)
			{
				NavigationNode prevNode = mNodes[i];
				NavigationNode[] links = prevNode.getLinks();
				if (links != null && links.Length > 0)
				{
					NavigationNode link = links[Singleton<RandomGenerator>.Instance.range(0, links.Length)];
					Vector3 linkDir = (link.getPosition() - prevNode.getPosition()).normalized;
					// widthDir is horizontal and perpendicular to the segment from the previous
					// node to the next. A link direction on its positive side is flipped, so the
					// offset never points to that side.
					Vector3 widthDir = Vector3.Cross(mNodes[i + 1].getPosition() - mNodes[i - 1].getPosition(), Constants.Vector3Up).normalized;
					if (Vector3.Dot(linkDir, widthDir) > 0)
					{
						linkDir = -linkDir;
					}

					// Adds between 0 and 0.25 units along that direction, on top of any 0.75-unit
					// shift from the first loop.
					mPositions[i] += linkDir * Singleton<RandomGenerator>.Instance.range(0.0f, 0.25f);
				}
			}

			// Paths of one or two nodes skip both loops and only lose this last node.
			if (mNodes.Count > 0)
			{
				mNodes.RemoveAt(mNodes.Count - 1);
				mPositions.RemoveAt(mPositions.Count - 1);
			}
		}

		private NavigationNode findCommonLink(NavigationNode previousNode, NavigationNode node, NavigationNode nextNode)
		{
			NavigationNode[] links1 = previousNode.getLinks();
			// Throws if either neighbor has no links, because getLinks then returns null.
			for (int i = 0; i < links1.Length; ++i)
			{
				NavigationNode[] links2 = nextNode.getLinks();
				for (int j = 0; j < links2.Length; ++j)
				{
					// Returns the first match in previousNode's link order.
					if (links1[i] == links2[j] && links1[i] != node)
					{
						return links1[i];
					}
				}
			}

			return null;
		}

		public override string ToString()
		{
			return "NavPath(" + mStatus.ToString() + ", nodes: " + mNodes.Count + ", target: " + mTargetPosition + ")";
		}

		public bool hasAnyFlag(PathingFlags flags)
		{
			return (mPathingFlags & flags) != PathingFlags.None;
		}
	}
}
