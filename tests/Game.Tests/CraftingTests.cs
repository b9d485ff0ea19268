using System.Linq;
using DawnOfMan;
using MeldeMex;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// Crafting: recipes queued from a workshop's selection panel are made by the people from the
	// stored materials, and the tools, weapons and outfits made are taken by those who lack them.
	// The workshops are built the way the scenario's Spawn action makes them (BuildingTests.spawn).
	public class CraftingTests
	{
		// How many people hold the resource in a tool or clothing slot.
		private static int holders(string resourceId)
		{
			ResourceType type = EntityTypeManager.CurrentInstance.findById<ResourceType>(resourceId);
			return EntityManager.CurrentInstance.getPlayerHumans().Count(h => Enumerable.Range(0, h.getSlotCount()).Select(h.getSlot)
				.Any(s => s.getSlotType() != SlotType.Resource && Enumerable.Range(0, s.getAmount()).Any(i => s.getEntity(i).getEntityType() == type)));
		}

		// A wooden spear queued at a workshop is made from the storage's sticks and taken by one of
		// the people who had none; the flint axe stays locked until its tech is known.
		[Fact]
		public void SpearQueuedAtAWorkshopIsMadeAndTaken()
		{
			BuildingTests.newGame("River Valley");
			Structure workshop = BuildingTests.spawn("workshop", new Vector3(16, 0, 0));
			int spears = holders("wooden_spear");
			BuildingTests.select(workshop);
			BuildingTests.clickIcon("icon_recipe_flint_axe");
			Assert.Equal(0, workshop.getCraftRecipeCount());
			BuildingTests.clickIcon("icon_recipe_wooden_spear");
			Assert.Equal(1, workshop.getCraftRecipeCount());

			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => holders("wooden_spear") > spears, 5000, "the spear taken");
			Assert.Equal(0, workshop.getCraftRecipeCount());
		}

		// A skins outfit queued at the crafter is made and worn by the one who has no outfit.
		[Fact]
		public void OutfitQueuedAtTheCrafterIsWornByTheOneWithout()
		{
			BuildingTests.newGame("River Valley");
			Structure crafter = BuildingTests.spawn("crafter", new Vector3(16, 0, 0));
			Human unclothed = EntityManager.CurrentInstance.getPlayerHumans().First(h => h.getAge() == Age.Adult);
			Resource outfit = unclothed.getOutfit();
			unclothed.extractItem(outfit);
			EntityManager.CurrentInstance.destroyPhysicalEntity(outfit);
			BuildingTests.select(crafter);
			BuildingTests.clickIcon("icon_recipe_skins_outfit");

			GameRun.key(KeyCode.Alpha4);
			GameRun.until(() => unclothed.getOutfit() != null, 5000, "the outfit worn");
			Assert.Equal("skins_outfit", unclothed.getOutfit().getResourceType().getId());
		}
	}
}
