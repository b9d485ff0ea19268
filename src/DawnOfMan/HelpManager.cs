/*
 * Builds the in-game help graph once in init and then answers lookups by topic id. init creates
 * the main topic, fills its general, topics, advanced_topics and entities link groups, and
 * registers every topic it creates in mHelpData, including status topics that no group lists.
 * Entity types are grouped by help group into category topics under a plural overview topic per
 * kind. Plant topics come from the TerrainManager's tree prototypes, grouped by produced
 * resources. Links are stored as topic ids, so a link may name a topic registered later in init.
 */
using MeldeMex;
using UnityEngine;
using System.Collections.Generic;

namespace DawnOfMan {

	/// <summary>
	/// mHelpData is assigned only in init, so init must run before getMainTopic or findTopic are
	/// called.
	/// </summary>
	public class HelpManager: TransientSingleton<HelpManager> {
		private HelpData mHelpData;

		public HelpManager() {
		}

		public void init(EntityTypeManager entityTypeManager) {
			string id = "main";

			// The main topic has id main and no help context, and it is the root whose link groups
			// form the help index.
			HelpTopic mainTopic = new HelpTopic(id,
			                                    StringList.get("help_main_title"),
			                                    StringList.get("help_main_description"),
			                                    null,
			                                    GlobalResources.getIcon(Icon.Help),
			                                    HelpFlags.ExtraSpacing);

			mHelpData = new HelpData();
			// Registered both as the root and as an ordinary topic, so getMainTopic returns it and
			// it can also be found by its id.
			mHelpData.setMainTopic(mainTopic);

			mHelpData.addTopic(mainTopic);

			HelpLinkGroup generalLinkGroup = new HelpLinkGroup("general", 0);
			mainTopic.addLinkGroup(generalLinkGroup);

			// Links in the general group appear in call order: controls, loading hints, then
			// customizable panels.
			addControls(generalLinkGroup);

			addLoadingHints(generalLinkGroup);

			addTopic(generalLinkGroup, "customizable_panels", Icon.QuickPanelShow);

			HelpLinkGroup topics = new HelpLinkGroup("topics");
			mainTopic.addLinkGroup(topics);

			// Each addTopic call here lists the topic in the topics group and gives it a see_also
			// group built from the id array; for human_status that links the seven status topics
			// registered near the end of init.
			addTopic(topics, "human_status", Icon.Stats, new string[] {
				"health",
				"nutrition",
				"hydration",
				"rest",
				"temperature",
				"stamina",
				"morale",
			});
			// addLink only records this id in the group; no topic is created for category_tool
			// here.
			topics.addLink("category_tool");
			addTopic(topics, "hunting", GlobalResources.getContextIcon(ContextActionType.Hunt), new string[] {
				"animals",
				"raw_meat",
				"bone",
				"raw_skin",
				"foods",
			});
			addTopic(topics, "crafting", GlobalResources.getContextIcon(ContextActionType.Repair), new string[] {
				"work_area",
				"resource_limits",
				"resources",
				"crafter",
				"category_tool",
			});
			addTopic(topics, "knowledge", Icon.Techs, new string[] {
				"techs",
			});
			addTopic(topics, "foods", Icon.Food, new string[] {
				"raw_fish",
				"raw_meat",
				"dry_fish",
				"cured_meat",
				"berries",
				"fruit",
				"nuts",
				"pulses",
				"grain",
				"flour",
				"bread",
			});
			addTopic(topics, "welfare", GlobalResources.getIcon(Icon.Welfare), new string[] {
				"prestige",
				"human_status",
				"foods",
				"expanding",
				"category_clothing",
			});
			addTopic(topics, "expanding", Icon.Humans, new string[] {
				"tent",
				"hut",
				"roundhouse",
				"welfare",
				"prestige",
			});
			topics.addLink("category_clothing");
			addTopic(topics, "farming", GlobalResources.getIcon(Icon.Plant), new string[] {
				"cereal_domestication",
				"pulse_domestication",
				"grain",
				"pulses",
				"plants",
			});

			topics.addLink("domestic_animals");

			// Advanced topics mostly cross-link each other, for example work_area lists
			// resource_limits and resource_limits lists work_area.
			HelpLinkGroup advancedTopics = new HelpLinkGroup("advanced_topics");
			mainTopic.addLinkGroup(advancedTopics);
			addTopic(advancedTopics, "work_area", Icon.WorkArea, new string[] {
				"crafting",
				"resource_limits",
			});
			addTopic(advancedTopics, "resource_limits", Icon.ResourceLimits, new string[] {
				"work_area",
				"crafting",
			});
			addTopic(advancedTopics, "defense", Icon.Defense, new string[] {
				"buildable_category_defensive",
			});
			addTopic(advancedTopics, "resource_decay", Icon.Decay, new string[] {
				"resource_limits",
				"crafting",
				"foods",
			});
			addTopic(advancedTopics, "transport", GlobalResources.getBuildableCategoryIcon(BuildableCategory.Transport), new string[] {
				"sledge",
				"cart",
				"log",
				"stone",
				"copper_ore",
				"tin_ore",
				"iron_ore",
			});
			addTopic(advancedTopics, "workload", Icon.Tasks, new string[] {
				"work_area",
				"resource_limits",
			});
			addTopic(advancedTopics, "human_roles", Icon.Humans, new string[] {
				"category_tool",
				"crafting",
				"farming",
			});
			addTopic(advancedTopics, "fuel", Icon.Fuel, new string[] {
				"hearth",
				"hut",
				"roundhouse",
				"oven",
				"sticks",
				"log",
			});
			addTopic(advancedTopics, "conditions", Icon.Disease, new string[] {
				"health",
				"nutrition",
			});
			addTopic(advancedTopics, "prestige", GlobalResources.getIcon(Icon.Prestige), new string[] {
				"welfare",
				"expanding",
				"megalithism",
			});

			// A null link group registers the topic without listing it in any index group, so
			// health through morale are reached only through links such as the see_also group of
			// human_status.
			addTopic(null, "health", Icon.Health, new string[] {
				"human_status",
				"conditions",
			});
			addTopic(null, "nutrition", Icon.Food, new string[] {
				"human_status",
				"foods",
				"health",
			});
			addTopic(null, "hydration", Icon.Water, new string[] {
				"human_status",
				"water",
				"health",
			});
			addTopic(null, "rest", Icon.Rest, new string[] {
				"human_status",
				"tent",
				"hut",
				"roundhouse",
			});
			addTopic(null, "temperature", Icon.Temperature, new string[] {
				"human_status",
				"health",
				"tent",
				"hut",
				"roundhouse",
			});
			addTopic(null, "stamina", Icon.Stamina, new string[] {
				"human_status",
			});
			addTopic(null, "morale", Icon.Morale, new string[] {
				"human_status",
				"beer",
				"buildable_category_spiritual",
			});

			// Each call below adds a plural overview topic to this group, e.g. structure becomes
			// the id structures with the strings help_structures_title and
			// help_structures_description, plus topics for every type of that kind without the
			// NoHelp flag.
			HelpLinkGroup entitesLinkGroup = new HelpLinkGroup("entities");
			mainTopic.addLinkGroup(entitesLinkGroup);

			addEntityTypes<StructureType>("structure", entityTypeManager, entitesLinkGroup, GlobalResources.getIcon(Icon.Structures));
			addEntityTypes<ResourceType>("resource", entityTypeManager, entitesLinkGroup, GlobalResources.getIcon(Icon.Resources));
			addEntityTypes<TechType>("tech", entityTypeManager, entitesLinkGroup, GlobalResources.getIcon(Icon.Techs));
			addEntityTypes<AnimalType>("animal", entityTypeManager, entitesLinkGroup, GlobalResources.getIcon(Icon.Animals));
			addEntityTypes<TransportType>("transport", entityTypeManager, entitesLinkGroup, GlobalResources.getBuildableCategoryIcon(BuildableCategory.Transport));

			// Plants are added last; this needs the TerrainManager instance, since plant groups
			// read its tree prototypes.
			addPlants("plants", entitesLinkGroup);
		}

