/*
 * Shows a small pop-up menu with no title bar and up to five icon buttons with captions. The Mode
 * and whether the current sensor supports phase mapping decide which buttons appear, their icons,
 * their captions and the dialog height. Each caption area also works as a button: the dialog's
 * mouse handlers hit-test the zoomed caption rectangles and send the result to the same press,
 * release and click handlers the icon buttons use. A press stores the button's index in
 * _buttonPressed and invalidates its area so OnPaint can fill it. A release inside that same area
 * reports the index and mode through ButtonClicked. ChangeMode switches an existing dialog to
 * another layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using LorvoRa;
using CALDAVIOCommon;
using SSMXProtocol;

namespace VelroVan
{
	public class LaneOptionsDlg : BaseDlgBox
	{
		/// <summary>
		/// Handlers get the sender, the button index (0 to 4 from top to bottom, or -1 if the
		/// sender matched no button) and the mode that was active when the click happened.
		/// </summary>
		public delegate void LaneDlgEvent( object sender, int result, Mode mode );
		private Font _font;
		/// <summary>
		/// Last index passed to ButtonClicked; it stays 0 until a click is handled while a handler
		/// is subscribed.
		/// </summary>
		private int _result;
		/// <summary>
		/// Set after ButtonClicked is raised; the next ButtonMouseUp clears it and skips restoring
		/// the press highlight.
		/// </summary>
		private bool _clicked;
		private Mode _mode;

		private IconButton _button1;
		private IconButton _button2;
		private IconButton _button3;
		private IconButton _button4;
		private IconButton _button5;
		/// <summary>
		/// Index 0 to 4 of the button held down, or -1 for none; OnPaint fills that button's
		/// caption rectangle, and OnMouseDown uses -1 to choose between base dragging and label
		/// handling.
		/// </summary>
		private int _buttonPressed;

		/// <summary>
		/// Zoomed caption rectangles used both as mouse hit areas and as highlight areas;
		/// SetupTextRectangles recomputes all five whenever the mode changes.
		/// </summary>
		private Rectangle _button1Rect;
		private Rectangle _button2Rect;
		private Rectangle _button3Rect;
		private Rectangle _button4Rect;
		private Rectangle _button5Rect;

		private CALDAVIOBaseLabel _button1Lbl;
		private CALDAVIOBaseLabel _button2Lbl;
		private CALDAVIOBaseLabel _button3Lbl;
		private CALDAVIOBaseLabel _button4Lbl;
		private CALDAVIOBaseLabel _button5Lbl;

		/// <summary>
		/// Customizes dialog with various options.
		/// </summary>
		public enum Mode
		{
			beam,
			auto,
			editUniDirectionalLaneStopbarNotDefined,
			/// <summary>
			/// Differs from the "NotDefined" value only in the third caption, "Delete Stop Bar"
			/// instead of "Insert Stop Bar"; both give the same buttons, icons and height.
			/// </summary>
			editUniDirectionalLaneStopbarDefined,
			editBiDirectionalLane,
			saved
		}

		public LaneOptionsDlg(Mode mode) :base()
		{
			_font = new Font("Tahoma", 8.0f, FontStyle.Bold);
			_mode	= mode;
			// Layout uses a 24 px row pitch: buttons sit at x 10 and y 10, 34, 58, 82, 106, and
			// each caption sits 4 px lower at x 36, so row n starts at 10 + 24n.
			Width	= 145;
			// No button is held at start, so the first paint shows no highlight.
			_buttonPressed = -1;

			_button1Lbl				= new CALDAVIOBaseLabel( new Rectangle(36, 14, 90, 14), false );
			_button1Lbl.TextFont	= _font;
			_button1Lbl.TextColor	= Color.Black;
			_button1Lbl.Text		= "";
			_button1Lbl.TextAlign	= CALDAVIOBaseLabel.Alignment.center;

			_button2Lbl				= new CALDAVIOBaseLabel( new Rectangle(36, 38, 90, 14), false );
			_button2Lbl.TextFont	= _font;
			_button2Lbl.TextColor	= Color.Black;
			_button2Lbl.Text		= "";
			_button2Lbl.TextAlign	= CALDAVIOBaseLabel.Alignment.center;

			_button3Lbl				= new CALDAVIOBaseLabel( new Rectangle(36, 62, 90, 14), false );
			_button3Lbl.TextFont	= _font;
			_button3Lbl.TextColor	= Color.Black;
			_button3Lbl.Text		= "";
			_button3Lbl.TextAlign	= CALDAVIOBaseLabel.Alignment.center;

			_button4Lbl				= new CALDAVIOBaseLabel( new Rectangle(36, 86, 90, 14), false );
			_button4Lbl.TextFont	= _font;
			_button4Lbl.TextColor	= Color.Black;
			_button4Lbl.Text		= "";
			_button4Lbl.TextAlign	= CALDAVIOBaseLabel.Alignment.center;

			_button5Lbl				= new CALDAVIOBaseLabel( new Rectangle(36, 110, 90, 14), false );
			_button5Lbl.TextFont	= _font;
			_button5Lbl.TextColor	= Color.Black;
			_button5Lbl.Text		= "";
			_button5Lbl.TextAlign	= CALDAVIOBaseLabel.Alignment.center;

			// Must follow label creation, because it writes captions into the labels and derives
			// the hit rectangles from their text areas.
			SetupTextRectangles();


			//
			// Setup buttons with images and actions.
			//
			Assembly assembly				= Assembly.GetExecutingAssembly();
			// Default icons match beam mode (add, undo, erase); the branches below replace only
			// the streams their mode uses, and stream5 keeps the stoplight icon in every mode.
			Stream stream1					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.addLane.ico");
			Stream stream2					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.undo.ico");
			Stream stream3					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.erase.ico");
			Stream stream4					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.reverseDirection.ico");
			Stream stream5					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.stoplight.ico");

			if( mode == Mode.beam ) 
			{
				// Heights fit the visible rows: 72 for two buttons, 88 for three, 108 for four,
				// with 24 added below when a fifth row is shown.
				Height						= 88;
			}
			else if( mode == Mode.auto )
			{
				stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureAuto.ico");
				stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureAllAuto.ico");
				Height						= 72;
			}
			else if( mode == Mode.editUniDirectionalLaneStopbarNotDefined )
			{
				stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.deleteLane.ico");
				stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertNode.ico");
				stream3						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertStopbar.ico");
				stream4						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.reverseDirection.ico");
				Height						= 108;
			}
			else if( mode == Mode.editUniDirectionalLaneStopbarDefined )
			{
				stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.deleteLane.ico");
				stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertNode.ico");
				stream3						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertStopbar.ico");
				stream4						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.reverseDirection.ico");
				Height						= 108;
			}
			else if( mode == Mode.editBiDirectionalLane )
			{
				stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.deleteLane.ico");
				stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertNode.ico");
				Height						= 72;
			}
			else if( mode== Mode.saved )
			{
				stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureSaved.ico");
				stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureAllSaved.ico");
				Height						= 72;
			}
			Icon[] icons;
			// All five buttons are built with icons even when the mode hides some, so ChangeMode
			// can later add them to Controls without rebuilding them.
			icons							= new Icon[]{new Icon( stream1, 18, 18 ) };
			_button1 						= new IconButton( icons, null );
			_button1.Location				= new Point( 10, 10 );

			icons							= new Icon[]{new Icon( stream2, 18, 18 ) };
			_button2 						= new IconButton( icons, null );
			_button2.Location				= new Point( 10, 34 );

			icons							= new Icon[]{new Icon( stream3, 18, 18 ) };
			_button3 						= new IconButton( icons, null );
			_button3.Location				= new Point( 10, 58 );

			icons							= new Icon[]{new Icon( stream4, 18, 18 ) };
			_button4 						= new IconButton( icons, null );
			_button4.Location				= new Point( 10, 82 );

			icons							= new Icon[]{new Icon( stream5, 18, 18 ) };
			_button5 						= new IconButton( icons, null );
			_button5.Location				= new Point( 10, 106 );


			// Every button shares the same three handlers, which tell buttons apart by comparing
			// the sender with the _buttonN fields.
			_button1.Click					+= new EventHandler( OptionButtonClicked );
			_button2.Click					+= new EventHandler( OptionButtonClicked  );
			_button3.Click					+= new EventHandler( OptionButtonClicked  );
			_button4.Click					+= new EventHandler( OptionButtonClicked  );
			_button5.Click					+= new EventHandler( OptionButtonClicked  );

			_button1.MouseDown				+= new MouseEventHandler( ButtonMouseDown  );
			_button2.MouseDown				+= new MouseEventHandler( ButtonMouseDown  );
			_button3.MouseDown				+= new MouseEventHandler( ButtonMouseDown  );
			_button4.MouseDown				+= new MouseEventHandler( ButtonMouseDown  );
			_button5.MouseDown				+= new MouseEventHandler( ButtonMouseDown  );

			_button1.MouseUp				+= new MouseEventHandler( ButtonMouseUp  );
			_button2.MouseUp				+= new MouseEventHandler( ButtonMouseUp  );
			_button3.MouseUp				+= new MouseEventHandler( ButtonMouseUp  );
			_button4.MouseUp				+= new MouseEventHandler( ButtonMouseUp  );
			_button5.MouseUp				+= new MouseEventHandler( ButtonMouseUp  );

			// Buttons 1 and 2 and their captions appear in every mode; rows 3 to 5 are added only
			// by the branches below.
			Controls.Add(_button1);
			Controls.Add(_button2);

			AddLabel( _button1Lbl );
			AddLabel( _button2Lbl );

			if( mode == Mode.beam )
			{
				Controls.Add(_button3);
				AddLabel( _button3Lbl );
			}
			else if( mode == Mode.editUniDirectionalLaneStopbarNotDefined || mode == Mode.editUniDirectionalLaneStopbarDefined )
			{
				Controls.Add(_button3);
				Controls.Add(_button4);

				AddLabel( _button3Lbl );
				AddLabel( _button4Lbl );

				// The fifth row appears only if the current sensor reports phase map support.
				// Example: a uni-directional edit mode with that support gives 108 + 24 = 132 px.
				if( SSXDriver.CurrentSensor.Supports.PhaseMap )
				{
					Controls.Add(_button5);
					AddLabel( _button5Lbl );
					Height					+= 24;
				}
			}

			DragAbility            = DragState.dragAll;
			ShowTitleBar           = false;
		}

		/// <summary>
		/// Index of the most recent reported choice, the same value sent through ButtonClicked.
		/// </summary>
		public int Result
		{
			get { return _result; }
		}

		public Mode ChangeMode
		{
			// Switches the layout of an open dialog: it updates captions and hit areas, reloads
			// icons for all five buttons, adjusts Height, adds or removes buttons 3 to 5 from
			// Controls, and then repaints at once. Captions are not added or removed here; OnPaint
			// decides from _mode which ones to draw.
			set
			{
				_mode	= value;
				// Runs first so that the new captions and hit rectangles are ready before any
				// repaint or mouse event under the new mode.
				SetupTextRectangles();

				//
				// Setup buttons with images and actions.
				//
				Assembly assembly				= Assembly.GetExecutingAssembly();
				Stream stream1					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.addLane.ico");
				Stream stream2					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.undo.ico");
				Stream stream3					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.erase.ico");
				Stream stream4					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.reverseDirection.ico");
				Stream stream5					= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.stoplight.ico");

				// Beam is missing from this chain, so it keeps the default add, undo and erase
				// icons.
				if( _mode == Mode.auto )
				{
					stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureAuto.ico");
					stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureAllAuto.ico");
					Height						= 72;
				}
				else if( _mode == Mode.editUniDirectionalLaneStopbarNotDefined )
				{
					stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.deleteLane.ico");
					stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertNode.ico");
					stream3						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertStopbar.ico");
					stream4						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.reverseDirection.ico");

					if( SSXDriver.CurrentSensor.Supports.PhaseMap )
					{
						stream5						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.stoplight.ico");
					}
				}
				else if( _mode == Mode.editUniDirectionalLaneStopbarDefined )
				{
					stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.deleteLane.ico");
					stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertNode.ico");
					stream3						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertStopbar.ico");
					stream4						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.reverseDirection.ico");

					if( SSXDriver.CurrentSensor.Supports.PhaseMap )
					{
						stream5						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.stoplight.ico");
					}
				}
				else if( _mode == Mode.editBiDirectionalLane )
				{
					stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.deleteLane.ico");
					stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.insertNode.ico");
				}
				else if( _mode== Mode.saved )
				{
					stream1						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureSaved.ico");
					stream2						= assembly.GetManifestResourceStream("VelroVan.SetupJob.Graphics.captureAllSaved.ico");
					Height						= 72;
				}

				Icon[] icons;
				icons							= new Icon[]{new Icon( stream1, 18, 18 ) };
				_button1.Icons					= icons;

				icons							= new Icon[]{new Icon( stream2, 18, 18) };
				_button2.Icons					= icons;

				icons							= new Icon[]{new Icon( stream3, 18, 18 ) };
				_button3.Icons					= icons;

				icons							= new Icon[]{new Icon( stream4, 18, 18 ) };
				_button4.Icons					= icons;

				icons							= new Icon[]{new Icon( stream5, 18, 18 ) };
				_button5.Icons					= icons;

		
				if( _mode == Mode.beam )
				{
					// Unlike the constructor, heights here go through BaseGlobals.Zoom. Auto and
					// saved set an unzoomed 72 above, and editBiDirectionalLane leaves Height as
					// it was.
					Height						= BaseGlobals.Zoom(88);
					Controls.Add(_button3);
					Controls.Remove(_button4);
					Controls.Remove(_button5);
				}
				else if( _mode == Mode.editUniDirectionalLaneStopbarNotDefined || _mode == Mode.editUniDirectionalLaneStopbarDefined)
				{
					Height						= BaseGlobals.Zoom(108);
					Controls.Add(_button3);
					Controls.Add(_button4);

					if( SSXDriver.CurrentSensor.Supports.PhaseMap )
					{
						Height					+= BaseGlobals.Zoom(24);
						Controls.Add(_button5);
					}
				}
				else
				{
					// Modes with two buttons remove rows 3 to 5; removing a control that is not in
					// the collection changes nothing.
					Controls.Remove(_button3);
					Controls.Remove(_button4);
					Controls.Remove(_button5);
				}

				Invalidate();
				// Refresh paints at once instead of waiting for the invalidated area to be
				// processed.
				this.Refresh();
				
			}
		}
		
		public event LaneDlgEvent ButtonClicked;

		protected override void OnPaint( PaintEventArgs e )
		{
			// Drawing goes into the base class's _bitmap. The held button's caption area is filled
			// with the pop-up background colour first, and the captions are drawn on top of that
			// fill.
			Graphics g					= Graphics.FromImage( _bitmap );
			Brush backBrush				= new SolidBrush(MatrixColors._PopupDlgBackground);

			switch( _buttonPressed )
			{
				case 0:
				{
					g.FillRectangle( backBrush, _button1Rect );
					break;
				}

				case 1:
				{
					g.FillRectangle( backBrush, _button2Rect );
					break;
				}

				case 2:
				{
					g.FillRectangle( backBrush, _button3Rect );
					break;
				}

				case 3:
				{
					g.FillRectangle( backBrush, _button4Rect );
					break;
				}

				case 4:
				{
					g.FillRectangle( backBrush, _button5Rect );
					break;
				}
			}

			_button1Lbl.OnDraw( g, false );
			_button2Lbl.OnDraw( g, false );

			// Captions 3 and 4 are drawn in beam mode as well as in the uni-directional edit
			// modes, while caption 5 also needs phase map support.
			if( _mode == Mode.beam || _mode == Mode.editUniDirectionalLaneStopbarNotDefined || _mode == Mode.editUniDirectionalLaneStopbarDefined )
			{
				_button3Lbl.OnDraw( g, false );
				_button4Lbl.OnDraw( g, false );

				if( SSXDriver.CurrentSensor.Supports.PhaseMap )
				{
					_button5Lbl.OnDraw( g, false );
				}
			}

			// The base paint runs after the bitmap is updated. The Graphics is released only after
			// that, so it stays valid while the base class paints.
			base.OnPaint (e);
			g.Dispose();
		}

		private void OptionButtonClicked(object sender, EventArgs e)
		{
			// Without a subscriber nothing changes: Result keeps its old value and _clicked stays
			// false.
			if( ButtonClicked != null )
			{
				_result		= -1;

				if( sender == _button1 )
				{
					_result		= 0;
				}
				else if( sender == _button2 )
				{
					_result		= 1;
				}
				else if( sender == _button3 )
				{
					_result		= 2;
				}
				else if( sender == _button4 )
				{
					_result		= 3;
				}
				else if( sender == _button5 )
				{
					_result		= 4;
				}

				ButtonClicked( sender, _result, _mode );
				// Set after the event so the ButtonMouseUp that follows the click knows a choice
				// was already reported and leaves the highlight off.
				_clicked	= true;
			}
		}

		/// <summary>
		/// Fills in the captions for the current mode and turns every label's text area into a
		/// zoomed screen rectangle. Labels that the mode does not use keep their earlier text. All
		/// five rectangles are still computed, so OnMouseDown checks the mode before testing rows 3
		/// to 5.
		/// </summary>
		private void SetupTextRectangles()
		{
			Graphics g							= Graphics.FromImage( _bitmap );
			Brush textBrush						= new SolidBrush(Color.Black);


			switch( _mode )
			{
				case Mode.beam:
				{
					_button1Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Add Lane" );
					_button2Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Undo Last Edit" );
					_button3Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Clear Edit Area" );
					break;
				}

				// Auto and saved share captions and differ only in the icons chosen by the
				// constructor or ChangeMode.
				case Mode.auto:
				case Mode.saved:
				{
					_button1Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Capture Lane" );
					_button2Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Capture All" );
					break;
				}

				case Mode.editUniDirectionalLaneStopbarNotDefined:
				{
					_button1Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Delete Lane" );
					_button2Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Insert Node" );
					_button3Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Insert Stop Bar" );
					_button4Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Reverse Lane" );
					_button5Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Phase Mapping" );
					break;
				}


				case Mode.editUniDirectionalLaneStopbarDefined:
				{
					_button1Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Delete Lane" );
					_button2Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Insert Node" );
					_button3Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Delete Stop Bar" );
					_button4Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Reverse Lane" );
					_button5Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Phase Mapping" );
					break;
				}

				case Mode.editBiDirectionalLane:
				{
					_button1Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Delete Lane" );
					_button2Lbl.Text			=  CALDAVIOMatrixStrings.STR( "Insert Node" );
					break;
				}
			}

			_button1Rect						= BaseGlobals.Zoom( _button1Lbl.TextRect );
			_button2Rect						= BaseGlobals.Zoom( _button2Lbl.TextRect );
			_button3Rect						= BaseGlobals.Zoom( _button3Lbl.TextRect );
			_button4Rect						= BaseGlobals.Zoom( _button4Lbl.TextRect );
			_button5Rect						= BaseGlobals.Zoom( _button5Lbl.TextRect );

			g.Dispose();
		}

		/// <summary>
		/// Lets a left press on a caption act like a press on its icon button. Rows 1 and 2 are
		/// tested in every mode; row 3 only in beam and uni-directional edit modes; rows 4 and 5
		/// only in the uni-directional edit modes, and row 5 only with phase map support.
		/// </summary>
		protected override void OnMouseDown( MouseEventArgs e )
		{
			_buttonPressed	= -1;

			if( e.Button == MouseButtons.Left )
			{
				if( _button1Rect.Contains( e.X, e.Y ) )
				{
					ButtonMouseDown( _button1, null );
				}
				else if( _button2Rect.Contains( e.X, e.Y ) )
				{
					ButtonMouseDown( _button2, null );
				}
				else if( _mode == Mode.beam ) 
				{
					if( _button3Rect.Contains( e.X, e.Y ) )
					{
						ButtonMouseDown( _button3, null );
					}
				}
				else if( _mode == Mode.editUniDirectionalLaneStopbarNotDefined || _mode == Mode.editUniDirectionalLaneStopbarDefined )
				{
					if( _button3Rect.Contains( e.X, e.Y ) )
					{
						ButtonMouseDown( _button3, null );
					}
					else if( _button4Rect.Contains( e.X, e.Y ) )
					{
						ButtonMouseDown( _button4, null );
					}
					else if( _button5Rect.Contains( e.X, e.Y ) && SSXDriver.CurrentSensor.Supports.PhaseMap )
					{
						ButtonMouseDown( _button5, null );
					}
				}
			}

			//
			// ALWAYS route base functionality
			//
			if( _buttonPressed == -1 )
			{
				base.OnMouseDown (e);
			}
			else
			{
				_labels.LabelMouseDown( e, 0 );
			}
		}

		protected override void OnMouseUp( MouseEventArgs e )
		{
			// The base handler runs before any choice is reported, whichever button was released.
			base.OnMouseUp( e );

			if( e.Button == MouseButtons.Left )
			{
				// Saved before the switch because ButtonMouseUp resets _buttonPressed, and this
				// copy is what checks that the release landed on the same row that was pressed.
				int buttonPressed	= _buttonPressed;

				switch( _buttonPressed )
				{
					case 0:
					{
						ButtonMouseUp( _button1, null );
						break;
					}

					case 1:
					{
						ButtonMouseUp( _button2, null );
						break;
					}

					case 2:
					{
						ButtonMouseUp( _button3, null );
						break;
					}

					case 3:
					{
						ButtonMouseUp( _button4, null );
						break;
					}

					case 4:
					{
						ButtonMouseUp( _button5, null );
						break;
					}
				}

				// A click counts only if press and release happen on the same caption. Example:
				// pressing row 0 and releasing over row 1 clears the highlight but reports
				// nothing.
				if( _button1Rect.Contains( e.X, e.Y ) && buttonPressed == 0 )
				{
					OptionButtonClicked( _button1, null );
				}
				else if( _button2Rect.Contains( e.X, e.Y ) && buttonPressed == 1 )
				{
					OptionButtonClicked( _button2, null );
				}
				else if( _button3Rect.Contains( e.X, e.Y ) && buttonPressed == 2 )
				{
					OptionButtonClicked( _button3, null );
				}
				else if( _button4Rect.Contains( e.X, e.Y ) && buttonPressed == 3 )
				{
					OptionButtonClicked( _button4, null );
				}
				else if( _button5Rect.Contains( e.X, e.Y ) && buttonPressed == 4 )
				{
					OptionButtonClicked( _button5, null );
				}
			}

			// At this point _clicked is still false when ButtonMouseUp runs, so that call restores
			// the index; this line then clears it so the next paint drops the highlight.
			_buttonPressed	= -1;
		}

		/// <summary>
		/// Maps a button to its index and invalidates only its caption rectangle, so OnPaint draws
		/// that area in the held state. A sender that matches no button leaves the state unchanged.
		/// </summary>
		private void ButtonMouseDown(object sender, MouseEventArgs e)
		{
			if( sender == _button1 )
			{
				_buttonPressed	= 0;
				Invalidate( _button1Rect );
			}
			else if( sender == _button2 )
			{
				_buttonPressed	= 1;
				Invalidate( _button2Rect );
			}
			else if( sender == _button3 )
			{
				_buttonPressed	= 2;
				Invalidate( _button3Rect );
			}
			else if( sender == _button4 )
			{
				_buttonPressed	= 3;
				Invalidate( _button4Rect );
			}
			else if( sender == _button5 )
			{
				_buttonPressed	= 4;
				Invalidate( _button5Rect );
			}
		}

		/// <summary>
		/// Clears the held state, then consumes a pending _clicked flag if there is one. With no
		/// pending click it restores the button's index and invalidates its area, so the highlight
		/// stays until a caller resets _buttonPressed again.
		/// </summary>
		private void ButtonMouseUp(object sender, MouseEventArgs e)
		{
			_buttonPressed	= -1;

			if( _clicked )
			{
				_clicked		= false;
			}
			else
			{
				if( sender == _button1 )
				{
					_buttonPressed	= 0;
					Invalidate( _button1Rect );
				}
				else if( sender == _button2 )
				{
					_buttonPressed	= 1;
					Invalidate( _button2Rect );
				}
				else if( sender == _button3 )
				{
					_buttonPressed	= 2;
					Invalidate( _button3Rect );
				}
				else if( sender == _button4 )
				{
					_buttonPressed	= 3;
					Invalidate( _button4Rect );
				}
				else if( sender == _button5 )
				{
					_buttonPressed	= 4;
					Invalidate( _button5Rect );
				}
			}
		}
	}
}
