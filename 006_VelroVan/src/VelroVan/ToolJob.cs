using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Form job of one of the tools (Portal7 to Portal10): its form carries the strip of tool
	/// portals with the tool's own portal selected, and a click on a portal is handed to OnPortalClicked.
	/// </summary>
	public abstract class ToolJob : FormJob
	{
		private string _portalName;

		public ToolJob(ref Form parent, string portalName) : base(ref parent)
		{
			_portalName = portalName;
		}

		/// <summary>
		/// A portal of the strip was clicked: name is the portal entered.
		/// </summary>
		protected abstract void OnPortalClicked(string name);

		/// <summary>
		/// Puts the strip of tool portals on form, this tool's own portal selected, and gives it back.
		/// </summary>
		protected PortalsPanel AddPortals(BaseForm form)
		{
			PortalsPanel portals = new PortalsPanel(new Rectangle(165, 1, 70, 16));
			portals.UseRefPt = true;
			// Portal7 to Portal10 are placed 17 px apart, from x 2 up to x 53, inside the 70 px
			// strip.
			for (int i = 7; i <= 10; i++)
			{
				string name = "Portal" + i.ToString();
				portals.AddPortal(name, new Point((i - 7) * 17 + 2, 0), name == _portalName);
			}
			portals.PortalClick += new TextImagePanel.PanelImageItemEvent(PortalClicked);
			form.Controls.Add(portals);
			portals.BringToFront();
			return portals;
		}

		/// <summary>
		/// The panel's index is dropped; tools react to the portal name only.
		/// </summary>
		private void PortalClicked(string name, int index)
		{
			OnPortalClicked(name);
		}
	}
}
