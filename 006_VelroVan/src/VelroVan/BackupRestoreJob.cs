/*
 * A tool job that creates a BackupRestoreForm and gives it the tool portals only when it loaded,
 * then passes the form and its load-failure flag to Loaded. Portal clicks are passed on by name
 * through BackupRestoreJobPortalClicked.
 */
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Tool job behind Portal7: opens the BackupRestoreForm with the tool portals.
	/// </summary>
	public class BackupRestoreJob : ToolJob
	{
		public delegate void BackupRestoreJobPortalEvent(string name);
		public event BackupRestoreJobPortalEvent BackupRestoreJobPortalClicked;

		public BackupRestoreJob(ref Form parent) : base(ref parent, "Portal7")
		{
			_homepageString = "Backup-Restore";
		}

		protected override BaseForm CreateForm(ref Form parent, Point pos)
		{
			BackupRestoreForm form = new BackupRestoreForm(ref parent, pos, false, false, false);
			if (!form.LoadFailure)
			{
				// Portals are added only to a form that loaded.
				form._portals = AddPortals(form);
			}
			return Loaded(form, form.LoadFailure);
		}

		protected override void OnPortalClicked(string name)
		{
			// With no listener, a portal click is dropped.
			if (BackupRestoreJobPortalClicked != null)
			{
				BackupRestoreJobPortalClicked(name);
			}
		}
	}
}
