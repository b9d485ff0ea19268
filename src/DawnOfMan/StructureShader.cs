/*
 * Two structure shader kinds, with Metallic as zero.
 */
namespace DawnOfMan
{
public enum					StructureShader
    {
	Metallic,
	Specular
	};
}
