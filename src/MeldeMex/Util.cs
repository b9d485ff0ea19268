/*
 * Static helpers used across the game: string case conversion, texture creation, tinting, resizing
 * and gamma conversion, screenshot and cubemap capture, scene hierarchy search and cleanup, GUI
 * drawing, gzip handling, enum parsing and text measurement. Screenshot and cubemap saving share
 * getFilesFolder and getScreenshotPath, which build timestamped paths under a per-product folder
 * in the user's documents and create folders before anything is written. captureScreenshot runs
 * ReadPixels, resizeTexture and convertToGamma in turn on one temporary texture. The two mosaic
 * renderers share one static GUIStyle, so each call overwrites the borders and background before
 * drawing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace MeldeMex
{
	public static class Util 
	{
		/// <summary>
		/// Puts an underscore before every uppercase letter except the first character, then
		/// lowercases everything, so "MyFileName" becomes "my_file_name". A character counts as
		/// uppercase when lowering it changes it.
		/// </summary>
		public static string camelCaseToLowerCase(this string camelCase) {
			StringBuilder builder = new StringBuilder();
			bool first = true;
			foreach (char c in camelCase) {
				if (!first && c != char.ToLower(c)) {
					builder.Append('_');
				}
				builder.Append(char.ToLower(c));
				first = false;
			}
			return builder.ToString();
		}
		
		/// <summary>
		/// Drops each underscore and uppercases the character after it, as well as the very first
		/// character; all other characters are kept as they are, so "build_date" becomes
		/// "BuildDate". Consecutive underscores collapse, and a trailing underscore is simply
		/// dropped.
		/// </summary>
		public static string lowerCaseToCamelCase(this string lowerCase) {
			StringBuilder builder = new StringBuilder();
			bool nextShouldBeUpper = true;
			for (int i = 0; i < lowerCase.Length; i++) {
				if (lowerCase[i] == '_') {
					nextShouldBeUpper = true;
					continue;
				}
				
				if (nextShouldBeUpper) {
					builder.Append(char.ToUpper(lowerCase[i]));
					nextShouldBeUpper = false;
				} else {
					builder.Append(lowerCase[i]);
				}
			}
			return builder.ToString();
		}
		
		public static Texture2D createFlatTexture(Color color)
		{
			Texture2D texture = new Texture2D(1, 1, TextureFormat.RGB24, false);
			texture.SetPixel (0, 0, color);
			texture.Apply (); // Required in Unity web player
			return texture;
		}
		
		/// <summary>
		/// Multiplies each pixel of originalTexture channel by channel with color and writes the
		/// result into tintedTexture, which must have the same pixel count. The source texture is
		/// left unchanged because GetPixels32 returns a separate array. Tinting with white keeps
		/// the pixels as they are.
		/// </summary>
		public static void tint(Texture2D originalTexture, Texture2D tintedTexture, Color color)
		{
			Color32[] originalTextureColors = originalTexture.GetPixels32 ();
			for (int i = 0; i < originalTextureColors.Length; i++) {
				originalTextureColors[i] = (Color)originalTextureColors[i] * color;
			}
			tintedTexture.SetPixels32 (originalTextureColors);
			tintedTexture.Apply (); // Required in Unity web player
		}
		
		

		/// <summary>
		/// Spaces become underscores, which lowerCaseToCamelCase then removes while capitalising
		/// the next letter, so "My Game" becomes "MyGame". This method does not create the folder.
		/// </summary>
		public static string getFilesFolder() {
			String product = Application.productName.Replace (" ", "_");
			product = lowerCaseToCamelCase (product);

			return Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments) + "/" + product;
		}

		/// <summary>
		/// size is the supersampling factor passed to CaptureScreenshot. Unity writes the file at
		/// the end of the frame, and the toast shows only the file name.
		/// </summary>
		public static void takeScreenshot(int size) {
			string path = getScreenshotPath ();
			ScreenCapture.CaptureScreenshot (path, size);
			Singleton<GuiManager>.Instance.showToast (
				StringList.get ("toast_screenshot_taken") + StringList.get ("colon") + Path.GetFileName (path), 3f, 0.1f);
		}

		/// <summary>
		/// Renders the main camera's surroundings into a cubemap while the camera faces the
		/// identity rotation, so the faces are axis-aligned, and then restores its rotation. The
		/// six faces are laid side by side in a strip size*6 wide and size high, with face i
		/// occupying columns size*i to size*i+size-1.
		/// </summary>
		public static void renderCubemap(int size) {
			Cubemap cubemap = new Cubemap (size, TextureFormat.RGB24, false);
			Texture2D texture = new Texture2D (size * 6, size, TextureFormat.RGB24, false);
			Color[] data = new Color[size * 6 * size];
			Camera camera = Camera.main;
			Quaternion rotation = camera.transform.rotation;
			Vector3 position = camera.transform.position;
			camera.transform.rotation = Quaternion.identity;
			camera.RenderToCubemap (cubemap);
			camera.transform.rotation = rotation;
			for (int i = 0; i < 6; i++) {
				Color[] cubemapData = cubemap.GetPixels ((CubemapFace)i);
				for(var j = 0; j < size; j++) {
					// Rows are copied in reverse order (source row size-j-1 goes into strip row
					// j), which flips each face vertically. With size 4, face 2, j 0: source
					// elements 12 to 15 land at strip index 8.
					Array.Copy(cubemapData, size * (size - j-1), data, size * i + size * 6 * j, size);
				}
			}
			texture.SetPixels (data);
			Directory.CreateDirectory (getFilesFolder ());
			byte[] bytes = texture.EncodeToPNG ();
			// Uses the Cubemaps subfolder and the cubemap prefix, so these files sit next to the
			// screenshots and not among them.
			string soundId = getScreenshotPath ("Cubemaps", "cubemap");
			File.WriteAllBytes (soundId, bytes);
			Singleton<GuiManager>.Instance.showToast (
				StringList.get ("toast_screenshot_taken") + StringList.get ("colon") + Path.GetFileName (soundId), 3f, 0f);
		}

		/// <summary>
		/// Builds &lt;files folder&gt;/&lt;foldder&gt;/&lt;prefix&gt;_h_mm_ss_ff.png from the local
		/// time (12-hour clock hour, minutes, seconds, hundredths). It creates the folder so the
		/// caller can write to the path right away.
		/// </summary>
		private static string getScreenshotPath(string foldder = "Screenshots", string prefix = "screenshot") {
			string filesFolder = getFilesFolder ();
			string scrFolder = filesFolder + "/" + foldder;
			string screenshotPath = scrFolder + "/" + prefix + DateTime.Now.ToString ("_h_mm_ss_ff") + ".png";
			Directory.CreateDirectory (scrFolder);
			return screenshotPath;
		}
		
		/// <summary>
		/// Returns everything before the last '/', so "a/b/c.png" gives "a/b". If there is no '/',
		/// LastIndexOf returns -1 and Substring throws.
		/// </summary>
		public static string getFolderPath(string filePath) {
			return filePath.Substring(0, filePath.LastIndexOf('/'));
		}

		// Transform
		public static void setLayerRecursive(this GameObject gameObject, int layer) {
			// Sets the layer on the object itself first, then depth-first on every descendant.
			gameObject.layer = layer;
			for (int i = 0; i < gameObject.transform.childCount; i++) {
				setLayerRecursive(gameObject.transform.GetChild(i).gameObject, layer);
			}
		}
		
		public static void setColorRecursive(this GameObject gameObject, Color color) {
			// GetComponentsInChildren includes the object itself and only active descendants.
			// Reading renderer.material creates a per-renderer material instance, so shared
			// materials stay unchanged.
			Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
			foreach (Renderer renderer in renderers) {
				renderer.material.color = color;
			}
		}

		/// <summary>
		/// Destroys every T on the object and its descendants, inactive ones included. If the
		/// owning object has no children and had at most two components before destruction (its
		/// Transform and the T), the object is destroyed too. Unity defers Destroy to the end of
		/// the frame, so earlier iterations do not change the counts.
		/// </summary>
		public static void deleteAllComponents<T>(GameObject gameObject) where T : Component {
			Component[] components = gameObject.GetComponentsInChildren<T>(true);
			for (int i = 0; i < components.Length; i++) {
				GameObject kmcGameObject = components [i].gameObject;
				Component[] allComponents = kmcGameObject.GetComponents<Component>();
				UnityEngine.Object.Destroy (components [i]);
				if (kmcGameObject.transform.childCount == 0 && allComponents.Length <= 2) {
					UnityEngine.Object.Destroy(kmcGameObject);
				}
			}
		}	
		
		/// <summary>
		/// Works on a copy made by Instantiate, so the source keeps its size; the caller owns the
		/// returned texture.
		/// </summary>
		public static Texture2D createResizedTexture(Texture2D texture, int width, int height) {
			Texture2D newTexture = UnityEngine.Object.Instantiate(texture) as Texture2D;
			newTexture.name = "Rescaled " + texture.name;
			resizeTexture(newTexture, width, height);
			return newTexture;
		}
		
		/// <summary>
		/// Samples the old pixels bilinearly at normalised coordinates x/(width-1) and
		/// y/(height-1), so the first and last samples fall exactly on the edges. For width 3, the
		/// samples are taken at u 0, 0.5 and 1.
		/// </summary>
		public static void resizeTexture(Texture2D texture, int width, int height) {
			Color[] rescaledPixels = new Color[width * height];
			float horizontalSampleStep = 1f/(width-1);
			float verticalSampleStep = 1f/(height-1);
			for (int x = 0; x < width; x++) {
				for (int y = 0; y < height; y++) {
					rescaledPixels[x + y * width] = texture.GetPixelBilinear(x*horizontalSampleStep, y*verticalSampleStep);
				}
			}
			
			// All samples must be read before this call, because Resize discards the old pixel
			// data.
			texture.Resize(width, height);
			texture.SetPixels(rescaledPixels);
			texture.Apply();
		}
		
		/// <summary>
		/// Replaces each pixel with its linear-to-gamma converted Color.gamma and uploads the
		/// result.
		/// </summary>
		public static void convertToGamma(Texture2D texture) {
			Color[] pixels = texture.GetPixels ();
			int len = pixels.Length;
			for (int i = 0; i < len; i++) {
				pixels [i] = pixels [i].gamma;
			}
			texture.SetPixels (pixels);
			texture.Apply ();
		}
		
		static GUIStyle mMosaicStyle = new GUIStyle();
		/// <summary>
		/// Draws the texture as a nine-slice: the corners, sized as a fraction of the texture's
		/// width and height, stay unscaled while the edges and centre stretch to fill rect. For a
		/// 64x32 texture with ratio 0.25, the borders are 16 pixels left and right and 8 top and
		/// bottom.
		/// </summary>
		public static void renderMosaicTexture(Rect rect, Texture2D texture, float cornerRatio) {
			int cornerInPixels = Mathf.RoundToInt(texture.width * cornerRatio);
			int cornerVInPixels = Mathf.RoundToInt(texture.height * cornerRatio);
			mMosaicStyle.border.left = cornerInPixels;
			mMosaicStyle.border.right = cornerInPixels;
			mMosaicStyle.border.top = cornerVInPixels;
			mMosaicStyle.border.bottom = cornerVInPixels;
			mMosaicStyle.normal.background = texture;
			mMosaicStyle.Draw (rect, false, false, true, false);
		}
		
		/// <summary>
		/// Fixes only the left and right borders; the middle stretches horizontally and the whole
		/// height scales with rect.
		/// </summary>
		public static void renderHorizontalMosaicTexture(Rect rect, Texture2D texture, float edgeRatio) {
			int cornerInPixels = Mathf.RoundToInt(texture.width * edgeRatio);
			mMosaicStyle.border.left = cornerInPixels;
			mMosaicStyle.border.right = cornerInPixels;
			mMosaicStyle.border.top = 0;
			mMosaicStyle.border.bottom = 0;
			mMosaicStyle.normal.background = texture;
			mMosaicStyle.Draw (rect, false, false, true, false);
		}

		/// <summary>
		/// ORs together the integer values of the named members of enum T. null gives 0, and a name
		/// that is not in T makes Enum.Parse throw. With members A=1 and B=4, ["A","B"] yields 5.
		/// </summary>
		public static int stringArrayToFlags<T>(string[] values) {
			int flags = 0;
			if (values != null) {
				foreach (string val in values) {
					var enumVal = (Enum)Enum.Parse (typeof(T), val);
					flags |= Convert.ToInt32 (enumVal);
				}
			}
			return flags;
		}
		
		/// <summary>
		/// Puts the description in parentheses with Unity rich-text colour markup for GUI labels.
		/// </summary>
		public static string createShortcutText(Binding binding) {
			return "(<color=#FFDDAFFF>" + binding.getDescription() + "</color>)";
		}
		
		public static string createShortcutText(KeyCode keyCode) {
			return "(<color=#FFDDAFFF>" + Binding.keyCodeToString(keyCode) + "</color>)";
		}
		
		
		/// <summary>
		/// Smooths normals across vertices that share a position. The first pass sums the normals
		/// for each equal Vector3 key; the second writes the normalised sum back to every vertex at
		/// that position. Two coincident vertices with normals (0,1,0) and (1,0,0) both end up near
		/// (0.707,0.707,0). Only mesh is null-checked, while all data is read from and written to
		/// newMesh.
		/// </summary>
		public static void createExtrusionNormals (Mesh mesh, Mesh newMesh)
		{		
			if (mesh != null)
			{
				newMesh.name = newMesh.name + " (Smooth)";
				
				Vector3[] vertices = newMesh.vertices;
				Vector3[] normals = newMesh.normals;
				
				Dictionary<Vector3, Vector3> temp = new Dictionary<Vector3, Vector3>(vertices.Length);
				int length = vertices.Length;
				for (int i = 0; i < length; i++)
				{
					Vector3 vertex = vertices[i];
	
	
					Vector3 smoothNormal;
					if (temp.TryGetValue(vertex, out smoothNormal))
					{
						temp[vertex] = temp[vertex] + normals[i];
					}
					else
					{
						temp[vertex] = normals[i];
					}
				}
				// When opposing normals cancel to a near-zero sum, the vertex keeps its original
				// normal.
				for (int i = 0; i < length; i++)
				{
					// We need a sqgnificant amount of magnitude as error accumulates on large models.
					if (temp[vertices[i]].sqrMagnitude > 0.001f)
					{
						normals[i] = temp[vertices[i]].normalized;
					}
				}

				newMesh.normals = normals;
			}
		}
		
		public static void printMemoryUsage() {
			// GetTotalMemory(true) forces a collection first. Integer division by 1048576
			// truncates, so 5.9 MB is logged as 5MB.
			Debug.Log ("Memory usage: " + System.GC.GetTotalMemory(true)/1048576 + "MB");
		}
		
		static string mBuildDate = null;
		/// <summary>
		/// Loads the build_date text asset on the first call and caches it. A missing asset caches
		/// "Unknown", so later calls do not try again.
		/// </summary>
		public static string getBuildDateString() {
			if (mBuildDate == null) {
				TextAsset timestampFile = Resources.Load<TextAsset>("build_date");
				if (timestampFile != null) {
					mBuildDate = timestampFile.text;
				} else {
					mBuildDate = "Unknown";
				}
			}
			return mBuildDate;
		}
		
		/// <summary>
		/// Reads the active render target into a screen-sized texture and scales it to the given
		/// height while keeping the aspect ratio. For height 480 on 1920x1080, the width is
		/// 480*1920/1080 = 853 in integer arithmetic. With hdr set, pixels are converted to gamma
		/// before JPEG encoding at quality 90. Only the bytes are returned; the texture is
		/// destroyed.
		/// </summary>
		public static byte[] captureScreenshot(int height, bool hdr) {
			Texture2D screenShot = new Texture2D (Screen.width, Screen.height, TextureFormat.RGB24, false);
			screenShot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
			// Clamp stops bilinear sampling at the borders from blending in pixels from the
			// opposite edge.
			screenShot.wrapMode = TextureWrapMode.Clamp;
			resizeTexture (screenShot, height * Screen.width / Screen.height, height);
			screenShot.Apply ();
			if (hdr) {
				convertToGamma(screenShot);
			}
			
			byte[] bytes = screenShot.EncodeToJPG(90);
			UnityEngine.Object.Destroy (screenShot);
			return bytes;
		}

		/// <summary>
		/// Estimates text size by adding up glyph advances. Anything between '&lt;' and '&gt;' is
		/// skipped as rich-text tags, and '\n' starts a new line. When a line exceeds maxWidth, a
		/// wrap is counted and scanning restarts after the last space seen, so the word is measured
		/// again on the new line. Height is the font's line height scaled to fontSize and rounded
		/// up, times the line count, plus one: fontSize 20, font size 16 and lineHeight 18 give
		/// ceil(22.5)=23, so three lines give 70.
		/// </summary>
		public static Vector2 getTextSize(string text, Font font, int fontSize, FontStyle fontStyle, float maxWidth = float.MaxValue) {
			if (maxWidth <= 0.0f) {
				throw new Exception("Max width hast to be greater than 0");
			}

			// Internal state
			float lineWidth = 0;
			float maxLineWidth = 0f;
			int line = 1;
			CharacterInfo ci = new CharacterInfo();

			// The text to draw
			char[] charString = text.ToCharArray();
			int len = charString.Length;

			bool tagState = false; // tag state
			int lastWord = 0;
			int lastWordLine = 0;

			// Ensures the glyphs are in the font texture, so GetCharacterInfo can find them.
			font.RequestCharactersInTexture(text, fontSize, fontStyle);
			for (int i = 0; i < len; i++) {

				if (charString[i] == ' ') {
					lastWord = i; // at the word delimiter, this is the start of the previous word
				}

				if (charString[i] == '\n') {
					if (lineWidth > maxLineWidth) {
						maxLineWidth = lineWidth;
					}
					lineWidth = 0;
					line++;
				} else if (charString[i]=='<') {
					tagState = true;//don't draw tags
				} else if (charString[i] == '>') {
					tagState = false;
				} else if (tagState == false) {

					font.GetCharacterInfo(charString[i], out ci, fontSize, fontStyle);
					lineWidth += ci.advance;

					// Simulate wrapping
					if (lineWidth > maxWidth) {
						if (lineWidth > maxLineWidth) {
							maxLineWidth = lineWidth;
						}
						lineWidth = 0;
						// Skips backtracking when it would return to the space that already caused
						// a wrap. Without this, a word wider than maxWidth would loop forever.
						if (lastWordLine != lastWord) {
							i = lastWord;
							lastWordLine = lastWord;
						}
						line++;
					}
				}
			}
			if (lineWidth > maxLineWidth) {
				maxLineWidth = lineWidth;
			}
			
			return new Vector2(maxLineWidth, Mathf.Ceil(((float)fontSize * font.lineHeight / font.fontSize)) * line + 1);
		}
		
		/// <summary>
		/// Scales an icon made for a 1080-pixel-high screen to the current height; at 720, a 96x96
		/// icon becomes 64x64. null, or a height of exactly 1080, returns the input; otherwise each
		/// call creates a new texture.
		/// </summary>
		public static Texture2D rescaleIcon(Texture2D texture) {
			if (texture != null && Screen.height != 1080.0f) {
				float scale = ((float)Screen.height) / (1080.0f);
				return createResizedTexture(texture, Mathf.RoundToInt(texture.width * scale), Mathf.RoundToInt(texture.height * scale));
			}
			return texture;
		}
		
		public static void destroyChildren(GameObject gameObject) {
			// Destroy is deferred, so childCount and the GetChild indices stay valid throughout
			// the loop.
			int childCount = gameObject.transform.childCount;
			for (int i = 0; i < childCount; i++) {
				UnityEngine.Object.Destroy(gameObject.transform.GetChild(i).gameObject);
			}
		}
		// Finder methods
		public static GameObject[] getObjectsWithTextTag(this GameObject gameObject, string objectId) {
			// Collects depth-first the object itself and every descendant whose name contains
			// objectId as a substring.
			List<GameObject> objs = new List<GameObject>();
			addObjectsWithTextTag(gameObject, objectId, objs);
			return objs.ToArray();
		}

		public static void addObjectsWithTextTag(GameObject gameObject, string objectId, List<GameObject> objs) {
			if (gameObject.name.Contains(objectId)) {
				objs.Add(gameObject);
			}

			int childCount = gameObject.transform.childCount;
			for (int i = 0; i < childCount; i++) {
				addObjectsWithTextTag (gameObject.transform.GetChild (i).gameObject, objectId, objs);
			}
		}
		
		public static GameObject getObjectWithTextTag(this GameObject gameObject, string objectId) {
			// Unlike getObjectsWithTextTag, this checks only descendants and not the object
			// itself. Each child is tested before its subtree, and the first match in that order
			// is returned, or null if there is none.
			int childCount = gameObject.transform.childCount;
			string objectIdToFind = objectId;
			for (int i = 0; i < childCount; i++) {
				GameObject childGameObject = gameObject.transform.GetChild(i).gameObject;
				if (childGameObject.name.Contains(objectIdToFind)) {
					return childGameObject;
				}
				if (childGameObject.transform.childCount > 0) {
					GameObject childResult = getObjectWithTextTag(childGameObject, objectId);
					if (childResult != null) {
						return childResult;
					}
				}
			}
			return null;
		}
			
		/// <summary>
		/// Splits id into bytes in the machine's byte order. On little-endian systems the lowest
		/// byte becomes red, so 0x04030201 gives r=1, g=2, b=3, a=4, and colorToInt turns that back
		/// into the same id.
		/// </summary>
		public static Color32 intToColor(int id) {
			byte [] bytes = BitConverter.GetBytes(id);
			return new Color32 (bytes[0], bytes[1], bytes[2], bytes[3]);
		}
			
		public static int colorToInt(this Color32 color) {
			// An alpha above 127 sets the sign bit, so the result can be negative, matching the
			// int that intToColor receives.
			return color.r + (color.g << 8) + (color.b << 16) + (color.a << 24);
		}
		
		public static GameObject findGameObject(GameObject parent, string name) {
			// Transform.Find matches a direct child's name or a '/'-separated path; it does not
			// search deeper descendants by name alone.
			Transform result = parent.transform.Find (name);
			if (result != null) {
				return result.gameObject;
			}
			return null;
		}
		
		public static Transform findBone(this SkinnedMeshRenderer renderer, string name) {
			// Searches the bone list for an exact name match and returns the first match or null.
			Transform[] bones = renderer.bones;
			foreach (Transform bone in bones) {
				if (bone.name == name) {
					return bone;
				}
			}
			return null;
		}
		
		/// <summary>
		/// Matches member names only, case-sensitively; on a miss it returns false and leaves
		/// enumValue unchanged.
		/// </summary>
		public static bool parseEnum<T>(string str, ref T enumValue) {
			Type type = typeof(T);
			if (System.Enum.IsDefined(type, str)) {
				enumValue = (T)Enum.Parse(type, str);
				return true;
			} else {
				return false;
			}
		}
		
		public static byte[] compressData(byte[] data) {
			MemoryStream inputStream = new MemoryStream();
			// leaveOpen is true, and the gzip stream is closed before ToArray because closing
			// writes the last compressed data into the memory stream.
			GZipStream gzipCompressStream = new GZipStream(inputStream, CompressionMode.Compress, true); 
			gzipCompressStream.Write(data, 0, data.Length);
			gzipCompressStream.Close();
			byte[] outputBytes = inputStream.ToArray();
			inputStream.Close();
			return outputBytes;
		}

		private static byte[] GZipHeaderBytes = new byte[] { 0x1f, 0x8b, 0x8, 0x0, 0x0, 0x0, 0x0, 0x0 };
		/// <summary>
		/// Returns true only if data begins with exactly the bytes in GZipHeaderBytes; shorter
		/// input gives false.
		/// </summary>
		public static bool isGZipStream(byte[] data) {
			if (data.Length < GZipHeaderBytes.Length) {
				return false;
			}
			for (int i = 0; i < GZipHeaderBytes.Length; i++) {
				if (data [i] != GZipHeaderBytes [i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Input without that header comes back as the same array, so callers can pass plain or
		/// compressed data. Otherwise it reads in 100 KB chunks until Read returns 0 and returns
		/// all the bytes joined together.
		/// </summary>
		public static byte[] decompressData(byte[] data) {
			if (isGZipStream(data)) {
				MemoryStream inputStream = new MemoryStream(data);
				MemoryStream outputStream = new MemoryStream(100 * 1024);
				GZipStream gzipDecompressStream = new GZipStream(inputStream, CompressionMode.Decompress, true);
				byte[] tempBuf = new byte[100 * 1024];
				while(true) {
					int read = gzipDecompressStream.Read(tempBuf, 0, tempBuf.Length);
					if (read > 0) {
						outputStream.Write(tempBuf, 0, read);
					}
					if (read <= 0) {
						break;
					}
				}
				byte[] outputBytes = outputStream.ToArray();
				gzipDecompressStream.Close();
				inputStream.Close();
				outputStream.Close();
				return outputBytes;
			} else {
				return data;
			}
		}
		
		/// <summary>
		/// Tries ResourceUtil.tryLoad first and falls back to a file at path plus ".png" on disk.
		/// It returns null if neither source exists.
		/// </summary>
		public static Texture2D loadImagePath(string path) {
			Texture2D result = ResourceUtil.tryLoad<Texture2D> (path);
			if (result == null) {
				string imageFullPath = path + ".png";
				if (File.Exists (imageFullPath)) {
					byte[] bytes = File.ReadAllBytes (imageFullPath);
					// The 2x2 size is replaced by LoadImage with the image's own size; the last
					// argument marks the texture as linear.
					result = new Texture2D (2, 2, TextureFormat.RGB24, false, true);
					result.LoadImage (bytes);
					result.Apply();
				}
			}
			return result;
		}
		
		
		/// <summary>
		/// Sizes the label to its text with CalcSize and draws it on a black background. It creates
		/// a new GUIStyle on each call and, like any GUI call, belongs inside OnGUI.
		/// </summary>
		public static void drawTextInBox(float x, float y, string text) {
			GUIStyle newStyle = new GUIStyle(GUI.skin.label);
			newStyle.normal.background = Constants.getBlackTexture ();
			GUIContent labelContent = new GUIContent(text);
			GUI.Label (new Rect (new Vector2(x, y), newStyle.CalcSize(labelContent)), labelContent, newStyle);
		}

		/* Copy a folder and all subfolders and files
		 * http://wiki.unity3d.com/index.php?title=CSharpFolderCopyCheatSheet
		 * */
		public static void copyFolder(string sourceFolder, string destFolder){
			// Copies files first, then recurses into each subfolder. File.Copy without overwrite
			// throws if a destination file already exists.
			if (!Directory.Exists(destFolder))
				Directory.CreateDirectory(destFolder);
			string[] files = Directory.GetFiles(sourceFolder);
			foreach(string file in files)
			{
				string name = Path.GetFileName(file);

				string dest = Path.Combine(destFolder, name);
				File.Copy (file, dest);

			}
				
			string[] folders = Directory.GetDirectories(sourceFolder);
			foreach(string folder in folders)
			{
				string name = Path.GetFileName(folder);
				string dest = Path.Combine(destFolder, name);
				copyFolder (folder, dest);
			}
		}

		public static float getAspectRatio() {
			// Width divided by height as a float; 1920x1080 gives about 1.778.
			return ((float)Screen.width) / Screen.height;
		}

		public static void quitApplication() {
			// Application.Quit does nothing when running in the editor.
			Application.Quit ();
		}
	}
}
