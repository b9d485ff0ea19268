using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class TutorialTests
	{
		private readonly ITestOutputHelper mOut;
		public TutorialTests(ITestOutputHelper output) { mOut = output; }

		[Fact]
		public void Scratch()
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("Tutorial"), 3000, "title");
			GameRun.click("Tutorial");
			GameRun.untilPlaying();
			GameRun.frames(10);
			mOut.WriteLine(GameRun.screen());
			Engine.keyDown(KeyCode.W);
			GameRun.frames(100);
			mOut.WriteLine("disp " + GameCamera.CurrentInstance.getDisplacementFromReferencePosition());
			Engine.keyUp(KeyCode.W);
			Engine.keyDown(KeyCode.Q);
			GameRun.frames(100);
			Engine.keyUp(KeyCode.Q);
			mOut.WriteLine("angle " + GameCamera.CurrentInstance.getAngleFromReferenceRotation());
			GameRun.frames(10);
			mOut.WriteLine(GameRun.screen());
			GameRun.until(() => GameRun.shows("Gathering"), 300, "gather msg");
			GameRun.click("OK");
			GameRun.frames(100);
			Vector3 stone = MarkerManager.CurrentInstance.getLastLocationMarkerPosition();
			Vector3 sp = Camera.main.WorldToScreenPoint(stone);
			mOut.WriteLine("stone " + stone + " screen " + sp);
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(sp.x, sp.y, 0));
			mOut.WriteLine("ray " + ray.origin + " " + ray.direction + " minable " + (TerrainManager.CurrentInstance.minableCast(ray) != null) + " detail " + (TerrainManager.CurrentInstance.detailCast(ray) != null) + " ent " + EntityManager.CurrentInstance.selectionCast(ray, Selection.MaxSelectionDistance));
			Engine.click(sp.x, Screen.height - sp.y);
			GameRun.frames(5);
			mOut.WriteLine("sel " + Selection.CurrentInstance.getCount());
			mOut.WriteLine(GameRun.screen());
		}
	}
}
