/*
 * Estimates how many pixels a string takes in Tahoma 7 Bold, 8 Bold and 8 Regular. Each character
 * adds the fixed width of the group it belongs to, plus a one-pixel gap. Two resize methods
 * shorten a string to a pixel limit by trimming from the end and appending a suffix, then call the
 * matching measure method again after every cut. So a font's measure method and its resize method
 * must change together. All members are static and share no state. Null or empty input measures 0,
 * and a character found in no group adds only its gap.
 */
namespace LorvoRa.Strings
{
    /// <summary>
    /// Holds only static methods; each font's width tables are local to its measure method, so a
    /// font's widths are edited inside that method.
    /// </summary>
    public class StringMethods
    {
        #region Measure Pixels Width of Characters with given Fonts
        /// <summary>
		/// MeasureTahoma7Bold
		/// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int MeasureTahoma7Bold(string str)
        {
            //Measuring is done here through char groups
            //These are rough estimates for the Tahoma 7 Bold font
            //Add 1 for each character with a space
            int x = 0;
            // Groups run from narrowest to widest: w1 through w9 add their own number of pixels,
            // and w10 adds 11.
            string w1 = "'";
            string w2 = "il,.:;!";
            string w3 = "jt\"- ";
            string w4 = "IJcfrsZ[]|/\\()`";
            string w5 = "=+*?yxvuqponEFLSZabdeghk";
            string w6 = "{}~<>_^$#1234567890BCDGKNPRTUVXY";
            string w7 = "AHOQw&";
            string w8 = "MWm";
            string w9 = "@";
            string w10 = "%";

            if (str != null && str.Length > 0)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    //Character
                    char ch = str[i];
                    // The first matching group wins, so 'Z', listed in both w4 and w5, counts 4
                    // pixels; a character absent from every group adds no width here.
                    if (w1.IndexOf(ch) != -1)
                    {
                        x += 1;
                    }
                    else if (w2.IndexOf(ch) != -1)
                    {
                        x += 2;
                    }
                    else if (w3.IndexOf(ch) != -1)
                    {
                        x += 3;
                    }
                    else if (w4.IndexOf(ch) != -1)
                    {
                        x += 4;
                    }
                    else if (w5.IndexOf(ch) != -1)
                    {
                        x += 5;
                    }
                    else if (w6.IndexOf(ch) != -1)
                    {
                        x += 6;
                    }
                    else if (w7.IndexOf(ch) != -1)
                    {
                        x += 7;
                    }
                    else if (w8.IndexOf(ch) != -1)
                    {
                        x += 8;
                    }
                    else if (w9.IndexOf(ch) != -1)
                    {
                        x += 9;
                    }
                    else if (w10.IndexOf(ch) != -1)
                    {
                        x += 11;
                    }

                    //Space
                    if (ch != '_' && ch != ' ')
                    {
                        //Add 1 for each space but the last
                        if (i < (str.Length - 1))
                        {
                            // The gap follows every character except '_', space and the last one;
                            // for "Hi", H adds 7 plus a gap and i adds 2 with no gap, giving 10.
                            x += 1;
                        }
                    }
                }
                return x;
            }
            // Empty and null strings give 0 rather than throwing.
            return 0;
        }

        /// <summary>
        /// MeasureTahoma8Bold
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int MeasureTahoma8Bold(string str)
        {
            //Measuring is done here through char groups
            //These are rough estimates for the Tahoma 8 Bold font
            //Add 1 for each character with a space
            int x = 1;
            // This font's count starts at 1 rather than 0, and its groups add 2, 3, 4, 5, 6, 7, 8,
            // 9, 11 and 12 pixels for w1 to w10; space is in w2 and '_' in w6.
            string w1 = "il!:;'.,";
            string w2 = "j ";
            string w3 = "frtI()-[]";
            string w4 = "cszCEFJL/\\\"?`";
            string w5 = "abdeghknopquvxyBDKNPSTVXYZ$*{}|1234567890";
            string w6 = "AGHOQRU^_+=";
            string w7 = "w~#&<>";
            string w8 = "M@";
            string w9 = "mW";
            string w10 = "%";

            if (str != null && str.Length > 0)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    //Character
                    char ch = str[i];
                    if (w1.IndexOf(ch) != -1)
                    {
                        x += 2;
                    }
                    else if (w2.IndexOf(ch) != -1)
                    {
                        x += 3;
                    }
                    else if (w3.IndexOf(ch) != -1)
                    {
                        x += 4;
                    }
                    else if (w4.IndexOf(ch) != -1)
                    {
                        x += 5;
                    }
                    else if (w5.IndexOf(ch) != -1)
                    {
                        x += 6;
                    }
                    else if (w6.IndexOf(ch) != -1)
                    {
                        x += 7;
                    }
                    else if (w7.IndexOf(ch) != -1)
                    {
                        x += 8;
                    }
                    else if (w8.IndexOf(ch) != -1)
                    {
                        x += 9;
                    }
                    else if (w9.IndexOf(ch) != -1)
                    {
                        x += 11;
                    }
                    else if (w10.IndexOf(ch) != -1)
                    {
                        x += 12;
                    }

                    //Space
                    if (ch != '_' && ch != ' ')
                    {
                        // Unlike the 7 Bold measure, the gap is added after the last character
                        // too; '_' and space still get none.
                        x += 1;
                    }
                }
                // For "Hi": 1, plus H's 7 and a gap, plus i's 2 and a gap, gives 12.
                return x;
            }
            // An empty or null string returns 0 rather than the starting 1.
            return 0;
        }

        /// <summary>
        /// Tahoma8BoldResizeWidthToPixels
        /// </summary>
        /// <param name="maxPixels"></param>
        /// <param name="str"></param>
        /// <param name="suffix"></param>
        /// <returns></returns>
        public static string Tahoma8BoldResizeWidthToPixels(int maxPixels, string str, string suffix)
        {
            // A string already within maxPixels comes back unchanged, with no suffix added.
            int x = MeasureTahoma8Bold(str);
            // Cutting suffix.Length + 1 characters and adding the suffix back leaves the string
            // one character shorter per pass while keeping the suffix at its end; for example
            // "Hello" with ".." becomes "He.." and then "H..".
            int suffixSpace = suffix.Length + 1;
            if (x > maxPixels)
            {
                // The loop also stops once fewer than suffix.Length + 1 characters remain, so the
                // result can still be wider than maxPixels.
                while (x > maxPixels && str.Length >= suffixSpace)
                {
                    str = str.Remove(str.Length - suffixSpace, suffixSpace);
                    str += suffix;
                    x = MeasureTahoma8Bold(str);
                }
            }
            return str;
        }

        /// <summary>
        /// Tahoma7BoldResizeWidthToPixels
        /// </summary>
        /// <param name="maxPixels"></param>
        /// <param name="str"></param>
        /// <param name="suffix"></param>
        /// <param name="delChars"></param>
        /// <returns></returns>
        public static string Tahoma7BoldResizeWidthToPixels(int maxPixels, string str, string suffix, int delChars)
        {
            // Same trimming as the 8 Bold version, with an optional first cut of delChars
            // characters before the suffix is added.
            int x = MeasureTahoma7Bold(str);
            if (x > maxPixels)
            {
                // delChars must not exceed the string's length, or Remove throws.
                if (delChars > 0)
                {
                    str = str.Remove(str.Length - delChars, delChars);
                }

                int suffixSpace = suffix.Length + 1;
                // The suffix is added before the loop and x is not measured again here, so the
                // loop runs at least one pass unless the string is shorter than suffix.Length + 1;
                // "Hello" with ".." and delChars 1 becomes "Hell.." and then "Hel.." before the
                // first remeasure.
                str += suffix;
                while (x > maxPixels && str.Length >= suffixSpace)
                {
                    str = str.Remove(str.Length - suffixSpace, suffixSpace);
                    str += suffix;
                    x = MeasureTahoma7Bold(str);
                }
            }
            return str;
        }

        /// <summary>
        /// MeasureTahoma8Regular
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static int MeasureTahoma8Regular(string str)
        {
            //Measuring is done here through char groups
            //These are rough estimates for the Tahoma 8 Regular font
            //Add 1 for each character with a space
            int x = 1;
            // Regular-weight groups add 1 to 9 pixels for w1 to w9 and 10 for w10; here space sits
            // in w3 and '_' in w6.
            string w1 = "il!'";
            string w2 = "j";
            string w3 = "Ifrst:-[]()|/\\,.\" ;";
            string w4 = "JLckz{}?`";
            string w5 = "BEFKPSTVXYZabdeghnopquvxy$*1234567890";
            string w6 = "AGHNRU_";
            string w7 = "CMOQm~#^&+=<>";
            string w8 = "D";
            string w9 = "Ww@";
            string w10 = "%";

            if (str != null && str.Length > 0)
            {
                for (int i = 0; i < str.Length; i++)
                {
                    //Character
                    char ch = str[i];
                    if (w1.IndexOf(ch) != -1)
                    {
                        x += 1;
                    }
                    else if (w2.IndexOf(ch) != -1)
                    {
                        x += 2;
                    }
                    else if (w3.IndexOf(ch) != -1)
                    {
                        x += 3;
                    }
                    else if (w4.IndexOf(ch) != -1)
                    {
                        x += 4;
                    }
                    else if (w5.IndexOf(ch) != -1)
                    {
                        x += 5;
                    }
                    else if (w6.IndexOf(ch) != -1)
                    {
                        x += 6;
                    }
                    else if (w7.IndexOf(ch) != -1)
                    {
                        x += 7;
                    }
                    else if (w8.IndexOf(ch) != -1)
                    {
                        x += 8;
                    }
                    else if (w9.IndexOf(ch) != -1)
                    {
                        x += 9;
                    }
                    else if (w10.IndexOf(ch) != -1)
                    {
                        x += 10;
                    }

                    //Space
                    if (ch != '_' && ch != ' ')
                    {
                        // As in 8 Bold, every character but '_' and space gets a gap, the last one
                        // included.
                        x += 1;
                    }
                }
                // For "Hi": 1, plus H's 6 and a gap, plus i's 1 and a gap, gives 10.
                return x;
            }
            // Empty and null strings return 0, not the starting 1.
            return 0;
        }
		#endregion Measure Pixels Width of Characters with given Fonts
    }
}
