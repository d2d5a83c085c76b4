namespace LorvoRa.Language
{
    /// <summary>
    /// Provides very simple access to the SSMBaseLanguage code.  Can be left as its default language,
    /// English or loaded to any language available.
    /// </summary>
    public class BaseStrings
    {
        /// <summary>
        /// Pass in an English string and its translation in the language loaded with LoadLanguage
        /// will be returned as its preferred label
        /// Uses SSMBaseLanguage class to maintain code
        /// </summary>
        /// <param name="str">English equivalent found with LoadLanguages</param>
        /// <returns>string: Perferred translation</returns>
        public static string STR(string str)
        {
            // A missing or empty translation comes back as the passed string itself, so
            // untranslated text still shows.
            return Language.STR(str);
        }
        /// <summary>
        /// Load a perferred Language to view strings in
        /// SSMBaseLanguage class keeps the translations
        /// </summary>
        /// <param name="language">Language requested</param>
        public static void LoadLanguage(string language)
        {
            // Rescans the available languages and replaces the one shared table, so every later
            // STR call in the process uses the new language.
            Language.LoadLanguage(language);
        }

		#region Fields

		/// <summary>
		/// Hold the language that is active for translation purposes on the LorvoRa
		/// </summary>
		private static SSMBaseLanguage Language = new SSMBaseLanguage(false, null);
		#endregion
	}
}
