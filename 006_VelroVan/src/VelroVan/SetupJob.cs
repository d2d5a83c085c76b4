using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Job behind the Setup tile: opens the SetupForm.
	/// </summary>
	public class SetupJob : FormJob
	{
		/// <summary>
		/// The form goes back through Loaded together with its own LoadFailure flag.
		/// </summary>
		public SetupJob(ref Form parent) : base(ref parent)
		{
			_homepageString = "Setup";
		}

		protected override BaseForm CreateForm(ref Form parent, Point pos)
		{
			SetupForm form = new SetupForm(ref parent, pos, false, false, false);
			return Loaded(form, form.LoadFailure);
		}
	}
}
