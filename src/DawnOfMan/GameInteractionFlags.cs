/*
 * Interaction options: None is 0 and CustomizePanels is bit value 1.
 */
namespace DawnOfMan
{
	public enum GameInteractionFlags
	{
		None = 0,
		CustomizePanels = 1
	}
}
