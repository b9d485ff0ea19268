/*
 * Seven structure categories numbered 0 to 6; Count equals 7.
 */
namespace DawnOfMan
{
    public enum BuildableCategory
    {
        Residence,
        Storage,
        Production,
        Metallurgy,
        Defensive,
        Spiritual,
        Transport,
        Count
    }
}
