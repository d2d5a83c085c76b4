using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

#pragma warning disable 1591 // Turn off "Missing XML Comment"

namespace LorvoRa.Language
{
    /// <summary>
    /// Handles translation of strings inside the SSMCE code. Uses .lang files containing pairs of 
    /// English and foreign strings to translate passed in English strings to the native laguage
    /// </summary>
    public class SSMBaseLanguage
    {

		#region Constructors

		/// <summary>
		/// A null assembly means the executing assembly's embedded resources are searched.
		/// isTranslatorBuild picks files in the registered directory instead of embedded resources.
		/// </summary>
		public SSMBaseLanguage(bool isTranslatorBuild, Assembly assembly)
        {
            _strings = new Hashtable();
            _translationBuild = isTranslatorBuild;
            if (assembly != null)
            {
                _assembly = assembly;
            }
            else
            {
                _assembly = Assembly.GetExecutingAssembly();
            }

            // Must run first: GetRegisteredLanguage checks names against the lists filled here,
            // which are null until then.
            FetchLanguages();
            // Fetch All strings for that language
            FetchStrings(GetRegisteredLanguage());
        }
		#endregion

		#region Properties

		/// <summary>
		/// A change takes effect only at the next LoadLanguage, which rescans languages from the
		/// newly chosen source.
		/// </summary>
		public bool TranslationBuild
        {
            get { return _translationBuild; }
            set { _translationBuild = value; }
        }
        /// <summary>
        /// Returns the internal list itself, sorted by foreign name; FetchLanguages clears and
        /// refills it in place.
        /// </summary>
        public ArrayList LanguageNames
        {
            get { return _languageNames; }
            set { _languageNames = value; }
        }
		#endregion

		#region Publics

		public void LoadLanguage(string language)
        {
            FetchLanguages();
            FetchStrings(language);
        }

        #region Fetch Languages
        /// <summary>
        /// Creates, fills and returns an array of strings that are the names of the available languages.
        /// Reads the English and foreign name lines at the head of all .lang files, either embedded in the
        /// assembly or in the registered path, and keeps the file name of each translation file
        /// </summary>
        private ArrayList FetchLanguages()
        {
            string[] resources = null;
            StreamReader reader = null;

            // Lists are cleared rather than replaced, so references handed out through
            // LanguageNames stay current.
            if (_languageFiles != null)
            {
                _languageFiles.Clear();
            }
            if (_languageNames != null)
            {
                _languageNames.Clear();
            }
            if (_englishNames != null)
            {
                _englishNames.Clear();
            }

            // Translator builds read loose files from the registered directory, and a missing
            // directory leaves no languages. Other builds read resources embedded in the assembly.
            if (_translationBuild)
            {
                BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
                string path = reg.GetString(REG_HKCU, REG_PATH, "LanguageFilesPath");
                if (Directory.Exists(path))
                {
                    resources = Directory.GetFiles(path);
                }
            }
            else
            {
                resources = _assembly.GetManifestResourceNames();
            }
            if (resources != null)
            {
                for (int i = 0; i < resources.Length; i++)
                {
                    // A resource yields its full manifest name and a file its full path; that
                    // string is what gets stored as the language file.
                    if (resources[i].EndsWith(".lang"))
                    {
                        if (!_translationBuild) // Not Translator
                        {
                            Stream stream = _assembly.GetManifestResourceStream(resources[i]);
                            if (stream != null)
                            {
                                reader = new StreamReader(stream, System.Text.Encoding.Unicode);
                            }
                        }
                        else
                        {
                            reader = new StreamReader(resources[i], System.Text.Encoding.Unicode);
                        }

                        if (reader != null)
                        {

                            // Only the first two lines are examined, because the reader is closed
                            // and the loop left after one pass. Line one must read like ENGLISH
                            // NAME = Spanish; and line two like FOREIGN NAME = Español;.
                            while (!reader.EndOfStream)
                            {
                                // Read the English name
                                string englishLanguage = reader.ReadLine();
                                if (englishLanguage.Contains("ENGLISH NAME") && englishLanguage.EndsWith(";") && englishLanguage.Contains("="))
                                {
                                    // "ENGLISH NAME = Spanish;" becomes "Spanish": the label, '='
                                    // and ';' turn into spaces and Trim drops them. Any '=' or ';'
                                    // inside the name also becomes a space.
                                    string current = englishLanguage.Replace("ENGLISH NAME", " ");
                                    current = current.Replace('=', ' ');
                                    current = current.Replace(';', ' ');
                                    current = current.Trim();
                                    if (_englishNames == null)
                                    {
                                        _englishNames = new ArrayList();
                                    }
                                    _englishNames.Add(current);

                                    // Read the Foreign name
                                    englishLanguage = reader.ReadLine();
                                    if (englishLanguage.Contains("FOREIGN NAME") && englishLanguage.EndsWith(";") && englishLanguage.Contains("="))
                                    {
                                        current = englishLanguage.Replace("FOREIGN NAME", " ");
                                        current = current.Replace('=', ' ');
                                        current = current.Replace(';', ' ');
                                        current = current.Trim();
                                        if (_languageNames == null)
                                        {
                                            _languageNames = new ArrayList();
                                        }
                                        _languageNames.Add(current);
                                        if (_languageFiles == null)
                                        {
                                            _languageFiles = new ArrayList();
                                        }
                                        // The file is stored at the same index as its foreign
                                        // name; FetchStrings finds the file by that index.
                                        _languageFiles.Add(resources[i]);
                                    }
                                }
                                reader.Close();
                                break;
                            }
                        }
                    }
                }
            }
            // Empty lists rather than null, so the lookups and IsValidLanguage still work when no
            // .lang file is found.
            if (_languageNames == null)
            {
                _languageNames = new ArrayList();
            }
            if (_languageFiles == null)
            {
                _languageFiles = new ArrayList();
            }
            if (_englishNames == null)
            {
                _englishNames = new ArrayList();
            }
            // Prefix the filenames and English names with the language names so they sort together
            for (int i = 0; i < _languageNames.Count; i++)
            {
                string current = (string)_languageNames[i] + (string)_languageFiles[i];
                _languageFiles[i] = current;
                current = (string)_languageNames[i] + (string)_englishNames[i];
                _englishNames[i] = current;
            }

            // Sort all arrays
            _languageFiles.Sort();
            _languageNames.Sort();
            _englishNames.Sort();

            // Clip off the language names
            for (int i = 0; i < _languageNames.Count; i++)
            {
                string current = (string)_languageFiles[i];
                // Each sorted entry now starts with the foreign name at the same index, so
                // removing that many characters restores the file or English name.
                current = current.Remove(0, ((string)_languageNames[i]).Length);
                _languageFiles[i] = current;
                current = (string)_englishNames[i];
                current = current.Remove(0, ((string)_languageNames[i]).Length);
                _englishNames[i] = current;
            }
            return _languageNames;
        }
        #endregion Fetch Languages

