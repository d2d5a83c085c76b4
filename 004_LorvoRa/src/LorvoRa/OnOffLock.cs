/*
 * A 9 by 9 toggle that draws one of two embedded icons for its on or off state. Any mouse press
 * flips the state and repaints it before raising LockOn or LockOff. Setting LockState changes the
 * state without raising either event or repainting.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

namespace LorvoRa
{
	public class OnOffLock : Control
	{
		public delegate void LockEvent();

		public event LockEvent LockOn;
		public event LockEvent LockOff;

		private bool _lockOn;

		private Icon _onIcon;
		private Icon _offIcon;

		public OnOffLock (bool on)
		{
			_lockOn = on;

			Visible = true;

            Assembly ass = Assembly.GetExecutingAssembly();

            // extract the icons from the embedded resource
            Stream stream = ass.GetManifestResourceStream("LorvoRa.graphics.lockOn.ico");
            _onIcon = new Icon(stream, 9, 9);

            stream = ass.GetManifestResourceStream("LorvoRa.graphics.lockOff.ico");
            _offIcon = new Icon(stream, 9, 9);

            Size = new Size(9, 9);

			MouseDown += new MouseEventHandler(LockMouseDown);
		}

		public bool LockState
		{
			get
				{ return _lockOn; }
			
			set
			{
				if (value == true)
					_lockOn = true;
				else
					_lockOn = false;
			}
		}
		
		protected override void OnPaint (PaintEventArgs e)
		{
			if (_lockOn)
				e.Graphics.DrawIcon (_onIcon, 0, 0);
			else
				e.Graphics.DrawIcon (_offIcon, 0, 0);
		}
 
		/// <summary>
		/// Any mouse button toggles; Refresh runs before the event so handlers run with the new
		/// icon already drawn.
		/// </summary>
		private void LockMouseDown (object sender, MouseEventArgs e)
		{
			if (_lockOn)
			{
				_lockOn = false;
				Refresh();
				
				if (LockOff != null)
					LockOff();

			}
			else
			{
				_lockOn = true;
				Refresh();

				if (LockOn != null)
					LockOn();

			}

		}
	}
}
