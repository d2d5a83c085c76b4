using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Tool job behind Portal7: opens the BackupRestoreForm with the tool portals.
	/// </summary>
	public class BackupRestoreJob : BaseJob
	{
		public delegate void BackupRestoreJobPortalEvent(string name);
		public event BackupRestoreJobPortalEvent BackupRestoreJobPortalClicked;

		private const string PORTAL_NAME = "Portal7";

		private BackupRestoreForm _form;
		private Point _lastLocation;

		public BackupRestoreJob(ref Form parent) : base(ref parent)
		{
			_homepageString = "Backup-Restore";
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
			_form = new BackupRestoreForm(ref parent, pos, false, false, false);
			if (_form.LoadFailure)
			{
				_form.Dispose();
				_form = null;
				return 0;
			}

			//the strip of tool portals, this tool's own portal selected
			_form._portals = new PortalsPanel(new Rectangle(165, 1, 70, 16));
			_form._portals.UseRefPt = true;
			for (int i = 7; i <= 10; i++)
			{
				string name = "Portal" + i.ToString();
				_form._portals.AddPortal(name, new Point((i - 7) * 17 + 2, 0), name == PORTAL_NAME);
			}
			_form._portals.PortalClick += new TextImagePanel.PanelImageItemEvent(PortalClicked);
			_form.Controls.Add(_form._portals);
			_form._portals.BringToFront();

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

		private void PortalClicked(string name, int index)
		{
			if (BackupRestoreJobPortalClicked != null)
			{
				BackupRestoreJobPortalClicked(name);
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