		private void addEntityTypesInverted<T>(string name, EntityTypeManager entityTypeManager, HelpLinkGroup linkGroup, Texture2D icon) where T: EntityType {
			List<EntityType> entityTypes = entityTypeManager.getTypeEntities<T>();
			for (int i = 0; i < entityTypes.Count; i++) {
				entityTypes.RemoveAt(i--);
			}
			addEntityTypes<T>(entityTypes, name, entityTypeManager, linkGroup, icon);
		}

		/// <summary>
		/// Fetches all types of kind T from the manager and hands them to the list overload that
		/// builds the topics.
		/// </summary>
		private void addEntityTypes<T>(string name, EntityTypeManager entityTypeManager, HelpLinkGroup linkGroup, Texture2D icon) where T: EntityType {
			List<EntityType> entityTypes = null;

			entityTypes = entityTypeManager.getTypeEntities<T>();

			addEntityTypes<T>(entityTypes, name, entityTypeManager, linkGroup, icon);
		}

		/// <summary>
		/// Creates the plants overview topic, lists it in the entities group, then adds one link
		/// group per plant family; a family takes every tree prototype producing any of its
		/// resource ids, e.g. cereals takes prototypes producing grain.
		/// </summary>
		private void addPlants(string name, HelpLinkGroup linkGroup) {
			HelpTopic topic = new HelpTopic(name, StringList.get("plants"), StringList.get("help_plants_description"), null, GlobalResources.getIcon(Icon.Plant), HelpFlags.ExtraSpacing);
			mHelpData.addTopic(topic);
			linkGroup.addLink(topic.getId());

			addPlantGroup(topic, "cereals", "grain");
			addPlantGroup(topic, "pulses", "pulses");
			addPlantGroup(topic, "berries", "berries");
			addPlantGroup(topic, "fruit_trees", new string[] {
				"fruit",
				"nuts",
			});
			addPlantGroup(topic, "other", new string[] {
				"linen",
				"tannin",
			});
		}

