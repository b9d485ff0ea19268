/*
 * Three tree model variants, with Normal as zero and therefore the default.
 */
namespace DawnOfMan
{
public enum TreeModelType
    {
    Normal,
    Harvested,
    Diseased
}
}
