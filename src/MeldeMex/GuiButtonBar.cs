/*
 * An icon button that overlays a fill texture across a fraction of its width taken from a value
 * callback, and prefixes its tooltip with that fraction as a percentage. Its height is three
 * quarters of the icon size.
 */
using UnityEngine;

namespace MeldeMex
{
    public class GuiButtonBar : GuiButton
    {
        private float mValue;
        private string mTooltip;
        private FloatCallback mValueCallback;

        public GuiButtonBar(Texture2D image, string tooltip, GuiElementSize size, FloatCallback valueCallback, VoidParameterCallback callback = null,
            object tag = null, int flags = 0) : base(image, tooltip, size, callback, tag, flags)
        {
            this.mTooltip = tooltip;
            this.mValueCallback = valueCallback;
            this.mRect.height *= 0.75f;
            mValue = valueCallback();
        }

        public override void render()
        {            
            base.render();

            if (mValue > 0)
            {
                GUI.DrawTexture(new Rect(mRect.position, new Vector2(getSize().x * mValue, getSize().y)),
                    GuiManager.Instance.getSkin().getTexture(SkinTexture.ButtonBar));
            }
        }

        public override void update(float timeStep)
        {
            mValue = mValueCallback();
            if (mValue > 0)
            {
                // Built from the stored tooltip, so the prefix is replaced rather than stacked:
                // 0.42 gives "42% " followed by the tooltip.
                setTooltip(Mathf.RoundToInt(mValue * 100) + "% " + mTooltip);
            }            
        }
    }
}