		/// <summary>
		/// Single-resource overload; wraps the id in a one-element array.
		/// </summary>
		private void addPlantGroup(HelpTopic topic, string id, string producedResource) {
			addPlantGroup(topic, id, new string[] {
				producedResource,
			});
		}

		/// <summary>
		/// The group id is prefixed, so cereals yields help_plant_type_cereals. Each prototype is
		/// tested against every requested resource in both its primary and secondary produced
		/// resources.
		/// </summary>
		private void addPlantGroup(HelpTopic topic, string id, string[] producedResources) {
			HelpLinkGroup linkGroup = new HelpLinkGroup("help_plant_type_" + id);
			topic.addLinkGroup(linkGroup);

			TreePrototypeParameters[] treePrototypeParamsArr = TransientSingleton<TerrainManager>.CurrentInstance.getTreePrototypes();
			for (int i = 0; i < treePrototypeParamsArr.Length; i++) {
				for (int j = 0; j < producedResources.Length; j++) {
					if (treePrototypeParamsArr[i].GameplayParameters.ProducedResources.Contains(producedResources[j])
						|| treePrototypeParamsArr[i].SecondaryGameplayParameters.ProducedResources.Contains(producedResources[j])) {

						addPlant(treePrototypeParamsArr[i], linkGroup);
						// Stopping after the first match means a prototype producing both fruit
						// and nuts is added once to the fruit_trees group, not twice.
						break;
					}
				}
			}
		}

