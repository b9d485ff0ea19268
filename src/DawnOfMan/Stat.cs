using System;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
/// <summary>
/// A value clamped to the 0..1 range with an icon and warning sign; only the type and value are
/// serialized.
/// </summary>
public class Stat : SelfSerializable
{
	private class StatState
	{
		public StatType StatType;
		public float    Value;
	}
	
	private Icon        mIcon;
	/// <summary>
	/// Count is used as the "no warning sign" value.
	/// </summary>
	private WarningSign mWarningSign = WarningSign.Count;
	private bool        mEnabled = true;

	private StatState   mState = new StatState();
	
	public Stat()
	{
		mIcon = Icon.Count;
		mWarningSign = WarningSign.Count;
	}
	
	public Stat(StatType statType, Icon icon = Icon.Count, WarningSign warningSign = WarningSign.Count)
	{
		mState.StatType = statType;
		mIcon = icon;
		mWarningSign = warningSign;
		// New stats start at full value.
		mState.Value = 1.0f;
	}

	public void serialize(Serializer serializer, SerializerState serialzerState)
	{
		serializer.serializeCondensed(mState, serialzerState);
	}

	public void deserialize(Deserializer deserializer, DeserializerState deserializerState)
	{
		deserializer.deserializeCondensed(mState, deserializerState);
	}

	public string getName()
	{
		// The name is built from the stat type: a camel-case type such as Condition is looked up
		// under the key "stat_condition".
		return StringList.get("stat_" + Util.camelCaseToLowerCase(mState.StatType.ToString()));
	}
	
	public StatType getStatType()
	{
		return mState.StatType;
	}
	
	public float getValue()
	{
		return mState.Value;
	}
	
	public bool isCritical()
	{
		return mState.Value < 0.25f;
	}
	
	public bool isLow()
	{
		return mState.Value < 0.5f;
	}

	/// <summary>
	/// Returns true only when the value reaches zero; the value is clamped to 0 so it never goes
	/// below the range.
	/// </summary>
	public bool decay(float amount)
	{
		mState.Value -= amount;
		
		if (mState.Value <= 0.0f)
		{
			mState.Value = 0.0f;
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns true when the value reaches the maximum; the value is clamped to 1.
	/// </summary>
	public bool increase(float amount)
	{
		mState.Value += amount;
		
		if (mState.Value >= 1.0f)
		{
			mState.Value = 1.0f;
		
			return true;
		}
		
		return false;
	}
	
	public void offset(float amount)
	{
		mState.Value += amount;
		mState.Value = Mathf.Clamp01(mState.Value);
	}
	
	public bool isMin()
	{
		return mState.Value <= 0.0f;
	}

	public bool isMax()
	{
		return mState.Value >= 1.0f;
	}

	public void setValue(float value)
	{
		mState.Value = Mathf.Clamp01(value);
	}

	public void setWarningSign(WarningSign warningSign)
	{
		mWarningSign = warningSign;
	}

	public WarningSign getWarningSign()
	{
		return mWarningSign;
	}
	
	/// <summary>
	/// Colour thresholds run from red below about 0.1, orange below about 0.2 and yellow below 0.3,
	/// to green at 0.3 and above.
	/// </summary>
	public Color getColor()
	{
		float currentValue = getValue();

		if (currentValue < 0.09990001f)
		{
			return GuiSettings.Instance.BarRed;
		}
		if (currentValue < 0.19980001f)
		{
			return GuiSettings.Instance.BarOrange;
		}
		if (currentValue < 0.3f)
		{
			return GuiSettings.Instance.BarYellow;
		}

		return GuiSettings.Instance.BarGreen;
	}
	
	public Icon getIcon()
	{
		return mIcon;
	}

	public void setEnabled(bool enabled)
	{
		mEnabled = enabled;
	}

	public bool isEnabled()
	{
		return mEnabled;
	}
}
} // namespace DawnOfMan
