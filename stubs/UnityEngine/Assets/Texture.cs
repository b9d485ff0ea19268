// Stand-in for the Unity engine (UnityEngine): Texture, Texture2D, RenderTexture, Cubemap, ImageConversion and their enums; textures keep real pixel data, which the encoders write to bytes that LoadImage reads back.
using System;
using System.IO;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBAHalf = 17, RGBAFloat = 20 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

	public class Texture : Object
	{
		internal int mWidth, mHeight;

		public int width { get { return mWidth; } }
		public int height { get { return mHeight; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public class RenderTexture : Texture { }

	public sealed class Cubemap : Texture
	{
		public Cubemap(int width, TextureFormat textureFormat, bool mipChain) { mWidth = mHeight = width; }

		// nothing renders into it: every face is blank
		public Color[] GetPixels(CubemapFace face) { return new Color[mWidth * mHeight]; }
	}

	public sealed class Texture2D : Texture
	{
		static Texture2D sWhite, sBlack;
		// rows from the bottom, as GetPixels gives them
		Color[] mPixels;

		public TextureFormat format { get; private set; }

		// a placeholder for missing art: 4x4 white
		internal Texture2D() : this(4, 4) { SetPixels(filled(16, Color.white)); }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			this.format = format;
			Resize(width, height);
		}

		public static Texture2D whiteTexture { get { return sWhite ?? (sWhite = solid("UnityWhite", Color.white)); } }
		public static Texture2D blackTexture { get { return sBlack ?? (sBlack = solid("UnityBlack", Color.black)); } }

		static Texture2D solid(string name, Color color)
		{
			Texture2D t = new Texture2D(4, 4);
			t.name = name;
			t.SetPixels(filled(16, color));
			return t;
		}

		static Color[] filled(int count, Color color)
		{
			Color[] pixels = new Color[count];
			for (int i = 0; i < count; i++) pixels[i] = color;
			return pixels;
		}

		internal override Object cloneObject()
		{
			Texture2D clone = (Texture2D)base.cloneObject();
			clone.mPixels = (Color[])mPixels.Clone();
			return clone;
		}

		public bool Resize(int width, int height)
		{
			mWidth = width;
			mHeight = height;
			mPixels = new Color[width * height];
			return true;
		}

		public void Apply() { }
		public void Apply(bool updateMipmaps) { }

		int index(int x, int y)
		{
			if (wrapMode == TextureWrapMode.Clamp)
			{
				x = Mathf.Clamp(x, 0, mWidth - 1);
				y = Mathf.Clamp(y, 0, mHeight - 1);
			}
			else
			{
				x = ((x % mWidth) + mWidth) % mWidth;
				y = ((y % mHeight) + mHeight) % mHeight;
			}
			return x + y * mWidth;
		}

		public Color GetPixel(int x, int y) { return mPixels[index(x, y)]; }
		public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < mWidth && y < mHeight) mPixels[x + y * mWidth] = color; }

		// u, v in 0..1 across the texture, sampled between pixel centres
		public Color GetPixelBilinear(float u, float v)
		{
			float x = u * mWidth - 0.5f, y = v * mHeight - 0.5f;
			int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
			float fx = x - x0, fy = y - y0;
			Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
			Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
			return Color.Lerp(bottom, top, fy);
		}

		public Color[] GetPixels() { return (Color[])mPixels.Clone(); }
		public void SetPixels(Color[] colors) { Array.Copy(colors, mPixels, mPixels.Length); }

		public Color32[] GetPixels32() { return Array.ConvertAll(mPixels, c => (Color32)c); }
		public void SetPixels32(Color32[] colors) { for (int i = 0; i < mPixels.Length; i++) mPixels[i] = colors[i]; }

		// nothing is rendered here: the area read from the screen is blank
		public void ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
				for (int x = 0; x < (int)source.width; x++)
					SetPixel(destX + x, destY + y, Color.clear);
		}

		// the stand-in's image bytes: "TEX0", width, height, then RGBA bytes per pixel
		internal byte[] encode()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(new[] { (byte)'T', (byte)'E', (byte)'X', (byte)'0' });
			writer.Write(mWidth);
			writer.Write(mHeight);
			foreach (Color32 c in GetPixels32()) writer.Write(new[] { c.r, c.g, c.b, c.a });
			return stream.ToArray();
		}

		internal bool decode(byte[] data)
		{
			if (data == null || data.Length < 12 || data[0] != 'T' || data[1] != 'E' || data[2] != 'X' || data[3] != '0') return false;
			int w = BitConverter.ToInt32(data, 4), h = BitConverter.ToInt32(data, 8);
			if (w <= 0 || h <= 0 || data.Length < 12 + 4 * w * h) return false;
			Resize(w, h);
			for (int i = 0; i < w * h; i++) mPixels[i] = new Color32(data[12 + 4 * i], data[13 + 4 * i], data[14 + 4 * i], data[15 + 4 * i]);
			return true;
		}
	}

	public static class ImageConversion
	{
		public static byte[] EncodeToPNG(this Texture2D tex) { return tex.encode(); }
		public static byte[] EncodeToJPG(this Texture2D tex) { return tex.encode(); }
		public static byte[] EncodeToJPG(this Texture2D tex, int quality) { return tex.encode(); }

		// bytes that EncodeToPNG/JPG wrote; anything else (real image files) is not read and leaves the texture as it was
		public static bool LoadImage(this Texture2D tex, byte[] data) { return tex.decode(data); }
		public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) { return tex.decode(data); }
	}
}
