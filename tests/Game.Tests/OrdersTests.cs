using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Selecting things in the world and ordering them: context actions become tasks that people carry out.
	public class OrdersTests
	{
		private static int count(string resourceId)
		{
			return EntityManager.CurrentInstance.getTypeEntities<Resource>().Count(e => ((Resource)e).getResourceType().getId() == resourceId);
		}

		// Clicks the screen where the camera shows the world point (right button for a command),
		// after the double-click time of the click before.
		internal static void clickWorld(System.Func<Vector3> position, int button = 0)
		{
			GameRun.frames(15);
			Vector3 point = GameCamera.CurrentInstance.getCameraComponent().WorldToScreenPoint(position());
			Engine.click(point.x, Screen.height - point.y, button);
			GameRun.frames(3);
		}

		private static Vector3 newGame()
		{
			GameRun.start();
			GameRun.newGame();
			return EntityManager.CurrentInstance.getPlayerHumans()[0].getPosition();
		}

		// in the open middle of the screen, clear of the panels
		private static bool inView(Vector3 position)
		{
			Vector3 point = GameCamera.CurrentInstance.getCameraComponent().WorldToScreenPoint(position);
			return point.z > 0 && point.x > 200 && point.x < Screen.width - 300 && point.y > 150 && point.y < Screen.height - 100;
		}

		internal static TreeRef nearestTree(Vector3 home)
		{
			return TerrainManager.CurrentInstance.findCuttableTrees(home, 60).Where(t => inView(t.getPosition()))
				.OrderBy(t => (t.getPosition() - home).sqrMagnitude).First();
		}

		// the nearest sticks clear of the settlement, where a click can't hit a person or a structure
		private static DetailRef nearestSticks(Vector3 home)
		{
			int layer = Enumerable.Range(0, TerrainManager.CurrentInstance.getDetailPrototypeCount()).First(i => TerrainManager.CurrentInstance.getDetailPrototype(i).Name == "Sticks");
			return TerrainManager.CurrentInstance.findDetails(home, 40, layer).Where(d => (d.getPosition() - home).magnitude > 10 && inView(d.getPosition()))
				.OrderBy(d => (d.getPosition() - home).sqrMagnitude).First();
		}

		private static Task taskOf<T>() where T : Task
		{
			return Enumerable.Range(0, TaskManager.CurrentInstance.getTaskCount()).Select(TaskManager.CurrentInstance.getTask).OfType<T>().FirstOrDefault();
		}

		[Fact]
		public void OrderedTasksAreTakenInPriorityOrderAndCarriedOut()
		{
			Vector3 home = newGame();
			TreeRef tree = nearestTree(home);
			clickWorld(() => tree.getPosition() + Vector3.up * 0.5f);
			GameRun.click("icon_context_action_cut_down");
			DetailRef sticks = nearestSticks(home);
			clickWorld(() => sticks.getPosition());
			GameRun.click("icon_context_action_gather_detail");

			// gathering materials comes before cutting trees, though ordered later
			Assert.Equal(2, TaskManager.CurrentInstance.getTaskCount());
			Assert.IsType<TaskGatherDetail>(TaskManager.CurrentInstance.getTask(0));
			Assert.IsType<TaskCutDown>(TaskManager.CurrentInstance.getTask(1));

			int before = count("sticks");
			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => count("sticks") > before && taskOf<TaskGatherDetail>() == null, 3000, "sticks gathered");
			Assert.False(TerrainManager.CurrentInstance.anyDetails(sticks));
			// nobody has an axe: the tree waits
			Assert.Equal(0, taskOf<TaskCutDown>().getPerformers().Count);
			Assert.True(TerrainManager.CurrentInstance.treeIsCuttable(tree));
		}

		// A command (right click) with a person selected runs the first action that the person can
		// do: only actions allowed as direct orders, and only with the tool they need.
		[Fact]
		public void DirectOrderRunsOnlyAnActionThePersonCanDo()
		{
			Vector3 home = newGame();
			Human human = EntityManager.CurrentInstance.getPlayerHumans().First(h => h.getAge() == Age.Adult);
			clickWorld(() => human.getPosition() + Vector3.up * 0.5f);
			Assert.Same(human, Selection.CurrentInstance.getEntity(0));

			clickWorld(() => nearestTree(home).getPosition() + Vector3.up * 0.5f, 1);
			Assert.True(GameRun.shows("No tools to Cut down"), GameRun.screen());
			Assert.Equal(0, TaskManager.CurrentInstance.getTaskCount());

			clickWorld(() => nearestSticks(home).getPosition(), 1);
			Task task = taskOf<TaskGatherDetail>();
			Assert.True(task != null && task.isDirect(), GameRun.screen());
			Assert.Same(task, human.getTask());
		}

		// A double click on a stone selects it, also once a tech is researched (a tech heads the entity type list).
		[Fact]
		public void DoubleClickOnAStoneSelectsIt()
		{
			Vector3 home = newGame();
			KnowledgeManager.CurrentInstance.addKnowledge("Knowledge found", 5, null, Vector3.zero);
			GameRun.key(KeyCode.F7);
			GameRun.click("icon_composite_tools");
			GameRun.key(KeyCode.F7);
			TerrainManager terrain = TerrainManager.CurrentInstance;
			Minable stone = Enumerable.Range(0, terrain.getMinableCount()).Select(terrain.getMinable)
				.Where(m => !m.isDeposit() && inView(m.getPosition())).OrderBy(m => (m.getPosition() - home).sqrMagnitude).First();
			clickWorld(() => stone.getPosition());
			Engine.click(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
			GameRun.frames(3);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
			Assert.Equal(1, Selection.CurrentInstance.getCount());
			Assert.Same(stone, ((MinableEntity)Selection.CurrentInstance.getEntity(0)).getMinableRef().getMinable());
		}

		// A box dragged over the people selects them all; an animal inside the box too is left out.
		[Fact]
		public void DraggedBoxSelectsTheResidentsInIt()
		{
			Vector3 home = newGame();
			GameRun.key(KeyCode.Space);
			// the camera backs off, so that all of them stand clear of the bottom panel
			CameraTests.hold(KeyCode.S, 10);
			Human[] people = EntityManager.CurrentInstance.getPlayerHumans().ToArray();
			Animal sheep = FarmingTests.spawn<Animal>("sheep", home + new Vector3(1, 0, 1), Age.Adult, Gender.Female);
			GameRun.frames(3);
			Camera camera = GameCamera.CurrentInstance.getCameraComponent();
			Vector3[] points = people.Select(h => h.getCenter()).Append(sheep.getCenter()).Select(camera.WorldToScreenPoint).ToArray();
			float left = points.Min(p => p.x) - 20, right = points.Max(p => p.x) + 20;
			float top = Screen.height - points.Max(p => p.y) - 20, bottom = Screen.height - points.Min(p => p.y) + 20;
			// one resident is moved behind the camera, where its mirror image falls inside the box
			Human behind = people[0];
			behind.setPosition(2 * camera.transform.position - 2 * behind.getCenter() + behind.getPosition());
			Engine.drag(left, top, right, bottom);
			GameRun.frames(3);
			Selection selection = Selection.CurrentInstance;
			PhysicalEntity[] selected = Enumerable.Range(0, selection.getCount()).Select(selection.getEntity).ToArray();
			Assert.Equal(people.Length - 1, selected.Length);
			Assert.All(people.Skip(1), h => Assert.Contains(h, selected));
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
