using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Summary description for CALDAVIOBaseTextBox.
	/// </summary>
	public class CALDAVIOBaseTextBox : TextBox
	{
		/// <summary>
		/// The input panel is hidden at construction.
		/// </summary>
		public CALDAVIOBaseTextBox()
		{
			ReadOnly =false;
			_readOnly = false;
			ShowSip (false);
		}

		public bool DisplaySIP
		{
			get {return _displaySIP;}
			set {_displaySIP = value;}
		}

		public override Font Font
		{
			get{return base.Font;}
			set 
			{ 
				// special case because we are overloading Font
				// usually this would just be Font = value ...
				// but because we are calling a parent classes instance
				// of this variable, we have to do it this way

				base.Font = value;
			}
		}

		/// <summary>
		/// This hides TextBox.ReadOnly. The base stays false, and read-only behaviour comes from
		/// the key handlers swallowing input while _readOnly is set.
		/// </summary>
		public bool ReadOnly
		{
			get {return _readOnly;}
			set {base.ReadOnly = false;_readOnly = value;}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus (e);
			ShowSip (true);
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus (e);
			ShowSip (false);
		}

		/// <summary>
		/// Returns without calling coredll when not on Windows CE or when read-only, so a read-only
		/// box never shows or hides the input panel.
		/// </summary>
		public void ShowSip (bool show)
		{
			if (_readOnly || (System.Environment.OSVersion.Platform != PlatformID.WinCE))
				return;

			if (show)
			{
				SipShowIM(1);
			}
			else
			{
				SipShowIM(0);
			}
		}

		/// <summary>
		/// Marking the key handled while read-only stops the base from processing it.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			// if readonly flag is set, handle the messages here

			if (_readOnly)
			{
				e.Handled = true;
				return;
			}
			
			base.OnKeyDown (e);
		}

		protected override void OnKeyPress(KeyPressEventArgs e)
		{
			// if readonly flag is set, handle the messages here
			
			if (_readOnly)
			{
				e.Handled = true;
				return;
			}
			
			base.OnKeyPress (e);
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			// if readonly flag is set, handle the messages here
			
			if (_readOnly)
			{
				e.Handled = true;
				return;
			}
			
			base.OnKeyUp (e);
		}
		[DllImport("coredll.dll")]
		protected static extern bool SipShowIM(int dwFlag);

		bool _displaySIP; // use this for optional sip dilaplay
		bool _readOnly; // use this as a flag for readonly decisions
	}

	// callers use the SSMBase name for the same text box
	public class SSMBaseTextBox : CALDAVIOBaseTextBox { }
}
