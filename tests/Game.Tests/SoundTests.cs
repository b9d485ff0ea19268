/*
 * Plays through the title screen, a new game, primal vision, weather, a builder, deaths and a
 * wolf's danger, and after each step checks which clips can be heard. All three helpers read the
 * same live set: the sources under the "AudioSources" object that are playing right now, so each
 * check is a snapshot of one frame. heard() lists those clip names as the assertion message, so a
 * failure shows what was playing instead. Every test begins with GameRun.start, and the entity
 * tests then start a new game before they read any entities.
 */
using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Music, sounds and ambience as the player hears them: the clips of the sources that play.
	public class SoundTests
	{
		private static AudioSource[] playing()
		{
			GameObject sources = GameObject.Find("AudioSources");
			// With no "AudioSources" object the result is empty, so hears() returns false rather
			// than throwing.
			return sources == null ? new AudioSource[0] : sources.GetComponentsInChildren<AudioSource>().Where(a => a.isPlaying).ToArray();
		}

		private static bool hears(string clip)
		{
			return playing().Any(a => a.clip.name == clip);
		}

		private static string heard()
		{
			return string.Join(", ", playing().Select(a => a.clip.name));
		}

		[Fact]
		public void MusicAndAmbienceFollowTheGame()
		{
			GameRun.start();
			GameRun.until(() => GameRun.shows("New Game"), 3000, "title");
			Assert.True(hears("music_title"), heard());
			GameRun.click("New Game");
			// Checked at once, while the short click sound is still playing.
			Assert.True(hears("click"), heard());
			GameRun.click("No");
			GameRun.click("Continental Dawn");
			GameRun.click("Start");
			Assert.True(hears("game_start"), heard());
			GameRun.untilPlaying();
			Assert.False(hears("music_title"), heard());
			// Ambience and game music start later, so they are awaited rather than asserted;
			// either of the two game tracks passes.
			GameRun.until(() => hears("ambient_calm"), 100, "the calm ambience");
			GameRun.until(() => hears("music_game_a") || hears("music_game_b"), 2000, "the game's music");

			GameRun.key(KeyCode.Tab);
			Assert.True(hears("primal_vision_enable"), heard());
			// The primal vision ambience must replace the calm ambience, not play over it.
			GameRun.until(() => hears("ambient_primal_vision") && !hears("ambient_calm"), 500, "the primal vision's ambience");
			GameRun.key(KeyCode.Tab);
			GameRun.until(() => hears("ambient_calm") && !hears("ambient_primal_vision"), 500, "the calm ambience back");

			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => playing().Any(a => a.clip.name.StartsWith("ambient_") && a.clip.name != "ambient_calm"), 20000, "the ambience of other weather");
			// Weather and wind are joined into one string, so a change in either one passes.
			Assert.NotEqual(Weather.Sunny + "/" + Wind.Calm, TerrainManager.CurrentInstance.getWeather() + "/" + TerrainManager.CurrentInstance.getWind());
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		// A builder who leaves in the same step as he came leaves no building sound behind.
		[Fact]
		public void ABuildingSoundStoppedAtOnceFallsSilent()
		{
			GameRun.start();
			GameRun.newGame();
			Buildable buildable = EntityManager.CurrentInstance.getFirstEntity<Structure>();
			string clip = AudioList<AudioListGame>.Instance.Building.Clip.name;
			// The builder is added and removed in the same step; the 100 frames that follow give a
			// sound that failed to stop time to show up as playing.
			buildable.addBuilder();
			buildable.removeBuilder();
			GameRun.frames(100);
			Assert.False(hears(clip), heard());
		}

		// A dying child cries with a child's voice, a grown woman and man with their own.
		[Fact]
		public void ADyingChildCriesWithAChildsVoice()
		{
			GameRun.start();
			GameRun.newGame();
			Human[] residents = EntityManager.CurrentInstance.getTeamEntities(Team.Player).getHumans().ToArray();
			Human child = residents.First(h => h.getAge() == Age.Young);
			Human woman = residents.First(h => h.getAge() == Age.Adult && h.getGender() == Gender.Female);
			Human man = residents.First(h => h.getAge() == Age.Adult && h.getGender() == Gender.Male);
			foreach(Human human in new[] { child, woman, man })
			{
				human.triggerDeath(DeathType.Starvation);
			}
			// Single needs exactly one source for each death clip, and that source must stand
			// where its human stood.
			Assert.Equal(child.getPosition(), playing().Single(a => a.clip.name == "death_child").transform.position);
			Assert.Equal(woman.getPosition(), playing().Single(a => a.clip.name == "death_female").transform.position);
			Assert.Equal(man.getPosition(), playing().Single(a => a.clip.name == "death_male").transform.position);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		// A danger near the settlement (as a wild animal raises it on coming near) turns the music
		// tense and the speed normal; some time after the last danger, the game's music comes back.
		[Fact]
		public void DangerBringsTenseMusicForAWhile()
		{
			GameRun.start();
			GameRun.newGame();
			GameRun.key(KeyCode.Alpha4);
			Animal wolf = EntityManager.CurrentInstance.getTeamEntities(Team.Nature).getAnimals().First(a => a.getAnimalType().getId() == "wolf");
			AttackManager.CurrentInstance.onDanger(wolf);
			GameRun.until(() => hears("music_tension"), 100, "the tense music");
			// Alpha4 set the fastest speed earlier, so a time scale of 1 shows that the danger
			// brought the speed back to normal.
			Assert.Equal(1f, TimeManager.CurrentInstance.getTimeScale());
			GameRun.until(() => !AttackManager.CurrentInstance.isInTension(), 1000, "the danger over");
			GameRun.until(() => !hears("music_tension") && (hears("music_game_a") || hears("music_game_b")), 2000, "the game's music back");
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}
	}
}
