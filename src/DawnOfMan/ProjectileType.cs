/*
 * Projectile kinds; None is zero, so it is the default.
 */
namespace DawnOfMan
{
public enum ProjectileType
    {
    None,
    Spear,
    Arrow,
    Rock
}
}
