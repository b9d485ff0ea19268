/*
 * Two environment types: Land is 0 and Air is 1.
 */
namespace DawnOfMan
{
    public enum EnvironmentType
    {
        Land,
        Air,
    }
}
