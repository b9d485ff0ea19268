/*
 * Defines rule-based AI for beings, mostly animals. An AiRuleList keeps rules in the order they
 * were added and, on each run, asks them in turn until one returns true, which means it has given
 * the being something to do. Most rules pass themselves to goTo or actionTo, and their onTarget
 * overrides choose the follow-up state from the being's target entity, falling back to idle.
 * AiRuleRef lets a rule be stored as an id string and resolved later through the being. The
 * concrete rules read shared singletons such as EntityManager, TerrainManager and RandomGenerator.
 */
using MeldeMex;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DawnOfMan {
    public abstract class AiRule {
        public abstract bool run(Being being);

        protected AiRule() {
        }

        /// <summary>
        /// The default follow-up just idles. Rules that start eating or attacking override this and
        /// re-check the target, because it may have changed.
        /// </summary>
        public virtual void onTarget(Being being) {
            being.setIdle();
        }

        /// <summary>
        /// The default id is the class name, so two rules of the same class in one list collide in
        /// the dictionary.
        /// </summary>
        public virtual string getId() {
            return this.GetType().Name;
        }

        public virtual string getDescription() {
            return null;
        }

        /// <summary>
        /// Returning false makes AiRuleList clear the being's current task after this rule fires.
        /// That path casts the being to Human.
        /// </summary>
        public virtual bool areTasksAllowed() {
            return true;
        }
    }

    public class AiRuleList {
        private Dictionary<string, AiRule> mRuleDictionary;
        private List<AiRule> mRuleList;
        private PerformanceTimer mTimer;

        public AiRuleList(string name) {
            this.mTimer = new PerformanceTimer("Run AI Rules " + name, 1);
        }

        /// <summary>
        /// Rules run in priority order, from first added to last. The first rule returning true
        /// ends the pass, so later rules only run when every earlier one declined. With no rules
        /// added, the list is null and nothing happens.
        /// </summary>
        public void run(Being being) {
            if (this.mRuleList != null) {
                this.mTimer.startSample();
                for (int ruleCount = this.mRuleList.Count, i = 0; i < ruleCount; i++) {
                    AiRule rule = this.mRuleList[i];
                    bool target = rule.run(being);
                    if (target) {
                        if (!rule.areTasksAllowed()) {
                            // The cast assumes only Human beings use rules that forbid tasks. Any
                            // other being type throws here.
                            Human human = (Human)being;
                            human.clearTask();
                        }
                        break;
                    }
                }
                this.mTimer.stopSample();
            }
        }

        /// <summary>
        /// Both containers are created together on first add, so they are either both null or both
        /// hold the same rules. A second rule with an existing id makes Dictionary.Add throw.
        /// </summary>
        public void add(AiRule rule) {
            if (this.mRuleDictionary == null) {
                this.mRuleDictionary = new Dictionary<string, AiRule>();
                this.mRuleList = new List<AiRule>();
            }
            this.mRuleDictionary.Add(rule.getId(), rule);
            this.mRuleList.Add(rule);
        }

        public AiRule getRule(string id) {
            // Throws if the id is unknown, or if no rule was ever added (the dictionary is still
            // null).
            return this.mRuleDictionary[id];
        }

        /// <summary>
        /// Returns the first rule in priority order that is of type T, or null. At least one rule
        /// must have been added, since the list is created lazily.
        /// </summary>
        public AiRule findRule<T>() {
            for (int ruleCount = this.mRuleList.Count, i = 0; i < ruleCount; i++) {
                if (this.mRuleList[i] is T) {
                    return this.mRuleList[i];
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Holds an AI rule either directly or by id. fromString sets only the id, and getValue
    /// resolves the rule through the being on first use and caches it in this struct value.
    /// </summary>
    public struct AiRuleRef : StringSerializable {
        public static readonly AiRuleRef Invalid = new AiRuleRef((AiRule)null);
        private AiRule mAiRule;
        private string mId;

        public AiRuleRef(AiRule aiRule) {
            if (aiRule != null) {
                this.mAiRule = aiRule;
                this.mId = aiRule.getId();
            }
            else {
                this.mAiRule = null;
                this.mId = null;
            }
        }

        public string toString() {
            return this.mId;
        }

        /// <summary>
        /// A null or empty string leaves the id null, which makes this reference resolve to null
        /// like Invalid.
        /// </summary>
        public void fromString(string str) {
            this.mId = null;
            if (str != null && str.Length > 0) {
                this.mId = str;
            }
        }

        /// <summary>
        /// With neither a rule nor an id, returns null. With an id the being cannot resolve, throws
        /// instead of returning null.
        /// </summary>
        public AiRule getValue(Being being) {
            if (this.mAiRule == null && this.mId != null) {
                this.mAiRule = being.getAiRule(this.mId);
                if (this.mAiRule == null) {
                    throw new Exception("Could not find Ai rule: '" + mId + "' in " + being);
                }
            }
            return this.mAiRule;
        }

        public string getId() {
            return this.mId;
        }

        /// <summary>
        /// Debug text in the form "resolvedId:storedId", or "null:storedId" when the rule has not
        /// been resolved yet.
        /// </summary>
        public override string ToString() {
            if (this.mAiRule != null) {
                return this.mAiRule.getId() + ":" + mId;
            }
            else {
                return "null:" + mId;
            }
        }

        public class State {
            public string EntityType;
        }
    }

    public class AiRuleAirAnimalWander : AiRule {
        private const float WanderDistance = 80f;

        public AiRuleAirAnimalWander() {
        }

        public override bool run(Being being) {
            Animal animal = (Animal)being;
            // Wanders only when the animal has no reference; animals with one are left to other
            // rules.
            if (animal.getReference() == null) {
                RandomGenerator random = RandomGenerator.Instance;
                // Picks a point ahead and to the side: 60 to 100 units forward (80 × 0.75 to 1.25)
                // and up to 80 units left or right along getRight.
                Vector3 position = being.getPosition() + being.getDirection() * WanderDistance * random.range(0.75f, 1.25f) + being.getRight() * WanderDistance * random.range(-1f, 1f);
                Vector3 terrainSize = TerrainManager.CurrentInstance.getTerrainSize();
                position.x = Mathf.Clamp(position.x, 0, terrainSize.x);
                // Height is clamped to 0–100 and x/z to the terrain bounds, so the flight target
                // never leaves the map.
                position.y = Mathf.Clamp(position.y, 0, 100);
                position.z = Mathf.Clamp(position.z, 0, terrainSize.z);
                being.flyTo(position, 0.1f, null, null);
                return true;
            }
            return false;
        }
    }

    public class AiRuleAnimalGoEatDeadAnimal : AiRule {
        public AiRuleAnimalGoEatDeadAnimal() {
        }

        public override bool run(Being being) {
            Animal animal = (Animal)being;
            // Only predators with low nutrition look for carcasses.
            if (animal.getAnimalType().isPredator()) {
                Stat stat = being.getNutrition();
                if (stat.isLow()) {
                    Animal deadAnimal = EntityManager.CurrentInstance.findNearestEdibleAnimal(animal.getPosition(), animal.getAnimalType());
                    // The search radius is half the hunt radius and is compared squared. A hunt
                    // radius of 40 gives 20, so the carcass must be within sqrMagnitude 400.
                    float huntRadius = animal.getAnimalType().getHuntRadius() * 0.5f;
                    if (deadAnimal != null && (deadAnimal.getPosition() - being.getPosition()).sqrMagnitude < huntRadius * huntRadius) {
                        // The stopping distance is the sum of both half sizes, so the animal stops
                        // at the carcass's edge instead of its centre.
                        being.goTo(deadAnimal, deadAnimal.getMinHalfSize() + being.getMaxHalfSize(), this);
                        return true;
                    }
                }
            }
            return false;
        }

        public override void onTarget(Being being) {
            Animal animal = (Animal)being.getTargetEntity();
            // Re-checks the carcass on arrival: it must still be dead, present, not decaying and
            // hold resources. Otherwise the animal idles instead of eating.
            if (animal != null && animal.isDead() && !animal.isDestroyed() && !animal.isDecaying() && animal.hasExtractableResources()) {
                being.setState(BeingStateEating.create(animal));
            } else {
                being.setIdle();
            }
        }
    }

    public class AiRuleAnimalGoEatPlants : AiRule {
        public AiRuleAnimalGoEatPlants() {
        }

        public override bool run(Being being) {
            Animal animal = (Animal)being;
            if (this.canEatPlantsNow(animal)) {
                Stat stat = being.getNutrition();
                if (stat.isLow()) {
                    // Starts from the nearest node flagged as edible plant.
                    NavigationNode navigationNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestFlaggedNode(being.getPosition(), NodeFlags.EdiblePlant);
                    if (navigationNode != null) {
                        List<NavigationNode> nodes = new List<NavigationNode>(5);
                        nodes.Add(navigationNode);
                        NavigationNode[] linkedNodes = navigationNode.getLinks();
                        for (int i = 0; i < linkedNodes.Length; ++i) {
                            // Linked shallow-water nodes are added as extra candidates, so the
                            // animal may pick a nearby spot in shallow water instead of the plant
                            // node itself.
                            if (linkedNodes[i].hasAnyFlag(NodeFlags.ShallowWater)) {
                                nodes.Add(linkedNodes[i]);
                            }
                        }
                        navigationNode = nodes[RandomGenerator.Instance.range(0, nodes.Count)];
                        // A random flat offset of up to 1 unit keeps several animals from stacking
                        // on the exact node position.
                        being.goTo(navigationNode.getPosition() + RandomGenerator.Instance.rangeFlatVector(1), 0.1f, this);
                        return true;
                    }
                }
            }
            return false;
        }

        public override void onTarget(Being being) {
            being.setState(BeingStateEating.create());
        }

        private bool canEatPlantsNow(Animal animal) {
            // Animals with an attached Human never graze.
            if (animal.getAttached<Human>() != null) {
                return false;
            }
            if (animal.getAnimalType().canEatPlants()) {
                if (animal.hasAnyFlag(EntityFlags.Domestic)) {
                    // Domestic animals do not graze in seasons with reduced fauna. Wild ones graze
                    // whenever their type can eat plants.
                    return !TerrainManager.CurrentInstance.getSeasonDefinition().ReducedFauna;
                }
                return true;
            }
            return false;
        }
    }

    public class AiRuleAnimalAttackSettlement : AiRule {
        private const float SettlementAproachDistance = 40f;
        private const float SqrSettlementAproachDistance = 40f * 40f;

        public AiRuleAnimalAttackSettlement() {
        }

        public override bool run(Being being) {
            Animal animal = (Animal)being;
            // Only animals carrying the AttackingSettlement status flag run this rule.
            if (animal.hasAnyStatusFlag(StatusFlags.AttackingSettlement)) {
                EntityManager entityManager = EntityManager.CurrentInstance;
                Structure structure = entityManager.findNearestRegularStructure(being);
                if (structure != null) {
                    Vector3 structurePosition = structure.getPosition();
                    // Inside 40 units of flat distance from the nearest structure, the animal
                    // raises danger and attacks the nearest raider target. Farther away, it walks
                    // toward the structure.
                    if (MathUtil.flatSqrDistance(structurePosition, animal.getPosition()) < SqrSettlementAproachDistance) {
                        AttackManager.CurrentInstance.onDanger(animal);
                        Being target = entityManager.findNearestRaiderAnimalTarget(animal.getPosition());
                        // When no target is found the rule still returns true, so lower-priority
                        // rules stay blocked while the animal is near the settlement.
                        if (target != null) {
                            animal.goAttack(target, 10f, this);
                        }
                    } else {
                        // The animal stops at 39 units, just inside the 40-unit check, so the next
                        // run takes the attack branch.
                        animal.goTo(structurePosition, (SettlementAproachDistance - 1f), this);
                    }
                    return true;
                }
            }
            return false;
        }

        public override void onTarget(Being being) {
            Being target = being.getTargetEntity() as Being;
            if (being != null && being.isActive() && target != null) {
                being.setState(BeingStateAttackingMelee.create(target));
            } else {
                being.setIdle();
            }
        }
    }

    public class AiRuleAnimalCombat : AiRule {
        public AiRuleAnimalCombat() {
        }

        public override bool run(Being being) {
            Animal animal = (Animal)being;
            // Any attacker makes this rule fire: the animal either fights back or flees.
            Being attacker = animal.findBestAttacker(animal.getAnimalType(), AttackerFlags.None);
            if (attacker != null) {
                Animal targetAnimal = attacker.getTargetEntity() as Animal;
                // The animal counter-attacks only if it can retaliate and the attacker's target is
                // worth defending. Otherwise it sprints 20 units away from the attacker.
                if (animal.canRetaliate() && this.isTargetWorthDefending(animal, targetAnimal, attacker)) {
                    being.actionTo(attacker, being.getMeleeAttackRange(attacker), float.MaxValue, this, MoveFlags.Sprint);
                }
                else {
                    animal.actionTo(AiRuleAnimalEscapeDanger.calculateEscapePosition(attacker.getPosition(), being.getPosition(), 20f), 1f, float.MaxValue, this, MoveFlags.Sprint);
                }
                return true;
            }
            return false;
        }

        public override void onTarget(Being being) {
            Being attacker = (Being)being.getTargetEntity();
            // The attacker must still be alive and present on arrival, or the animal idles.
            if (attacker != null && attacker.isAlive() && !attacker.isDestroyed()) {
                being.setState(BeingStateAttackingMelee.create(attacker));
            } else {
                being.setIdle();
            }
        }

        /// <summary>
        /// An animal defends itself and any animal whose reference is itself. It defends animals
        /// sharing its own reference when the game mode asks for herd defence, or when the attacker
        /// is another animal.
        /// </summary>
        private bool isTargetWorthDefending(Animal animal, Animal target, Being attacker) {
            if (target != null) {
                if (animal == target) {
                    return true;
                }
                if (target.getReference() == animal) {
                    return true;
                }
                if (GameModeManager.CurrentInstance.getCurrentGameMode().shouldDefendAnimalsInSameHerd()) {
                    if (animal.getReference() != null && target.getReference() == animal.getReference()) {
                        return true;
                    }
                }
                if (attacker is Animal && animal.getReference() != null && target.getReference() == animal.getReference()) {
                    return true;
                }
            }
            return false;
        }
    }

    public class AiRuleAnimalEscapeDanger : AiRule {
        private const float EscapeDistance = 20f;
        private const float StructureEscapeDistance = 30f;

        public AiRuleAnimalEscapeDanger() {
        }

        public override bool run(Being being) {
            Animal animal = (Animal)being;
            if (canPerform(animal)) {
                // Dangers nearer than 20 units (10 if concealed) trigger a sprinting escape,
                // except for predators, which move without sprinting.
                if (animal.hasToCheckDanger()) {
                    PhysicalEntity closestDanger = null;
                    // Animals without a reference search for the nearest critical danger
                    // themselves. The others use their reference's threat, so the whole group
                    // reacts to one danger.
                    if (animal.getReference() == null) {
                        closestDanger = EntityManager.CurrentInstance.findNearestCriticalDanger(being.getPosition(), animal.getAnimalType());
                    } else {
                        closestDanger = animal.getReference().getThreat();
                    }
                    if (closestDanger != null) {
                        Vector3 distance = being.getPosition() - closestDanger.getPosition();
                        float escapeDistance = (closestDanger.isConcealed()) ? 10 : EscapeDistance;
                        float magnitude = distance.magnitude;
                        if (magnitude < escapeDistance) {
                            MoveFlags flags = animal.getAnimalType().isPredator() ? MoveFlags.None : MoveFlags.Sprint;
                            // The flight target is 40 units away (twice EscapeDistance), farther
                            // than the 20-unit trigger radius, so the animal ends up well clear.
                            animal.actionTo(calculateEscapePosition(closestDanger.getPosition(), being.getPosition(), EscapeDistance * 2), 2f, float.MaxValue, this, flags);
                            if (animal.getReference() == null) {
                                animal.onEscapeThreat(closestDanger);
                            }
                            return true;
                        }
                        else if (magnitude > 50f) {
                            // Distant dangers postpone the next check in proportion to distance.
                            // At 150 units the delay value is (150 − 50) / 50 = 2, and between 20
                            // and 50 units nothing changes.
                            animal.setNextDangerCheck((magnitude - 50f) / 50f);
                        }
                    }
                }
                // Static dangers are avoided only by wild animals with no reference, within 30
                // units.
                if (!being.hasAnyFlag(EntityFlags.Domestic)) {
                    if (animal.getReference() == null) {
                        PhysicalEntity closestDanger = EntityManager.CurrentInstance.findNearestStaticDanger(being.getPosition(), animal.getAnimalType());
                        if (closestDanger != null) {
                            if ((being.getPosition() - closestDanger.getPosition()).magnitude < StructureEscapeDistance) {
                                being.goTo(calculateEscapePosition(closestDanger.getPosition(), being.getPosition(), EscapeDistance * 2), 4f, this);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        private bool canPerform(Animal animal) {
            // Escape is off for animals with an attached Human, animals attacking a settlement and
            // predators with critical nutrition.
            if (animal.getAttached<Human>() != null) {
                return false;
            }
            if (animal.hasAnyStatusFlag(StatusFlags.AttackingSettlement)) {
                return false;
            }
            if (animal.getAnimalType().isPredator() && animal.getNutrition().isCritical()) {
                return false;
            }
            return true;
        }

        public static Vector3 calculateEscapePosition(Vector3 attackerPosition, Vector3 ourPosition, float escapeDistance) {
            // Calculate escape position
            RandomGenerator random = RandomGenerator.Instance;
            Vector3 flatDistanceToAttacker = ourPosition - attackerPosition;
            float sqrMagnitudeToAttacker = flatDistanceToAttacker.sqrMagnitude;
            // When the two positions are within 1 unit of each other, the away direction is
            // undefined, so a random flat direction is used.
            Vector3 awayFromAttacker = (sqrMagnitudeToAttacker > 1f) ? flatDistanceToAttacker.normalized : random.randomFlatDirection();
            Vector3 awayVector = ourPosition + (awayFromAttacker * escapeDistance);
            Vector3 sideVector = Vector3.Cross(awayFromAttacker, Constants.Vector3Up);
            // Adds a random sideways offset of up to ±escapeDistance. With the attacker at
            // (0,0,0), us at (3,0,4) and a distance of 20, the away point is (15,0,20) before that
            // offset.
            Vector3 escapePosition = awayVector + (sideVector * random.range(-escapeDistance, escapeDistance));
            NavigationNode escapeNode = EntityManager.CurrentInstance.findNearestWalkableNode(escapePosition);
            // Snaps to the nearest walkable node so the target is reachable, then jitters by up to
            // 1 unit.
            return escapeNode.getPosition() + random.rangeFlatVector(1f);
        }
    }

    public class AiRuleAnimalFollowReference : AiRule {
        private const float FollowMinDistance = 2f;
        private const float FollowMaxDistance = 5f;
        private const float FollowTriggerDistance = 10f;
        private const float SqrFollowTriggerDistance = FollowTriggerDistance * FollowTriggerDistance;
        private const float FollowMaxTriggerDistance = 250f;
        private const float SqrFollowMaxTriggerDistance = FollowMaxTriggerDistance * FollowMaxTriggerDistance;

        public AiRuleAnimalFollowReference() {
        }

        public override bool run(Being being) {
            Animal animal = (Animal)being;
            Animal reference = animal.getReference();
            if (reference != null) {
                // The animal does not follow while its reference is swimming.
                if (reference.isSwimming()) {
                    return false;
                }
                float sqrMagnitude = (reference.getPosition() - being.getPosition()).sqrMagnitude;
                // Follows only between 10 and 250 units (compared squared). Closer needs no move,
                // and farther is out of range for following.
                if (sqrMagnitude > SqrFollowTriggerDistance && sqrMagnitude < SqrFollowMaxTriggerDistance) {
                    float minHalfSize = animal.getMinHalfSize() + reference.getMaxHalfSize();
                    RandomGenerator random = RandomGenerator.Instance;
                    // Aims around the reference's target position rather than its current
                    // position, at a random distance from 1 to 3 times the combined half sizes.
                    Vector3 position = reference.getTargetPosition() + random.randomFlatDirection() * random.range(minHalfSize, minHalfSize * 3);
                    NavigationNode nearestWalkableNode = EntityManager.CurrentInstance.getNavigationGraph().findNearestDryNode(position);
                    if (nearestWalkableNode != null) {
                        // Snaps to a dry node when one exists, so followers are not sent into
                        // water.
                        position = nearestWalkableNode.getPosition() + random.randomFlatDirection();
                    }
                    being.goTo(position, 1f, this);
                    return true;
                }
            }
            return false;
        }
    }
}
