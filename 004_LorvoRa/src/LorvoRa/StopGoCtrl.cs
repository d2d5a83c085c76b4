using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;
using System.Reflection;

namespace LorvoRa
{
	/// <summary>
	/// A fixed 19x17 control that shows a stop or go icon loaded from embedded resources.
	/// </summary>
	public class StopGoCtrl : Control
	{
		#region Events
		public delegate void StopGoEvent(int result);
		#endregion  Events

		/// <summary>
		/// No icon is shown until State becomes stop or go; the given colour fills the background.
		/// </summary>
		public StopGoCtrl(Color backColor)
		{
			_state = StopGo.none;
			_backColor = backColor;
			Width = 19;
			Height = 17;
			Visible = true;
			MouseDown +=new MouseEventHandler(StopGoMouseDown);
			MouseUp +=new MouseEventHandler(StopGoMouseUp);
		}

		/// <summary>
		/// Only stop and go load an icon, so setting none keeps whatever icon was last shown. The
		/// resource names must match the embedded file names exactly.
		/// </summary>
		public StopGo State
		{
			get{return _state;}
			set
			{
				if (value != _state)
				{
					_state = value;

					Assembly assembly = Assembly.GetExecutingAssembly();
					Stream stream;

					switch (_state)
					{
						case (StopGo.stop):
							stream = assembly.GetManifestResourceStream ("LorvoRa.graphics.stop.ico");
							_icon = new Icon (stream);
							Refresh();
							break;
						case (StopGo.go):
							stream = assembly.GetManifestResourceStream ("LorvoRa.graphics.go.ico");
							_icon = new Icon (stream);
							Refresh();
							break;
					}
				}
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint (PaintEventArgs e)
		{
			// The fixed size is reasserted on every paint.
			Width = 19;
			Height = 17;
			
			e.Graphics.FillRectangle(new SolidBrush (_backColor), 0,0,Width, Height);
			if (_icon != null)
				e.Graphics.DrawIcon(_icon, 0, 0); 

		}



		#region Private helper methods


		private void StopGoMouseDown(object sender,MouseEventArgs e)
		{

			// Pressing tints the background to look like a pressed button; releasing restores it.
			if (e.Button == MouseButtons.Left)
			{
				// we want to reproduce a button effect

				if (_state == StopGo.none)
					_backColor = Color.Cyan;

				if (_state == StopGo.go)
					_backColor = Color.FromArgb(255, 255, 128);

				if (_state == StopGo.none)
					_backColor = Color.Fuchsia;

				Refresh();
			}		
		}

		/// <summary>
		/// A release inside the control advances none to go and go to stop, while stop stays. The
		/// press tint is reset to BackColor, not the colour given to the constructor.
		/// </summary>
		private void StopGoMouseUp(object sender,MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{

				// since one can be down and then drag the mouse off
				// of the control and release, we need to check the 
				// mouse x and y before setting the state

				_backColor = this.BackColor;

				// now lets set the state

				if ((e.X > 0) && (e.X <= this.Width)  && (e.Y > 0)  &&  (e.Y <= this.Height))
				{
					// if we are in the transition state, make it go

					if (_state == StopGo.none)
						State = StopGo.go;

					else if (_state == StopGo.go)
						State = StopGo.stop;
				}
				else
				{
					// just repaint
					Refresh();
				}
			}
		}

		#endregion

		private Icon _icon;
		private StopGo _state;
		private Color _backColor;

	}
}
