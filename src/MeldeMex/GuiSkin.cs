using UnityEngine;

namespace MeldeMex
{
	/// <summary>
	/// The art the GUI controls draw with: textures, line materials and fonts loaded from the skin's
	/// folder, named after their identifiers (Textures/box_panel, Materials/chart_line,
	/// Fonts/normal), and the sounds the game sets.
	/// </summary>
	public class GuiSkin
	{
		private Texture2D[] mTextures = new Texture2D[(int)SkinTexture.Count];
		private Material[] mMaterials = new Material[(int)SkinMaterial.Count];
		private FontDefinition[] mFonts = new FontDefinition[(int)SkinFont.Count];
		private SfxDefinition2D[] mSounds = new SfxDefinition2D[(int)SkinSound.Count];

		public GuiSkin(string path)
		{
			for (int i = 0; i < mTextures.Length; i++)
			{
				mTextures[i] = ResourceUtil.load<Texture2D>(path + "/Textures/" + Util.camelCaseToLowerCase(((SkinTexture)i).ToString()));
			}
			for (int i = 0; i < mMaterials.Length; i++)
			{
				mMaterials[i] = ResourceUtil.load<Material>(path + "/Materials/" + Util.camelCaseToLowerCase(((SkinMaterial)i).ToString()));
			}
			for (int i = 0; i < mFonts.Length; i++)
			{
				mFonts[i].Font = ResourceUtil.load<Font>(path + "/Fonts/" + Util.camelCaseToLowerCase(((SkinFont)i).ToString()));
			}
		}

		public Texture2D getTexture(SkinTexture skinTexture)
		{
			return mTextures[(int)skinTexture];
		}

		public Material getMaterial(SkinMaterial skinMaterial)
		{
			return mMaterials[(int)skinMaterial];
		}

		public FontDefinition getFontDefinition(SkinFont skinFont)
		{
			return mFonts[(int)skinFont];
		}

		/// <summary>
		/// A definition without a font (art that is missing) keeps the skin's own font.
		/// </summary>
		public void setSkinFont(SkinFont skinFont, FontDefinition fontDefinition)
		{
			if (fontDefinition.Font != null)
			{
				mFonts[(int)skinFont] = fontDefinition;
			}
		}

		public SfxDefinition2D getSound(SkinSound skinSound)
		{
			return mSounds[(int)skinSound];
		}

		public void setSkinSound(SkinSound skinSound, SfxDefinition2D sound)
		{
			mSounds[(int)skinSound] = sound;
		}
	}
}