		/// <summary>
		/// Builds one plant topic: the base description plus optional lines for disease resistance,
		/// bonus production, harvest season and planting season, each on its own line, then link
		/// groups for related techs and produced resources.
		/// </summary>
		private void addPlant(TreePrototypeParameters parameters, HelpLinkGroup linkGroup) {
			// This id is reused to form the description key, the title key with the tree_ prefix,
			// and the topic id itself.
			string id = Util.camelCaseToLowerCase(parameters.Name);
			string description = StringList.get("help_" + id + "_description");
			if (parameters.CultivationParameters.DiseaseResistance > 0f) {
				// Fractions become whole percents: a resistance of 0.35 gives 35 after multiplying
				// by 100 and rounding.
				description += "\n" + StringList.get("help_plant_disease_resistance", Mathf.RoundToInt(parameters.CultivationParameters.DiseaseResistance * 100f).ToString());
			}
			if (parameters.GameplayParameters.BonusResources.Length > 0) {
				EntityAmounts bonusResourceAmounts = new EntityAmounts(parameters.GameplayParameters.BonusResources);
				// Only the first bonus resource's name appears in the text, even when several are
				// listed; the chance becomes a percent as above, e.g. 0.2 gives 20.
				description += "\n" + StringList.get("help_plant_extra_production", Mathf.RoundToInt(parameters.GameplayParameters.BonusResourcesChance * 100f).ToString(), bonusResourceAmounts.getEntry(0).getResourceType().getName());
			}
			string seasonalAvailability = parameters.GameplayParameters.SeasonalAvailability;
			// An empty primary season falls back to the secondary parameters; if both are empty no
			// harvest line is added.
			if (seasonalAvailability.Length == 0) {
				seasonalAvailability = parameters.SecondaryGameplayParameters.SeasonalAvailability;
			}
			if (seasonalAvailability.Length > 0) {
				description += "\n" + StringList.get("help_plant_harvesting_season") + ": (b)" + StringList.get("season_" + Util.camelCaseToLowerCase(seasonalAvailability)) + "(/b)";
			}
			if (parameters.CultivationParameters.PlantingSeason.Length > 0) {
				description += "\n" + StringList.get("help_plant_planting_season") + ": (b)" + StringList.get("season_" + Util.camelCaseToLowerCase(parameters.CultivationParameters.PlantingSeason)) + "(/b)";
			}
			HelpTopic helpTopic = new HelpTopic(id, StringList.get("tree_" + id), description, null, parameters.getIcon(), HelpFlags.ExtraSpacing);
			mHelpData.addTopic(helpTopic);
			linkGroup.addLink(helpTopic.getId());
			// Holds up to two techs: the cultivation tech, then the collection tech, each only
			// when its id string is non-empty.
			List<TechType> entityTechTypes = new List<TechType>();
			if (parameters.CultivationParameters.CultivationTech.Length > 0) {
				entityTechTypes.Add(TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(parameters.CultivationParameters.CultivationTech));
			}
			if (parameters.GameplayParameters.CollectionTech.Length > 0) {
				entityTechTypes.Add(TransientSingleton<EntityTypeManager>.CurrentInstance.findById<TechType>(parameters.GameplayParameters.CollectionTech));
			}
			if (entityTechTypes.Count > 0) {
				HelpLinkGroup technicalLinks = new HelpLinkGroup("help_related_techs");
				for (int i = 0; i < entityTechTypes.Count; i++) {
					technicalLinks.addLink(entityTechTypes[i].getId());
				}
				helpTopic.addLinkGroup(technicalLinks);
			}
			// Related resources combine primary and secondary produced resources; the secondary
			// entries are added only when that string is non-empty.
			EntityAmounts producedEntityAmounts = new EntityAmounts(parameters.GameplayParameters.ProducedResources);
			string producedResources2 = parameters.SecondaryGameplayParameters.ProducedResources;
			if (producedResources2.Length > 0) {
				producedEntityAmounts.add(new EntityAmounts(producedResources2));
			}
			if (producedEntityAmounts != null && producedEntityAmounts.getEntryCount() > 0) {
				HelpLinkGroup relatedResources = new HelpLinkGroup("help_related_resources", 1);
				for (int j = 0; j < producedEntityAmounts.getEntryCount(); j++) {
					relatedResources.addLink(producedEntityAmounts.getEntry(j).getEntityType().getId());
				}
				helpTopic.addLinkGroup(relatedResources);
			}
		}

