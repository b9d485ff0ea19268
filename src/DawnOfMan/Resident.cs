/*
 * The settlement's own human. Its long rule list covers combat, tasks, needs, equipment, storage
 * and player commands. Death writes a localized log message and lowers nearby morale. anyMinStats
 * flags critical needs, and the warning sign adds a tool warning. addButcherTask moves the
 * resident's current task group onto a new butcher task for an animal. Stat decay pauses while
 * recovering, pregnancy needs free resident capacity, and birth needs the resident not to be
 * active.
 */
using System;
using UnityEngine;
using MeldeMex;

namespace DawnOfMan
{
    public class Resident : Human
    {
        /// <summary>
        /// The checks run in this order: hydration at minimum, nutrition at minimum, morale below
        /// 0.5, health not full. Any single match returns true.
        /// </summary>
        public bool anyMinStats()
        {
            if (getHydration().isMin())
            {
                return true;
            }
            else if (getNutrition().isMin())
            {
                return true;
            }
            else if (getMorale().getValue() < 0.5f)
            {
                return true;
            }
            else if (!getHealth().isMax())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public override OutfitColors getOutfitColors()
        {
            return getOutfitColorSet().Resident;
        }

        /// <summary>
        /// Several rule types are added twice with different arguments. Drink, eat and get-food
        /// appear with 0.25 near the top and with 1.0 further down. Task meetup and finalize appear
        /// first for DirectOnly tasks and later for all tasks. Their positions in the list are what
        /// tell the two uses apart.
        /// </summary>
        public override void createAiRules(AiRuleList ruleList)
        {
            ruleList.add(new AiRuleCombat());
            ruleList.add(new AiRuleTaskMeetup(TaskType.DirectOnly));
            ruleList.add(new AiRuleTaskFinalize(TaskType.DirectOnly));

            ruleList.add(new AiRuleDrink(0.25f));

            ruleList.add(new AiRuleEat(0.25f));
            ruleList.add(new AiRuleGoGetResourceToEat(0.25f));

            ruleList.add(new AiRuleGoGetWeapons(ResourceAttribute.Fighting));
            ruleList.add(new AiRuleGoGetWeapons(ResourceAttribute.Hunting));

            ruleList.add(new AiRuleCombatPositions());

            ruleList.add(new AiRuleCelebrate());
            ruleList.add(new AiRuleGoGetOutfit());

            ruleList.add(new AiRuleDrink(1.0f));
            ruleList.add(new AiRuleShelter());

            ruleList.add(new AiRuleEat(1.0f));

            ruleList.add(new AiRuleRest());
            ruleList.add(new AiRuleGoGetResourceToEat(1.0f));

            ruleList.add(new AiRuleGoReturnWarmOutfit());
            ruleList.add(new AiRuleDrinkAlcohol());
            ruleList.add(new AiRuleRecoverMorale());

            ruleList.add(new AiRuleGoGetDefaultItems());

            ruleList.add(new AiRuleTaskMeetup(TaskType.All));
            ruleList.add(new AiRuleTaskGetTool());
            ruleList.add(new AiRuleTaskFinalize(TaskType.All));

            ruleList.add(new AiRuleTaskGetResource());
            ruleList.add(new AiRuleTaskDeliverResource());

            ruleList.add(new AiRuleGoGetBetterItems());

            ruleList.add(new AiRuleBringTransportToTown());
            ruleList.add(new AiRuleGoGetTransport());
            ruleList.add(new AiRuleGoGetResourceToStore());
            ruleList.add(new AiRuleGoStoreResource());

            ruleList.add(new AiRuleWander());
            ruleList.add(new CommandAttack());
            ruleList.add(new CommandEnterStructure());
            ruleList.add(new CommandPickUpResource());
            ruleList.add(new CommandGetTransport());
        }

        public override string getAiRuleId()
        {
            return "Residents";
        }

        protected override WarningSign calculateWarningSign(ref Color color)
        {
            WarningSign warningSign = base.calculateWarningSign(ref color);

            // The tool warning replaces only a base result of Count, the value Trader's override
            // also returns when no sign applies. It needs a living resident older than Young with
            // no Tool-flagged entity, and it is shown in yellow.
            if (isAlive() && warningSign == WarningSign.Count && mBeingSaveState.Age > Age.Young && !containsAny(EntityFlags.Tool))
            {
                warningSign = WarningSign.Tools;

                color = GuiSettings.Instance.BarYellow;
            }

            return warningSign;
        }

        public override void onDeath(DeathType deathType, Being attacker)
        {
            base.onDeath(deathType, attacker);

            clearTask();

            // The death type name, converted from camel case to lower case, becomes a key suffix.
            // Each death type therefore needs matching message_death_ and message_humans_death_
            // strings.
            String deathTypeKey = Util.camelCaseToLowerCase(deathType.ToString());

            // With no attacker, the second format argument is an empty string.
            String message = StringList.get("message_death_" + deathTypeKey, getName(),
                attacker == null ? String.Empty : attacker.getName());

            String tooltip = StringList.get("message_humans_death_" + deathTypeKey);
            TransientSingleton<MessageLog>.CurrentInstance.add(message, tooltip, GlobalResources.getIcon(Icon.Death), getIcon(), getPosition(),
                MessageFlags.Negative | MessageFlags.Condensable);

            TransientSingleton<EntityManager>.CurrentInstance.offsetResidentMorale(getPosition(), 20.0f, -0.2f);
        }

        public void addButcherTask(Animal targetAnimal)
        {
            if (targetAnimal == null)
            {
                return;
            }

            TaskManager taskManager = TransientSingleton<TaskManager>.CurrentInstance;
            TaskTarget targetAsTarget = new TaskTarget(targetAnimal);
            // An animal that already has a butcher task gets no second one.
            if (taskManager.anyTasksTargeting<TaskButcher>(targetAsTarget))
            {
                return;
            }

            // The current task's performers are copied into a new list before anything is
            // cancelled, and the loop below works on that copy.
            EntityList<Human> currentPerformers = null;
            Task currentTask = getTask();
            if (currentTask != null)
            {
                currentPerformers = new EntityList<Human>(currentTask.getPerformers());
            }

            taskManager.cancelTasks(targetAsTarget);

            TaskButcher task = taskManager.createEntityTask<TaskButcher>(targetAnimal);
            int maxPerformers = task.getMaxPerformers();

            int performerCounter = 0;
            if (currentPerformers != null)
            {
                for (int i = 0; i < currentPerformers.Count; ++i)
                {
                    Human performer = currentPerformers[i];
                    
                    // A performer joins only if it has a butchering tool (the false flag is passed
                    // through) and no current task. Active, living performers are set idle after
                    // assignment. The loop stops once the task's maximum number of performers is
                    // reached.
                    if (performer != null && performer.hasTool(ResourceAttribute.Butchering, false) && performer.getTask() == null)
                    {
                        performer.setTask(task);

                        if (performer.isActive() && performer.isAlive())
                        {
                            performer.setIdle();
                        }

                        performerCounter++;

                        if (performerCounter >= maxPerformers)
                        {
                            break;
                        }
                    }
                }
            }
        }

        protected override bool canDecayStats()
        {
            return !isRecovering();
        }

        public override bool canGetPregnant()
        {
            return TransientSingleton<EntityManager>.CurrentInstance.hasResidentCapacity();
        }

        public override bool canGiveBirth()
        {
            return !isActive();
        }
    }
}
