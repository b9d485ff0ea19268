/*
 * Thirty-six player input actions numbered 0 to 35, camera controls first; Count equals 36.
 */
namespace DawnOfMan
{
	public enum GameAction
	{
		CameraMoveForward,
		CameraMoveBack,
		CameraMoveLeft,
		CameraMoveRight,
		CameraRotateLeft,
		CameraRotateRight,
		CameraZoomIn,
		CameraZoomOut,
		CameraPitchUp,
		CameraPitchDown,
		CameraCenterTown,
		PlacementModifierMinus,
		PlacementModifierPlus,
		PrimalVision,
		OpenPanelHelp,
		OpenPanelStats,
		OpenPanelResources,
		OpenPanelLimits,
		OpenPanelCharts,
		OpenPanelDefense,
		OpenPanelTechs,
		OpenPanelDomesticAnimals,
		OpenPanelMilestones,
		OpenPanelActivity,
		OpenPanelTasks,
		OpenPanelKnowledgeProgress,
		Pause,
		/// <summary>
		/// Values 27 to 30 run consecutively although the name suffixes run 1, 2, 4 and 8, so a
		/// value is not its speed.
		/// </summary>
		Timescale1,
		Timescale2,
		Timescale4,
		Timescale8,
		PreviousWorkArea,
		NextWorkArea,
		Remove,
		HunterSelection,
		FighterSelection,
		Count
	}
}
