/*
 * Holds the cull distances for each render layer as float constants: humans, animals, flying
 * animals, structures, structure props, markers and three prop sizes.
 */
namespace DawnOfMan
{
public static class                 GraphicConstants
    {
    public const float              HumansLayerCullDistance = 200.0f;
    public const float              AnimalsLayerCullDistance = 250.0f;
    public const float              FlyingAnimalsLayerCullDistance = 400.0f;
    public const float              StructuresLayerCullDistance = 350.0f;      
    public const float              StructurePropsLayerCullDistance = 200.0f;    
    public const float              MarkersLayerCullDistance = 150.0f;    

/// <summary>
/// Prop distances grow with size class: 200, 300 and 400 for small, medium and large props.
/// </summary>
public const float              SmallPropsLayerCullDistance = 200.0f;
public const float              MediumPropsLayerCullDistance = 300.0f;
public const float              LargePropsLayerCullDistance = 400.0f;
    }
}
