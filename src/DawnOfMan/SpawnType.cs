/*
 * Spawn roles: Auto, Leader or Follower, with Auto as zero.
 */
namespace DawnOfMan
{
public enum SpawnType
    {
    Auto,
    Leader,
    Follower
    };
}
