/*
 * Abstract base for leaf controls that adds nothing to GuiElement beyond a parameterless
 * constructor.
 */
namespace MeldeMex
{
	public abstract class GuiControl : GuiElement
	{
		public GuiControl()
		{
		}
	}
}
