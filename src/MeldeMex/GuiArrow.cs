using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// Arrow from one element to another, drawn where they are: down or up from the source to the
	/// target's middle height, then across to the target's left edge. It takes no space itself, and
	/// without a source it draws nothing.
	/// </summary>
	public class GuiArrow : GuiControl
	{
		private GuiElement mFrom;
		private GuiElement mTo;

		public GuiArrow(GuiElement from, GuiElement to)
		{
			mFrom = from;
			mTo = to;
		}

		public override void render()
		{
			if (mFrom == null)
			{
				return;
			}
			GuiSkin skin = GuiManager.Instance.getSkin();
			float thickness = GuiConstants.getAdjustedSize(8f);
			Vector2 from = mFrom.getPosition() + new Vector2(mFrom.getWidth(), mFrom.getHeight() * 0.5f);
			Vector2 to = mTo.getPosition() + new Vector2(0, mTo.getHeight() * 0.5f);
			if (Mathf.Abs(to.y - from.y) > thickness)
			{
				GUI.DrawTexture(new Rect(from.x - thickness * 0.5f, Mathf.Min(from.y, to.y), thickness, Mathf.Abs(to.y - from.y)), skin.getTexture(SkinTexture.ArrowVertical));
			}
			GUI.DrawTexture(new Rect(Mathf.Min(from.x, to.x), to.y - thickness * 0.5f, Mathf.Abs(to.x - from.x), thickness), skin.getTexture(SkinTexture.ArrowHorizontal));
		}
	}
}
