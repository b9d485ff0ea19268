using System;
using System.Collections.Generic;
using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Square grid of navigation nodes over the terrain, one node every cell size from the first
	/// cell to the last, each linked to its four neighbours unless the slope between them is too
	/// steep. Nodes own the square cell around them. Finds paths with A*, keeps the connected areas
	/// (colors) and answers nearest-node queries.
	/// </summary>
	public class NavigationGraph
	{
		private const float MaxLinkSlope = 1.0f;
		// Water deeper than this over the ground is swum through, shallower water is waded.
		private const float DeepWaterDepth = 1.0f;
		private const float RayHeight = 10000.0f;
		private const float EyeHeight = 1.5f;
		private const int NodesPerLoadUpdate = 65536;
		// A search that closes this many nodes without reaching the target ends with a partial path.
		private const int MaxSearchNodes = 65536;
		private const float FastModeHeuristicWeight = 2.0f;

		private NavigationNode[,] mNodes;
		private Vector2 mFirstCell;
		private float mCellSize;
		private int mSizeX;
		private int mSizeY;
		private int mLoadedRows;
		private int mTerrainLayerMask;
		private int mWaterLayerMask;
		private Func<Vector3, bool> mHasEdibleDetail;
		private int mExecutionId;
		private bool mColorsDirty;
		private Vector3[] mExpandingPositions;

		/// <summary>
		/// Cells are given as world x and z. The nodes themselves are built by updateLoad.
		/// </summary>
		public void init(Vector2 firstCell, Vector2 lastCell, float cellSize, int terrainLayer, int waterLayer, Func<Vector3, bool> hasEdibleDetail)
		{
			mFirstCell = firstCell;
			mCellSize = cellSize;
			mSizeX = Mathf.RoundToInt((lastCell.x - firstCell.x) / cellSize) + 1;
			mSizeY = Mathf.RoundToInt((lastCell.y - firstCell.y) / cellSize) + 1;
			mNodes = new NavigationNode[mSizeX, mSizeY];
			mLoadedRows = 0;
			mTerrainLayerMask = 1 << terrainLayer;
			mWaterLayerMask = 1 << waterLayer;
			mHasEdibleDetail = hasEdibleDetail;
		}

		/// <summary>
		/// Builds a batch of rows per call. Each node is linked to the node before it in its row and
		/// to the node below it in the previous row.
		/// </summary>
		public void updateLoad()
		{
			int lastRow = Mathf.Min(mSizeY, mLoadedRows + Mathf.Max(1, NodesPerLoadUpdate / mSizeX));
			for (; mLoadedRows < lastRow; mLoadedRows++)
			{
				int y = mLoadedRows;
				for (int x = 0; x < mSizeX; x++)
				{
					NavigationNode node = createNode(new Vector3(mFirstCell.x + x * mCellSize, 0, mFirstCell.y + y * mCellSize));
					mNodes[x, y] = node;
					if (x > 0)
					{
						tryLink(mNodes[x - 1, y], node);
					}
					if (y > 0)
					{
						tryLink(mNodes[x, y - 1], node);
					}
				}
			}
		}

		public bool isLoaded()
		{
			return mNodes != null && mLoadedRows >= mSizeY;
		}

		public float getLoadProgress()
		{
			return mSizeY > 0 ? (float)mLoadedRows / mSizeY : 0.0f;
		}

		/// <summary>
		/// The node stands on the terrain; a water plane above it makes it shallow or deep water.
		/// </summary>
		private NavigationNode createNode(Vector3 position)
		{
			NodeFlags flags = NodeFlags.None;
			Ray ray = new Ray(position + Constants.Vector3Up * RayHeight, Constants.Vector3Down);
			RaycastHit hit;
			if (Physics.Raycast(ray, out hit, RayHeight * 2, mTerrainLayerMask))
			{
				position.y = hit.point.y;
			}
			if (Physics.Raycast(ray, out hit, RayHeight * 2, mWaterLayerMask) && hit.point.y > position.y)
			{
				flags |= hit.point.y - position.y > DeepWaterDepth ? NodeFlags.Water : NodeFlags.ShallowWater;
			}
			if (mHasEdibleDetail != null && mHasEdibleDetail(position))
			{
				flags |= NodeFlags.EdiblePlant;
			}
			return new NavigationNode(position, flags);
		}

		private static void tryLink(NavigationNode node, NavigationNode other)
		{
			Vector3 diff = other.getPosition() - node.getPosition();
			if (Mathf.Abs(diff.y) <= new Vector2(diff.x, diff.z).magnitude * MaxLinkSlope)
			{
				linkNodes(node, other);
			}
		}

		/// <summary>
		/// Links both ways, at the cost of the distance between the nodes.
		/// </summary>
		public static void linkNodes(NavigationNode node, NavigationNode other)
		{
			float cost = Vector3.Distance(node.getPosition(), other.getPosition());
			node.addLink(other, cost);
			other.addLink(node, cost);
		}

		/// <summary>
		/// Rounds to the nearest node; the index may lie outside the graph.
		/// </summary>
		public Vector2i getNodeIndex(Vector3 position)
		{
			return new Vector2i(Mathf.RoundToInt((position.x - mFirstCell.x) / mCellSize), Mathf.RoundToInt((position.z - mFirstCell.y) / mCellSize));
		}

		/// <summary>
		/// Null outside the graph and where deleteInnaccesible removed the node.
		/// </summary>
		public NavigationNode getNode(int x, int y)
		{
			if (mNodes == null || x < 0 || y < 0 || x >= mSizeX || y >= mSizeY)
			{
				return null;
			}
			return mNodes[x, y];
		}

		public NavigationNode getNode(Vector3 position)
		{
			Vector2i index = getNodeIndex(position);
			return getNode(index.x, index.y);
		}

		/// <summary>
		/// Nodes whose x and z lie in the bounds (edges included) and, for a radius of zero or more,
		/// within that flat distance of the bounds' centre.
		/// </summary>
		private List<NavigationNode> findNodes(Bounds bounds, float radius)
		{
			List<NavigationNode> result = new List<NavigationNode>();
			Vector3 min = bounds.min;
			Vector3 max = bounds.max;
			Vector2i start = getNodeIndex(min);
			Vector2i end = getNodeIndex(max);
			for (int x = start.x; x <= end.x; x++)
			{
				for (int y = start.y; y <= end.y; y++)
				{
					NavigationNode node = getNode(x, y);
					if (node != null)
					{
						Vector3 position = node.getPosition();
						Vector3 diff = position - bounds.center;
						diff.y = 0;
						if (position.x >= min.x && position.x <= max.x && position.z >= min.z && position.z <= max.z &&
							(radius < 0 || diff.sqrMagnitude <= radius * radius))
						{
							result.Add(node);
						}
					}
				}
			}
			return result;
		}

		private List<NavigationNode> findNodes(Vector3 position, float radius)
		{
			return findNodes(new Bounds(position, new Vector3(radius * 2, 0, radius * 2)), radius);
		}

		public void setActive(Bounds bounds, bool active)
		{
			setActive(findNodes(bounds, -1), active);
		}

		public void setActive(Vector3 position, float radius, bool active)
		{
			setActive(findNodes(position, radius), active);
		}

		private static void setActive(List<NavigationNode> nodes, bool active)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				nodes[i].setActive(active);
			}
		}

		public void setFlags(Bounds bounds, NodeFlags flags, bool add)
		{
			setFlags(findNodes(bounds, -1), flags, add);
		}

		public void setFlags(Vector3 position, float radius, NodeFlags flags, bool add)
		{
			setFlags(findNodes(position, radius), flags, add);
		}

		private static void setFlags(List<NavigationNode> nodes, NodeFlags flags, bool add)
		{
			for (int i = 0; i < nodes.Count; i++)
			{
				if (add)
				{
					nodes[i].addFlags(flags);
				}
				else
				{
					nodes[i].removeFlags(flags);
				}
			}
		}

		/// <summary>
		/// Nearest by flat distance among the nodes that pass the predicate, or null. Searches
		/// square rings around the position's node, until no node on the next ring can be nearer.
		/// </summary>
		public NavigationNode findNearestNode(Vector3 position, NodePredicate predicate, object parameter = null)
		{
			Vector2i index = getNodeIndex(position);
			int centerX = Mathf.Clamp(index.x, 0, mSizeX - 1);
			int centerY = Mathf.Clamp(index.y, 0, mSizeY - 1);
			// A node on ring r is no nearer than r cells less this offset of the position from the
			// centre node.
			float offset = Mathf.Max(Mathf.Abs(position.x - (mFirstCell.x + centerX * mCellSize)), Mathf.Abs(position.z - (mFirstCell.y + centerY * mCellSize)));
			int maxRing = Mathf.Max(Mathf.Max(centerX, mSizeX - 1 - centerX), Mathf.Max(centerY, mSizeY - 1 - centerY));
			NavigationNode result = null;
			float resultSqrDistance = float.MaxValue;
			for (int ring = 0; ring <= maxRing; ring++)
			{
				float minDistance = ring * mCellSize - offset;
				if (result != null && minDistance > 0 && minDistance * minDistance > resultSqrDistance)
				{
					break;
				}
				for (int x = centerX - ring; x <= centerX + ring; x++)
				{
					// The ring's first and last columns are walked whole, the others only at both ends.
					int step = (x == centerX - ring || x == centerX + ring) ? 1 : 2 * ring;
					for (int y = centerY - ring; y <= centerY + ring; y += step)
					{
						NavigationNode node = getNode(x, y);
						if (node != null && predicate(node, parameter))
						{
							Vector3 diff = node.getPosition() - position;
							diff.y = 0;
							if (diff.sqrMagnitude < resultSqrDistance)
							{
								result = node;
								resultSqrDistance = diff.sqrMagnitude;
							}
						}
					}
				}
			}
			return result;
		}

		public NavigationNode findNearestAnyNode(Vector3 position)
		{
			return findNearestNode(position, (node, parameter) => true);
		}

		public NavigationNode findNearestActiveNode(Vector3 position)
		{
			return findNearestNode(position, (node, parameter) => node.isActive());
		}

		public NavigationNode findNearestDryNode(Vector3 position)
		{
			return findNearestNode(position, (node, parameter) => !node.isInWater());
		}

		public NavigationNode findNearestDryActiveColorNode(Vector3 position, int colorIndex)
		{
			return findNearestNode(position, (node, parameter) => node.isActive() && !node.isInWater() && node.getColorIndex(NavigationColorType.Regular) == (int)parameter, colorIndex);
		}

		public NavigationNode findNearestFlaggedNode(Vector3 position, NodeFlags flags)
		{
			return findNearestNode(position, (node, parameter) => node.hasAnyFlag((NodeFlags)parameter), flags);
		}

		/// <summary>
		/// Active, out of the water and no higher than maxHeight.
		/// </summary>
		public NavigationNode findNearestWalkableNode(Vector3 position, float maxHeight)
		{
			return findNearestNode(position, (node, parameter) => node.isActive() && !node.isInWater() && node.getPosition().y <= (float)parameter, maxHeight);
		}

		/// <summary>
		/// Both nodes lie in one connected area, as of the last color update.
		/// </summary>
		public static bool reachable(NavigationNode node, NavigationNode other)
		{
			return node != null && other != null &&
				(node == other || (node.getColorIndex(NavigationColorType.Regular) != -1 && node.getColorIndex(NavigationColorType.Regular) == other.getColorIndex(NavigationColorType.Regular)));
		}

		/// <summary>
		/// A missing start or target node is the nearest active node to its position; so is an
		/// inactive start node, except in unblock mode, which may also pass inactive nodes. The path
		/// is Full when it reaches the target, Blocked with no nodes when no path exists (the target
		/// lies in another area, or the search closed every node it could enter) and Partial,
		/// towards the node nearest the target, when the search closed MaxSearchNodes nodes first.
		/// </summary>
		public NavigationPath calculatePath(string name, Vector3 startPosition, NavigationNode startNode, Vector3 targetPosition, NavigationNode targetNode, PathingFlags flags)
		{
			bool unblock = (flags & PathingFlags.UnblockMode) != PathingFlags.None;
			if (startNode == null || (!startNode.isActive() && !unblock))
			{
				startNode = findNearestActiveNode(startPosition);
			}
			if (targetNode == null)
			{
				targetNode = findNearestActiveNode(targetPosition);
			}

			NavigationPath path = new NavigationPath(targetPosition, targetNode, flags);
			int startColor = startNode != null ? startNode.getColorIndex(NavigationColorType.Regular) : -1;
			int targetColor = targetNode != null ? targetNode.getColorIndex(NavigationColorType.Regular) : -1;
			if (startNode == null || targetNode == null || (!unblock && startColor != -1 && targetColor != -1 && startColor != targetColor))
			{
				path.setStatus(NavigationPath.Status.Blocked);
				return path;
			}

			bool exhausted;
			NavigationNode reached = search(startNode, targetNode, flags, out exhausted);
			if (reached != targetNode)
			{
				if (exhausted)
				{
					path.setStatus(NavigationPath.Status.Blocked);
					return path;
				}
				path = new NavigationPath(reached.getPosition(), reached, flags);
				path.setStatus(NavigationPath.Status.Partial);
			}

			for (NavigationNode node = reached; node != null; node = node.getAStarData().getParent())
			{
				path.addNodeFront(node);
			}
			path.init();
			return path;
		}

		/// <summary>
		/// A* from start to target over active nodes (any node in unblock mode), keeping out of
		/// deep water with NoSwimming (a being already in it may swim out). Fast mode weighs the
		/// distance to the target double, which closes fewer nodes for a path that may be longer.
		/// Returns the target, or else the closed node nearest to it; exhausted tells whether every
		/// node that could be entered was closed.
		/// </summary>
		private NavigationNode search(NavigationNode start, NavigationNode target, PathingFlags flags, out bool exhausted)
		{
			int executionId = ++mExecutionId;
			bool unblock = (flags & PathingFlags.UnblockMode) != PathingFlags.None;
			bool noSwimming = (flags & PathingFlags.NoSwimming) != PathingFlags.None;
			float weight = (flags & PathingFlags.FastMode) != PathingFlags.None ? FastModeHeuristicWeight : 1.0f;

			PriorityQueue<NavigationNode, float> open = new PriorityQueue<NavigationNode, float>();
			start.open(executionId);
			start.getAStarData().setCost(0.0f, null);
			open.Enqueue(start, 0.0f);
			NavigationNode nearest = start;
			float nearestDistance = float.MaxValue;
			int closedCount = 0;
			while (open.Count > 0 && closedCount < MaxSearchNodes)
			{
				NavigationNode node = open.Dequeue();
				if (node == target)
				{
					exhausted = false;
					return node;
				}
				// A node is queued again whenever a cheaper way to it is found; later copies are
				// skipped.
				if (node.isClosed(executionId))
				{
					continue;
				}
				node.close();
				closedCount++;

				float distance = Vector3.Distance(node.getPosition(), target.getPosition());
				if (distance < nearestDistance)
				{
					nearest = node;
					nearestDistance = distance;
				}

				NavigationNode[] links = node.getLinks();
				float[] linkCosts = node.getLinkCosts();
				float cost = node.getAStarData().getCost();
				for (int i = 0; links != null && i < links.Length; i++)
				{
					NavigationNode link = links[i];
					if (link.isClosed(executionId) || (!link.isActive() && !unblock) || (noSwimming && link.hasAnyFlag(NodeFlags.Water) && !node.hasAnyFlag(NodeFlags.Water)))
					{
						continue;
					}
					if (!link.isOpen(executionId))
					{
						link.open(executionId);
					}
					float linkCost = cost + linkCosts[i];
					if (linkCost < link.getAStarData().getCost())
					{
						link.getAStarData().setCost(linkCost, node);
						open.Enqueue(link, linkCost + Vector3.Distance(link.getPosition(), target.getPosition()) * weight);
					}
				}
			}
			exhausted = open.Count == 0;
			return nearest;
		}

		/// <summary>
		/// Sight runs from eye height over one node to eye height over the other. It is blocked by
		/// a node between them that is flagged as a sight blocker or rises above the line.
		/// </summary>
		public bool lineOfSight(NavigationNode node, NavigationNode other)
		{
			if (node == null || other == null)
			{
				return false;
			}
			Vector3 start = node.getPosition() + Constants.Vector3Up * EyeHeight;
			Vector3 end = other.getPosition() + Constants.Vector3Up * EyeHeight;
			int steps = Mathf.CeilToInt(Vector3.Distance(start, end) / mCellSize);
			for (int i = 1; i < steps; i++)
			{
				Vector3 point = Vector3.Lerp(start, end, (float)i / steps);
				NavigationNode between = getNode(point);
				if (between != null && between != node && between != other &&
					(between.hasAnyFlag(NodeFlags.SightBlocker) || between.getPosition().y > point.y))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Colors are recomputed by the next update, once for all the changes made until then.
		/// </summary>
		public void onUpdated(Vector3[] expandingPositions)
		{
			mExpandingPositions = expandingPositions;
			mColorsDirty = true;
		}

		public void update()
		{
			if (mColorsDirty)
			{
				mColorsDirty = false;
				calculateColors();
			}
		}

		/// <summary>
		/// Every group of active nodes linked to each other gets its own regular color; inactive
		/// nodes get none. Then the area colors are spread from the expanding positions.
		/// </summary>
		private void calculateColors()
		{
			int executionId = ++mExecutionId;
			int colorCount = 0;
			for (int x = 0; x < mSizeX; x++)
			{
				for (int y = 0; y < mSizeY; y++)
				{
					NavigationNode node = mNodes[x, y];
					if (node != null && !node.isActive())
					{
						node.setNavigationColor(NavigationColorType.Regular, null);
					}
					else if (node != null && !node.isOpen(executionId))
					{
						flood(node, executionId, true, NodeFlags.None, NavigationColorType.Regular, new NavigationColor(colorCount++));
					}
				}
			}
			calculateAreaColorCount(mExpandingPositions);
		}

		/// <summary>
		/// Spreads an area color from the nearest active node to each position, over active nodes
		/// that no structure limits, and counts the areas, which is 0 without positions. A count
		/// above 1 means that something separates the positions from each other.
		/// </summary>
		public int calculateAreaColorCount(Vector3[] positions)
		{
			int executionId = ++mExecutionId;
			int count = 0;
			for (int i = 0; positions != null && i < positions.Length; i++)
			{
				NavigationNode node = findNearestNode(positions[i], (candidate, parameter) => candidate.isActive() && !candidate.hasAnyFlag(NodeFlags.AreaLimiter));
				if (node != null && !node.isOpen(executionId))
				{
					flood(node, executionId, true, NodeFlags.AreaLimiter, NavigationColorType.Area, new NavigationColor(count++));
				}
			}
			return count;
		}

		/// <summary>
		/// Removes the nodes that no chain of links, through active nodes or not, joins to the
		/// nearest active node to the position.
		/// </summary>
		public void deleteInnaccesible(Vector3 position)
		{
			int executionId = ++mExecutionId;
			flood(findNearestActiveNode(position), executionId, false, NodeFlags.None, NavigationColorType.Regular, null);
			for (int x = 0; x < mSizeX; x++)
			{
				for (int y = 0; y < mSizeY; y++)
				{
					NavigationNode node = mNodes[x, y];
					if (node != null && !node.isOpen(executionId))
					{
						node.destroy();
						mNodes[x, y] = null;
					}
				}
			}
		}

		/// <summary>
		/// Colors every node linked to the seed, marking it open for the execution id. Only active
		/// nodes without the barrier flags are passed when activeOnly is set.
		/// </summary>
		private static void flood(NavigationNode seed, int executionId, bool activeOnly, NodeFlags barriers, NavigationColorType colorType, NavigationColor color)
		{
			Stack<NavigationNode> stack = new Stack<NavigationNode>();
			seed.open(executionId);
			stack.Push(seed);
			while (stack.Count > 0)
			{
				NavigationNode node = stack.Pop();
				node.setNavigationColor(colorType, color);
				NavigationNode[] links = node.getLinks();
				for (int i = 0; links != null && i < links.Length; i++)
				{
					NavigationNode link = links[i];
					if (!link.isOpen(executionId) && (!activeOnly || (link.isActive() && !link.hasAnyFlag(barriers))))
					{
						link.open(executionId);
						stack.Push(link);
					}
				}
			}
		}
	}
}
