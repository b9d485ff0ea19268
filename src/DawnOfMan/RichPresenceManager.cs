/*
 * Chooses a presence string id from the current scenario and passes it to GameApi. With no
 * scenario the id is the menus one. The tutorial is matched by id before categories are checked.
 * Freeplay, challenge and community scenarios are then matched by category.
 */
using MeldeMex;

namespace DawnOfMan {

	public class RichPresenceManager : Singleton<RichPresenceManager> {

		public void update() {
			string stringId						= "presence_default"; // ""Playing Dawn of Man",

			Scenario scenario					= TransientSingleton<Scenario>.CurrentInstance;
			
			if(scenario != null) {
				if(scenario.getId() == "tutorial") {
					stringId					= "presence_tutorial"; // "Scenario: Tutorial",
				} else if(scenario.getCategory() == ScenarioCategory.Freeplay) {
					if(scenario.getId() == "continental_dawn") {
						stringId				= "presence_continental_dawn"; // "Scenario: Continental Dawn",
					} else if(scenario.getId() == "the_northlands") {
						stringId				= "presence_the_northlands"; // "Scenario: The Northlands",
					} else if(scenario.getId() == "ancient_warriors") {
						stringId				= "presence_ancient_warriors"; // "Scenario: Ancient Warriors",
					}
				} else if(scenario.getCategory() == ScenarioCategory.Challenge) {
					stringId					= "presence_challenge"; // "Scenario: Challenge",
				} else if(scenario.getCategory() == ScenarioCategory.Community) {
					stringId					= "presence_community_game"; // "Scenario: Community",
				}
			} else {
				stringId						= "presence_menus"; // "In menus",
			}

			GameApi.Instance.setRichPresence(stringId);
		}

	}
}
