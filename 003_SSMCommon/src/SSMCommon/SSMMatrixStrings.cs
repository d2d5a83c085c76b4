using System.Collections;
using System.Reflection;
using LorvoRa.Language;

namespace SSMCommon
{
	/// <summary>
	/// Provides very simple access to the SSMBaseLanguage code for the Matrix strings.
	/// Can be left as its default language, English or loaded to any language available.
	/// </summary>
	public class SSMMatrixStrings
	{
		/// <summary>
		/// Pass in an English string and its translation in the language loaded with LoadLanguage
		/// will be returned as its preferred label
		/// </summary>
		/// <param name="str">English equivalent found with LoadLanguages</param>
		/// <returns>string: Preferred translation</returns>
		public static string STR(string str)
		{
			return Language.STR(str);
		}

		/// <summary>
		/// Load a preferred Language to view strings in
		/// </summary>
		/// <param name="language">Language requested</param>
		public static void LoadLanguage(string language)
		{
			Language.LoadLanguage(language);
		}

		/// <summary>
		/// Store the language in the registry, so it is loaded at the next start
		/// </summary>
		/// <param name="language">English or foreign name of the language</param>
		public static bool RegisterLanguage(string language)
		{
			return Language.RegisterLanguage(language);
		}

		/// <summary>
		/// Store in the registry the folder the translator's .lang files are read from
		/// </summary>
		/// <param name="path">Folder of the .lang files</param>
		public static void RegisterTranslationLanguageFilesPath(string path)
		{
			Language.RegisterTranslationLanguageFilesPath(path);
		}

		/// <summary>
		/// Foreign name of a language given by its English or foreign name
		/// </summary>
		/// <param name="language">English or foreign name of the language</param>
		public static string GetForeignName(string language)
		{
			return Language.GetForeignName(language);
		}

		/// <summary>
		/// The language stored in the registry (English when none is)
		/// </summary>
		public static string RegisteredLanguage
		{
			get { return Language.GetRegisteredLanguage(); }
		}

		/// <summary>
		/// The foreign names of the languages available
		/// </summary>
		public static ArrayList LanguageNames
		{
			get { return Language.LanguageNames; }
		}

		/// <summary>
		/// True when the .lang files are read from the translator's folder instead of the assembly
		/// </summary>
		public static bool TranslationBuild
		{
			get { return Language.TranslationBuild; }
			set { Language.TranslationBuild = value; }
		}

		/// <summary>
		/// The folder the translator's .lang files are read from
		/// </summary>
		public static string TranslationLanguageFilesPath
		{
			get { return Language.GetTranslationLanguageFilesPath(); }
			set { Language.RegisterTranslationLanguageFilesPath(value); }
		}

		#region Fields

		/// <summary>
		/// Hold the language that is active for the Matrix strings, whose .lang files are embedded in this assembly
		/// </summary>
		private static SSMBaseLanguage Language = new SSMBaseLanguage(false, Assembly.GetExecutingAssembly());
		#endregion
	}
}
