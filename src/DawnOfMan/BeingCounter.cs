/*
 * Wraps a BeingIntCounter in the StringCounter base. Which constructor is used decides how
 * narrowly beings are filtered, from team and type up to gender and age.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class BeingCounter : StringCounter
  {
    /// <summary>
    /// The team is fixed to Team.Player here. addSpaceInSingleDigits is passed unchanged to the
    /// base in every constructor.
    /// </summary>
    public BeingCounter(BeingType beingType, bool addSpaceInSingleDigits = true) : base(new BeingIntCounter(Team.Player, beingType), addSpaceInSingleDigits)
    {
    }

    public BeingCounter(Team team, BeingType beingType, bool addSpaceInSingleDigits = true) : base(new BeingIntCounter(team, beingType), addSpaceInSingleDigits)
    {
    }

    public BeingCounter(Team team, BeingType beingType, Gender gender, bool addSpaceInSingleDigits = true) : base(new BeingIntCounter(team, beingType, gender), addSpaceInSingleDigits)
    {
    }

    public BeingCounter(Team team, BeingType beingType, Gender gender, Age age, bool addSpaceInSingleDigits = true) : base(new BeingIntCounter(team, beingType, gender, age), addSpaceInSingleDigits)
    {
    }
  }
}