		/// <summary>
		/// Core builder for an entity kind. The name is made plural by appending s, and every type
		/// without NoHelp goes under a category topic keyed by its help group, created on first use
		/// with that entity's group order, icon and strings.
		/// </summary>
		private void addEntityTypes<T>(List<EntityType> entityTypes, string name, EntityTypeManager entityTypeManager, HelpLinkGroup linkGroup, Texture2D icon) where T: EntityType {
			string pluralName = name + "s";
			HelpTopic topic = new HelpTopic(pluralName, StringList.get("help_" + pluralName + "_title"), StringList.get("help_" + pluralName + "_description"), null, icon, HelpFlags.ExtraSpacing);
			mHelpData.addTopic(topic);
			linkGroup.addLink(topic.getId());

			List<HelpCategory> helpCategories = new List<HelpCategory>();
			// i holds the count once; j walks the list in its given order, which is also the order
			// entities appear within each category.
			for (int i = entityTypes.Count, j = 0; j < i; j++) {
				EntityType entityType = entityTypes[j];
				if (!entityType.hasAnyFlag(EntityFlags.NoHelp)) {
					string helpGroup = entityType.getHelpGroup();
					HelpCategory helpCategory = null;
					// Linear search by id; ids are unique because a category is created only when
					// none matches.
					for(int k = 0; k < helpCategories.Count; k++) {
						if (helpCategories[k].getId() == helpGroup) {
							helpCategory = helpCategories[k];
						}
					}
					if (helpCategory == null) {
						string id = "help_" + helpGroup + "_description";
						string description = StringList.get(id);
						HelpTopic helpTopic = new HelpTopic(helpGroup, StringList.get(helpGroup), description, null, entityType.getHelpGroupIcon(), HelpFlags.ExtraSpacing);
						helpCategory = new HelpCategory(helpTopic, entityType.getHelpGroupOrder());
						helpCategories.Add(helpCategory);
						// An empty, unnamed link group is added at index 0 right away, so entity
						// links can be appended through getLinkGroup(0) below.
						helpCategory.getTopic().addLinkGroup(new HelpLinkGroup());
						mHelpData.addTopic(helpCategory.getTopic());
					}
					HelpTopic entityHelpTopic = createEntityTopic(entityType);
					helpCategory.getTopic().getLinkGroup(0).addLink(entityHelpTopic.getId());
					mHelpData.addTopic(entityHelpTopic);
				}
			}
			// With several categories the overview lists them sorted by order; with exactly one,
			// it takes that category's own entity link group object, so entities appear directly
			// while the category topic stays registered. The else branch expects at least one
			// listed type, since helpCategories[0] is read unconditionally.
			if (helpCategories.Count > 1) {
				// Sort uses HelpCategory.CompareTo, so categories with orders 3, 1, 2 end up as 1,
				// 2, 3.
				helpCategories.Sort();
				topic.addLinkGroup(new HelpLinkGroup("help_categories"));
				for (int j = 0; j < helpCategories.Count; j++) {
					// Index 0 is the help_categories group, the first group this method adds to
					// the new topic.
					topic.getLinkGroup(0).addLink(helpCategories[j].getId());
				}
			} else {
				topic.addLinkGroup(helpCategories[0].getTopic().getLinkGroup(0));
			}
		}

