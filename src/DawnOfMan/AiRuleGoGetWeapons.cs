/*
 * When the settlement is on any alert, this sends an active, non-young human with no recent direct
 * task sprinting to the best stored resource for the configured attribute. It does so only if that
 * resource beats the attribute value of the tools the human already holds. run picks the target
 * and passes this rule to actionTo. onTarget then frees a tool slot by taking out the weakest held
 * tool, stores it in the new tool's structure when that structure accepts it, and loads the new
 * tool. The id joins the class name and the attribute, so instances for different attributes get
 * different ids.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleGoGetWeapons : AiRule
    {
        private ResourceAttribute mAttribute;

        public AiRuleGoGetWeapons(ResourceAttribute attribute)
        {
            mAttribute = attribute;
        }

        public override bool run(Being being)
        {
            Human human = (Human)being;
            if (canPerform(human))
            {
                Resource bestWeapon = EntityManager.CurrentInstance.findBestStoredResourceWithAttribute(being, mAttribute, human.getMaxFetchDistance());
                // The comparison is strict, so a stored weapon equal to the held tools does not
                // start a trip. For example, a held value of 3 against a stored best of 3 returns
                // false.
                if (bestWeapon != null && bestWeapon.getResourceType().getAttribute(mAttribute) > human.getToolsAttribute(mAttribute))
                {
                    human.dropHeavyItemsAndTransport();
                    human.actionTo(bestWeapon, 1f, 100f, this, MoveFlags.Sprint);
                    return true;
                }
            }
            return false;
        }

        private bool canPerform(Human human)
        {
            if (!human.isActive())
            {
                return false;
            }

            if (human.getAge() == Age.Young)
            {
                return false;
            }

            if (human.hadDirectTaskRecently())
            {
                return false;
            }

            // Every alert level except NoAlert lets the rule run.
            if (SettlementManager.CurrentInstance.getAlertLevel() == AlertLevel.NoAlert)
            {
                return false;
            }

            return true;
        }

        public override void onTarget(Being being)
        {
            Resource newTool = (Resource)being.getTargetEntity();
            if (newTool != null)
            {
                dropWorstWeapon(being, newTool);
                // This is checked again after dropWorstWeapon. If no slot was freed, for example
                // because the being has no tool slots, the new tool is not loaded, but the idle
                // animation and prop are still set.
                if (being.anyEmptySlots(SlotType.Tool))
                {
                    being.loadResourceFromStructureOrGround(newTool, SlotType.Tool);
                }
                being.setIdle(AnimationType.Loading, 0f);
                being.setActiveProp(newTool.getResourceType());
            }
            else
            {
                // A null target leaves the being idle with AnimationType.Count and loads nothing.
                being.setIdle(AnimationType.Count, 0f);
            }
        }

        private void dropWorstWeapon(Being being, Resource newTool)
        {
            if (being.anyEmptySlots(SlotType.Tool))
            {
                return;
            }

            Resource minWeapon = null;
            int minDamage = int.MaxValue;

            for (int i = 0; i < being.getSlotCount(); ++i)
            {
                Slot slot = being.getSlot(i);
                if (slot.getSlotType() != SlotType.Tool)
                {
                    continue;
                }

                Resource weapon = slot.getResource();
                if (weapon == null)
                {
                    continue;
                }

                ResourceType weaponType = weapon.getResourceType();
                // The damage value is the larger of Hunting and Fighting, whatever mAttribute is.
                // The lowest value wins, and on a tie the first slot found is kept because of the
                // strict less-than.
                int damage = Mathf.Max(
                    weaponType.getAttribute(ResourceAttribute.Hunting),
                    weaponType.getAttribute(ResourceAttribute.Fighting));
                if (damage < minDamage)
                {
                    minWeapon = weapon;
                    minDamage = damage;
                }
            }

            if (minWeapon != null)
            {
                being.extractItem(minWeapon);
                Structure structure = newTool.getParentStructure();
                // The dropped weapon goes into the structure the new tool came from if that
                // structure accepts its type. Otherwise it stays extracted from the being.
                if (structure != null && structure.canStoreEntity(minWeapon.getResourceType()))
                {
                    structure.storeItem(minWeapon);
                }
            }
        }

        public override string getId()
        {
            return GetType().Name + mAttribute;
        }

        public override bool areTasksAllowed()
        {
            return false;
        }
    }
}
