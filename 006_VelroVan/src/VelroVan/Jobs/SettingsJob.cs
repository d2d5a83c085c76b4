using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Job behind the Settings tile: opens the SettingsForm.
	/// </summary>
	public class SettingsJob : BaseJob
	{
		private SettingsForm _form;
		private Point _lastLocation;

		public SettingsJob(ref Form parent) : base(ref parent)
		{
			_homepageString = "Settings";
		}

		public override Point LastLocation
		{
			get
			{
				if (_form != null)
				{
					_lastLocation = _form.ActualLocation;
				}
				return _lastLocation;
			}
		}

		public override int StartJob(Point pos)
		{
			_lastLocation = pos;
			if (_form != null)
			{
				_form.BringToFront();
				return 1;
			}

			Form parent = _parent;
			_form = new SettingsForm(ref parent, pos, false, false, false);
			if (_form.LoadFailure)
			{
				_form.Dispose();
				_form = null;
				return 0;
			}
			_form.Closed += new EventHandler(FormClosed);
			Active = true;
			_form.Show();
			_form.BringToFront();
			return 1;
		}

		public override void QuitJob()
		{
			if (_form != null)
			{
				_form.Close();
			}
		}

		private void FormClosed(object sender, EventArgs e)
		{
			_lastLocation = _form.ActualLocation;
			_form = null;
			Active = false;
		}
	}
}