		/// <summary>
		/// Creates one entity's topic from its id, name, help text, help context and icon, then
		/// appends link groups in a fixed order, each only when it has entries: unlocks for techs;
		/// wild variant, domestic variant and domestication tech for animals; requirements; upgrade
		/// for buildables; created entities; crafted from; built using; produced from; produced and
		/// input resources for structures; and a morale see-also.
		/// </summary>
		private HelpTopic createEntityTopic(EntityType entityType) {
			HelpTopic topic = new HelpTopic(entityType.getId(), entityType.getName(), entityType.getHelpDescription(), entityType.getHelpContext(), entityType.getIcon(), HelpFlags.ExtraSpacing);
			
			TechType techType = entityType as TechType;
			if (techType != null) {
				// A tech unlocks both its dependent entity types and the animals it domesticates;
				// the new list receives both.
				List<EntityType> entitesUnlocked = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findDependentEntitites(techType));
				entitesUnlocked.AddRange(TransientSingleton<EntityTypeManager>.CurrentInstance.findDomesticatedAnimals(techType));
				if (entitesUnlocked.Count > 0) {
					HelpLinkGroup unlocks = new HelpLinkGroup("required_for");
					for (int i = 0; i < entitesUnlocked.Count; i++) {
						EntityType unlockedEntityType = entitesUnlocked[i];
						
						// Recipes are not linked themselves; each recipe contributes links to its
						// output types instead, so a recipe with two outputs adds two links.
						Recipe recipe = unlockedEntityType as Recipe;
						if (recipe != null) {
							EntityAmounts recipeOutputs = recipe.getOutputs();
							for (int j = 0; j < recipeOutputs.getEntryCount(); j++) {
								unlocks.addLink(recipeOutputs.getEntry(j).getEntityTypeId());
							}
						} else {
							unlocks.addLink(unlockedEntityType.getId());
						}
					}
					topic.addLinkGroup(unlocks);
				}
			}

			AnimalType animalType = entityType as AnimalType;
			if (animalType != null) {
				// If this animal has a wild variant, the domestication tech is taken from that
				// wild variant, replacing the animal's own value.
				AnimalType wildVariant = TransientSingleton<EntityTypeManager>.CurrentInstance.findWildVariant(animalType);
				TechType domesticationTech = animalType.getDomesticationTech();
				if (wildVariant != null) {
					HelpLinkGroup wildVariantLinks = new HelpLinkGroup("help_wild_variant");
					wildVariantLinks.addLink(wildVariant.getId());
					topic.addLinkGroup(wildVariantLinks);
					domesticationTech = wildVariant.getDomesticationTech();
				}
				AnimalType domesticVariant = animalType.getDomesticatedVariant();
				if (domesticVariant != null) {
					HelpLinkGroup domesticVariantLinks = new HelpLinkGroup("help_domestic_variant");
					domesticVariantLinks.addLink(domesticVariant.getId());
					topic.addLinkGroup(domesticVariantLinks);
				}
				if (domesticationTech != null) {
					HelpLinkGroup domesticationTechLinks = new HelpLinkGroup("help_domestication_tech");
					domesticationTechLinks.addLink(domesticationTech.getId());
					topic.addLinkGroup(domesticationTechLinks);
				}
			}

			// Requirements are listed in the order the entity reports them.
			int requirementCount = entityType.getRequirementCount();
			if (requirementCount > 0) {
				HelpLinkGroup requirementLinks = new HelpLinkGroup("requirements", 1);
				for (int i = 0; i < requirementCount; i++) {
					requirementLinks.addLink(entityType.getRequirement(i).getId());
				}
				topic.addLinkGroup(requirementLinks);
			}

			BuildableType buildableType = entityType as BuildableType;
			if (buildableType != null) {
				BuildableType upgradedType = buildableType.getUpgrade();
				if (upgradedType != null) {
					HelpLinkGroup requirementLinks = new HelpLinkGroup("help_upgrades", 2);
					requirementLinks.addLink(upgradedType.getId());
					topic.addLinkGroup(requirementLinks);
				}
			}

			// Crafted and built entities share one help_created_entities group, with crafted ones
			// first.
			List<EntityType> createdFrom = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findCraftedEntites(entityType));
			createdFrom.AddRange(TransientSingleton<EntityTypeManager>.CurrentInstance.findBuiltEntites(entityType));
			if (createdFrom != null && createdFrom.Count > 0) {
				HelpLinkGroup createdFromLinks = new HelpLinkGroup("help_created_entities", 1);
				for (int j = 0; j < createdFrom.Count; j++) {
					createdFromLinks.addLink(createdFrom[j].getId());
				}
				topic.addLinkGroup(createdFromLinks);
			}

