/*
 * Holds static read-only fonts and rectangles for the home and about pages. Each is created once
 * when the class is first used, and every reader shares that same instance.
 */
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
	public class CALDAVIOCommon
	{
		public CALDAVIOCommon()
		{
		}
	
		//	Home page

		public static readonly Font _HomepageFont = new Font("Tahoma", 9.25f, FontStyle.Bold);

		//	About page

		public static readonly Font _AboutVersionFont = new Font("Tahoma", 11, FontStyle.Regular);
		public static readonly Font _AboutCopyrightFont = new Font("Tahoma", 7, FontStyle.Regular);
		public static readonly Rectangle _AboutVersionRect = new Rectangle(10, 195, 216, 20);
		public static readonly Rectangle _AboutCopyrightRect = new Rectangle(10, 215, 216, 60);
	}
}
