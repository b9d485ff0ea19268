/*
 * Twenty global materials numbered 0 to 19, selection materials first; Count equals 20.
 */
namespace DawnOfMan
{
	public enum GlobalMaterial
	{
		SelectionPrimalVision,
		SelectionMetallic,
		SelectionSpecular,
		SelectionPlacard,
		SelectionSpecularTinted,
		SelectionBlank,
		SelectionLine,
		SelectionOutline,
		SelectionCircle,
		/// <summary>
		/// The PrimalVision materials here take consecutive values 9 to 12.
		/// </summary>
		PrimalVisionEntities,
		PrimalVisionWorkAreas,
		PrimalVisionTrees,
		PrimalVisionPostEffect,
		Trail,
		TitleCharacters,
		LoadingEntities,
		WarningSign,
		Rope,
		Debug,
		DebugTranslucent,
		Count
	}
}
