/*
 * Shows a small, title-bar-less popup of threshold options. Each option has an icon button and a
 * text label, and a click on either reports a code from 0 to 4 through ButtonClicked and Result.
 * The constructor builds five option rows, or just the two region rows when zoomRegion is set. The
 * press state in _buttonPressed is shared by the button handlers and the label hit tests: press
 * sets it and invalidates that row so OnPaint fills it, and release clears it. The label path
 * fires a click only when the press and the release land on the same row.
 */
using System;
using System.Reflection;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CALDAVIOCommon;
using LorvoRa;

namespace VelroVan
{
	/// <summary>
	/// Popup that turns a press on one of its option rows into a numeric option code for the
	/// ButtonClicked subscribers.
	/// </summary>
	public class ThresholdOptionsDlg : BaseDlgBox
	{
		private System.Drawing.Font _font;
		/// <summary>
		/// Last reported option code, from 0 (adjust all) to 4 (reset all), or -1 for a sender that
		/// matches no button.
		/// </summary>
		private int _result;
		/// <summary>
		/// Set after a click is reported, and consumed by the next ButtonMouseUp, which then skips
		/// its repaint.
		/// </summary>
		private bool _clicked;

		private IconButton _adjustAllBtn;
		private IconButton _adjustRegionBtn;
		private IconButton _zoomInBtn;
		private IconButton _resetRegionBtn;
		private IconButton _resetAllBtn;
		/// <summary>
		/// Chooses between the bin wording and the region wording, and between Zoom Out and Zoom
		/// In.
		/// </summary>
		private bool _zoom;
		/// <summary>
		/// Selects the two-row layout, which holds only the region adjust and region reset options.
		/// </summary>
		private bool _zoomRegion;
		/// <summary>
		/// Row index under press, from 0 to 4 in the same order as the result codes, or -1 when
		/// none; OnPaint fills the matching row.
		/// </summary>
		private int _buttonPressed;

		/// <summary>
		/// Text areas of the labels, taken in SetupTextRectangles and used for hit tests,
		/// invalidation and the pressed fill.
		/// </summary>
		private Rectangle _adjustAllRect;
		private Rectangle _adjustRegionRect;
		private Rectangle _zoomInRect;
		private Rectangle _resetRegionRect;
		private Rectangle _resetAllRect;	
		private CALDAVIOBaseLabel _adjustAllLbl;
		private CALDAVIOBaseLabel _adjustRegionLbl;
		private CALDAVIOBaseLabel _zoomInLbl;
		private CALDAVIOBaseLabel _resetRegionLbl;
		private CALDAVIOBaseLabel _resetAllLbl;

