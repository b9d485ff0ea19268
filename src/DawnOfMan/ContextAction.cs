/*
 * Describes one action the player can choose for an entity: its type, icon, flags and optional
 * season, tech and tool requirements. doable is layered. The basic check covers season and tech.
 * The entity overload adds that check to one test for each requirement flag against the target
 * entity. The performer overload adds both of those to direct-use, age and tool checks. Failures
 * usually set a localized reason in errorMessage, but some return false without touching it.
 * getName and getTooltip build string-table keys from the action type.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan {
    public class ContextAction {
        private ContextActionFlags mFlags;
        private ContextActionType mType;
        private Texture2D mIcon;
        /// <summary>
        /// Count marks "no game action" here and "no attribute" in the two fields below.
        /// </summary>
        private GameAction mGameAction = GameAction.Count;
        private PhysicalEntityType mTargetEntityType;
        private Task mTargetTask;
        private ResourceAttribute mRequiredAttribute = ResourceAttribute.Count;
        private ResourceAttribute mAltRequiredAttribute = ResourceAttribute.Count;
        private string mRequiredSeasonId;
        private TechType mRequiredTech;

        public ContextAction(ContextActionType type, ContextActionFlags flags = ContextActionFlags.None) {
            this.mType = type;
            this.mFlags = flags;
            this.mIcon = GlobalResources.getContextIcon(type);
        }

        public ContextAction(ContextActionType type, GameAction gameAction, ContextActionFlags flags = ContextActionFlags.None) {
            this.mType = type;
            this.mFlags = flags;
            this.mGameAction = gameAction;
            this.mIcon = GlobalResources.getContextIcon(type);
        }

        public ContextActionType getContextActionType() {
            return this.mType;
        }

        public TechType getRequiredTech() {
            return this.mRequiredTech;
        }

        public Texture2D getIcon() {
            return this.mIcon;
        }

        public GameAction getGameAction() {
            return this.mGameAction;
        }

        public bool hasAnyFlag(ContextActionFlags flags) {
            return (this.mFlags & flags) != 0;
        }

        public void setFlag(ContextActionFlags flag) {
            this.mFlags |= flag;
        }

        public void setGameAction(GameAction gameAction) {
            this.mGameAction = gameAction;
        }

        public void setRequiredAttributes(ResourceAttribute attribute, ResourceAttribute altAttribute = ResourceAttribute.Count) {
            this.mRequiredAttribute = attribute;
            this.mAltRequiredAttribute = altAttribute;
        }

        public void setRequiredSeason(string seasonId) {
            this.mRequiredSeasonId = seasonId;
        }

        public void setRequiredTech(TechType tech) {
            this.mRequiredTech = tech;
        }

        public void setTargetEntityType(PhysicalEntityType entityType) {
            this.mTargetEntityType = entityType;
        }

        public void setIcon(Texture2D icon) {
            this.mIcon = icon;
        }

        public string getName() {
            // The key comes from the type name converted from camel case to lower case, so type
            // Foo would use context_action_foo (if that is what the helper produces).
            return StringList.get("context_action_" + Util.camelCaseToLowerCase(this.mType.ToString()));
        }

        public string getTooltip() {
            // Tooltip priority: a doable Upgrade shows a raw "Upgrade:" id, then a target task's
            // name, then the plain name when there is no target type, then the target type's name.
            if (this.mType == ContextActionType.Upgrade && this.doable()) {
                return "Upgrade:" + this.mTargetEntityType.getId();
            }
            else if (this.mTargetTask != null) {
                return StringList.get("context_action_" + Util.camelCaseToLowerCase(this.mType.ToString()), this.mTargetTask.getName());
            }
            else if (this.mTargetEntityType == null) {
                return this.getName();
            }
            else {
                return StringList.get("context_action_" + Util.camelCaseToLowerCase(this.mType.ToString()), this.mTargetEntityType.getName());
            }
        }

        public void setTargetTask(Task task) {
            this.mTargetTask = task;
        }

        public bool doable() {
            string message = null;
            return this.doable(ref message);
        }

        /// <summary>
        /// A season requirement is met only when the current season id matches exactly. A tech
        /// requirement needs the tech unlocked. Any other action passes.
        /// </summary>
        public bool doable(ref string errorMessage) {
            if (this.mRequiredSeasonId != null && SeasonManager.CurrentInstance.getSeasonId() != this.mRequiredSeasonId) {
                errorMessage = StringList.get("disabled_reason_invalid_season", StringList.get("season_" + Util.camelCaseToLowerCase(this.mRequiredSeasonId)));
                return false;
            }
            if (this.mRequiredTech != null && !EntityManager.CurrentInstance.isTechUnlocked(this.mRequiredTech)) {
                errorMessage = StringList.get("disabled_reason_requires_tech", this.mRequiredTech.getName());
                return false;
            }
            return true;
        }

        public bool doable(PhysicalEntity associatedEntity) {
            string message = null;
            return this.doable(associatedEntity, ref message);
        }

        public bool doable(PhysicalEntity associatedEntity, ref string errorMessage) {
            if (!this.doable(ref errorMessage)) {
                return false;
            }
            // The entity must be a plant, tree or animal with resources left. Plants are checked
            // through their planted tree. Any other entity fails without a message.
            if (this.hasAnyFlag(ContextActionFlags.RequiresResource)) {
                TreeEntity treeEntity = associatedEntity as TreeEntity;
                Plant plant = associatedEntity as Plant;
                Animal animalEntity = associatedEntity as Animal;
                if (plant != null) {
                    TreeRef treeRef = plant.getPlantedTree();
                    if (treeRef == null || !TerrainManager.CurrentInstance.treeHasResources(treeRef)) {
                        errorMessage = StringList.get("disabled_reason_exhausted");
                        return false;
                    }
                }
                else if (treeEntity != null) {
                    if (!TerrainManager.CurrentInstance.treeHasResources(treeEntity.getTreeRef())) {
                        errorMessage = StringList.get("disabled_reason_exhausted");
                        return false;
                    }
                }
                else if (animalEntity != null) {
                    // An animal counts as exhausted unless its production ratio is essentially
                    // full (at least 0.999).
                    if (animalEntity.getProductionRatio() < 0.999f) {
                        errorMessage = StringList.get("disabled_reason_exhausted");
                        return false;
                    }
                }
                else {
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresFish)) {
                BankEntity bankEntity = associatedEntity as BankEntity;
                // Fish and mud banks need at least 0.332 of their amount, which is roughly one
                // third.
                if (bankEntity == null || bankEntity.getBankRef().getBank().getFishAmount() < 0.332f) {
                    errorMessage = StringList.get("disabled_reason_exhausted");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresMud)) {
                BankEntity bankEntity = associatedEntity as BankEntity;
                if (bankEntity == null || bankEntity.getBankRef().getBank().getMudAmount() < 0.332f) {
                    errorMessage = StringList.get("disabled_reason_exhausted");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresAnimals)) {
                Structure structure = associatedEntity as Structure;
                if (structure == null || !structure.containsAny<AnimalType>()) {
                    errorMessage = StringList.get("disabled_reason_no_animals");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresYoungAnimal)) {
                Animal animal = associatedEntity as Animal;
                if (animal == null || animal.getAge() != Age.Young) {
                    errorMessage = StringList.get("disabled_reason_not_young");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresPriority)) {
                // RequiresPriority, RequiresAliveAnimal, RequiresExtractable and RequiresWildTreee
                // fail silently and leave errorMessage unchanged.
                if (associatedEntity == null || !associatedEntity.shouldHavePriorityContextAction()) {
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresAliveAnimal)) {
                Animal animal = associatedEntity as Animal;
                if (animal == null || !animal.isAlive()) {
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresExtractable)) {
                Animal animal = associatedEntity as Animal;
                if (animal == null || animal.getExtractableResources() == null) {
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresWildTreee)) {
                TreeEntity tree = associatedEntity as TreeEntity;
                if (tree == null || TerrainManager.CurrentInstance.treeIsPlanted(tree.getTreeRef())) {
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresGrown)) {
                TreeRef treeRef = null;
                // Resolves the tree from either a tree entity or a planted plant. Any other entity
                // has no tree and fails.
                TreeEntity tree = associatedEntity as TreeEntity;
                if (tree != null) {
                    treeRef = tree.getTreeRef();
                }
                Plant plant = associatedEntity as Plant;
                if (plant != null) {
                    treeRef = plant.getPlantedTree();
                }
                if (treeRef == null || !TerrainManager.CurrentInstance.treeIsFullyGrown(treeRef)) {
                    errorMessage = StringList.get("disabled_reason_not_grown");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresCuttable)) {
                TreeRef treeRef = null;
                // Only tree entities are accepted here. Plants always fail the cuttable check.
                TreeEntity tree = associatedEntity as TreeEntity;
                if (tree != null) {
                    treeRef = tree.getTreeRef();
                }
                if (treeRef == null || !TerrainManager.CurrentInstance.treeIsCuttable(treeRef)) {
                    errorMessage = StringList.get("disabled_reason_not_grown");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresNotBusy)) {
                TreeRef treeRef = null;
                TreeEntity tree = associatedEntity as TreeEntity;
                if (tree != null) {
                    treeRef = tree.getTreeRef();
                }
                Plant plant = associatedEntity as Plant;
                if (plant != null) {
                    treeRef = plant.getPlantedTree();
                }
                if (treeRef == null || treeRef.isBusy()) {
                    errorMessage = StringList.get("disabled_reason_tree_busy");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresDamaged)) {
                Structure structure = associatedEntity as Structure;
                if (structure == null || !structure.needsRepair()) {
                    errorMessage = StringList.get("disabled_reason_not_damaged");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresOperational)) {
                if (associatedEntity == null || !associatedEntity.isOperational()) {
                    errorMessage = StringList.get("disabled_reason_not_operational");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresNotPlanted)) {
                Plant plant = associatedEntity as Plant;
                if (plant == null || plant.isPlanted()) {
                    errorMessage = StringList.get("disabled_reason_already_planted");
                    return false;
                }
            }
            if (this.hasAnyFlag(ContextActionFlags.RequiresPlayerTeam)) {
                // Unlike the other checks, this one dereferences the entity without a null test,
                // so callers setting RequiresPlayerTeam must pass an entity.
                if (associatedEntity.getTeam() != Team.Player) {
                    return false;
                }
            }
            return true;
        }

        public bool doable(PhysicalEntity associatedEntity, Human performer, ref string errorMessage) {
            // Actions without DirectAllowed cannot be ordered for a specific performer at all.
            if (!this.hasAnyFlag(ContextActionFlags.DirectAllowed)) {
                return false;
            }
            if (!this.doable(associatedEntity, ref errorMessage)) {
                return false;
            }
            // Young performers are refused when a tool attribute is required or the action is
            // flagged adult-only.
            if (this.mRequiredAttribute != ResourceAttribute.Count || this.hasAnyFlag(ContextActionFlags.RequiresAdult)) {
                if (performer.getAge() == Age.Young) {
                    errorMessage = StringList.get("disabled_no_children_allowed", this.getName());
                    return false;
                }
            }
            if (this.mRequiredAttribute != ResourceAttribute.Count) {
                // The requirement is met by a tool the performer already has or by any free
                // resource with that attribute anywhere.
                if (!performer.hasTool(this.mRequiredAttribute, false) && !EntityManager.CurrentInstance.anyFreeResourcesWithAttibute(this.mRequiredAttribute)) {
                    // When an alternate attribute is set, it can be satisfied instead of the
                    // main one.
                    if (this.mAltRequiredAttribute == ResourceAttribute.Count || (!performer.hasTool(this.mAltRequiredAttribute, false) && !EntityManager.CurrentInstance.anyFreeResourcesWithAttibute(this.mAltRequiredAttribute))) {
                        errorMessage = StringList.get("disabled_no_tools_available", this.getName());
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
