/*
 * A tool job that creates a SensorDiagnosticsForm and gives it the tool portals only when it
 * loaded, then passes the form and its load-failure flag to Loaded. Portal clicks are passed on by
 * name through SensorDiagnosticsJobPortalClicked.
 */
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Tool job behind Portal8: opens the SensorDiagnosticsForm with the tool portals.
	/// </summary>
	public class SensorDiagnosticsJob : ToolJob
	{
		public delegate void SensorDiagnosticsJobPortalEvent(string name);
		public event SensorDiagnosticsJobPortalEvent SensorDiagnosticsJobPortalClicked;

		public SensorDiagnosticsJob(ref Form parent) : base(ref parent, "Portal8")
		{
			_homepageString = "Sensor Diagnostics";
		}

		protected override BaseForm CreateForm(ref Form parent, Point pos)
		{
			SensorDiagnosticsForm form = new SensorDiagnosticsForm(ref parent, pos, false, false, false);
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
			if (SensorDiagnosticsJobPortalClicked != null)
			{
				SensorDiagnosticsJobPortalClicked(name);
			}
		}
	}
}
