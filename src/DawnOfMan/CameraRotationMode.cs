/*
 * Two camera rotation modes: Turn is 0 and Orbit is 1.
 */
namespace DawnOfMan
{
    public enum CameraRotationMode
    {
        Turn,
        Orbit
    }
}
