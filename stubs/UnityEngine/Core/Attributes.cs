// Stand-in for the Unity engine (UnityEngine): the inspector attributes on the game's fields; they mark fields for the editor and do nothing here.
using System;

namespace UnityEngine
{
	public abstract class PropertyAttribute : Attribute
	{
	}

	public class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	public class TooltipAttribute : PropertyAttribute
	{
		public readonly string tooltip;
		public TooltipAttribute(string tooltip) { this.tooltip = tooltip; }
	}

	public class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}

	public class PowerSliderAttribute : PropertyAttribute
	{
		public PowerSliderAttribute(float min, float max, float power) { }
	}

	public class HideInInspector : Attribute
	{
	}
}
