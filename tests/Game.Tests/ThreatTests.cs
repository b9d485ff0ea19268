using System.IO;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
	public class ThreatTests
	{
		private readonly ITestOutputHelper mOut;
		public ThreatTests(ITestOutputHelper output) { mOut = output; }

		private const string Settlement = "<action type=\"Spawn\" entity_type=\"storage\" placement=\"StartLocation\"/>"
			+ "<action type=\"Spawn\" entity_type=\"primitive_human\" placement=\"StartLocationCircular\" amount=\"4\" age=\"Adult\" gender=\"Male\"/>"
			+ "<action type=\"Spawn\" entity_type=\"wooden_spear\" placement=\"Human\" amount=\"4\"/>"
			+ "<action type=\"Spawn\" entity_type=\"skins_outfit\" placement=\"Human\" amount=\"4\"/>";

		private static void play(string actions, string scenario = "")
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("New Game"), 3000, "title");
			string folder = Path.Combine(Util.getFilesFolder(), "Scenarios");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "test_threats.scn.xml"), "<scenario size=\"2\" available=\"Now\">"
				+ "<locations><location id=\"location_river_valley\" seed=\"1111\" environment=\"temperate\"/></locations>" + scenario
				+ "<events><event id=\"start\"><condition type=\"NewGame\"/><actions>" + Settlement + actions + "</actions></event></events></scenario>");
			GameRun.click("New Game");
			GameRun.click("No");
			GameRun.click("Community");
			GameRun.until(() => GameRun.shows("[scenario_test_threats]"), 100, "community scenario");
			GameRun.click("[scenario_test_threats]");
			GameRun.click("Start");
			GameRun.untilPlaying();
		}

		[Fact]
		public void Explore()
		{
			var sw = System.Diagnostics.Stopwatch.StartNew();
			play("<action type=\"TriggerRaiderAttack\" amount=\"2\"/>");
			mOut.WriteLine("boot " + sw.ElapsedMilliseconds + " storage " + EntityManager.CurrentInstance.getFirstEntity<Structure>().getPosition() + " size " + TerrainManager.CurrentInstance.getTerrainSize());
			GameRun.key(KeyCode.Alpha4);
			for (int i = 0; i < 80; i++)
			{
				GameRun.frames(100);
				var em = EntityManager.CurrentInstance;
				mOut.WriteLine(i + " t=" + EventManager.CurrentInstance.getGameTimeElapsed() + " raiders=" + em.getAliveRaiderCount() + " residents=" + em.getAliveResidentCount() + " tension=" + AttackManager.CurrentInstance.isInTension() + " ms=" + sw.ElapsedMilliseconds + " err=" + ErrorManager.hasErrorOcurred());
				foreach (var r in em.getTeamEntities(Team.Hostile).getHumans())
					mOut.WriteLine("  raider " + r + " " + r.getPosition() + " hp " + r.getHealth().getValue() + " " + r.getStateName() + " " + r.getAiRuleName());
			}
		}
	}
}
