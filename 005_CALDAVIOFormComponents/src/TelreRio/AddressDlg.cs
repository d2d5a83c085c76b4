/*
 * Builds a small dialog of labelled text boxes: one name box for a new book, or four boxes (IP
 * address, port, location, description) for a new or edited address, in 22-pixel rows with OK and
 * Cancel below. The caller sets Item to fill the boxes from an AddressBookItem and reads Item to
 * copy the edited text back into that same object. Description reads the last box, which is the
 * only box in the new_book style. OK checks the port before it raises ButtonClicked with true, and
 * Cancel raises it with false. The labels are not controls: OnPaint draws them into the base
 * bitmap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using CALDAVIOCommon;

namespace TelreRio
{
	/// <summary>
	/// The address book's dialog to enter a new address, edit an address or name a new book.
	/// </summary>
	public class AddressDlg : BaseDlgBox
	{
		public enum Style { new_address, edit_address, new_book };

		public delegate void OkCancelEvent(object sender, bool result);
		/// <summary>
		/// Listeners get true from OK, and only once the port check passes, and false from Cancel.
		/// </summary>
		public event OkCancelEvent ButtonClicked;

		private Style _style;
		private AddressBookItem _item;
		private Button _okBtn, _cancelBtn;
		private TextBox _ipAddressText, _ipPortText, _locationText, _descriptionText;
		private SSMBaseLabel[] _lbls;

		public AddressDlg(Style style) : base()
		{
			_style = style;
			ShowTitleBar = true;
			UseCloseBtn = false;
			BackColor = Color.White;
			Font font = new Font("Tahoma", 8.0f, FontStyle.Bold);

			string[] names;
			if (_style == Style.new_book)
			{
				Title = CALDAVIOMatrixStrings.STR("New Address Book");
				names = new string[] { CALDAVIOMatrixStrings.STR("Name:") };
			}
			else
			{
				if (_style == Style.new_address)
				{
					Title = CALDAVIOMatrixStrings.STR("New Address");
				}
				else
				{
					Title = CALDAVIOMatrixStrings.STR("Edit Address");
				}
				names = new string[] { CALDAVIOMatrixStrings.STR("IP Address:"), CALDAVIOMatrixStrings.STR("Port:"),
					CALDAVIOMatrixStrings.STR("Location:"), CALDAVIOMatrixStrings.STR("Description:") };
			}

			_lbls = new SSMBaseLabel[names.Length];
			TextBox[] boxes = new TextBox[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				// Each label sits 3 pixels lower than its box, so the text lines up with the box's
				// text. For row i = 2 the label is at y 72 and the box at y 69.
				_lbls[i] = new SSMBaseLabel(new Rectangle(6, 28 + i * 22, 75, 14), false);
				_lbls[i].TextFont = font;
				_lbls[i].TextColor = Color.Black;
				_lbls[i].Text = names[i];
				_lbls[i].TextAlign = SSMBaseLabel.Alignment.CenterRight;
				AddLabel(_lbls[i]);

				boxes[i] = new TextBox();
				boxes[i].Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Regular), true, false);
				boxes[i].Bounds = BaseGlobals.MultiAdjust(84, 25 + i * 22, 120, 17, true, true, false);
				Controls.Add(boxes[i]);
			}
			// The description is always the last box. In the new_book style the single name box is
			// stored here, which is how Description returns the book name.
			_descriptionText = boxes[names.Length - 1];
			// In the new_book style the IP, port and location boxes stay null, so Item must not be
			// used there.
			if (_style != Style.new_book)
			{
				_ipAddressText = boxes[0];
				_ipPortText = boxes[1];
				_locationText = boxes[2];
			}

			// For four rows the buttons sit at y 120 and the dialog is 145 high. For one row they
			// sit at y 54 and the dialog is 79 high.
			int y = 32 + names.Length * 22;
			_okBtn = new Button();
			_okBtn.BackColor = SystemColors.Control;
			_okBtn.Font = BaseGlobals.MultiAdjust(font, true, false);
			_okBtn.Text = CALDAVIOMatrixStrings.STR("OK");
			_okBtn.Bounds = BaseGlobals.MultiAdjust(35, y, 65, 17, true, true, false);
			_okBtn.Click += new EventHandler(OkBtnClick);
			Controls.Add(_okBtn);

			_cancelBtn = new Button();
			_cancelBtn.BackColor = SystemColors.Control;
			_cancelBtn.Font = BaseGlobals.MultiAdjust(font, true, false);
			_cancelBtn.Text = CALDAVIOMatrixStrings.STR("Cancel");
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(115, y, 65, 17, true, true, false);
			_cancelBtn.Click += new EventHandler(CancelBtnClick);
			Controls.Add(_cancelBtn);

			Width = BaseGlobals.MultiAdjust(214, true, true);
			Height = BaseGlobals.MultiAdjust(y + 25, true, true);
		}

		public AddressBookItem Item
		{
			get
			{
				// Only the IP address and the port are trimmed. Location and description are kept
				// exactly as typed.
				_item.IP_Address = _ipAddressText.Text.Trim();
				_item.IP_Port = _ipPortText.Text.Trim();
				_item.Location = _locationText.Text;
				_item.Description = _descriptionText.Text;
				return _item;
			}
			set
			{
				// The setter keeps the caller's object, and the getter later writes the edited
				// text into that same object.
				_item = value;
				_ipAddressText.Text = _item.IP_Address;
				_ipPortText.Text = _item.IP_Port;
				_locationText.Text = _item.Location;
				_descriptionText.Text = _item.Description;
			}
		}

		public string Description
		{
			get { return _descriptionText.Text; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Background, labels and controls are painted into _bitmap first, and then only the
			// clip rectangle is copied to the screen.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);

			base.OnPaintBackground(pe);
			for (int i = 0; i < _lbls.Length; i++)
			{
				_lbls[i].OnDraw(g, false);
			}
			base.OnPaint(pe);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		/// <summary>
		/// Left empty because OnPaint paints the background into the bitmap itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		private void OkBtnClick(object sender, EventArgs e)
		{
			// a whole-number port only: the home page connects to an entry with Convert.ToInt32 of it
			if (_ipPortText != null && !ushort.TryParse(_ipPortText.Text.Trim(), out _))
			{
				// A port that does not parse, such as "70000" or "", keeps the dialog open with
				// the port text selected for retyping, and no event is raised. In the new_book
				// style there is no port box, so the check is skipped.
				_ipPortText.Focus();
				_ipPortText.SelectAll();
				return;
			}
			if (ButtonClicked != null)
			{
				ButtonClicked(this, true);
			}
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
			if (ButtonClicked != null)
			{
				ButtonClicked(this, false);
			}
		}
	}
}
