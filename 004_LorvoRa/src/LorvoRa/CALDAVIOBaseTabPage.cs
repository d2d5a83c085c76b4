using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Windows.Forms;

namespace LorvoRa
{
	/// <summary>
	/// Tab page that paints through an offscreen bitmap and hosts a BaseLabelCollection as a child
	/// control.
	/// </summary>
	public class CALDAVIOBaseTabPage : TabPage
	{
		public CALDAVIOBaseTabPage()
		{
			_labels = new BaseLabelCollection (this);
			this.Controls.Add(_labels);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Base painting goes into a bitmap the size of the page, which is copied to the screen at
		/// 0,0 in one step.
		/// </summary>
		protected override void OnPaint (PaintEventArgs e)
		{
			// Create temporary graphics and bitmaps from primary bitmap and graphics			
			Bitmap bitmap = new Bitmap(this.Width, this.Height);
			Graphics g = Graphics.FromImage(bitmap);
			// Clear the back
			g.Clear (this.BackColor);
			
			base.OnPaint(new PaintEventArgs(g, e.ClipRectangle));

			e.Graphics.DrawImage(bitmap, 0, 0);
			g.Dispose(); // Dispose of temporary graphics
			bitmap.Dispose(); // Dispose of temporary bitmap
		}
  
		/// <summary>
		/// The page's own mouse events reach the labels with id 0 before the base handlers run.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// lets pass the event to the base for the labels to get
			
			_labels.LabelMouseDown(e,0);
			base.OnMouseDown (e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			// lets pass the event to the base for the labels to get

			_labels.LabelMouseUp(e,0);
			base.OnMouseUp (e);
		}


		// setup methods to allow access to base collection

		public void AddLabel(SSMBaseLabel label)
		{
			_labels.Add(label);
		}
		
		public void RemoveAllLabels()
		{
			_labels.RemoveAll();
		}

		/// <summary>
		/// Forwards with the caller's id, unlike the page's own handlers, which always pass 0.
		/// </summary>
		public void LabelMouseDown(MouseEventArgs e, int id)
		{
			_labels.LabelMouseDown(e,id);
		}

		public void LabelMouseUp(MouseEventArgs e, int id)
		{
			_labels.LabelMouseUp(e,id);
		}

		protected BaseLabelCollection _labels;
	}

	// callers use the SSMBase name for the same tab page
	public class SSMBaseTabPage : CALDAVIOBaseTabPage { }
}
