/*
 * Counts the entities of one type that belong to a team, using EntityManager's per-team entity
 * lists.
 */
using System.Collections.Generic;
using MeldeMex;

namespace DawnOfMan
{
  public class EntityIntCounter : IntCounter
  {
    private EntityType mEntityType;
    /// <summary>
    /// The one-argument constructor leaves this at the Team enum's default value, which is the
    /// member equal to zero.
    /// </summary>
    private Team mTeam;

    public EntityIntCounter(EntityType entityType)
    {
      mEntityType = entityType;
    }

    public EntityIntCounter(Team team, EntityType entityType)
    {
      mEntityType = entityType;
      mTeam = team;
    }

    public int getCount()
    {
      List<Entity> entities = EntityManager.CurrentInstance.getTeamEntities(mTeam).getTypeEntities(mEntityType);

      // A null list from getTypeEntities is reported as a count of 0.
      if (entities != null)
      {
        return entities.Count;
      }
      else
      {
        return 0;
      }
    }
  }
}
