/*
 * This moves a being toward the settlement. It uses the first fireplace as the centre, else the
 * first rest place, else the first structure of any kind. Beyond 500 units the being walks half
 * that distance toward the centre, snapped to the nearest dry navigation node. Closer in, it goes
 * to a ring 2 units outside the structure's max half-size. onTarget tells the Human it has arrived
 * when the target is an entity.
 */
using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleGoSettlement : AiRule
    {
        private const float ApproachDistance = 500f;

        public AiRuleGoSettlement()
        {
        }

        public override bool run(Being being)
        {
            Structure structure = EntityManager.CurrentInstance.getFirstEntity<Structure>(EntityFlags.Fireplace);
            if (structure == null)
            {
                structure = EntityManager.CurrentInstance.getFirstEntity<Structure>(EntityFlags.Restplace);
            }

            if (structure == null)
            {
                structure = EntityManager.CurrentInstance.getFirstEntity<Structure>();
            }

            if (structure != null)
            {
                NavigationGraph navGraph = EntityManager.CurrentInstance.getNavigationGraph();
                float dist = Vector3.Distance(being.getPosition(), structure.getPosition());
                if (dist > ApproachDistance)
                {
                    Vector3 dir = (structure.getPosition() - being.getPosition()).normalized;
                    // For example, at 800 units away the goal lies 250 units along the direction,
                    // so repeated runs approach in stages.
                    Vector3 destination = navGraph.findNearestDryNode(being.getPosition() + dir * ApproachDistance * 0.5f).getPosition();
                    being.goTo(destination, 30f, this);
                    return true;
                }

                float orbitRadius = structure.getMaxHalfSize() + 2f;
                // The extra unit of slack means a being already at the ring radius is not sent
                // again.
                if (dist > orbitRadius + 1f)
                {
                    being.goTo(structure, orbitRadius, this);
                    return true;
                }
            }

            return false;
        }

        public override void onTarget(Being being)
        {
            if (being.getTargetEntity() != null)
            {
                ((Human)being).onArrivedSettlement();
            }

            being.setIdle(AnimationType.Count);
        }
    }
}
