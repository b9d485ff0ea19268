using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Building: structures, walls and work areas placed from the bottom panel and built or worked
	// by the people, and a structure upgraded. What the player would have researched before (a
	// tech) or what the scenario hands out (a built structure, materials) is set up the way the
	// scenario's own actions do it.
	public class BuildingTests
	{
		// A new game of the free-play scenario at the named location (River Valley keeps its
		// storage on dry ground).
		internal static void newGame(string location)
		{
			GameRun.start();
			GameRun.newGame(location);
		}

		// Clicks the button with the named icon (GameRun.click takes any text that holds it, so
		// "icon_palisade" would also find "icon_palisade_gate").
		internal static void clickIcon(string icon, int button = 0)
		{
			GUIRecord record = GUI.Recorded.Last(r => r.Kind == "Button" && r.Text != null && r.Text.EndsWith(icon));
			Engine.click(record.Rect.center.x, record.Rect.center.y, button);
			GameRun.frames(3);
		}

		// Clicks the entity's model on the screen until it alone is selected (someone may walk in
		// front of it).
		internal static void select(PhysicalEntity entity)
		{
			for(int i = 0; i < 50 && !(Selection.CurrentInstance.getCount() == 1 && Selection.CurrentInstance.isSelected(entity)); i++)
			{
				Vector3 point = GameCamera.CurrentInstance.getCameraComponent().WorldToScreenPoint(entity.getBoundingVolume().getCenter());
				Engine.click(point.x, Screen.height - point.y);
				GameRun.frames(10);
			}
			Assert.True(Selection.CurrentInstance.isSelected(entity), entity + " not selected");
		}

		// A built structure next to the storage, as the scenario's Spawn action makes one.
		internal static Structure spawn(string typeId, Vector3 offset)
		{
			return FarmingTests.spawn<Structure>(typeId, find("storage").getPosition() + offset);
		}

		internal static Structure find(string typeId)
		{
			return (Structure)EntityManager.CurrentInstance.getTypeEntities<Structure>().FirstOrDefault(s => ((Structure)s).getStructureType().getId() == typeId);
		}

		private static int count(string typeId)
		{
			return EntityManager.CurrentInstance.getTypeEntities<Structure>().Count(s => ((Structure)s).getStructureType().getId() == typeId);
		}

		private static void unlock(string techId)
		{
			KnowledgeManager.CurrentInstance.unlockTech(EntityTypeManager.CurrentInstance.findById<TechType>(techId), UnlockTechFlags.NoMessage | UnlockTechFlags.NoKnowledgePoints);
		}

		// Clicks over the ground in ever finer steps until the placement that the panel started
		// takes (the player moves a red preview until it turns white). A failed single-position
		// placement ends unless Shift is held; a double-position one waits for its OK button.
		private static void placeWhere(System.Func<bool> placed, bool confirm)
		{
			Engine.keyDown(KeyCode.LeftShift);
			GameRun.frames(1);
			for(int step = 160; step >= 10 && !placed(); step /= 2)
			{
				for(int y = 120 + step / 2; y < 620 && !placed(); y += step)
				{
					for(int x = step / 2; x < 1280 && !placed(); x += step)
					{
						Engine.click(x, y);
						GameRun.frames(2);
						if(confirm)
						{
							clickIcon("icon_ok");
						}
					}
				}
			}
			Engine.keyUp(KeyCode.LeftShift);
			GameRun.frames(1);
			Assert.True(placed(), "no place found");
			if(GameGuiManager.CurrentInstance.isPlacing())
			{
				GameRun.key(KeyCode.Escape);
			}
		}

		private static void place(string category, string typeId, bool confirm = false)
		{
			int before = count(typeId);
			GameRun.click("icon_build");
			GameRun.click("icon_buildable_category_" + category);
			clickIcon("icon_" + typeId);
			placeWhere(() => count(typeId) > before, confirm);
		}

		// A tent picked from the build menu and put on the ground is built by the people with the
		// storage's logs and skins, and then houses five.
		[Fact]
		public void TentPlacedFromTheBuildMenuIsBuiltByThePeople()
		{
			newGame("River Valley");
			int housing = EntityManager.CurrentInstance.getHumanCapacity();
			place("residence", "tent");
			Structure tent = find("tent");
			Assert.False(tent.isBuilt());

			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => tent.isBuilt(), 20000, "the tent built");
			Assert.Equal(housing + 5, EntityManager.CurrentInstance.getHumanCapacity());
		}

		// A palisade piece placed from the defence menu (a two-point placement with its OK button)
		// is built by the people.
		[Fact]
		public void PalisadePlacedFromTheDefenceMenuIsBuilt()
		{
			newGame("River Valley");
			unlock("mesolithic");
			place("defensive", "palisade", true);
			Structure palisade = find("palisade");

			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => palisade.isBuilt(), 20000, "the palisade built");
		}

		// A work area for sticks put on the ground from the work area panel has the people gather
		// sticks into the storage.
		[Fact]
		public void StickWorkAreaHasThePeopleGatherSticks()
		{
			newGame("River Valley");
			ResourceType sticks = EntityTypeManager.CurrentInstance.findById<ResourceType>("sticks");
			int before = EntityManager.CurrentInstance.getEntityCount(sticks);
			GameRun.click("icon_work_area");
			clickIcon("icon_work_area_gather_sticks");
			placeWhere(() => TaskManager.CurrentInstance.getWorkAreaCount() > 0, false);

			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => EntityManager.CurrentInstance.getEntityCount(sticks) > before, 3000, "sticks gathered");
		}

		// The upgrade that the player orders on a tent takes it down and builds a hut in its place.
		[Fact]
		public void TentIsUpgradedToAHutOnThePlayersOrder()
		{
			newGame("River Valley");
			unlock("thatching");
			Structure tent = spawn("tent", new Vector3(16, 0, 0));
			Structure storage = find("storage");
			for(int i = 0; i < 4; i++)
			{
				storage.storeItem(EntityManager.CurrentInstance.createResource("mud", storage.getPosition()), SlotType.Count);
			}
			select(tent);
			clickIcon("icon_hut");

			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => find("hut") != null && find("hut").isBuilt(), 20000, "the hut built");
			Assert.True(tent.isDestroyed());
		}

		// A footprint over the edge of the walkable grid is blocked even where its cells inside the
		// grid are free: there are no nodes outside for the foundations to settle.
		[Fact]
		public void FootprintOverTheEdgeOfTheWalkableGridIsBlocked()
		{
			GameRun.start();
			GameRun.newGame();
			NavigationGraph graph = EntityManager.CurrentInstance.getNavigationGraph();
			Vector2i start = graph.getNodeIndex(SettlementManager.CurrentInstance.getStartLocation());
			int last = Enumerable.Range(start.x, 600).Last(x => Enumerable.Range(0, 600).Any(y => graph.getNode(x, y) != null));
			NavigationNode edge = Enumerable.Range(0, 600).Select(y => graph.getNode(last, y))
				.First(n => n != null && n.isActive() && !n.hasAnyFlag(NodeFlags.Structure));
			float cell = TerrainManager.CurrentInstance.getTerrainSize().x / (TerrainManager.CurrentInstance.getHeightMapSize() - 1);

			Bounds inside = new Bounds(edge.getPosition(), new Vector3(cell, 1, 1));
			Bounds over = new Bounds(edge.getPosition() + new Vector3(cell, 0, 0), new Vector3(cell * 2, 1, 1));
			Assert.False(EntityManager.CurrentInstance.intersectsBlockedAiNodes(inside));
			Assert.True(EntityManager.CurrentInstance.intersectsBlockedAiNodes(over));
		}
	}
}
