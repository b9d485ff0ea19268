/*
 * Defines named debug settings that each build their own GUI control and keep the last value that
 * control reported, so callers read the current setting with getValue instead of querying the GUI.
 * createControls seeds each new control from the stored value. The slider variant also remembers
 * its control, so values set from code are pushed into it.
 */
using System;

namespace MeldeMex
{
    public abstract class DebugValue
    {
        private string mName;

        public DebugValue(string name)
        {
            mName = name;
        }

        public string getName()
        {
            return mName;
        }

        public abstract GuiElement createControls();
    }

    public class DebugSpacing : DebugValue
    {
        private bool mValue;
        public DebugSpacing() : base(string.Empty)
        {
        }

        public override GuiElement createControls()
        {
            return new GuiSpacing(1, 1);
        }

        private void onToggle(object tag, bool active)
        {
            mValue = active;
        }

        public bool getValue()
        {
            return mValue;
        }
    }

    public class DebugBool : DebugValue
    {
        private bool mValue;

        public DebugBool(string name, bool value) : base(name)
        {
            mValue = value;
        }

        public override GuiElement createControls()
        {
            // The toggle starts from the stored value and reports changes through onToggle, so a
            // rebuilt control keeps the current setting.
            GuiToggle toggle = new GuiToggle(GuiElementSize.Small, onToggle, null);
            toggle.setValue(mValue);
            return toggle;
        }

        private void onToggle(object tag, bool active)
        {
            mValue = active;
        }

        public bool getValue()
        {
            return mValue;
        }
    }

    public class DebugSelector<T> : DebugValue
    {

        private int mSelectedInt;
        private T mSelectedOption;

        public DebugSelector(string name) : base(name)
        {
        }

        public override GuiElement createControls()
        {
            // T is expected to be an enum. Enum.GetNames and Enum.GetValues list members in the
            // same order, so the selector index read back in onChanged picks the matching value.
            string[] options = System.Enum.GetNames(typeof(T));
            GuiSelector selector = new GuiSelector(options, mSelectedInt, GuiElementSize.Small, onChanged, null);
            selector.setWidth(selector.getWidth() * 1.5f);
            return selector;
        }

        public T getValue()
        {
            return mSelectedOption;
        }

        public void onChanged(GuiSelector selector, object tag, int value)
        { 
            mSelectedInt = value;
            mSelectedOption = (T) System.Enum.GetValues(typeof(T)).GetValue(mSelectedInt);
        }
    }

    public class DebugRange : DebugValue
    {
        private FloatParameterCallback mCallback;
        private float mValue;
        GuiSlider mSlider;
        public DebugRange(string name, float value, FloatParameterCallback callback): base(name)
        {
            mValue = value;
            mCallback = callback;
        }

        public override GuiElement createControls()
        {
            // Kept in mSlider so setValue can update the visible control once it exists. Before
            // createControls is called, setValue only stores the value.
            mSlider = new GuiSlider(onChanged, GuiElementSize.Small, GuiFlags.None);
            mSlider.setValue(mValue);
            return mSlider;
        }

        public float getValue()
        {
            return mValue;
        }

        public void setValue(float value)
        {
            mValue = value;
            if ( mSlider != null)
            {
                mSlider.setValue(value);
            }
        }

        /// <summary>
        /// Runs for slider changes and forwards them to the optional callback. setValue itself does
        /// not call the callback.
        /// </summary>
        private void onChanged(float value)
        {
            mValue = value;
            if ( mCallback != null )
            {
                mCallback(value);
            }
        }
    }
}
