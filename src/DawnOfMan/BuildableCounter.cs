/*
 * StringCounter over a BuildableIntCounter for one buildable type, with the team defaulting to
 * Team.Player when not given.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class BuildableCounter : StringCounter
  {
    public BuildableCounter(BuildableType buildableType) : base(new BuildableIntCounter(Team.Player, buildableType))
    {
    }

    public BuildableCounter(Team team, BuildableType buildableType) : base(new BuildableIntCounter(team, buildableType))
    {
    }
  }
}
