using LorvoRa.Language;

namespace CALDAVIOCommon
{
	/// <summary>
	/// The CALDAVIO name of the matrix strings: callers that import CALDAVIOCommon
	/// translate their strings through it, with the language that BaseStrings has loaded
	/// </summary>
	public class CALDAVIOMatrixStrings
	{
		/// <summary>
		/// Pass in an English string and its translation in the loaded language is returned
		/// </summary>
		/// <param name="str">English string</param>
		/// <returns>string: Preferred translation</returns>
		public static string STR(string str)
		{
			return BaseStrings.STR(str);
		}
	}
}
