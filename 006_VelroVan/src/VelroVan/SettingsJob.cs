using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Job behind the Settings tile: opens the SettingsForm.
	/// </summary>
	public class SettingsJob : FormJob
	{
		/// <summary>
		/// Loaded is given both the form and the LoadFailure flag the form set while it was being
		/// constructed.
		/// </summary>
		public SettingsJob(ref Form parent) : base(ref parent)
		{
			_homepageString = "Settings";
		}

		protected override BaseForm CreateForm(ref Form parent, Point pos)
		{
			SettingsForm form = new SettingsForm(ref parent, pos, false, false, false);
			// The form is handed on together with its own LoadFailure flag.
			return Loaded(form, form.LoadFailure);
		}
	}
}
