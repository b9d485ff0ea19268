/*
 * This sends a trader that reports being done to its leave position, within 5 units, and calls
 * leave on arrival.
 */
using MeldeMex;

namespace DawnOfMan
{
    public class AiRuleLeave : AiRule
    {
        public AiRuleLeave()
        {
        }

        public override bool run(Being being)
        {
            Trader trader = (Trader)being;
            if (trader.isDone())
            {
                trader.goTo(trader.getLeavePosition(), 5f, this);
                return true;
            }

            return false;
        }

        public override void onTarget(Being being)
        {
            Trader trader = (Trader)being;
            trader.leave();
        }
    }
}
