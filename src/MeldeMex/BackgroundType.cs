/*
 * Three background styles: Simple first, then two mosaic kinds.
 */
namespace MeldeMex
{
public enum BackgroundType
{
	Simple,
    Mosaic,
    HorizontalMosaic,
};
}