		/// <summary>
		/// The rows are 24 pixels apart: labels at y 14, 38, 62, 86 and 110, and buttons at y 10,
		/// 34, 58, 82 and 106.
		/// </summary>
		public ThresholdOptionsDlg( bool zoom, bool zoomRegion )
		{
			_font = new Font( "Tahoma", 8, FontStyle.Bold );
			this.Width = 126;
			this.Height = 138;
			_buttonPressed = -1;

			_zoom = zoom;
			_zoomRegion = zoomRegion;
			Font font = new Font( "Tahoma", 8, FontStyle.Bold );
			_adjustAllLbl = new CALDAVIOBaseLabel( new Rectangle( 36, 14, 85, 14 ), false );
			_adjustAllLbl.TextFont = font;
			_adjustAllLbl.TextColor = Color.Black;
			_adjustAllLbl.Text = string.Empty;
			_adjustAllLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			this.AddLabel( _adjustAllLbl );

			_adjustRegionLbl = new CALDAVIOBaseLabel( new Rectangle( 36, 38, 85, 14 ), false );
			_adjustRegionLbl.TextFont = font;
			_adjustRegionLbl.TextColor = Color.Black;
			_adjustRegionLbl.Text = string.Empty;
			_adjustRegionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			this.AddLabel( _adjustRegionLbl );

			_zoomInLbl = new CALDAVIOBaseLabel( new Rectangle( 36, 62, 85, 14 ), false );
			_zoomInLbl.TextFont = font;
			_zoomInLbl.TextColor = Color.Black;
			_zoomInLbl.Text = string.Empty;
			_zoomInLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			this.AddLabel( _zoomInLbl );

			_resetRegionLbl = new CALDAVIOBaseLabel( new Rectangle( 36, 86, 85, 14 ), false );
			_resetRegionLbl.TextFont = font;
			_resetRegionLbl.TextColor = Color.Black;
			_resetRegionLbl.Text = string.Empty;
			_resetRegionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			this.AddLabel( _resetRegionLbl );

			_resetAllLbl = new CALDAVIOBaseLabel( new Rectangle( 36, 110, 85, 14 ), false );
			_resetAllLbl.TextFont = font;
			_resetAllLbl.TextColor = Color.Black;
			_resetAllLbl.Text = string.Empty;
			_resetAllLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
			this.AddLabel( _resetAllLbl );

			// In region mode the two shown labels move up to the first two rows, before
			// SetupTextRectangles reads their TextRect values.
			if ( _zoomRegion )
			{
				_adjustRegionLbl.TextRect = new Rectangle( 36, 14, 85, 14 );
				_resetRegionLbl.TextRect = new Rectangle( 36, 37, 85, 14 );
			}

			// Must run after any TextRect moves, so the stored rectangles match where the labels
			// are drawn.
			SetupTextRectangles();
			
			Assembly assembly = Assembly.GetExecutingAssembly();
			Stream stream = assembly.GetManifestResourceStream( "VelroVan.SetupJob.Graphics.adjustThresholds.ico" );
			Icon[] icons = new Icon[]
				{ new Icon(stream, 18,18) };
			_adjustAllBtn = new IconButton( icons );
			_adjustAllBtn.Location = new System.Drawing.Point(10, 10);

			stream = assembly.GetManifestResourceStream( "VelroVan.SetupJob.Graphics.adjustRegion.ico" );
			icons = new Icon[]
				{ new Icon(stream, 18,18) };
			_adjustRegionBtn = new IconButton( icons );
			_adjustRegionBtn.Location = new System.Drawing.Point(10, 34);

			stream = assembly.GetManifestResourceStream( "VelroVan.SetupJob.Graphics.zoomIn.ico" );
			icons = new Icon[]
				{ new Icon(stream, 18,18) };
			_zoomInBtn = new IconButton( icons );
			_zoomInBtn.Location = new System.Drawing.Point(10, 58);

			stream = assembly.GetManifestResourceStream( "VelroVan.SetupJob.Graphics.resetRegion.ico" );
			icons = new Icon[]
				{ new Icon(stream, 18,18) };
			_resetRegionBtn = new IconButton( icons );
			_resetRegionBtn.Location = new System.Drawing.Point(10, 82);

			stream = assembly.GetManifestResourceStream( "VelroVan.SetupJob.Graphics.resetAll.ico" );
			icons = new Icon[]
				{ new Icon(stream, 18,18) };
			_resetAllBtn = new IconButton( icons );
			_resetAllBtn.Location = new System.Drawing.Point(10, 106);

			_adjustAllBtn.Click += new System.EventHandler(this.OptionButtonClicked);
			_adjustRegionBtn.Click += new System.EventHandler(this.OptionButtonClicked);
			_zoomInBtn.Click += new System.EventHandler(this.OptionButtonClicked);
			_resetRegionBtn.Click += new System.EventHandler(this.OptionButtonClicked);
			_resetAllBtn.Click += new System.EventHandler(this.OptionButtonClicked);		

			_adjustAllBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseDown);
			_adjustRegionBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseDown);
			_zoomInBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseDown);
			_resetRegionBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseDown);
			_resetAllBtn.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseDown);	

			_adjustAllBtn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseUp);
			_adjustRegionBtn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseUp);
			_zoomInBtn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseUp);
			_resetRegionBtn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseUp);
			_resetAllBtn.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ButtonMouseUp);

			this.Controls.Add( _adjustAllBtn );
			this.Controls.Add( _adjustRegionBtn );
			this.Controls.Add( _zoomInBtn );
			this.Controls.Add( _resetRegionBtn );
			this.Controls.Add( _resetAllBtn );
				
			// Region mode removes the three unused buttons and shifts the remaining two up. Height
			// 66 covers the rows at y 10 and 34 with 18-pixel icons.
			if ( _zoomRegion )
			{
				this.Controls.Remove( _adjustAllBtn );
				this.Controls.Remove( _resetAllBtn );
				this.Controls.Remove( _zoomInBtn );

				_adjustRegionBtn.Location = new Point( 10, 10 );
				_resetRegionBtn.Location = new Point( 10, 34 );

				this.Height = 66;
				this.AddLabel( _adjustRegionLbl );
				this.AddLabel( _resetRegionLbl );
			}
				
			else
			{
				this.AddLabel( _adjustAllLbl );
				this.AddLabel( _zoomInLbl );
				this.AddLabel( _resetAllLbl );
			}				

			this.DragAbility = DragState.DIALOG_DRAG_ONLY;
			this.ShowTitleBar = false;
		}	

		/// <summary>
		/// result carries the same 0 to 4 code that Result returns.
		/// </summary>
		public delegate void ThresholdDlgEvent(object sender, int result);
		public event ThresholdDlgEvent ButtonClicked;

		public int Result
		{
			get{ return _result; }
		}
				
		#region Graphics

		/// <summary>
		/// Draws into the shared _bitmap before base.OnPaint runs. The pressed row, if any, is
		/// filled with the popup background colour, then the labels for the current layout are
		/// drawn over it.
		/// </summary>
		protected override void OnPaint( PaintEventArgs e )
		{
			Graphics g = Graphics.FromImage( _bitmap );
			Color bkgndColor = MatrixColors._PopupDlgBackground;

			switch ( _buttonPressed )
			{
				case 0:
					BaseGlobals.FillRectangle( g, bkgndColor, _adjustAllRect, false );
					break;
				case 1:
					BaseGlobals.FillRectangle( g, bkgndColor, _adjustRegionRect, false );
					break;
				case 2:
					BaseGlobals.FillRectangle( g, bkgndColor, _zoomInRect, false );
					break;
				case 3:
					BaseGlobals.FillRectangle( g, bkgndColor, _resetRegionRect, false );
					break;
				case 4:
					BaseGlobals.FillRectangle( g, bkgndColor, _resetAllRect, false );
					break;
			}

			if ( _zoomRegion )
			{
				_adjustRegionLbl.OnDraw( g, false );
				_resetRegionLbl.OnDraw( g, false );
			}
				
			else
			{ 
				_adjustAllLbl.OnDraw( g, false );
				_adjustRegionLbl.OnDraw( g, false );
				_zoomInLbl.OnDraw( g, false );
				_resetRegionLbl.OnDraw( g, false );
				_resetAllLbl.OnDraw( g, false );
			}

			base.OnPaint( e );
			g.Dispose();
		}

		/// <summary>
		/// Nothing happens, and _result keeps its old value, when no handler is attached. The code
		/// is set before the event is raised, so handlers can read Result as well as the argument.
		/// </summary>
		private void OptionButtonClicked( object sender, System.EventArgs e )
		{
			if ( ButtonClicked != null )
			{
				_result = -1;

				if ( sender == _adjustAllBtn )
					_result = 0;

				else if( sender == _adjustRegionBtn )
					_result = 1;

				else if ( sender == _zoomInBtn )
					_result = 2;

				else if ( sender == _resetRegionBtn )
					_result = 3;

				else if ( sender == _resetAllBtn )
					_result = 4;

				ButtonClicked( sender, _result );
				// Marks that a click was reported, so the following ButtonMouseUp skips its
				// invalidation.
				_clicked = true;
			}
		}
		#endregion

		/// <summary>
		/// Sets each label's text from the two mode flags, then copies its TextRect. In region mode
		/// both region labels read as the bins wording, whatever _zoom is. For example, zoom true
		/// and zoomRegion false gives Adjust Bin, Zoom Out and Reset Bin.
		/// </summary>
		private void SetupTextRectangles()
		{
			Graphics g = Graphics.FromImage( _bitmap );
				
			_adjustAllLbl.Text = CALDAVIOMatrixStrings.STR("Adjust All");
			_adjustAllRect = _adjustAllLbl.TextRect;

			if ( _zoom )
			{
				_adjustRegionLbl.Text = CALDAVIOMatrixStrings.STR("Adjust Bin");

				if ( _zoomRegion )
					_adjustRegionLbl.Text = CALDAVIOMatrixStrings.STR("Adjust Bins");
			}
				
			else
			{
				_adjustRegionLbl.Text = CALDAVIOMatrixStrings.STR("Adjust Region");

				if ( _zoomRegion )
					_adjustRegionLbl.Text = CALDAVIOMatrixStrings.STR("Adjust Bins");
			}
			
			_adjustRegionRect = _adjustRegionLbl.TextRect;

			if ( _zoom )
				_zoomInLbl.Text = CALDAVIOMatrixStrings.STR("Zoom Out");

			else
				_zoomInLbl.Text = CALDAVIOMatrixStrings.STR("Zoom In");

			_zoomInRect = _zoomInLbl.TextRect;

			if ( _zoom )
			{ 
				_resetRegionLbl.Text = CALDAVIOMatrixStrings.STR("Reset Bin");

				if ( _zoomRegion )
				_resetRegionLbl.Text = CALDAVIOMatrixStrings.STR("Reset Bins");
			}
				
			else
			{
				_resetRegionLbl.Text = CALDAVIOMatrixStrings.STR("Reset Region");

				if ( _zoomRegion )
					_resetRegionLbl.Text = CALDAVIOMatrixStrings.STR("Reset Bins");
			}

			_resetRegionRect = _resetRegionLbl.TextRect;
		
			_resetAllLbl.Text = CALDAVIOMatrixStrings.STR("Reset All");
			_resetAllRect = _resetAllLbl.TextRect;

			// Region mode clears the rectangles of the three hidden options to empty ones. The hit
			// tests and invalidations below all work from these fields.
			if ( _zoomRegion )
			{
				_adjustAllRect = new Rectangle( 0, 0, 0, 0 );
				_zoomInRect = new Rectangle( 0, 0, 0, 0 );
				_resetAllRect = new Rectangle( 0, 0, 0, 0 );
			}

			g.Dispose();
		}

		/// <summary>
		/// Handles presses on the label text rather than on the button controls. The first row
		/// whose adjusted rectangle contains the point wins, and it is marked pressed through
		/// ButtonMouseDown, as if its button had been pressed.
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs e )
		{
			_buttonPressed = -1;

			if ( e.Button == MouseButtons.Left )
			{
				if ( BaseGlobals.MultiAdjust( _adjustAllRect, true, true, false ).Contains( e.X, e.Y ) )
				{ 
					ButtonMouseDown( _adjustAllBtn, null );
					_buttonPressed = 0;
				}
				
				else if ( BaseGlobals.MultiAdjust( _adjustRegionRect, true, true, false ).Contains( e.X, e.Y ) )
				{ 
					ButtonMouseDown( _adjustRegionBtn, null );
					_buttonPressed = 1;
				}
					
				else if ( BaseGlobals.MultiAdjust( _zoomInRect, true, true, false ).Contains( e.X, e.Y ) )
				{ 
					ButtonMouseDown( _zoomInBtn, null );
					_buttonPressed = 2;
				}
					
				else if ( BaseGlobals.MultiAdjust( _resetRegionRect, true, true, false ).Contains( e.X, e.Y ) )
				{ 
					ButtonMouseDown( _resetRegionBtn, null );
					_buttonPressed = 3;
				}
					
				else if ( BaseGlobals.MultiAdjust( _resetAllRect, true, true, false ).Contains( e.X, e.Y ) )
				{ 
					ButtonMouseDown( _resetAllBtn, null );
					_buttonPressed = 4;
				}
			}

			// A press outside every row, or with another button, goes to the base dialog handling.
			// A press on a row goes to the label collection instead of the base.
			if ( _buttonPressed == -1 )
			{ 	
				base.OnMouseDown( e );
				return;
			}

			_labels.LabelMouseDown( e, 0 );
		}

		/// <summary>
		/// Completes a label press. A click fires only if the release lies in the same row that was
		/// pressed. For example, a press on row 2 (zoom) released inside row 3's rectangle fires
		/// nothing.
		/// </summary>
		protected override void OnMouseUp( MouseEventArgs e )
		{
			base.OnMouseUp( e );

			if ( e.Button == MouseButtons.Left )
			{ 
				// Copied because ButtonMouseUp resets _buttonPressed to -1 before the click checks
				// run.
				int casePressed = _buttonPressed;

				switch ( _buttonPressed )
				{
					// These run before OptionButtonClicked, so the _clicked flag set by a click
					// here stays set until the next ButtonMouseUp.
					case 0:   ButtonMouseUp( _adjustAllBtn, null );    break;
					case 1:   ButtonMouseUp( _adjustRegionBtn, null ); break;
					case 2:   ButtonMouseUp( _zoomInBtn, null );       break;
					case 3:   ButtonMouseUp( _resetRegionBtn, null );  break;
					case 4:   ButtonMouseUp( _resetAllBtn, null );     break;
				}				
	
				if ( BaseGlobals.MultiAdjust( _adjustAllRect, true, true, false ).Contains( e.X, e.Y ) && casePressed == 0 )
					OptionButtonClicked( _adjustAllBtn, null );

				else if ( BaseGlobals.MultiAdjust( _adjustRegionRect, true, true, false ).Contains( e.X, e.Y ) && casePressed == 1 )
					OptionButtonClicked( _adjustRegionBtn, null );

				else if ( BaseGlobals.MultiAdjust( _zoomInRect, true, true, false ).Contains( e.X, e.Y ) && casePressed == 2 )
					OptionButtonClicked( _zoomInBtn, null );

				else if ( BaseGlobals.MultiAdjust( _resetRegionRect, true, true, false ).Contains( e.X, e.Y ) && casePressed == 3 )
					OptionButtonClicked( _resetRegionBtn, null );

				else if ( BaseGlobals.MultiAdjust( _resetAllRect, true, true, false ).Contains( e.X, e.Y ) && casePressed == 4 )
					OptionButtonClicked( _resetAllBtn, null );
			}

			// Cleared for every mouse button, so a later paint shows no row as pressed.
			_buttonPressed = -1;
		}

		/// <summary>
		/// Shared by the button MouseDown events and OnMouseDown; e is never read, so callers pass
		/// null. A sender matching no button leaves _buttonPressed unchanged.
		/// </summary>
		private void ButtonMouseDown( object sender, System.Windows.Forms.MouseEventArgs e )
		{			
			if ( sender == _adjustAllBtn )
			{
				// Invalidating the row repaints it through OnPaint, which fills the row now that
				// _buttonPressed is set.
				this.Invalidate( BaseGlobals.MultiAdjust( _adjustAllRect, true, true, false ) );
				_buttonPressed = 0;
			}
				
			else if ( sender == _adjustRegionBtn )
			{ 	
				this.Invalidate( BaseGlobals.MultiAdjust( _adjustRegionRect, true, true, false ) );
				_buttonPressed = 1;
			}
				
			else if ( sender == _zoomInBtn )
			{ 	
				this.Invalidate( BaseGlobals.MultiAdjust( _zoomInRect, true, true, false ) );
				_buttonPressed = 2;
			}
				
			else if ( sender == _resetRegionBtn )
			{ 	
				this.Invalidate( BaseGlobals.MultiAdjust( _resetRegionRect, true, true, false ) );
				_buttonPressed = 3;
			}
				
			else if ( sender == _resetAllBtn )
			{ 	
				this.Invalidate( BaseGlobals.MultiAdjust( _resetAllRect, true, true, false ) );

				_buttonPressed = 4;
			}
		}

		/// <summary>
		/// Clears the press state first. If a click was reported since the last release, that flag
		/// is consumed and no repaint is requested. Otherwise the released row is invalidated so
		/// its pressed fill is redrawn away.
		/// </summary>
		private void ButtonMouseUp( object sender, System.Windows.Forms.MouseEventArgs e )
		{
			_buttonPressed = -1;

			if ( _clicked )
			{ 
				_clicked = false;
				return;
			}

			if ( sender == _adjustAllBtn )
				this.Invalidate( BaseGlobals.MultiAdjust( _adjustAllRect, true, true, false ) );

			else if ( sender == _adjustRegionBtn )
				this.Invalidate( BaseGlobals.MultiAdjust( _adjustRegionRect, true, true, false ) );

			else if ( sender == _zoomInBtn )
				this.Invalidate( BaseGlobals.MultiAdjust( _zoomInRect, true, true, false ) );

			else if ( sender == _resetRegionBtn )
				this.Invalidate( BaseGlobals.MultiAdjust( _resetRegionRect, true, true, false ) );

			else if ( sender == _resetAllBtn )
				this.Invalidate( BaseGlobals.MultiAdjust( _resetAllRect, true, true, false ) );
		}
	}
}
