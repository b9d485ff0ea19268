using System.Collections.Generic;
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The settlement over time: seasons, weather, needs, ageing, births, the wild animals.
	public class SettlementTests
	{
		private static List<Human> residents()
		{
			return EntityManager.CurrentInstance.getTeamEntities(Team.Player).getHumans().Where(h => h.isAlive()).ToList();
		}

		private static int wildAnimals()
		{
			return EntityManager.CurrentInstance.getTeamEntities(Team.Nature).getAnimals().Count(a => a.isAlive());
		}

		// Runs the game at the fastest speed until the condition holds; a danger near the settlement
		// sets the normal speed, and the player speeds it up again.
		private static void untilFast(System.Func<bool> condition, int maxFrames, string what)
		{
			GameRun.key(KeyCode.Alpha4);
			FarmingTests.fastUntil(condition, maxFrames, what);
		}

		// A built tent by the start, placed as the scenario places its storage: room to rest, shelter and give birth.
		private static void spawnTent(float x)
		{
			FarmingTests.spawn<Structure>("tent", SettlementManager.CurrentInstance.getStartLocation() + new Vector3(x, 0f, 0f));
		}

		// From late fall (the time of year set as a scenario's SetTimeOfYear does), the game's own
		// clock at the fastest speed through winter and the year's turn into spring.
		[Fact]
		public void TheSettlementLivesThroughWinterIntoANewYear()
		{
			GameRun.start();
			GameRun.newGame();
			spawnTent(15f);
			SeasonManager seasons = SeasonManager.CurrentInstance;
			TerrainManager terrain = TerrainManager.CurrentInstance;
			// between weather decisions the temperature settles on one target
			seasons.updateTemperature(1000f);
			float settled = seasons.getTemperature();
			GameRun.frames(20);
			seasons.updateTemperature(1000f);
			Assert.Equal(settled, seasons.getTemperature());
			seasons.setTimeOfYear(0.7f);
			Dictionary<Human, int> years = residents().ToDictionary(h => h, h => h.getYearsOld());

			HashSet<string> seen = new HashSet<string>();
			Dictionary<string, int> animals = new Dictionary<string, int>();
			float coldest = float.MaxValue;
			bool turned = false;
			float time = seasons.getTimeOfYear();
			untilFast(() =>
			{
				turned |= seasons.getTimeOfYear() < time;
				time = seasons.getTimeOfYear();
				seen.Add(seasons.getSeasonId());
				seen.Add(terrain.getWeather() + "/" + terrain.getWind());
				seen.UnionWith(residents().Select(h => h.getStateName()));
				animals[seasons.getSeasonId()] = wildAnimals();
				coldest = Mathf.Min(coldest, seasons.getTemperature());
				return turned && time > 0.1f;
			}, 30000, "spring of the next year");

			Assert.Subset(seen, new HashSet<string> { "Fall", "Winter", "Spring" });
			Assert.True(seen.Count(s => s.Contains("/")) > 1, "the weather never changed: " + string.Join(", ", seen));
			Assert.True(coldest < 0f, "winter was not cold: " + coldest);
			Assert.True(seasons.getTemperature() > 0f, "spring is not warmer: " + seasons.getTemperature());
			Assert.Subset(seen, new HashSet<string> { "BeingStateEating", "BeingStateDrinking", "BeingStateResting" });
			Assert.True(animals["Winter"] < animals["Fall"] && animals["Spring"] > animals["Winter"], "the wild animals did not follow the seasons: " + string.Join(", ", animals));
			foreach(Human human in residents().Where(years.ContainsKey))
			{
				Assert.Equal(years[human] + 5, human.getYearsOld());
			}
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		// A child neither takes a tool nor has room for one; at the year's turn the one that
		// reaches the adult years grows up and goes for a free tool on the ground.
		[Fact]
		public void AChildTakesUpAToolOnlyOnceGrown()
		{
			GameRun.start();
			GameRun.newGame();
			Human[] children = residents().Where(h => h.getAge() == Age.Young).ToArray();
			Assert.Equal(2, children.Length);
			children[0].setYearsOld(children[0].getBeingType().getAdultYearsOld() - 1);
			children[1].setYearsOld(1);
			ResourceType spear = EntityTypeManager.CurrentInstance.findById<ResourceType>("wooden_spear");
			List<Resource> spears = Enumerable.Range(0, 12).Select(i => EntityManager.CurrentInstance.createResourceOnFloor(spear, SettlementManager.CurrentInstance.getStartLocation() + new Vector3(i, 0f, 5f))).ToList();
			untilFast(() => residents().Where(h => h.getAge() == Age.Adult).All(h => h.findItem(EntityFlags.Tool) != null), 3000, "the grown ones armed");
			GameRun.frames(1500);
			Assert.All(children, child => Assert.Null(child.findItem(EntityFlags.Tool)));
			Assert.False(children[0].anySpaceLeft(SlotType.Tool));
			Assert.Contains(spears, s => s.isFree());

			SeasonManager.CurrentInstance.setTimeOfYear(0.9999f);
			// the age is checked as the being next turns idle, after its next errand
			untilFast(() => children[0].getAge() == Age.Adult, 12000, "the child grown up");
			untilFast(() => children[0].findItem(EntityFlags.Tool) != null, 3000, "the grown child armed");
			Assert.Equal(Age.Young, children[1].getAge());
			Assert.Null(children[1].findItem(EntityFlags.Tool));
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		// With room in the tents, a grown woman conceives at the start of a season (the season
		// that her turn falls on), carries for half a year and gives birth to a child.
		[Fact]
		public void AGrownWomanConceivesAndGivesBirth()
		{
			GameRun.start();
			GameRun.newGame();
			spawnTent(15f);
			spawnTent(-15f);
			SeasonManager seasons = SeasonManager.CurrentInstance;
			for(int i = 0; i < 8 && !residents().Any(h => h.isPregnant()); i++)
			{
				string season = seasons.getSeasonId();
				seasons.setTimeOfYear(TerrainManager.CurrentInstance.getSeasonTimeRange(season).Max - 0.0005f);
				GameRun.until(() => seasons.getSeasonId() != season, 200, "the next season");
				GameRun.frames(2);
			}
			Human mother = residents().Single(h => h.isPregnant());
			Assert.Equal(Gender.Female, mother.getGender());
			Assert.Equal(Age.Adult, mother.getAge());

			List<Human> before = residents();
			// half a year, then until she next rests in a tent
			untilFast(() => !mother.isPregnant(), 40000, "a birth");
			Human child = residents().Except(before).Single(h => h.getAge() == Age.Young);
			Assert.Equal(0, child.getYearsOld());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
