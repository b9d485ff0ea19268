/*
 * Each test starts a fresh free-play game through GameRun, often grants knowledge points and opens
 * the tech panel, then clicks tech icons and checks the KnowledgeManager's amount and era,
 * milestones and achievements, charts, stats and welfare. What the panels show is read from
 * GUI.Recorded, the list of what was drawn, by matching a record's kind and text and taking the
 * records that follow it. The expected counts trace tech prices through the clicks: 40 knowledge
 * less 5 for Composite Tools leaves 35, less 15 for the Mesolithic leaves 20.
 */
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Knowledge, techs and eras; milestones, achievements, stats and charts: in a running free-play game.
	public class KnowledgeTests
	{
		// A free-play game holding the given knowledge points, as the game's awards (first hunts,
		// structures built, resources gathered, winters survived...) hand them in; tech panel open.
		private static void newGameWithKnowledge(int points)
		{
			GameRun.start();
			GameRun.newGame();
			// The amount is added as one award, which is why the panel later shows "+40
			// knowledge".
			KnowledgeManager.CurrentInstance.addKnowledge("Knowledge found", points, null, Vector3.zero);
			GameRun.key(KeyCode.F7);
			Assert.True(GameRun.shows("Technologies"), GameRun.screen());
		}

		// On the tech panel, a tech that can be researched is a button; the others are labels.
		private static bool researchable(string tech)
		{
			// A researchable tech is drawn as a Button whose text is "Rescaled icon_" plus the
			// tech id; an exact match keeps, say, "icon_copper_age" from matching another id.
			return GUI.Recorded.Any(r => r.Kind == "Button" && r.Text == "Rescaled icon_" + tech);
		}

		// What a panel draws right after the given record.
		private static string after(string kind, string text, int skip = 1)
		{
			// ElementAt counts from the matching record itself, so skip 1 is the record drawn
			// right after it and skip 2 the one after that; with no match, ElementAt throws.
			return GUI.Recorded.SkipWhile(r => !(r.Kind == kind && r.Text == text)).ElementAt(skip).Text;
		}

		private static string[] eraBackgrounds()
		{
			// The 15 characters cut are the "age_background_" prefix, leaving each era's state in
			// drawing order, such as "current" or "locked".
			return GUI.Recorded.Where(r => r.Text != null && r.Text.StartsWith("age_background_")).Select(r => r.Text.Substring(15)).ToArray();
		}

		private static Milestone milestone(string id)
		{
			Scenario scenario = Scenario.CurrentInstance;
			// Single throws when no milestone, or more than one, has the id.
			return Enumerable.Range(0, scenario.getMilestoneCount()).Select(scenario.getMilestone).Single(m => m.getId() == id);
		}

		[Fact]
		public void KnowledgeBuysTechsOnTheTechPanelAndAnEraTechAdvancesTheEra()
		{
			newGameWithKnowledge(40);
			KnowledgeManager knowledge = KnowledgeManager.CurrentInstance;
			Assert.True(GameRun.shows("+40 knowledge"), GameRun.screen());
			// Six era backgrounds are drawn; only the first, the Paleolithic, is current at the
			// start.
			Assert.Equal(new[] { "current", "locked", "locked", "locked", "locked", "locked" }, eraBackgrounds());

			GameRun.click("icon_composite_tools");
			Assert.True(EntityManager.CurrentInstance.isTechUnlocked("composite_tools"));
			Assert.Equal(35, knowledge.getKnowledgeAmount());
			Assert.False(researchable("composite_tools"));
			Assert.True(GameRun.shows("Technology researched: Composite Tools"), GameRun.screen());

			GameRun.click("icon_mesolithic");
			Assert.Equal(Era.Mesolithic, knowledge.getEra());
			// The Mesolithic tech costs 15 here: 35 before, 20 after.
			Assert.Equal(20, knowledge.getKnowledgeAmount());
			Assert.True(GameRun.shows("New era: Mesolithic"), GameRun.screen());
			Assert.Equal(new[] { "unlocked", "current", "locked", "locked", "locked", "locked" }, eraBackgrounds());
			// the quick panel's count beside its tech button
			Assert.Equal("20", after("Button", "Rescaled icon_techs"));
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void ATechOfALaterEraWaitsForItsEraAndAnEraTechComesOneEraEarly()
		{
			// With 40 points both Tanning and the Mesolithic are affordable, so a locked tech is
			// held back by its era, not its price.
			newGameWithKnowledge(40);
			// Paleolithic: its own techs and the Mesolithic's era tech, though knowledge would pay for more
			Assert.True(researchable("tanning"));
			Assert.True(researchable("mesolithic"));
			Assert.False(researchable("pottery"));
			Assert.False(researchable("neolithic"));

			GameRun.click("icon_mesolithic");
			Assert.True(researchable("pottery"));
			Assert.True(researchable("neolithic"));
			Assert.False(researchable("cereal_domestication"));
			Assert.False(researchable("copper_age"));
		}

		[Fact]
		public void ReachingTheNeolithicUnlocksItsMilestoneAndAchievement()
		{
			newGameWithKnowledge(30);
			GameRun.click("icon_mesolithic");
			GameRun.click("icon_neolithic");
			GameRun.key(KeyCode.Escape);
			// 30 points buy the Mesolithic (15) and the Neolithic (15) exactly, so any knowledge
			// seen afterwards comes from the milestone.
			Assert.Equal(0, KnowledgeManager.CurrentInstance.getKnowledgeAmount());

			GameRun.until(() => MilestoneManager.CurrentInstance.isMilestoneUnlocked(milestone("neolithic")), 300, "the Neolithic milestone");
			Assert.True(GameRun.shows("Milestone reached: New Stone Age\n+2 knowledge"), GameRun.screen());
			// The 2 points are the milestone's reward shown in its message.
			Assert.Equal(2, KnowledgeManager.CurrentInstance.getKnowledgeAmount());
			Assert.False(MilestoneManager.CurrentInstance.isMilestoneUnlocked(milestone("copper_age")));
			Assert.False(MilestoneManager.CurrentInstance.isMilestoneUnlocked(milestone("population_10")));
			Assert.Equal(1, Profile.Instance.getMilestoneCount("continental_dawn"));
			GameRun.until(() => GameApi.Instance.isAchievementUnlocked("neolithic"), 1000, "the Neolithic achievement");
			Assert.False(GameApi.Instance.isAchievementUnlocked("copper_age"));

			// the message shows the milestone in the cinematic view, then the game goes on
			float x = float.NaN;
			// The left x is read before the assignment, so each call compares the previous
			// position with the new one; NaN equals nothing, so the first call fails, and the wait
			// ends once the message's x is unchanged between two frames, that is, it has stopped
			// sliding.
			GameRun.until(() => x == (x = GUI.Recorded.Last(r => r.Text != null && r.Text.StartsWith("Milestone reached")).Rect.x), 200, "the message slid in");
			GameRun.click("Milestone reached");
			GameRun.until(() => !GameCamera.CurrentInstance.isInteractive(), 200, "the milestone view");
			Assert.True(GameRun.shows("New Stone Age"), GameRun.screen());
			// While the milestone view plays, the build icon is not drawn; its return marks the
			// game going on.
			Assert.False(GameRun.shows("icon_build"), GameRun.screen());
			GameRun.until(() => GameRun.shows("icon_build"), 2000, "back to the game");
			Assert.True(GameCamera.CurrentInstance.isInteractive());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void ChartsAndStatsRecordTheSettlementAsTimePasses()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => ChartsManager.CurrentInstance.getTrackedVariableValues(2).Count >= 2, 10000, "two chart samples");
			// Both of the first two samples are 8, the starting population.
			Assert.Equal(new[] { 8, 8 }, ChartsManager.CurrentInstance.getTrackedVariableValues(2).Take(2));

			GameRun.key(KeyCode.F5);
			Assert.True(GameRun.shows("Charts"), GameRun.screen());
			GameRun.click("icon_humans");
			GameRun.frames(2);
			// the population, 8, on a scale to 10 whose middle line is 5
			Assert.Equal("10", after("Texture", "UnityWhite"));
			// Right after the chart's white texture come the scale's top label and then its middle
			// one.
			Assert.Equal("5", after("Texture", "UnityWhite", 2));

			GameRun.key(KeyCode.Escape);
			GameRun.key(KeyCode.F2);
			Assert.True(GameRun.shows("Stats"), GameRun.screen());
			Assert.Equal(" 8", after("Label", "Rescaled icon_humans"));
			Assert.Equal(" 3", after("Label", "Rescaled icon_primitive_human_adult_male"));
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		[Fact]
		public void TheCopperAgeBeginsTheMetalAgeWhereOutfitsCountForHalfTheWelfare()
		{
			newGameWithKnowledge(50);
			KnowledgeManager knowledge = KnowledgeManager.CurrentInstance;
			// the settlers' skins outfits (style 1) give their full share of welfare in the Stone Age
			GameRun.click("icon_mesolithic");
			// Frames run before each welfare reading so the value is taken after the era change.
			GameRun.frames(130);
			float stoneAgeWelfare = SettlementManager.CurrentInstance.getWelfare();
			GameRun.click("icon_neolithic");
			GameRun.frames(130);
			Assert.Equal(SuperEra.StoneAge, knowledge.getSuperEra());
			// The welfare is compared to three decimal places, since the Neolithic keeps the Stone
			// Age.
			Assert.Equal(stoneAgeWelfare, SettlementManager.CurrentInstance.getWelfare(), 3);

			GameRun.click("icon_copper_age");
			Assert.Equal(Era.CopperAge, knowledge.getEra());
			Assert.Equal(SuperEra.MetalAge, knowledge.getSuperEra());
			GameRun.frames(130);
			// In the Metal Age the same outfits must lower welfare by more than 0.05.
			Assert.True(SettlementManager.CurrentInstance.getWelfare() < stoneAgeWelfare - 0.05f, "welfare " + stoneAgeWelfare + " -> " + SettlementManager.CurrentInstance.getWelfare());
		}
	}
}
