using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace MeldeMex
{
	// A static string table.
	public static class StringList
	{
		/// <summary>
		/// Null until loadLanguage runs, so every lookup below throws if called before a language
		/// is loaded.
		/// </summary>
		private static Dictionary<string, string> mStrings;

		public static bool exists(string key)
		{
			return mStrings.ContainsKey(key);
		}

		// Gets string with given key, and returns [<key>] if no string is found.
		public static string get(this string key)
		{
			if(mStrings.TryGetValue(key, out string str))
				return str;

			// A missing key shows up on screen as the bracketed key, e.g. "[menu_title]", instead
			// of failing.
			return "[" + key + "]";
		}

		// Gets the string with the given key, replacing "(1)" in the 
		// string with the given parameter.
		public static string get(this string key, string parameter)
		{
			string param = parameter;

			if(mStrings.TryGetValue(key, out string str))
				return str.Replace("(1)", param);

			return "[" + key + "]";
		}

		// Gets the string with the given key, replacing "(1)" in the 
		// string with the given parameter, and wrapping the parameter
		// in a color split.
		public static string get(string key, string parameter, Color highlightedColor)
		{
			if(mStrings.TryGetValue(key, out string str))
			{
				string color = "#" + ColorUtility.ToHtmlStringRGBA(highlightedColor);
				// The color is written as RGBA hex, so red gives "<color=#FF0000FF>".
				return str.Replace("(1)", "<color=" + color + ">" + parameter + "</color>");
			}

			return "[" + key + "]";
		}

		// Gets the string with the given key, replacing "(1)" and "(2)"
		// in the string with the first and second parameter respectively.
		public static string get(string key, string parameter, string parameter2)
		{
			if(mStrings.TryGetValue(key, out string str))
				return str.Replace("(1)", parameter).Replace("(2)", parameter2);

			return "[" + key + "]";
		}

		// Gets the string with the given key, replacing "(1)" and "(2)"
		// in the string with the first and second parameter respectively,
		// and wrapping the parameters in a color split.
		public static string get(string key, string parameter, string parameter2, Color highlightedColor)
		{
			if(mStrings.TryGetValue(key, out string str))
			{
				string color = "#" + ColorUtility.ToHtmlStringRGBA(highlightedColor);
				return str.Replace("(1)", "<color=" + color + ">" + parameter + "</color>").Replace("(2)", "<color=" + color + ">" + parameter2 + "</color>");
			}

			return "[" + key + "]";
		}

		// Loads the given language (example-code: "en") and returns
		// the number of strings that was missing and had to be replaced
		// with the english ones.
		public static int loadLanguage(string code, string[] extraFolders)
		{
			int missing = 0;

			// The chosen language is loaded first, so its strings win over any English fallback
			// added below.
			mStrings = loadLanguageFiles(code, extraFolders);

			// For English itself there is nothing to fall back to, so the missing count stays 0.
			if(code != "en")
			{
				// Get the english strings
				Dictionary<string, string> engStrings = loadLanguageResourceFiles("en");

				// Add missing strings
				foreach(KeyValuePair<string, string> eng in engStrings)
				{
					if(!mStrings.ContainsKey(eng.Key))
					{
						missing++;
						mStrings.Add(eng.Key, eng.Value);

						// Only the first 24 missing keys are logged, which keeps the log short,
						// but all of them are still counted.
						if(missing < 25)
							Debug.Log("Missing string: " + eng.Key);
					}
				}

				// Load extra strings from all extra folders
				Dictionary<string, string> extraStrings = loadLanguageExtraFiles("en", extraFolders);

				// Add missing extra strings
				foreach(KeyValuePair<string, string> extra in extraStrings)
				{
					if(!mStrings.ContainsKey(extra.Key))
						mStrings.Add(extra.Key, extra.Value);
				}
			}

			return missing;
		}

		// Loads all the files concerning the given language code.
		public static Dictionary<string, string> loadLanguageFiles(string languageCode, string[] extraFolders)
		{
			// Load language from resources
			Dictionary<string, string> strings = loadLanguageResourceFiles(languageCode);

			// Load language from extra folders
			if(extraFolders != null)
			{
				Dictionary<string, string> extraStrings = loadLanguageExtraFiles(languageCode, extraFolders);

				foreach(KeyValuePair<string, string> extra in extraStrings)
				{
					// Within one language, an extra-folder key may not override a resource key,
					// and a clash stops loading.
					if(strings.ContainsKey(extra.Key))
						throw new Exception("Trying to use string key that already exists: " + extra.Key);

					strings.Add(extra.Key, extra.Value);
				}
			}

			return strings;
		}

		// Loads the language files inside the game resources
		public static Dictionary<string, string> loadLanguageResourceFiles(string languageCode)
		{
			string folder = "Strings/" + languageCode;
			Dictionary<string, string> strings = new Dictionary<string, string>();

			// Every TextAsset under Resources/Strings/<code> is read, e.g. Resources/Strings/en
			// for "en".
			UnityEngine.Object[] files = Resources.LoadAll(folder, typeof(TextAsset));

			foreach(UnityEngine.Object textFile in files)
			{
				TextAsset text = textFile as TextAsset;
				if(text != null)
				{
					try
					{
						loadFile(strings, text.text, text.name);
					}
					catch(XmlException e)
					{
						// XML errors are rethrown with the file name, so a broken file can be
						// found from the message.
						throw new Exception("Could not load file: " + textFile.name + "\n" + e.Message);
					}
				}
			}

			return strings;
		}

		// Loads the language files inside extra folders
		public static Dictionary<string, string> loadLanguageExtraFiles(string languageCode, string[] extraFolders)
		{
			Dictionary<string, string> strings = new Dictionary<string, string>();

			if(extraFolders != null)
			{
				foreach(string extraFolder in extraFolders)
				{
					// Extra files must be named like "en_items.lng.xml" for "en".
					string[] files = Directory.GetFiles(extraFolder, languageCode + "_*.lng.xml");
					foreach(string file in files)
					{
						string contents = File.ReadAllText(file);
						loadFile(strings, contents, Path.GetFileName(file));
					}
				}
			}

			return strings;
		}

		// Loads a strings file with the given contents.
		private static void loadFile(Dictionary<string, string> strings, string contents, string name)
		{
			XmlDocument doc = new XmlDocument();
			// Without a resolver, external entities and DTDs in the file are not fetched.
			doc.XmlResolver = null;

			doc.LoadXml(contents);
			XmlNode root = doc["strings"];

			// Read strings
			foreach(XmlNode node in root.ChildNodes)
			{
				if(node.Name == "string")
				{
					// The key is the first attribute of the element, whatever its name.
					string key = node.Attributes[0].Value;
					string value = node.InnerText;

					// Within one load, the first definition of a key wins and later duplicates are
					// only warned about.
					if(!strings.ContainsKey(key))
					{
						// We trim all strings that are multiline
						if(value.Contains("\n"))
							value = value.Trim();

						// "(n)" in the text becomes a line break, and this happens after trimming,
						// so a trailing "(n)" is kept.
						value = value.Replace("(n)", "\n");

						strings.Add(key, value);
					}
					else
					{
						Debug.LogWarning("Duplicate string: " + key);
					}
				}
			}

			// The count is the running total for this dictionary, not the number of strings in
			// this file.
			Debug.Log("Loaded " + name + ", " + strings.Count + " strings");
		}

		// Returns the number of strings with the given prefix
		public static int getStringCount(string prefix)
		{
			int cnt = 0;

			// Counts consecutive keys from prefix_0 and stops at the first gap, so "tip_0",
			// "tip_1", "tip_3" gives 2.
			while(mStrings.ContainsKey(prefix + "_" + cnt))
				cnt++;
			
			return cnt;
		}
	}
}
