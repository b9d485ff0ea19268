/*
 * Reports how many entities of one buildable type a team has built, asking EntityManager's current
 * instance on every getCount call so the number stays current.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class BuildableIntCounter : IntCounter
  {
    private BuildableType mBuildableType;
    private Team mTeam;

    public BuildableIntCounter(Team team, BuildableType buildableType)
    {
      mBuildableType = buildableType;
      mTeam = team;
    }

    public int getCount()
    {
      return EntityManager.CurrentInstance.getBuiltEntityCount(mTeam, mBuildableType);
    }
  }
}
