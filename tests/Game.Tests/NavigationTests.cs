using System.Collections.Generic;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The live graph of a running game, blocked and opened over boxes as placed structures do it.
	public class NavigationTests : IClassFixture<NavigationTests.RunningGame>
	{
		public class RunningGame
		{
			public RunningGame()
			{
				GameRun.start();
				GameRun.newGame();
			}
		}

		private static NavigationGraph graph()
		{
			return EntityManager.CurrentInstance.getNavigationGraph();
		}

		private static Vector3 cell(NavigationNode node, int x, int y)
		{
			Vector2i index = graph().getNodeIndex(node.getPosition());
			return graph().getNode(index.x + x, index.y + y).getPosition();
		}

		// The centre of a square of walkable nodes (as the game has it), each linked to its four
		// neighbours, nearest to the start.
		private static NavigationNode openGround(int half)
		{
			Vector3 startLocation = SettlementManager.CurrentInstance.getStartLocation();
			Vector2i start = graph().getNodeIndex(startLocation);
			IEnumerable<NavigationNode> square(int cx, int cy) =>
				from x in Enumerable.Range(cx - half, half * 2 + 1) from y in Enumerable.Range(cy - half, half * 2 + 1) select graph().getNode(x, y);
			NavigationNode centre = (from x in Enumerable.Range(start.x - 60, 121) from y in Enumerable.Range(start.y - 60, 121)
				orderby (x - start.x) * (x - start.x) + (y - start.y) * (y - start.y)
				where square(x, y).All(n => n != null && EntityManager.CurrentInstance.findNearestWalkableNode(n.getPosition()) == n && n.getLinks().Length == 4)
				select graph().getNode(x, y)).FirstOrDefault();
			Assert.True(centre != null, "no open ground near the start at " + startLocation);
			return centre;
		}

		private static float cellSize(NavigationNode node)
		{
			return cell(node, 1, 0).x - node.getPosition().x;
		}

		// As a structure placed over the nodes up to the given cells from the centre, or taken away:
		// the nodes set, the colours recomputed on the next update.
		private static void setActive(NavigationNode centre, int cells, bool active)
		{
			float size = (cells * 2 + 1) * cellSize(centre);
			graph().setActive(new Bounds(centre.getPosition(), new Vector3(size, 10, size)), active);
			EntityManager.CurrentInstance.onNavigationGraphUpdated();
			GameRun.frames(2);
		}

		// The flags that a structure puts on the nodes under it, on or off.
		private static void setFlags(NavigationNode centre, int cells, bool add)
		{
			float size = (cells * 2 + 1) * cellSize(centre);
			graph().setFlags(new Bounds(centre.getPosition(), new Vector3(size, 10, size)), NodeFlags.Structure | NodeFlags.AreaLimiter, add);
		}

		private static NavigationPath path(NavigationNode from, Vector3 to)
		{
			return graph().calculatePath("test", from.getPosition(), from, to, null, PathingFlags.None);
		}

		[Fact]
		public void APathGoesRoundABlockedBox()
		{
			NavigationNode centre = openGround(5);
			NavigationNode start = graph().getNode(cell(centre, -4, 0));
			NavigationNode target = graph().getNode(cell(centre, 4, 0));
			setActive(centre, 1, false);
			try
			{
				NavigationPath result = path(start, target.getPosition());
				Assert.Equal(NavigationPath.Status.Full, result.getStatus());
				List<NavigationNode> nodes = result.getNodes().Append(target).ToList();
				Assert.Same(start, nodes[0]);
				Assert.All(nodes, n => Assert.True(n.isActive(), "a blocked node on the path: " + n));
				for (int i = 1; i < nodes.Count; i++)
				{
					Assert.Contains(nodes[i], nodes[i - 1].getLinks());
				}
				// Straight along the row are 8 steps; round the 3 blocked nodes of the row 4 more.
				Assert.Equal(12, nodes.Count - 1);
			}
			finally
			{
				setActive(centre, 1, true);
			}
		}

		[Fact]
		public void ATargetWalledInIsNotReachableAndGetsNoPath()
		{
			NavigationNode centre = openGround(5);
			NavigationNode start = graph().getNode(cell(centre, -4, 0));
			Assert.True(NavigationGraph.reachable(start, centre));
			setActive(centre, 1, false);
			setActive(centre, 0, true);
			try
			{
				Assert.True(centre.isActive());
				Assert.False(NavigationGraph.reachable(start, centre));
				NavigationPath result = path(start, centre.getPosition());
				Assert.Equal(NavigationPath.Status.Blocked, result.getStatus());
				Assert.False(result.anyNodes());
			}
			finally
			{
				setActive(centre, 1, true);
			}
			Assert.True(NavigationGraph.reachable(start, centre));
		}

		[Fact]
		public void TheNearestWalkableNodeIsTheNearestOutsideABlockedBox()
		{
			NavigationNode centre = openGround(5);
			Vector3 point = centre.getPosition() + new Vector3(1.4f, 0, 0.3f) * cellSize(centre);
			Assert.Same(graph().getNode(point), EntityManager.CurrentInstance.findNearestWalkableNode(point));
			setActive(centre, 2, false);
			try
			{
				Assert.Equal(cell(centre, 3, 0), EntityManager.CurrentInstance.findNearestWalkableNode(point).getPosition());
			}
			finally
			{
				setActive(centre, 2, true);
			}
		}

		[Fact]
		public void APathFromANodeUnderABlockedBoxStartsFromTheNearestOpenNode()
		{
			NavigationNode centre = openGround(5);
			NavigationNode target = graph().getNode(cell(centre, 4, 0));
			setActive(centre, 1, false);
			try
			{
				// a being on the centre, a little towards the target
				Vector3 position = centre.getPosition() + new Vector3(0.4f * cellSize(centre), 0, 0);
				NavigationPath result = graph().calculatePath("test", position, centre, target.getPosition(), null, PathingFlags.None);
				Assert.Equal(NavigationPath.Status.Full, result.getStatus());
				Assert.Equal(cell(centre, 2, 0), result.getFirstNode().getPosition());
				Assert.All(result.getNodes(), n => Assert.True(n.isActive(), "a blocked node on the path: " + n));
			}
			finally
			{
				setActive(centre, 1, true);
			}
		}

		// What placing a structure is refused on: a ring of structures that parts the places round
		// the settlement's doors into two areas.
		[Fact]
		public void ARingOfStructuresPartsTheAreasWithinAndWithout()
		{
			NavigationNode centre = openGround(5);
			Vector3[] doors = { centre.getPosition(), cell(centre, 4, 0) };
			Assert.Equal(1, graph().calculateAreaColorCount(doors));
			setFlags(centre, 2, true);
			setFlags(centre, 1, false);
			try
			{
				Assert.Equal(2, graph().calculateAreaColorCount(doors));
			}
			finally
			{
				setFlags(centre, 2, false);
			}
			Assert.Equal(1, graph().calculateAreaColorCount(doors));
		}
	}
}