        #region Registration

        /// <summary>
        /// FetchLanguages reads this path back only in translator builds.
        /// </summary>
        public void RegisterTranslationLanguageFilesPath(string path)
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            reg.SetString(REG_HKCU, REG_PATH, "LanguageFilesPath", path);
        }
        /// <summary>
        /// If the registered directory does not exist, this falls back to \My Documents, or on the
        /// full framework to the directory of the assembly's CodeBase.
        /// </summary>
        public string GetTranslationLanguageFilesPath()
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            string path = reg.GetString(REG_HKCU, REG_PATH, "LanguageFilesPath");
            if (!Directory.Exists(path))
            {
                path = @"\My Documents";
                if (BaseGlobals.FullFramework)
                {
                    path = Path.GetDirectoryName(_assembly.GetName().CodeBase);
                }
            }
            return path;
        }
        /// <summary>
        /// An empty or unlisted stored value yields English.
        /// </summary>
        public string GetRegisteredLanguage()
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            string language = reg.GetString(REG_HKCU, REG_PATH, "Language");
            if (language == "" || !IsValidLanguage(language))
            {
                language = "English";
            }
            return language;
        }
        /// <summary>
        /// Both the foreign name and the English name at the same index count as valid.
        /// </summary>
        public bool IsValidLanguage(string language)
        {
            //test both languageNames and englishNames
            for (int i = 0; i < _languageNames.Count; i++)
            {
                if (language == (string)_languageNames[i])
                {
                    return true;
                }
                else if (language == (string)_englishNames[i])
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The name is converted first, so the registry holds the English name whichever form is
        /// passed. An unknown name stores English and returns false.
        /// </summary>
        public bool RegisterLanguage(string language)
        {
            bool result = true; 
            language = GetEnglishName(language);

            if (!IsValidLanguage(language))
            {
                language = "English";
                result = false;
            }

            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            reg.SetString(REG_HKCU, REG_PATH, "Language", language);
            return result;
        }
        /// <summary>
        /// English names are checked before foreign ones; no match returns the literal
        /// NO_ENGLISH_NAME.
        /// </summary>
        public string GetEnglishName(string language)
        {
            //test English Names first
            for (int i = 0; i < _englishNames.Count; i++)
            {
                if (language == (string)_englishNames[i])
                {
                    return language; 
                }
            }
            //test Foreign Names
            for (int i = 0; i < _languageNames.Count; i++)
            {
                if (language == (string)_languageNames[i] && _englishNames.Count > i)
                {
                    return (string)_englishNames[i];
                }
            }
            return "NO_ENGLISH_NAME";
        }
        /// <summary>
        /// Foreign names are returned as they are; no match returns the literal NO_FOREIGN_NAME.
        /// </summary>
        public string GetForeignName(string language)
        {
            //test English Names first
            for (int i = 0; i < _englishNames.Count; i++)
            {
                if (language == (string)_englishNames[i] && _languageNames.Count > i)
                {
                    return (string)_languageNames[i];
                }
            }
            //test Foreign Names
            for (int i = 0; i < _languageNames.Count; i++)
            {
                if (language == (string)_languageNames[i])
                {
                    return (string)_languageNames[i];
                }
            }
            return "NO_FOREIGN_NAME";
        }
        #endregion Registration
        /// <summary>
        /// Pairs each foreign language string with an equal English string, thereby allowing translation
        /// </summary>
        /// <param name="language">Language string, such as Español, where the LorvoRa should be translated to</param>
        private int FetchStrings(string language)
        {
            // The table is emptied before loading, so a failed load leaves no translations and STR
            // returns every key unchanged.
            if (_strings == null)
            {
                _strings = new Hashtable();
            }
            else
            {
                _strings.Clear();
            }

            string name = "";
            int dupe = 0; // Duplicates we found

            // _languageNames holds foreign names, so an English name is converted before the
            // search.
            language = GetForeignName(language);

            // Find the language in the list of languages
            for (int i = 0; i < _languageNames.Count; i++)
            {
                if ((string)_languageNames[i] == language)
                {
                    name = (string)_languageFiles[i];
                    break;
                }
            }

            // Find it's cooresponding language file
            StreamReader reader = null;
            Stream stream = null;
            // Any exception while opening returns 0 with the table already empty.
            try
            {
                if (!_translationBuild)
                {
                    stream = _assembly.GetManifestResourceStream(name);
                    if (stream != null)
                    {
                        reader = new StreamReader(stream, System.Text.Encoding.Unicode);
                    }
                }
                else
                {
                    reader = new StreamReader(name, System.Text.Encoding.Unicode);
                }
            }
            catch
            {
                return 0;
            }

            if (reader != null)
            {
                while (!reader.EndOfStream)
                {
                    // Read the line and find if its a standard format or a comment	
                    string line = reader.ReadLine();
                    // A literal backslash-n in the file becomes a real newline in both key and
                    // value.
                    if (line.Contains("\\n"))
                    {
                        line = line.Replace("\\n", "\n");
                    }
                    int index = line.IndexOf('"');
                    // Only lines starting with a double quote are pairs; any other line is treated
                    // as a comment.
                    if (index == 0) // String pair
                    {
                        // The separator may have a space on either side, both or neither; offset
                        // holds its length, 3 to 5 characters, and the spacings are tried in the
                        // order below.
                        int offset = -1;
                        int end = -1;
                        // Find the ends of the respective strings
                        if (line.Contains("\" = \""))
                        {
                            end = line.IndexOf("\" = \"", index + 1);
                            offset = 5;
                        }
                        else if (line.Contains("\"= \""))
                        {
                            end = line.IndexOf("\"= \"", index + 1);
                            offset = 4;
                        }
                        else if (line.Contains("\" =\""))
                        {
                            end = line.IndexOf("\" =\"", index + 1);
                            offset = 4;
                        }
                        else if (line.Contains("\"=\""))
                        {
                            end = line.IndexOf("\"=\"", index + 1);
                            offset = 3;
                        }
                        // Did we find the end?
                        if (end > index)
                        {
                            // For "Connect" = "Conectar", end is 8 and the key is Substring(1, 7)
                            // = Connect. The length end - 1 is right only because index is 0 here.
                            string key = line.Substring((index + 1), (end - 1));
                            index = line.LastIndexOf('"');
                            // With the last quote at 21, the value is Substring(13, 21 - 8 - 5 =
                            // 8) = Conectar. An empty value is skipped, so that key falls back to
                            // itself in STR.
                            if (end < index && (index - end - offset) > 0)
                            {
                                string value = line.Substring((end + offset), (index - end - offset));
                                try
                                {
                                    // Hashtable.Add throws on a repeated key, so the first
                                    // occurrence in the file wins and later ones are only counted.
                                    _strings.Add(key, value);
                                }
                                catch
                                {
                                    dupe++;
                                }
                            }
                        }
                    }
                }
                reader.Close();
            }

            return _strings.Count;
        }
        /// <summary>
        /// Returns a foreign string if the passed string parameter was found in the current translation file. If the
        /// requested string is not found the method will return the string parameter for the passed string
        /// </summary>
        /// <param name="key">string whose translation is being requested such as "Connect"</param>
        /// <returns>Foreign string such as "Conectar"</returns>
        public string STR(string key)
        {
            string value = "";
            try
            {
                // The Hashtable indexer returns null for an absent key. A null key throws, which
                // is caught, so STR(null) returns null.
                value = (string)_strings[key];
                if (value == null || value == "")
                {
                    value = key;
                }
            }
            catch
            {
                value = key;
            }
            return value;
        }
		#endregion

		#region Fields

		/// <summary>
		/// Win32 HKEY_CURRENT_USER handle value, passed to BaseRegistry.
		/// </summary>
		private const uint REG_HKCU = 0x80000001;
		private const string REG_PATH = "Software\\OBDELIN\\SSMCE";

		//Used for language translation. Used to tell the SSMBaseLanguage class how to connect to the language files. If
		//this is set to true then it will use the directory as told by the language path stored in the registry.
		//If it is set to false it will use the language files embedded in the assembly
		private bool _translationBuild;

        private ArrayList _languageNames;
        private ArrayList _languageFiles;
        private ArrayList _englishNames;
		private Hashtable _strings;
		private Assembly _assembly;

#pragma warning restore 1591 // Turn off "Missing XML Comment"
		#endregion
	}
}
