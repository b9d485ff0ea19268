/*
 * Callback receiving a missile and a flag saying whether it hit.
 */
namespace DawnOfMan
{
public delegate void MissileCallback( Missile misslie, bool hit );
}
