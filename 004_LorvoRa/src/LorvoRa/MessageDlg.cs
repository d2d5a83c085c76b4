/*
 * Shows a borderless white form that holds a MessageCtrl filling the whole form and passes on what
 * the control reports. Each constructor builds the control, sizes it through
 * BaseGlobals.MultiAdjust and then sizes the form to match. Two of the constructors also centre
 * the form on a given rectangle, and one of those can close the form after a delay. A button click
 * in the control sets DialogResult and is raised again as ButtonClicked, its Closed notice closes
 * the form, and its drag offsets move the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace LorvoRa
{
	public class MessageDlg : Form
	{
		public MessageDlg( string text, int style, bool wrap )
		{
			_g = this.CreateGraphics();
			_g.Dispose();
			// The default size of 152 by 114 goes through MultiAdjust before it is applied, so the
			// final pixel size depends on that helper.
			int width = 152;
			int height = 114;
			this.ControlBox = false;
			this.BackColor = Color.White;
			this.FormBorderStyle = FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			this.Icon = new Icon( myAssembly.GetManifestResourceStream( "LorvoRa.graphics.ssmce.ico" ) );
			_control = new MessageCtrl( text, style, wrap );
			_noBtn = new Button();
			_noBtn.Visible = false;
			_control.Location = new Point( 0,0 );
			_control.Width = 
				BaseGlobals.MultiAdjust( width, true, true );
			_control.Height = 
				BaseGlobals.MultiAdjust( height, true, true );
			// Drag offsets come back through DragDlg and are applied to the form's position in
			// DragDialog.
			_control.DragAbility = BaseDlgBox.DragState.overridden;
			_control.ButtonClicked += new MessageCtrl.OkCancelEvent( YesNoBtnClick );
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent( DlgBoxEventNotice );
			// Only this constructor closes the form when the hosted control is disposed.
			_control.Disposed += new EventHandler(DlgDisposed);
			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent( DragDialog );
			this.Controls.Add( _control );
			// The form takes the control's adjusted size, so the control covers it exactly with no
			// border.
			this.Width = _control.Width;
			this.Height = _control.Height;
			this.Text = "Message Window";
			this.Activated += new EventHandler(MessageDlgActivated); 
		}
		public MessageDlg( string text, int style, bool wrap, Rectangle pRect )
		{
			_g = this.CreateGraphics();
			_g.Dispose();
			int width = 152;
			int height = 114;
			this.ControlBox = false;
			this.BackColor = Color.White;
			this.FormBorderStyle = FormBorderStyle.None;
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			this.Icon = new Icon( myAssembly.GetManifestResourceStream( "LorvoRa.graphics.ssmce.ico" ) );
			_control = new MessageCtrl( text, style, wrap );
			_noBtn = new Button();
			_noBtn.Visible = false; 
			this.Controls.Add( _noBtn );
			_control.Location = new Point( 0,0 );
			_control.Width = 
				BaseGlobals.MultiAdjust( width, true, true );
			_control.Height = 
				BaseGlobals.MultiAdjust( height, true, true );
			_control.DragAbility = BaseDlgBox.DragState.overridden;
			_control.ButtonClicked += new MessageCtrl.OkCancelEvent( YesNoBtnClick );
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent( DlgBoxEventNotice );
			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent( DragDialog );
			this.Controls.Add( _control );
			this.Width = _control.Width;
			this.Height = _control.Height;
			// Centres the form on pRect. With pRect at (10,20) sized 200x100, MultiAdjust
			// returning (100,50) and a 152x114 form, X = 10+100-76 = 34 and Y = 20+50-57 = 13.
			Point point = 
				BaseGlobals.MultiAdjust( (int)(pRect.Width/2), (int)(pRect.Height/2), true, true, false );
			point.X = pRect.X + point.X - (int)(this.Width/2);
			point.Y = pRect.Y + point.Y - (int)(this.Height/2);
			this.Location = point;
			this.Text = "Message Window";
			this.Activated += new EventHandler(MessageDlgActivated);
		}
		public MessageDlg( string text, int style, bool wrap, Rectangle pRect, int timeToLive , int width, int height )
		{
			_g = this.CreateGraphics();
			_g.Dispose();
			// A width or height of zero falls back to the default, while any other value, negative
			// included, is passed on as given.
			if ( width == 0)
				width = 152;
			if ( height == 0 )
				height = 114;
			this.ControlBox = false;
			this.BackColor = Color.White;
			this.FormBorderStyle = FormBorderStyle.None;
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			this.Icon = new Icon( myAssembly.GetManifestResourceStream( "LorvoRa.graphics.ssmce.ico" ) );
			_control = new MessageCtrl( text, style, wrap );
			// This variant turns off the control's close button.
			_control.UseCloseBtn = false;
			_noBtn = new Button();
			_noBtn.Visible = false; 
			this.Controls.Add( _noBtn );
			_control.Location = new Point( 0,0 );
			_control.Width = 
				BaseGlobals.MultiAdjust( width, true, true );
			_control.Height = 
				BaseGlobals.MultiAdjust( height, true, true );
			_control.DragAbility = BaseDlgBox.DragState.overridden;
			_control.ButtonClicked += new MessageCtrl.OkCancelEvent( YesNoBtnClick );
			_control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent( DlgBoxEventNotice );
			_control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent( DragDialog );
			this.Controls.Add( _control );
			this.Width = _control.Width;
			this.Height = _control.Height;
			Point point = 
				BaseGlobals.MultiAdjust( (int)(pRect.Width/2), (int)(pRect.Height/2), true, true, false );
			point.X = pRect.X + point.X - (int)(this.Width/2);
			point.Y = pRect.Y + point.Y - (int)(this.Height/2);
			this.Location = point;
			// Timer.Interval is in milliseconds. A timeToLive of zero or less creates no timer, so
			// the form stays open until the control closes it.
			if ( timeToLive > 0 )
			{
				_timer = new Timer();
				_timer.Interval = timeToLive;
				_timer.Tick += new EventHandler(TimerTick);
				_timer.Enabled = true;
			}
			this.Text = "Message Window";
			this.Activated += new EventHandler(MessageDlgActivated);
		}
		public class Buttons : MessageDlgButtons { private int _style; public static implicit operator Buttons(int style) { return new Buttons { _style = style }; } public static implicit operator int(Buttons buttons) { return buttons._style; } } // the button styles; SetupForm also keeps one in a variable of this type
		public class ButtonTypes : MessageDlgButtons { } public class MessageDlgButtonsStyle : MessageDlgButtons { } // the style names SetupForm uses
		public const int MB_OK = MessageDlgButtons.OK, MB_YES_NO = MessageDlgButtons.YesNo; // the style names NewVirtualSensorDlg uses
		private Button _noBtn;
		private MessageCtrl _control;
		private Timer _timer;
		private Graphics _g;
		/// <summary>
		/// result is true for the yes/OK choice and false for no.
		/// </summary>
		public delegate void OkCancelEvent ( object sender, bool result );
		public event OkCancelEvent ButtonClicked; 
		#region properties
		public int Style
		{
			get {return this._control.Style;}
			set {_control.Style = value;}
		}
		public bool Result
		{
			get {return this._control.Result;}
		}
		public string[] Message
		{
			get 
			{
				return this._control.Message;
			}
			set 
			{
				this._control.Message = value;
			}
		}

		public bool Wrap
		{
			get 
			{
				return this._control.Wrap;
			}
			set 
			{
				this._control.Wrap = value;
			}
		}
		public bool UseCloseButton
		{
			get 
			{
				return this._control.UseCloseBtn;
			}
			set
			{
				this._control.UseCloseBtn = value;
			}
		}
		#endregion properties
		/// <summary>
		/// Passes activation of the form on to the hosted control.
		/// </summary>
		private void MessageDlgActivated( object sender, EventArgs e )
		{
			_control.Activated();
		}
				
		private void DlgDisposed( object sender, EventArgs e )
		{
			this.Close();
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint (e);
		}

		/// <summary>
		/// The timer is stopped before closing so it cannot tick again while the form closes.
		/// </summary>
		private void TimerTick( object sender, EventArgs e )
		{
			_timer.Enabled = false;
			this.Close();
		}
		/// <summary>
		/// Maps true to DialogResult.Yes and false to No. On a form shown with ShowDialog, setting
		/// DialogResult also ends the modal loop. The event is then raised again with this form as
		/// the sender.
		/// </summary>
		private void YesNoBtnClick( object sender, bool result)
		{
			if ( result )
			{
				DialogResult = DialogResult.Yes;
			}
			else
			{
				DialogResult = DialogResult.No;
			}
			if(ButtonClicked != null)
			{
				ButtonClicked(this, result);
			}
		}
		/// <summary>
		/// Only a Closed result from this form's own control closes the form, and every other
		/// notice is ignored.
		/// </summary>
		private void DlgBoxEventNotice( object sender, BaseDlgBox.DlgBoxResult result )
		{
			if ( sender == _control && result == BaseDlgBox.DlgBoxResult.Closed )
			{
				this.Close();
			}
		}
		/// <summary>
		/// x and y are offsets added to the current position, not absolute coordinates.
		/// </summary>
		private void DragDialog( object sender, int x, int y )
		{
			this.Left += x;
			this.Top += y;
		}
	}
}
