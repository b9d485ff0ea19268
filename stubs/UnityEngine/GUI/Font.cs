// Stand-in for the Unity engine (UnityEngine): Font and CharacterInfo; every glyph advances 0.6 x the font size and lines are 1.2 x the font size apart.
namespace UnityEngine
{
	public struct CharacterInfo
	{
		public int index;
		public int advance;
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }

		public int fontSize { get { return 14; } }
		public int lineHeight { get { return Mathf.RoundToInt(1.2f * fontSize); } }

		public bool GetCharacterInfo(char ch, out CharacterInfo info, int size = 0, FontStyle style = FontStyle.Normal)
		{
			info = new CharacterInfo { index = ch, advance = Mathf.RoundToInt(0.6f * (size > 0 ? size : fontSize)) };
			return true;
		}

		public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
	}
}
