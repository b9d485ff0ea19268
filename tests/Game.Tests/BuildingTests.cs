using System;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class BuildingTests
	{
		private readonly ITestOutputHelper mOut;
		public BuildingTests(ITestOutputHelper output) { mOut = output; }

		[Fact]
		public void Scratch()
		{
			GameRun.start();
			GameRun.newGame();
			mOut.WriteLine(GameRun.screen());
			GameRun.click("icon_build");
			GameRun.click("icon_buildable_category_residence");
			mOut.WriteLine("---- after residence");
			mOut.WriteLine(GameRun.screen());
			GameRun.click("icon_tent");
			Engine.mouseMove(640, 360);
			GameRun.frames(3);
			mOut.WriteLine("---- placing");
			mOut.WriteLine(GameRun.screen());
			var f = typeof(GameGuiManager).GetField("mPlacedEntity", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			for(int y = 100; y < 640; y += 60) for(int x = 100; x < 1200; x += 100)
			{
				Engine.mouseMove(x, y); GameRun.frames(2);
				PlacedBuildable pb = (PlacedBuildable)f.GetValue(GameGuiManager.CurrentInstance);
				mOut.WriteLine(x + "," + y + " " + pb.isValid() + " " + pb.getPosition());
			}
			Engine.mouseMove(640, 360); GameRun.frames(2);
			{
				PlacedBuildable pb = (PlacedBuildable)f.GetValue(GameGuiManager.CurrentInstance);
				mOut.WriteLine(TerrainManager.CurrentInstance.getWaterHeight() + " " + TerrainManager.CurrentInstance.getTerrainSize());
				var em = EntityManager.CurrentInstance;
				mOut.WriteLine("pos " + pb.getPosition());
				float[,] h = TerrainManager.CurrentInstance.getTerrain().getHeightmap();
				mOut.WriteLine("hm min " + h.Cast<float>().Min() + " max " + h.Cast<float>().Max() + " size " + h.GetLength(0));
				mOut.WriteLine("at storage " + h[364/2, 424/2] + " " + h[424/2, 364/2] + " floor " + GameUtil.floorPosition(new Vector3(424, 0, 364)));
			}
			Engine.click(640, 360);
			GameRun.frames(3);
			mOut.WriteLine("---- placed");
			mOut.WriteLine(GameRun.screen());
			for(int i = 0; i < 20; i++)
			{
				GameRun.frames(500);
				foreach(Structure s in EntityManager.CurrentInstance.getTypeEntities<Structure>()) mOut.WriteLine(s.getStructureType().getId() + " " + s.isBuilt() + " " + s.getBuildProgress() + " " + s.getPosition()); for(int k = 0; k < TaskManager.CurrentInstance.getTaskCount(); k++) mOut.WriteLine("task " + TaskManager.CurrentInstance.getTask(k));
			}
		}
	}
}
