using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class OrdersTests
	{
		private readonly ITestOutputHelper mOut;
		public OrdersTests(ITestOutputHelper o) { mOut = o; }

		static int logs() { var l = EntityManager.CurrentInstance.getTypeEntities<Resource>(); return l == null ? 0 : l.Count(e => ((Resource)e).getResourceType().getId() == "log"); }
		[Fact]
		public void Scratch()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.frames(20);
			Camera cam = GameCamera.CurrentInstance.getCameraComponent();
			Vector3 center = EntityManager.CurrentInstance.getPlayerHumans()[0].getPosition();
			var trees = TerrainManager.CurrentInstance.findCuttableTrees(center, 60);
			mOut.WriteLine("trees " + trees.Count);
			TreeRef tree = trees.OrderBy(t => (t.getPosition() - center).sqrMagnitude).First();
			Vector3 p = cam.WorldToScreenPoint(tree.getPosition() + Vector3.up * 0.5f);
			mOut.WriteLine("tree " + tree.getPosition() + " screen " + p);
			Engine.click(p.x, Screen.height - p.y);
			GameRun.frames(5);
			mOut.WriteLine("selected " + Selection.CurrentInstance.getCount());
			GameRun.click("icon_context_action_cut_down");
			GameRun.frames(2);
			mOut.WriteLine("tasks " + TaskManager.CurrentInstance.getTaskCount());
			for (int i = 0; i < TaskManager.CurrentInstance.getTaskCount(); i++) mOut.WriteLine(" " + TaskManager.CurrentInstance.getTask(i).GetType().Name + " perf " + TaskManager.CurrentInstance.getTask(i).getPerformers().Count);
			GameRun.key(KeyCode.Alpha4);
			for (int k = 0; k < 40; k++) {
				GameRun.frames(100);
				mOut.WriteLine(k + " cuttable " + TerrainManager.CurrentInstance.treeIsCuttable(tree) + " removed " + TerrainManager.CurrentInstance.treeIsRemoved(tree) + " tasks " + TaskManager.CurrentInstance.getTaskCount() + " t " + Time.timeScale + " logs " + logs());
			}
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
