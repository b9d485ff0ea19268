/*
 * Counts living beings of one team and type through EntityManager's current instance, optionally
 * narrowed by gender or by gender and age, and re-queries on every getCount call.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class BeingIntCounter : IntCounter
  {
    private BeingType mBeingType;
    private Team mTeam;
    /// <summary>
    /// Age.Count and Gender.Count act as "no filter" markers. Constructors that omit age or gender
    /// leave these defaults in place.
    /// </summary>
    private Age mAge = Age.Count;
    private Gender mGender = Gender.Count;

    public BeingIntCounter(Team team, BeingType beingType, Gender gender, Age age)
    {
      mBeingType = beingType;
      mTeam = team;
      mGender = gender;
      mAge = age;
    }

    public BeingIntCounter(Team team, BeingType beingType, Gender gender)
    {
      mBeingType = beingType;
      mTeam = team;
      mGender = gender;
    }

    public BeingIntCounter(Team team, BeingType beingType)
    {
      mBeingType = beingType;
      mTeam = team;
    }

    public int getCount()
    {
      // Age only filters when gender is also set. With gender Male and age Count, the gender-only
      // query runs; with gender Count and any age, the team-and-type query runs and the age is
      // ignored.
      if (mAge != Age.Count && mGender != Gender.Count)
      {
        return EntityManager.CurrentInstance.getAliveBeingCount(mTeam, mBeingType, mGender, mAge);
      }
      else if (mGender != Gender.Count)
      {
        return EntityManager.CurrentInstance.getAliveBeingCount(mTeam, mBeingType, mGender);
      }
      else
      {
        return EntityManager.CurrentInstance.getAliveBeingCount(mTeam, mBeingType);
      }
    }
  }
}
