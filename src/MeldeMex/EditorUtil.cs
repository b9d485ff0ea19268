/*
 * Turns asset paths into spaced, capitalized display names by stripping folders, extension and
 * import suffixes, then splitting words.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;

namespace MeldeMex
{
	public static class EditorUtil
	{
		public static string getAssetPath(UnityEngine.Object obj)
		{
			throw new Exception("Can not call AssetDatabase.GetAssetPath in game");
		}

		public static string getCleanName(UnityEngine.Object obj)
		{
			return getCleanName(getAssetPath(obj));
		}

		public static string getCleanName(string name)
		{
			// Get rid of the directories
			name = Path.GetFileNameWithoutExtension(name);
			
			// Get rid of the stuff Unity adds when importing
			name = name.Replace("_Desktop", string.Empty);
			name = name.Replace("Prefab", string.Empty);
			name = name.Replace("albedo", string.Empty);
			
			StringBuilder res = new StringBuilder();
			
			bool first = true;
			foreach(char c in name)
			{
				if(first)
				{
					first = false;
					res.Append(Char.ToUpper(c));
				}
				else if(c == '_')
				{
					res.Append(" ");
					// Makes the next character take the first branch and be upper-cased.
					first = true;
				}
				else if(c == Char.ToUpper(c))
				{
					// Reached for any character equal to its upper case, digits included, so a
					// space goes before it: "woodenCrate_Prefab" becomes "woodenCrate_", then
					// "Wooden Crate ".
					res.Append(" ");
					res.Append(c);
					first = false;
				}
				else
				{
					res.Append(c);
					first = false;
				}
			}
			
			return res.ToString();
		}
	}
}
