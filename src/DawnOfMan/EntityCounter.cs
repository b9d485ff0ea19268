/*
 * StringCounter over an EntityIntCounter for one entity type, counted for a given team or for the
 * default team.
 */
using MeldeMex;

namespace DawnOfMan
{
  public class EntityCounter : StringCounter
  {
    public EntityCounter(EntityType entityType) : base(new EntityIntCounter(entityType))
    {
    }

    public EntityCounter(Team team, EntityType entityType) : base(new EntityIntCounter(team, entityType))
    {
    }
  }
}
