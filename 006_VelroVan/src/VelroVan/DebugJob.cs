/*
 * A tool job that creates a DebugForm and gives it the tool portals only when it loaded, then
 * passes the form and its load-failure flag to Loaded. Portal clicks are passed on by name through
 * DebugJobPortalClicked.
 */
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Tool job behind Portal10: opens the DebugForm with the tool portals.
	/// </summary>
	public class DebugJob : ToolJob
	{
		public delegate void DebugJobPortalEvent(string name);
		public event DebugJobPortalEvent DebugJobPortalClicked;

		public DebugJob(ref Form parent) : base(ref parent, "Portal10")
		{
			_homepageString = "Manufacturer's Diagnostic Tool";
		}

		protected override BaseForm CreateForm(ref Form parent, Point pos)
		{
			DebugForm form = new DebugForm(ref parent, pos, false, false, false);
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
			if (DebugJobPortalClicked != null)
			{
				DebugJobPortalClicked(name);
			}
		}
	}
}
