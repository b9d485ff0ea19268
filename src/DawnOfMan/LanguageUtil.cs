/*
 * Finds the language codes that are available and loads the strings for one of them. getLanguages
 * starts from the built-in codes, then adds codes named by *.lng.xml files in workshop item
 * folders and the local Strings folder, looking one subfolder level deep. loadLanguage gathers the
 * local Strings folder, scenario folders and their direct subfolders, and returns whatever
 * StringList.loadLanguage returns for them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MeldeMex;
using UnityEngine;

namespace DawnOfMan
{
    public static class LanguageUtil
    {
        public static readonly string[] DefaultLanguages = { "en", "es", "de", "fr" };

        /// <summary>
        /// Maps Unity's detected system language to one of the built-in codes; any unlisted
        /// language falls back to "en".
        /// </summary>
        public static string getDefaultLanguage()
        {
            switch (Application.systemLanguage)
            {
                case SystemLanguage.French: return "fr";
                case SystemLanguage.German: return "de";
                case SystemLanguage.Spanish: return "es";
                default: return "en";
            }
        }

        public static int loadLanguage(string code)
        {
            List < string> languages= new List<string>();

            List<string> folders = getFilesystemStringFolders();
            if (folders != null)
            {
                for (int i = 0; i < folders.Count; ++i)
                {
                    addFolderToLanguages(languages, folders[i]);
                }
            }
            return StringList.loadLanguage(code, languages.ToArray());
        }

        /// <summary>
        /// Adds the folder and its direct subdirectories, nothing deeper. Paths that do not exist
        /// are skipped, which covers unchecked scenario folders.
        /// </summary>
        static void addFolderToLanguages(List<string> list, string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                list.Add(folderPath);
                list.AddRange(Directory.GetDirectories(folderPath));
            }
        }

        public static List<string> getLanguages()
        {
            List<string> languages = new List<string>();
            languages.AddRange(DefaultLanguages);
            addWorkshopLanguages(languages);
            addFolderLanguages(languages, Util.getFilesFolder() + "/Strings");
            return languages;
        }

        static void addWorkshopLanguages(List<string> languages)
        {
            List<string> workshopPaths = GameApi.Instance.getWorkshopItems();
            if (workshopPaths != null)
            {
                for (int i = 0; i < workshopPaths.Count; ++i)
                {
                    addFolderLanguages(languages, workshopPaths[i]);
                }
            }
        }

        /// <summary>
        /// Scans the folder itself and each direct subdirectory for language files; a missing
        /// folder contributes nothing.
        /// </summary>
        static void addFolderLanguages(List<string> languages, string folderPath)
        {
            if (Directory.Exists(folderPath))
            {
                scanFolderLanguageFiles(languages, folderPath);
                string[] subDirectories= Directory.GetDirectories(folderPath);
                for (int i = 0; i < subDirectories.Length; ++i)
                {
                    scanFolderLanguageFiles(languages, subDirectories[i]);
                }
            }
        }
        
        static void scanFolderLanguageFiles(List<string> languages, string folderPath)
        {
            string[] files = Directory.GetFiles(folderPath, "*.lng.xml");
            for (int i = 0; i < files.Length; ++i)
            {
                string fileName = Path.GetFileName(files[i]);
                // The language code is the first two characters of the file name, so "ab.lng.xml"
                // yields "ab". The duplicate check keeps codes already listed, including built-in
                // ones, from appearing twice.
                string code = fileName.Substring(0, 2);
                if (languages.Contains(code) == false)
                {
                    languages.Add(code);
                }
            }
        }

        /// <summary>
        /// The Strings folder is added only if it exists, but scenario folders are added as
        /// returned. Their existence is checked later by addFolderToLanguages.
        /// </summary>
        public static List<string> getFilesystemStringFolders()
        {
            List<string> paths = new List<string>();
         
            string stringsPath = Util.getFilesFolder() + "/Strings";
            if (Directory.Exists(stringsPath))
            {
                paths.Add(stringsPath);
            }

            // Scenario string folders.
            List<string> scenarioStringFolders = Scenario.getFilesystemScenarioFolders();
            if (scenarioStringFolders != null)
            {
                paths.AddRange(scenarioStringFolders);
            }
            return paths;
        }
    }
}
