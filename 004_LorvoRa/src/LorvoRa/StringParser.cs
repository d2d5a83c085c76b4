/*
 * Checks whether a string is made only of digits, with at most one decimal point and an optional
 * leading minus sign.
 */
namespace LorvoRa
{
	public class StringParser
	{
		public StringParser()
		{
		}

        public bool IsStringNumeric(string str)
        {
            bool bIsNumber = false;
            bool bDecFound = false;

            // An empty string stays false; any other string counts as a number until some
            // character rules it out.
            if (str.Length > 0)
            {
                bIsNumber = true;
            }

            for (int i = 0; i < str.Length; i++)
            {
                char cChar = str[i];

                if (cChar < '0' || cChar > '9')
                {
                    if (cChar != '.' && cChar != '-')
                    {
                        bIsNumber = false;

                        break;
                    }
                }

                // A minus sign passes the first check but is rejected anywhere past index 0, so
                // "1-2" fails at i = 1.
                if (cChar == '-')
                {
                    if (i != 0)
                    {
                        bIsNumber = false;
                        break;
                    }

                }

                // A second '.' fails, so "1.2.3" returns false while "-12.5" returns true.
                if (cChar == '.')
                {
                    if (bDecFound)
                    {
                        bIsNumber = false;

                        break;
                    }
                    else
                    {
                        bDecFound = true;
                    }
                }
            }

            return bIsNumber;
        }
    }
}
