/*
 * Six global images numbered 0 to 5; Count equals 6.
 */
namespace DawnOfMan
{
	public enum GlobalImage
	{
		CompanyLogo,
		GameLogo,
		LoadingScreenOverlayTop,
		LoadingScreenOverlayBottom,
		LoadingBar,
		LoadingBarBackground,
		Count
	}
}
