/*
 * True only when evaluate is called with EventReason.NewGame; it holds no state and reads nothing
 * in deserialize.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ConditionNewGame : LogicalCondition
    {
        public ConditionNewGame()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            return eventReason == EventReason.NewGame;
        }
    }
}
