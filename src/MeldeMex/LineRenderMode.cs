namespace MeldeMex
{
/// <summary>
/// How a list of points is joined into lines.
/// </summary>
public enum LineRenderMode
	{

	// Rendered by connecting the points with a strip. 
	Strip,

	// Rendered by connecting the points with a loop.
	Loop,

	// Rendered by drawing a line for every pair of points. E.g. (0,1) (2,3) (4,5)
	Lines
	};
}
