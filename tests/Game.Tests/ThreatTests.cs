using System.Collections.Generic;
using System.IO;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Threats in a running game: raiders met by the defence, storms with their lightning, blizzards
	// and disease, each started by the game's own clock from a scenario that a player put in the
	// game's scenarios folder and started from the Community tab.
	public class ThreatTests
	{
		// A small settlement of four armed and clothed men, on plains with lakes and no river
		private static void play(string actions, string scenario = "", string events = "")
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("New Game"), 3000, "title");
			string folder = Path.Combine(Util.getFilesFolder(), "Scenarios");
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "test_threats.scn.xml"), "<scenario size=\"2\" available=\"Now\">"
				+ "<locations><location id=\"location_lake_plains\" seed=\"2222\" environment=\"temperate\" river=\"false\" lakes=\"2\"/></locations>" + scenario
				+ "<events><event id=\"start\"><condition type=\"NewGame\"/><actions>"
				+ "<action type=\"Spawn\" entity_type=\"storage\" placement=\"StartLocation\"/>"
				+ "<action type=\"Spawn\" entity_type=\"primitive_human\" placement=\"StartLocationCircular\" amount=\"4\" age=\"Adult\" gender=\"Male\"/>"
				+ "<action type=\"Spawn\" entity_type=\"wooden_spear\" placement=\"Human\" amount=\"4\"/>"
				+ "<action type=\"Spawn\" entity_type=\"skins_outfit\" placement=\"Human\" amount=\"4\"/>"
				+ "<action type=\"Spawn\" entity_type=\"berries\" placement=\"Storage\" amount=\"30\"/>"
				+ actions + "</actions></event>" + events + "</events></scenario>");
			GameRun.click("New Game");
			GameRun.click("No");
			GameRun.click("Community");
			GameRun.until(() => GameRun.shows("[scenario_test_threats]"), 100, "community scenario");
			GameRun.click("[scenario_test_threats]");
			GameRun.click("Start");
			GameRun.untilPlaying();
			fast();
		}

		// The fastest game speed, as the player sets it again after a threat slowed the game down
		private static void fast()
		{
			GameRun.key(KeyCode.Alpha4);
		}

		private static List<Human> humans(Team team)
		{
			return EntityManager.CurrentInstance.getTeamEntities(team).getHumans() ?? new List<Human>();
		}

		[Fact]
		public void RaidersAreMetByTheDefence()
		{
			play("<action type=\"Spawn\" entity_type=\"tent\" placement=\"StartLocation\" amount=\"2\"/>", "",
				"<event id=\"raid\"><condition type=\"TimeElapsed\" value=\"5\"/><actions><action type=\"TriggerRaiderAttack\" amount=\"2\"/></actions></event>");
			GameRun.until(() => GameRun.shows("Raiders are attacking"), 5000, "the raiders' attack");
			Assert.Equal(1f, TimeManager.CurrentInstance.getTimeScale());
			Assert.True(AttackManager.CurrentInstance.isInTension());

			// the player sounds the alert on the defence panel: the men take up their posts
			GameRun.key(KeyCode.F6);
			GameRun.click("icon_alert_level_alert");
			GameRun.click("close_window");
			Assert.Equal(AlertLevel.Alert, SettlementManager.CurrentInstance.getAlertLevel());
			GameRun.until(() => humans(Team.Player).Any(h => h.getAiRuleName() == "CombatPositions"), 100, "the men going to their posts");

			GameRun.until(() => GameRun.shows("First raider killed"), 20000, "a raider killed");
			GameRun.until(() => EntityManager.CurrentInstance.getAliveRaiderCount() == 0, 20000, "the raiders beaten");
			Assert.NotEqual(0, EntityManager.CurrentInstance.getAliveResidentCount());
			GameRun.until(() => !AttackManager.CurrentInstance.isInTension(), 3000, "the tension over");

			// a structure that raiders knock down falls into its debris
			Assert.All(EntityTypeManager.CurrentInstance.getTypeEntities<StructureType>(), type => Assert.NotEqual(GlobalParticles.Count, ((StructureType)type).getDestructionParticles()));
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void RaidSizeAndGearFollowTheCurrentEra()
		{
			// one raider and one more per two residents in the Paleolithic; five in the Mesolithic
			play("<action type=\"SetRaider\" era=\"Paleolithic\" entity_types=\"primitive_human\" min=\"1\" max=\"1\" extra_raider_per_population=\"2\" grace_period=\"0\" period=\"20\" variance=\"0\"/>"
				+ "<action type=\"SetRaider\" era=\"Mesolithic\" entity_types=\"primitive_human\" min=\"5\" max=\"5\" grace_period=\"0\" period=\"20\" variance=\"0\"/>");
			GameRun.until(() => humans(Team.Hostile).Count > 0, 2000, "a raid");
			List<Human> raiders = humans(Team.Hostile);
			Assert.Equal(3, raiders.Count);
			Assert.All(raiders, r => Assert.NotNull(r.findWeapon()));
			Assert.All(raiders, r => Assert.NotNull(r.findItem(EntityFlags.Clothing)));
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void StormStrikesLightningAndPasses()
		{
			// a blizzard that is due in spring waits for the winter
			play("", "<disasters><disaster disaster_type=\"Storm\" period=\"20\" variance=\"0\"/><disaster disaster_type=\"Blizzard\" period=\"10\" variance=\"0\"/></disasters>");
			bool blizzard = false;
			GameRun.until(() => (blizzard |= DisasterManager.CurrentInstance.getCurrentDisaster() is DisasterBlizzard) || DisasterManager.CurrentInstance.isDisasterActive(), 3000, "a storm");
			Assert.IsType<DisasterStorm>(DisasterManager.CurrentInstance.getCurrentDisaster());
			Assert.Equal(Weather.Storm, TerrainManager.CurrentInstance.getWeather());
			Assert.Equal(1f, TimeManager.CurrentInstance.getTimeScale());
			GameRun.frames(2);
			Assert.True(GameRun.shows("A storm is coming"), GameRun.screen());

			// each strike is a lightning bolt from a source high above down to the ground
			fast();
			GameRun.until(() => GameObject.Find("Thunder") != null && GameObject.Find("Thunder").transform.childCount > 0, 3000, "a lightning strike");
			Transform thunder = GameObject.Find("Thunder").transform.GetChild(0);
			DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript bolt = thunder.GetComponentInChildren<DigitalRuby.ThunderAndLightning.LightningBoltPrefabScript>();
			Assert.Same(thunder.gameObject, bolt.Destination);
			Assert.Equal(thunder.position.y + 100, bolt.Source.transform.position.y, 2);
			Assert.True(thunder.position.y < 150, "the strike is not on the ground: " + thunder.position);

			GameRun.until(() => !DisasterManager.CurrentInstance.isDisasterActive(), 3000, "the storm over");
			Assert.Equal(Weather.Sunny, TerrainManager.CurrentInstance.getWeather());
			GameRun.frames(1);
			Assert.Null(GameObject.Find("Thunder"));

			// the next storm ends with the game when the player quits to the title
			GameRun.until(() => (blizzard |= DisasterManager.CurrentInstance.getCurrentDisaster() is DisasterBlizzard) || DisasterManager.CurrentInstance.isDisasterActive(), 3000, "the next storm");
			Assert.False(blizzard);
			GameRun.frames(1);
			Assert.NotNull(GameObject.Find("Thunder"));
			SaveTests.quitToTitle();
			Assert.Null(GameObject.Find("Thunder"));
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void BlizzardHoldsTheColdThroughWinter()
		{
			play("", "<disasters><disaster disaster_type=\"Blizzard\" period=\"20\" variance=\"0\"/></disasters><starting_conditions season_id=\"Winter\"/>");
			GameRun.until(() => DisasterManager.CurrentInstance.isDisasterActive(), 3000, "a blizzard");
			Assert.IsType<DisasterBlizzard>(DisasterManager.CurrentInstance.getCurrentDisaster());
			Assert.Equal(Weather.Blizzard, TerrainManager.CurrentInstance.getWeather());
			GameRun.frames(2);
			Assert.True(GameRun.shows("A blizzard is coming"), GameRun.screen());

			fast();
			GameRun.frames(300);
			Assert.InRange(SeasonManager.CurrentInstance.getTemperature(), -15f, -13f);
			GameRun.until(() => !DisasterManager.CurrentInstance.isDisasterActive(), 3000, "the blizzard over");
			Assert.Equal(Weather.Sunny, TerrainManager.CurrentInstance.getWeather());
			GameRun.frames(300);
			Assert.True(SeasonManager.CurrentInstance.getTemperature() > -13f);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void DiseaseStrikesTheHerdOrACrop()
		{
			// a livestock outbreak strikes one domestic kind, sheep or cattle, and every head of it
			// falls ill; else the wheat is blighted. The first outbreak comes in the second year, so
			// tents, firewood and a year's stores (food rots in a year) see the men through each
			// winter, and the stables and their grain the herds.
			string stores = "<action type=\"Spawn\" entity_type=\"grain\" placement=\"Storage\" amount=\"20\"/><action type=\"Spawn\" entity_type=\"cured_meat\" placement=\"Storage\" amount=\"20\"/>";
			play("<action type=\"Spawn\" entity_type=\"tent\" placement=\"StartLocation\" amount=\"2\"/><action type=\"Spawn\" entity_type=\"log\" placement=\"Storage\" amount=\"20\"/>"
				+ "<action type=\"Spawn\" entity_type=\"sheep\" placement=\"StartLocation\" amount=\"3\" age=\"Adult\"/><action type=\"Spawn\" entity_type=\"cattle\" placement=\"StartLocation\" amount=\"2\" age=\"Adult\"/>"
				+ stores + "<action type=\"SetDiseaseParameters\" individual_disease_chance=\"1\"/>", "",
				"<event id=\"stores\"><condition type=\"TimeElapsed\" timer=\"GameTime\" value=\"1.1y\"/><actions>" + stores + "</actions></event>");
			FarmingTests.spawn<Structure>("stables", FarmingTests.storagePosition() + new Vector3(16, 0, 0));
			List<Entity> herd = EntityManager.CurrentInstance.getTeamEntities(Team.Player).getTypeEntities<Animal>();
			GameRun.until(() => herd.Any(a => ((Being)a).getCondition() == Condition.Disease) || DiseaseManager.CurrentInstance.getDiseasedCropIndex() != -1, 100000, "an outbreak");
			int crop = DiseaseManager.CurrentInstance.getDiseasedCropIndex();
			if(crop == -1)
			{
				AnimalType kind = ((Animal)herd.First(a => ((Being)a).getCondition() == Condition.Disease)).getAnimalType();
				Assert.All(herd.Where(a => ((Animal)a).getAnimalType() == kind), a => Assert.Equal(Condition.Disease, ((Being)a).getCondition()));
				GameRun.frames(2);
				Assert.True(GameRun.shows("is sick"), GameRun.screen());
			}
			else
			{
				Assert.Equal("Wheat", TerrainManager.CurrentInstance.getTreePrototype(crop).Name);
			}
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void FightersInDeepWaterSwimOutButDontSwimIn()
		{
			// attacks and flights keep out of deep water: a being already in it still finds the shore
			play("");
			NavigationGraph graph = EntityManager.CurrentInstance.getNavigationGraph();
			Vector2i start = graph.getNodeIndex(SettlementManager.CurrentInstance.getStartLocation());
			NavigationNode water = (from x in Enumerable.Range(start.x - 60, 121) from y in Enumerable.Range(start.y - 60, 121)
				let node = graph.getNode(x, y)
				where node != null && node.isActive() && node.getLinks().Length > 0 && node.getLinks().Append(node).All(n => n.hasAnyFlag(NodeFlags.Water))
				select node).FirstOrDefault();
			Assert.True(water != null, "no deep water near the start");
			NavigationNode land = graph.findNearestActiveNode(SettlementManager.CurrentInstance.getStartLocation());
			Assert.False(land.hasAnyFlag(NodeFlags.Water));

			PathingFlags flags = PathingFlags.FastMode | PathingFlags.NoSwimming;
			NavigationPath outOfWater = graph.calculatePath("out", water.getPosition(), water, land.getPosition(), land, flags);
			Assert.Equal(NavigationPath.Status.Full, outOfWater.getStatus());
			Assert.True(outOfWater.getNodes()[0].hasAnyFlag(NodeFlags.Water));
			Assert.All(outOfWater.getNodes().SkipWhile(node => node.hasAnyFlag(NodeFlags.Water)), node => Assert.False(node.hasAnyFlag(NodeFlags.Water)));
			Assert.NotEqual(NavigationPath.Status.Full, graph.calculatePath("in", land.getPosition(), land, water.getPosition(), water, flags).getStatus());
		}
	}
}
