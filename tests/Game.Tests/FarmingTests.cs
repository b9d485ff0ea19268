using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Farming and animals: fields planted and harvested, wild young tamed, domestic animals shorn,
	// milked, kept in stables and slaughtered, a sledge made and pulled. What the player would have
	// researched or built before (techs, a workshop, stables, animals) is set up the way the
	// scenario's own actions do it.
	public class FarmingTests
	{
		// A field of wheat placed from the plant panel in spring is planted, grows in summer and is
		// harvested in fall.
		[Fact]
		public void FieldIsPlantedGrownAndHarvested()
		{
			GameRun.start();
			GameRun.newGame();
			unlock("cereal_domestication");
			foreach(Human human in EntityManager.CurrentInstance.getPlayerHumans().Where(h => h.getAge() == Age.Adult))
			{
				EntityManager.CurrentInstance.generateEntities(new EntityAmounts("flint_sickle:1"), human);
			}
			GameRun.click("icon_plant");
			GameRun.click("icon_wheat");
			// Dragged from the middle of the first cell to the middle of the last.
			Vector3 spot = fieldSpot();
			Vector3 start = screen(GameUtil.floorPosition(spot + new Vector3(1, 0, 1)));
			Vector3 end = screen(GameUtil.floorPosition(spot + new Vector3(9, 0, 9)));
			Engine.click(start.x, start.y);
			GameRun.frames(1);
			Engine.mouseMove(end.x, end.y);
			GameRun.frames(2);
			GameRun.click("icon_ok");
			Assert.Equal(9, EntityManager.CurrentInstance.getPlantCount());

			GameRun.key(KeyCode.Alpha4);
			fastUntil(() => plants().All(p => p.isPlanted()), 5000, "the field planted");
			Assert.Equal("Spring", SeasonManager.CurrentInstance.getSeasonId());
			fastUntil(() => count("grain") > 0, 30000, "grain harvested");
			Assert.Equal("Fall", SeasonManager.CurrentInstance.getSeasonId());
		}

		// A young wild mouflon captured by the player's order becomes a sheep of the settlement.
		[Fact]
		public void YoungWildAnimalIsTamed()
		{
			GameRun.start();
			GameRun.newGame();
			unlock("animal_domestication");
			Animal young = EntityManager.CurrentInstance.getTypeEntities<Animal>().Cast<Animal>()
				.Where(a => a.getAnimalType().getId() == "mouflon" && a.getAge() == Age.Young)
				.OrderBy(a => (a.getPosition() - storagePosition()).sqrMagnitude).First();
			clickOn(young);
			GameRun.click("icon_context_action_capture");
			GameRun.key(KeyCode.Alpha4);
			fastUntil(() => count("sheep") > 0, 5000, "a tamed sheep");
			Assert.True(young.isDestroyed());
			Assert.Equal(Team.Player, EntityManager.CurrentInstance.getTypeEntities(EntityTypeManager.CurrentInstance.findById("sheep"))[0].getTeam());
		}

		// Domestic animals are shorn and milked when their wool and milk are ready, and an animal
		// the player orders slaughtered is killed and butchered.
		[Fact]
		public void DomesticAnimalsAreShornMilkedAndSlaughtered()
		{
			GameRun.start();
			GameRun.newGame();
			unlock("animal_domestication");
			spawn<Animal>("sheep", storagePosition() + new Vector3(8, 0, 8), Age.Adult, Gender.Female);
			Animal cow = spawn<Animal>("cattle", storagePosition() + new Vector3(-8, 0, 8), Age.Adult, Gender.Female);
			GameRun.key(KeyCode.Alpha4);
			fastUntil(() => count("wool") > 0 && count("milk") > 0, 10000, "wool and milk");

			GameRun.key(KeyCode.Alpha1);
			clickOn(cow);
			GameRun.click("icon_context_action_slaughter");
			GameRun.key(KeyCode.Alpha4);
			fastUntil(() => cow.isDead() && count("raw_meat") > 0, 5000, "the cow slaughtered and butchered");
		}

		// In winter domestic animals shelter in the stables, and their keepers bring them water and
		// food.
		[Fact]
		public void StablesFeedTheirAnimalsInWinter()
		{
			GameRun.start();
			GameRun.newGame();
			unlock("animal_domestication");
			Structure stables = spawn<Structure>("stables", storagePosition() + new Vector3(16, 0, 0));
			spawn<Animal>("sheep", stables.getPosition() + new Vector3(0, 0, 8), Age.Adult, Gender.Female);
			spawn<Animal>("sheep", stables.getPosition() + new Vector3(2, 0, 8), Age.Adult, Gender.Male);
			EntityManager.CurrentInstance.generateEntities(new EntityAmounts("grain:6"), stables.getPosition() + new Vector3(0, 0, -8));
			SeasonManager.CurrentInstance.setTimeOfYear(0.76f);
			GameRun.key(KeyCode.Alpha4);
			fastUntil(() => stables.getRequiredAnimalFood() == 2 && stables.getAnimalFood() >= 2 && stables.getAnimalWater() >= 2, 5000, "the sheep sheltered and fed");
		}

		// A sledge ordered at a workshop is built, and a person the player sends to it takes it and
		// pulls it by its rope.
		[Fact]
		public void WorkshopMakesASledgeThatAPersonPulls()
		{
			GameRun.start();
			GameRun.newGame();
			unlock("mesolithic");
			Structure workshop = spawn<Structure>("workshop", storagePosition() + new Vector3(16, 0, 0));
			EntityManager.CurrentInstance.generateEntities(new EntityAmounts("log:2"), workshop.getPosition() + new Vector3(0, 0, -8));
			clickOn(workshop);
			GameRun.click("icon_sledge");
			GameRun.key(KeyCode.Alpha4);
			fastUntil(() => EntityManager.CurrentInstance.getTypeEntities<Transport>()?.Cast<Transport>().Any(t => t.isBuilt()) == true, 3000, "a sledge built");
			Transport sledge = (Transport)EntityManager.CurrentInstance.getTypeEntities<Transport>()[0];

			GameRun.key(KeyCode.Alpha1);
			// one out in the open (not in a tent or at work inside a structure)
			Human human = EntityManager.CurrentInstance.getPlayerHumans().First(h => h.getAge() == Age.Adult && h.isActive());
			clickOn(human);
			clickOn(sledge, 1);
			GameRun.until(() => human.getAttached<Transport>() == sledge, 3000, "the sledge taken");
			GameRun.frames(10);
			Assert.False(ErrorManager.hasErrorOcurred(), GameRun.screen());
		}

		// Runs frames until the condition holds, setting the fastest speed again whenever the game
		// went back to normal speed (as it does on an attack or a storm).
		public static void fastUntil(System.Func<bool> condition, int maxFrames, string what)
		{
			GameRun.until(() =>
			{
				if(TimeManager.CurrentInstance.getTimeScale() == 1)
				{
					Engine.pressKey(KeyCode.Alpha4);
				}
				return condition();
			}, maxFrames, what);
		}

		public static int count(string id)
		{
			return EntityManager.CurrentInstance.getEntityCount(EntityTypeManager.CurrentInstance.findById(id));
		}

		public static void unlock(string techId)
		{
			KnowledgeManager.CurrentInstance.unlockTech(EntityTypeManager.CurrentInstance.findById<TechType>(techId));
		}

		// Creates a built structure, an animal or a resource as the scenario's Spawn action does.
		public static T spawn<T>(string id, Vector3 position, Age age = Age.Count, Gender gender = Gender.Count) where T : PhysicalEntity
		{
			return (T)new ActionSpawn().spawnEntity((PhysicalEntityType)EntityTypeManager.CurrentInstance.findById(id), position, 0, age, 0, gender);
		}

		public static Vector3 storagePosition()
		{
			return EntityManager.CurrentInstance.getFirstEntity<Structure>().getPosition();
		}

		static System.Collections.Generic.IEnumerable<Plant> plants()
		{
			return EntityManager.CurrentInstance.getTypeEntities<Plant>().Cast<Plant>();
		}

		// Whether the point is seen on the screen, with no panel or hill in front of it.
		static bool sees(Vector3 position)
		{
			Camera camera = GameCamera.CurrentInstance.getCameraComponent();
			Vector3 point = camera.WorldToScreenPoint(position);
			RaycastHit hit;
			return point.z > 0 && point.x > 0 && point.x < Screen.width && point.y > 0 && point.y < Screen.height &&
				Physics.Raycast(camera.ScreenPointToRay(point), out hit, 1000f, TerrainConstants.TerrainLayerMask) &&
				(hit.point - position).magnitude < 0.5f && !GuiManager.Instance.isInsideAnyPanels(new Vector2(point.x, Screen.height - point.y));
		}

		// A world point on the screen, in GUI coordinates.
		public static Vector3 screen(Vector3 position)
		{
			Vector3 point = GameCamera.CurrentInstance.getCameraComponent().WorldToScreenPoint(position);
			return new Vector3(point.x, Screen.height - point.y, point.z);
		}

		// Brings the camera to the entity, turning and moving it until neither another entity nor a
		// panel is in front, and clicks it (again if someone walked in front of it meanwhile).
		public static void clickOn(PhysicalEntity entity, int button = 0)
		{
			Camera camera = GameCamera.CurrentInstance.getCameraComponent();
			for(int turn = 0; turn < 8; turn++)
			{
				// Looking at a point nearer the camera shows the entity higher on the screen.
				GameCamera.CurrentInstance.focus(entity.getPosition() - Quaternion.Euler(0, turn * 90, 0) * Vector3.forward * (turn / 4 * 10), 30, turn * 90);
				GameRun.frames(60);
				Vector3 point = camera.WorldToScreenPoint(entity.getBoundingVolume().getCenter());
				if(EntityManager.CurrentInstance.selectionCast(camera.ScreenPointToRay(point), 250) == entity &&
					!GuiManager.Instance.isInsideAnyPanels(new Vector2(point.x, Screen.height - point.y)))
				{
					Engine.click(point.x, Screen.height - point.y, button);
					GameRun.frames(3);
					if(button != 0 || Selection.CurrentInstance.isSelected(entity))
					{
						return;
					}
				}
			}
			Assert.Fail("no clear view of " + entity + "; screen:\n" + GameRun.screen());
		}

		// A free 3 by 3 spot for a field near the storage, on the field's 4 unit grid, in full view
		// (the game counts only the trees in front of the camera, so each spot is checked from
		// over it).
		static Vector3 fieldSpot()
		{
			for(int radius = 12; radius < 100; radius += 4)
			{
				for(int k = 0; k < 16; k++)
				{
					Vector3 p = storagePosition() + Quaternion.Euler(0, k * 22.5f, 0) * new Vector3(radius, 0, 0);
					p = GameUtil.floorPosition(new Vector3(Mathf.Floor(p.x / 4) * 4 + 1, 0, Mathf.Floor(p.z / 4) * 4 + 1));
					if(isFieldSpot(p))
					{
						GameCamera.CurrentInstance.focus(p + new Vector3(4, 0, 4), 30, 0);
						GameRun.frames(60);
						if(isFieldSpot(p) && sees(GameUtil.floorPosition(p + new Vector3(1, 0, 1))) && sees(GameUtil.floorPosition(p + new Vector3(9, 0, 9))))
						{
							return p;
						}
					}
				}
			}
			Assert.Fail("no room for a field");
			return Vector3.zero;
		}

		static bool isFieldSpot(Vector3 p)
		{
			return Enumerable.Range(0, 9).All(i => EntityManager.CurrentInstance.isValidPlantLocation(GameUtil.floorPosition(p + new Vector3(i % 3 * 4, 0, i / 3 * 4)), 4));
		}
	}
}
