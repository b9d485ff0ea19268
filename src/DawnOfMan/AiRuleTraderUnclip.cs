/*
 * Pushes a trader off its parent trader when the two overlap while the parent is idle, walking it
 * to a random flat spot 1.5 units from the parent's position.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class AiRuleTraderUnclip : AiRule
    {
        public AiRuleTraderUnclip()
        {
        }

        public override bool run(Being being)
        {
            Trader trader = (Trader)being;
            Trader parent = trader.getParentTrader();

            if (parent != null && parent.isIdle())
            {
                Vector3 delta = parent.getPosition() - being.getPosition();
                float distance = delta.magnitude;
                float overlap = parent.getMaxHalfSize() + being.getMaxHalfSize();
                // Overlap means the centre distance is below the sum of both max half-sizes;
                // half-sizes 1 and 0.8 trigger below 1.8 units.
                if (distance < overlap)
                {
                    being.goTo(parent.getPosition() + Singleton<RandomGenerator>.Instance.randomFlatDirection() * 1.5f, 0.2f, this, null);
                    return true;
                }
            }

            return false;
        }
    }
}
