/*
 * Opens the tracker logging form. When the form loads, it adds the strip of tool portals with
 * Portal9 selected. Each portal click is passed on as TrackerLoggingJobPortalClicked with the
 * portal's name.
 */
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Tool job behind Portal9: opens the TrackerLoggingForm with the tool portals.
	/// </summary>
	public class TrackerLoggingJob : ToolJob
	{
		public delegate void TrackerLoggingJobPortalEvent(string name);
		public event TrackerLoggingJobPortalEvent TrackerLoggingJobPortalClicked;

		public TrackerLoggingJob(ref Form parent) : base(ref parent, "Portal9")
		{
			_homepageString = "Tracker Logging";
		}

		protected override BaseForm CreateForm(ref Form parent, Point pos)
		{
			TrackerLoggingForm form = new TrackerLoggingForm(ref parent, pos, false, false, false);
			// The strip is added only when the form loaded; a failed form still goes through
			// Loaded.
			if (!form.LoadFailure)
			{
				form._portals = AddPortals(form);
			}
			return Loaded(form, form.LoadFailure);
		}

		protected override void OnPortalClicked(string name)
		{
			if (TrackerLoggingJobPortalClicked != null)
			{
				TrackerLoggingJobPortalClicked(name);
			}
		}
	}
}
