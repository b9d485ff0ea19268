/*
 * Implements a toggle button that flips a boolean when a mouse press lands inside its rect. The
 * right button is used by default; the LeftClickToggle flag switches it to the left button. Each
 * new value is reported through a ToggleCallback. While the value is on, render draws an outline
 * loop inset into the button, and update scrolls its texture so the outline appears to move. The
 * loop's four corners live in mPoints, which is handed to the LineRenderer2D once in init and then
 * edited in place before every draw.
 */
using System;
using UnityEngine;

namespace MeldeMex
{
	public class GuiButtonToggle : GuiButton
	{
		private ToggleCallback mToggleCallback;

		private object mToggleCallbackTag;

		/// <summary>
		/// Corner array handed to the line renderer in init; render overwrites its entries each
		/// frame and then calls updatePoints, so the array must never be replaced.
		/// </summary>
		private Vector2[] mPoints = new Vector2[4];

		private LineRenderer2D mLineRenderer2D;

		private bool mValue;

		/// <summary>
		/// When set, update skips mouse handling but still animates the outline.
		/// </summary>
		private bool mFrozen;

		private const float LineWidth = 4f;

		/// <summary>
		/// This overload gives the base class the callback and leaves mToggleCallback null until
		/// setToggleCallback is called, so a toggle here changes the value without reporting it.
		/// </summary>
		public GuiButtonToggle(Texture2D image, string tooltip, GuiElementSize size, VoidParameterCallback callback, object tag, float width = 0f, GuiFlags flags = GuiFlags.None) : base(image, tooltip, size, callback, tag, width, flags)
		{
			this.init();
		}

		public GuiButtonToggle(Texture2D image, string tooltip, GuiElementSize size, ToggleCallback callback, object tag = null, float width = 0f, GuiFlags flags = GuiFlags.None) : base(image, tooltip, size, null, null, width, flags)
		{
			this.mToggleCallback = callback;
			this.mToggleCallbackTag = tag;
			this.init();
		}

		private void init()
		{
			this.mLineRenderer2D = new LineRenderer2D(this.mPoints, GuiConstants.getAdjustedSize(4f), Singleton<GuiManager>.Instance.getSkin().getMaterial(SkinMaterial.ToggleLine), LineRenderMode.Loop);
		}

		public override void render()
		{
			base.render();
			if (this.mValue)
			{
				// GUI rects measure y downward from the top, while the line points use y measured
				// upward from the bottom, so each y is flipped as height - y (rect.y 100 on a
				// 1080-high screen gives 980).
				float height = (float)Screen.height;
				float inset = GuiConstants.getAdjustedSize(2f);
				Rect rect = this.mRect;
				// Moving the origin by inset and shrinking the size by twice the inset keeps the
				// loop inset pixels inside every edge.
				rect.position += new Vector2(inset, inset);
				rect.size -= new Vector2(inset, inset) * 2f;
				this.mPoints[0].x = rect.x;
				this.mPoints[0].y = height - rect.y;
				this.mPoints[1].x = rect.x + rect.size.x;
				this.mPoints[1].y = this.mPoints[0].y;
				this.mPoints[2].x = this.mPoints[1].x;
				this.mPoints[2].y = height - (rect.y + rect.size.y);
				this.mPoints[3].x = this.mPoints[0].x;
				this.mPoints[3].y = this.mPoints[2].y;
				this.mLineRenderer2D.updatePoints();
				this.mLineRenderer2D.render();
			}
		}

		public override void update(float timeStep)
		{
			if (this.mValue)
			{
				// Scrolls the outline texture: the offset falls from 1 toward 0 and wraps every 2
				// seconds, e.g. Time.time 3 gives 1.5 % 1 = 0.5 and an offset of 0.5.
				this.mLineRenderer2D.setTexCoordOffset(1f - Time.time * 0.5f % 1f);
			}
			if (this.mFrozen)
			{
				return;
			}
			bool mouseButtonDown = this.hasAnyFlag(GuiFlags.LeftClickToggle) ? Input.GetMouseButtonDown(0) : Input.GetMouseButtonDown(1);
			if (mouseButtonDown)
			{
				// Mouse input has its origin at the bottom, so y is flipped into GUI space before
				// the hit test.
				Vector2 point = new Vector2(Input.mousePosition.x, (float)Screen.height - Input.mousePosition.y);
				if (this.mRect.Contains(point))
				{
					this.mValue = !this.mValue;
					if (this.mToggleCallback != null)
					{
						this.mToggleCallback(this.mToggleCallbackTag, this.mValue);
						// The toggle sound is played only for right-click toggles, and only when a
						// callback is set.
						if (!this.hasAnyFlag(GuiFlags.LeftClickToggle))
						{
							SfxDefinition2D sfxDef = Singleton<GuiManager>.Instance.getSkin().getSound(SkinSound.Toggle);
							Singleton<SfxPlayer>.Instance.play2D(sfxDef, AudioFlags.None, 1f, 0f);
						}
					}
				}
			}
		}

		public void setToggleCallback(ToggleCallback toggleCallback, object toggleCallbackTag = null)
		{
			this.mToggleCallback = toggleCallback;
			this.mToggleCallbackTag = toggleCallbackTag;
		}

		public void setValue(bool value)
		{
			this.mValue = value;
		}

		public void setFrozen(bool frozen)
		{
			this.mFrozen = frozen;
		}
	}
}
