using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Job that opens one form: StartJob shows it (or brings it to the front when it is open),
	/// QuitJob closes it, and LastLocation is where the form is or was last.
	/// </summary>
	public abstract class FormJob : BaseJob
	{
		private BaseForm _form;
		private Point _lastLocation;

		public FormJob(ref Form parent) : base(ref parent)
		{
		}

		/// <summary>
		/// Makes the job's form at pos; null when it failed to load (see Loaded).
		/// </summary>
		protected abstract BaseForm CreateForm(ref Form parent, Point pos);

		/// <summary>
		/// The form, or null after disposing it when it failed to load.
		/// </summary>
		protected static BaseForm Loaded(BaseForm form, bool loadFailure)
		{
			if (loadFailure)
			{
				form.Dispose();
				return null;
			}
			return form;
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
			// Stored first, so LastLocation reports pos even when the form fails to load.
			_lastLocation = pos;
			// A second start reuses the open form instead of making another.
			if (_form != null)
			{
				_form.BringToFront();
				return 1;
			}

			// A local copy is passed by ref so CreateForm cannot replace _parent.
			Form parent = _parent;
			_form = CreateForm(ref parent, pos);
			if (_form == null)
			{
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

		/// <summary>
		/// The location is read before the form is dropped, so LastLocation keeps it after closing.
		/// </summary>
		private void FormClosed(object sender, EventArgs e)
		{
			_lastLocation = _form.ActualLocation;
			_form = null;
			Active = false;
		}
	}
}
