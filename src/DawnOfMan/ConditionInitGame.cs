/*
 * True only when evaluate is called with EventReason.InitGame; it holds no state and reads nothing
 * in deserialize.
 */
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public class ConditionInitGame : LogicalCondition
    {
        public ConditionInitGame()
        {
        }

        public override bool evaluate(EventReason eventReason)
        {
            return eventReason == EventReason.InitGame;
        }
    }
}