			addEntityLinkGroup(topic, TransientSingleton<EntityTypeManager>.CurrentInstance.findCraftedFromEntites(entityType), "help_crafted_from");

			if (buildableType != null) {
				// Costs are reduced to their entity types; the amounts are dropped.
				addEntityLinkGroup(topic, getCostResources(buildableType), "help_built_using");
			}

			addEntityLinkGroup(topic, TransientSingleton<EntityTypeManager>.CurrentInstance.findProducers(entityType), "help_produced_from");

			StructureType structureType = entityType as StructureType;
			if (structureType != null) {
				// Produced resources come from the manager's lookup plus the structure's single
				// produced resource, if any, appended last.
				List<EntityType> producedResources = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findProducedResources(structureType));
				if (structureType.getProducedResource() != null) {
					producedResources.Add(structureType.getProducedResource().getResourceType());
				}
				if (producedResources != null && producedResources.Count > 0) {
					HelpLinkGroup producedResourcesLinks = new HelpLinkGroup("help_produced_resources", 1);
					for (int j = 0; j < producedResources.Count; j++) {
						producedResourcesLinks.addLink(producedResources[j].getId());
					}
					topic.addLinkGroup(producedResourcesLinks);
				}
			}

			if (structureType != null) {
				List<EntityType> inputResources = new List<EntityType>(TransientSingleton<EntityTypeManager>.CurrentInstance.findInputResources(structureType));
				if (inputResources != null && inputResources.Count > 0) {
					HelpLinkGroup producedResourcesLinks = new HelpLinkGroup("help_input_resources", 1);
					for (int j = 0; j < inputResources.Count; j++) {
						producedResourcesLinks.addLink(inputResources[j].getId());
					}
					topic.addLinkGroup(producedResourcesLinks);
				}
			}

			HelpLinkGroup seeAlsoLinkGroup = new HelpLinkGroup("see_also");
			// Only structures that restore morale get a see-also link to the morale topic
			// registered in init.
			if (structureType != null && structureType.getMoraleRestore() > 0f) {
				seeAlsoLinkGroup.addLink("morale");
			}
			if (seeAlsoLinkGroup.getLinkCount() > 0) {
				topic.addLinkGroup(seeAlsoLinkGroup);
			}

			return topic;
		}

		/// <summary>
		/// Returns one entity type per cost entry, in cost order, without amounts.
		/// </summary>
		private List<EntityType> getCostResources(BuildableType buildableType) {
			List<EntityType> entityTypes = new List<EntityType>();
			EntityAmounts entityAmounts = buildableType.getCosts();
			for (int i = 0; i < entityAmounts.getEntryCount(); i++) {
				entityTypes.Add(entityAmounts.getEntry(i).getEntityType());
			}
			return entityTypes;
		}

		/// <summary>
		/// Shared helper for plain link groups: nothing is added for a null or empty list, so
		/// topics get no empty groups from it.
		/// </summary>
		private void addEntityLinkGroup(HelpTopic topic, List<EntityType> entities, string id) {
			if (entities != null && entities.Count > 0) {
				HelpLinkGroup linkGroup = new HelpLinkGroup(id, 1);
				for (int j = 0; j < entities.Count; j++) {
					linkGroup.addLink(entities[j].getId());
				}
				topic.addLinkGroup(linkGroup);
			}
		}

		/// <summary>
		/// Builds the controls text from the current key bindings: an intro with control
		/// placeholders replaced, then one line per game action giving its name, a colon, the
		/// highlighted key and an optional highlighted alternate key. The text is fixed when init
		/// runs, so later rebinding does not change it.
		/// </summary>
		private void addControls(HelpLinkGroup linkGroup) {
			string description = string.Empty;
			description += StringReplacer.replace(StringList.get("help_controls_description"), ReplacementFlags.Controls) + "\n\n";
			// Casts the integers 0 to 35 to GameAction, so it covers GameAction values 0 through
			// 35.
			for (int j = 0; j < 36; j++) {
				GameAction gameAction = (GameAction)j;
				Binding binding = Settings.Instance.getBinding(gameAction);
				description = description + StringList.get("game_action_" + Util.camelCaseToLowerCase(gameAction.ToString())) + StringList.get("colon");
				description += GameUtil.highlightText(Binding.keyCodeToString(binding.getKeyCode()));
				KeyCode altKeyCode = binding.getAltKeyCode();
				// The alternate key is appended after a comma only when one is bound; KeyCode.None
				// means no alternate.
				if (altKeyCode != KeyCode.None) {
					description = description + ", " + GameUtil.highlightText(Binding.keyCodeToString(altKeyCode));
				}
				description += "\n";
			}
			// Unlike the other topics this uses HelpFlags.None.
			HelpTopic topic = new HelpTopic("controls", StringList.get("help_controls_title"), description, null, GlobalResources.getIcon(Icon.Camera), HelpFlags.None);
			linkGroup.addLink("controls");
			mHelpData.addTopic(topic);
		}

		/// <summary>
		/// Lists every localized hint as a numbered line; the count comes from
		/// StringList.getStringCount with hint, and the keys run hint_0, hint_1 and so on.
		/// </summary>
		private void addLoadingHints(HelpLinkGroup linkGroup) {
			string loadingHints = string.Empty;
			for (int i = StringList.getStringCount("hint"), j = 0; j < i; j++) {
				// j + 1 is summed before the string join, so j = 0 gives the prefix 1) for hint_0,
				// making the numbering one-based.
				loadingHints = loadingHints + GameUtil.highlightText(j + 1 + ") ") + StringList.get("hint_" + j) + "\n";
			}
			// Control and markup placeholders are replaced once on the whole text after all lines
			// are joined.
			loadingHints = StringReplacer.replace(loadingHints, ReplacementFlags.Controls | ReplacementFlags.Markup);
			HelpTopic topic = new HelpTopic("loading_hints", StringList.get("loading_hints"), loadingHints, null, GlobalResources.getIcon(Icon.Help), HelpFlags.ExtraSpacing);
			linkGroup.addLink("loading_hints");
			mHelpData.addTopic(topic);
		}

		/// <summary>
		/// Creates a text topic from the keys help_&lt;id&gt;_title and
		/// help_&lt;id&gt;_description, replacing control placeholders in the description. It is
		/// listed in linkGroup only when one is given, and gets a see_also group with the given ids
		/// in order when links is not null; an empty array gives an empty see_also group.
		/// </summary>
		public void addTopic(HelpLinkGroup linkGroup, string id, Texture2D icon, string[] links = null) {
			HelpTopic mutationTopic = new HelpTopic(id, StringList.get("help_" + id + "_title"), StringReplacer.replace(StringList.get("help_" + id + "_description"), ReplacementFlags.Controls), null, icon, HelpFlags.ExtraSpacing);
			if (linkGroup != null) {
				linkGroup.addLink(id);
			}
			if (links != null) {
				HelpLinkGroup seeAlsoLinks = new HelpLinkGroup("see_also");
				for (int i = 0; i < links.Length; i++) {
					seeAlsoLinks.addLink(links[i]);
				}
				mutationTopic.addLinkGroup(seeAlsoLinks);
			}
			mHelpData.addTopic(mutationTopic);
		}

		/// <summary>
		/// Overload taking an Icon value; it resolves the texture through GlobalResources and
		/// forwards.
		/// </summary>
		public void addTopic(HelpLinkGroup linkGroup, string id, Icon icon, string[] links = null) {
			addTopic(linkGroup, id, GlobalResources.getIcon(icon), links);
		}

		public HelpTopic getMainTopic() {
			return mHelpData.getMainTopic();
		}

		/// <summary>
		/// HintManager uses this to turn a hint id into the help topic whose title it posts.
		/// </summary>
		public HelpTopic findTopic(string id) {
			return mHelpData.findTopic(id);
		}
	}
}
