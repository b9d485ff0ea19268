/*
 * Squashing curve: none, quadratic or cubic, with None as the zero default.
 */
namespace DawnOfMan
{
public enum                 SquashingMode
    {
    None,
    Quadratic,
    Cubic
    };
}
