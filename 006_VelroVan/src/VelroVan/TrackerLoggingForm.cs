/*
 * Shows the trackers reported live by the current sensor, drawn over its beam cone and lane
 * outlines, and can write each batch of trackers to a text log file. The constructor reads the
 * orientation, lane configuration and log path, builds the beam and perimeter polygons in
 * SetGroundZero, then starts a FetchSensorData request. A 45 ms timer (TrackerTimerTick) turns the
 * returned packets into one Tracker array, invalidates the screen areas of the old and new
 * trackers, and passes the batch to LogTrackerData. All painting goes through an offscreen bitmap,
 * and every sensor-space point passes through TransformLocation, which depends on _sensorLocation
 * and _groundZero. The on/off switch opens a LoadSaveLog and runs a one-second elapsed-time timer,
 * and closing the form saves the log path back to the registry.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using SSMXProtocol;
using LorvoRa;
using SSMCommon;
using TelreRio;

namespace VelroVan
{
  public class TrackerLoggingForm : BaseForm
  {
    /// <summary>
    /// Multiplier from sensor units to form pixels, used by every TransformLocation overload;
    /// TransformLocationToSensor divides by it to go back. Example: a sensor offset of 10 becomes
    /// 10 * 1.4285715 ≈ 14.29 pixels from _groundZero.
    /// </summary>
    private const float ZoomFactor = 1.4285715f;
    /// <summary>
    /// Scales the unit beam and perimeter outlines in SetGroundZero. The 100-unit arc becomes 140,
    /// and 140 * ZoomFactor = 200 pixels, which matches the 200-pixel spacing between the
    /// _groundZero corners.
    /// </summary>
    private const float BeamScale = 1.4f;
    /// <summary>
    /// Root key handle passed to BaseRegistry when the log path is read and written.
    /// </summary>
    private const uint HKEY_CURRENT_USER = 0x80000001;
    /// <summary>
    /// Button-set code passed to every MessageDlg this form shows.
    /// </summary>
    private const int DialogButtonsOk = 4;

    /// <summary>
    /// _closeMe is assigned in OnClosing just before it is tested. _loadFailure is set only when
    /// FetchLaneConfig fails during construction and is exposed through LoadFailure.
    /// </summary>
    bool _closeMe, _loadFailure;
    /// <summary>
    /// Elapsed-time timer, enabled only while logging is switched on. After a failed log open its
    /// interval drops to 10 ms, so LogTimerTick turns the switch back off almost at once.
    /// </summary>
    Timer _timer;
    /// <summary>
    /// Redraws the date/time area every 50 ms; it is enabled from construction and never disabled
    /// here.
    /// </summary>
    Timer _timeTimer;
    Icon _folderIcon, _viewLogIcon;
    OnOffSwitch _loggingSwitch;
    string _elapsedTime;
    /// <summary>
    /// _folderClick and _viewClick are set on mouse down inside the matching icon rectangle and
    /// make OnPaint highlight it. OnMouseUp clears them after deciding whether to act.
    /// </summary>
    bool _folderClick;
    bool _viewClick;
    public PortalsPanel _portals;
    BrowseCtrl _fileBrowser;
    /// <summary>
    /// Viewer used when not on the full framework. FormClosed sets it back to null, so the next
    /// view click builds a new viewer instead of showing a closed one.
    /// </summary>
    FileViewerForm _fileViewerForm;

    /// <summary>
    /// These rectangles are in reference coordinates. The mouse and timer handlers pass them
    /// through BaseGlobals.MultiAdjust before hit testing or invalidating.
    /// </summary>
    Rectangle _folderRect;
    Rectangle _viewLogRect;
    Rectangle _elapsedTimeRect;

    /// <summary>
    /// Holds one of the four SSXDriver sticker constants. It selects the axis mapping in
    /// TransformLocation and the corner glyph in DrawSensor. FetchPrefsFromRegistry sets it first,
    /// and SetGroundZero then overwrites it.
    /// </summary>
    int _sensorLocation;

    string _logFile;
    /// <summary>
    /// Null until a switch-on opens the file. It is reset to null if opening throws.
    /// </summary>
    LoadSaveLog _logger;
    /// <summary>
    /// Grows by one second per LogTimerTick, so it counts ticks rather than reading the wall clock.
    /// </summary>
    TimeSpan _span;

    /// <summary>
    /// Set by the catch block in LoggingSwitchedOn and cleared by the next LogTimerTick after it
    /// turns logging off.
    /// </summary>
    bool _loggingError = false;

    /// <summary>
    /// Polls _fetchTrackers every 45 ms. FetchTrackers and StopTrackers disable it while the
    /// request is replaced or cancelled.
    /// </summary>
    Timer _trackerTimer;
    /// <summary>
    /// _oldTrackers is the batch drawn by the last paint, so the next InvalidateTrackers can erase
    /// its screen areas. _newTrackers holds copies of the latest batch, to be drawn. DrawTrackers
    /// hands the new array over to _oldTrackers after painting.
    /// </summary>
    Tracker[] _oldTrackers;
    Tracker[] _newTrackers;
    /// <summary>
    /// The pending background tracker request. FetchTrackers replaces it, and StopTrackers cancels
    /// it and sets it to null.
    /// </summary>
    FetchSensorData _fetchTrackers;

    /// <summary>
    /// _groundZero is the form-pixel position of the sensor origin, set in SetGroundZero. The two
    /// polygons are in BeamScale-scaled sensor units and are transformed each paint.
    /// </summary>
    FPoint _groundZero;
    Polygon _beamPoly;
    Polygon _perimeterPoly;

    /// <summary>
    /// Built from all of the current sensor's lanes in FetchLaneConfig. It stays null if that
    /// method returns false.
    /// </summary>
    LaneList _editLaneList;

    SSMBaseLabel _dateTimeLbl;
    SSMBaseLabel _dateLbl;
    SSMBaseLabel _timeLbl;
    SSMBaseLabel _elapsedTimeLbl;

    /// <summary>
    /// The order matters here. FetchPrefsFromRegistry must run before _fileBrowser.FilePath reads
    /// _logFile, and SetGroundZero must run before any paint uses _groundZero or the polygons. If
    /// the lane query fails, the constructor shows a dialog and returns early with LoadFailure
    /// true, skipping the status labels and the first tracker fetch.
    /// </summary>
    public TrackerLoggingForm( ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip ) 
      : base( ref parent, pos, startIcon, taskbar, sip )
    {
      Assembly asm = Assembly.GetExecutingAssembly();

      // Two embedded icons: a 32-pixel one for Icon and a MultiAdjust-sized 16-pixel one for
      // IconCE.
      Stream str = asm.GetManifestResourceStream( "VelroVan.ToolsJob.Graphics.tracker_loggingT.ico" );
      Icon ico = new Icon( str, 32, 32 );
      base.Icon = ico;
      str = asm.GetManifestResourceStream( "VelroVan.ToolsJob.Graphics.tracker_logging.ico" );
      base.IconCE = new Icon( str, BaseGlobals.MultiAdjust( 16, true, true ), BaseGlobals.MultiAdjust( 16, true, true ) );

      this.Text = SSMMatrixStrings.STR( "Tracker Logging" );
      this.BackColor = SSMColors._FormBackground;
      this.ShowTitleBar = true;

      FetchPrefsFromRegistry();

      this.ActualLocation = pos;
      _folderIcon = new Icon( asm.GetManifestResourceStream( "VelroVan.ToolsJob.Graphics.folderOpen.ico" ), 21, 21 );
      _viewLogIcon = new Icon( asm.GetManifestResourceStream( "VelroVan.ToolsJob.Graphics.viewLog.ico" ), 32, 32 );

      _timer = new Timer();
      _timer.Interval = 1000;
      _timer.Tick += new EventHandler( LogTimerTick );
      _timer.Enabled = false;

      _loggingSwitch = new OnOffSwitch( 1 );
      _loggingSwitch.Location = BaseGlobals.MultiAdjust( new Point( 38, 267 ), true, true, true );
      // The label bounds are shifted by ReferencePt only, not scaled by MultiAdjust as the switch
      // location is.
      _loggingSwitch.TextBounds = new Rectangle( 43 + BaseGlobals.ReferencePt.X, 267 + BaseGlobals.ReferencePt.Y, 50, 20 );
      _loggingSwitch.BackColor = Color.White;
      _loggingSwitch.SwitchedOn += new OnOffSwitch.SwitchEvent( this.LoggingSwitchedOn );
      _loggingSwitch.SwitchedOff += new OnOffSwitch.SwitchEvent( this.LoggingSwitchedOff );
      _loggingSwitch.Visible = true;
      _loggingSwitch.LabelMouseDown += new OnOffSwitch.SwitchLabelEvent( this.LabelMouseDown );
      _loggingSwitch.LabelMouseUp += new OnOffSwitch.SwitchLabelEvent( this.LabelMouseUp );
      // Registers the switch label with the form's label handling; LabelMouseDown and LabelMouseUp
      // below forward to it.
      AddLabel( _loggingSwitch.Label );
      _elapsedTime = "00:00:00";
      this.Controls.Add( _loggingSwitch );

      _timeTimer = new Timer();
      _timeTimer.Interval = 50;
      _timeTimer.Tick += new EventHandler( TimeTimerTick );
      _timeTimer.Enabled = true;

      _fileBrowser = new BrowseCtrl( false );
      _fileBrowser.ReadOnly = true;
      _fileBrowser.SaveFile = true;
      _fileBrowser.Filter = SSMMatrixStrings.STR( "SSX Log Files" ) + " (*.txt)|*.txt";
      _fileBrowser.Title = SSMMatrixStrings.STR( "Select Tracker Log File" );
      _fileBrowser.Parent = this;
      // Starts the browser on the path read from the registry. The browser is hidden and is shown
      // only as a dialog from OnMouseUp.
      _fileBrowser.FilePath = _logFile;
      _fileBrowser.Visible = false;

      // These match where OnPaint draws the icons: the folder icon at (11,269) lies inside
      // _folderRect, and the view-log icon at (151,262) lies inside _viewLogRect.
      _folderRect = new Rectangle( 8, 265, 27, 23 );
      _viewLogRect = new Rectangle( 151, 261, 32, 32 );
      _elapsedTimeRect = new Rectangle( 87, 271, 55, 14 );

      _trackerTimer = new Timer();
      _trackerTimer.Interval = 45;
      _trackerTimer.Tick += new EventHandler( TrackerTimerTick );
      _trackerTimer.Enabled = false;

      this.SetGroundZero();
      // If no lane configuration can be read, the form marks itself failed and skips the rest of
      // its setup.
      if ( !FetchLaneConfig() )
      {
        Cursor.Current = Cursors.Default;

        _loadFailure = true;
        Rectangle formBounds = new Rectangle( this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height );
        MessageDlg dlg = new MessageDlg( SSMMatrixStrings.STR( "Failed to retrieve lane configuration!" ), DialogButtonsOk, true, formBounds, 0, 180, 100 );
        dlg.Text = SSMMatrixStrings.STR( "Query failed!" );
        dlg.Icon = this.Icon;
        dlg.ShowDialog();

        Cursor.Current = Cursors.Default;
        return;
      }
      // One small font shared by the three date/time labels; the elapsed-time label gets its own
      // bold font.
      Font stats = new Font( "Tahoma", 7, FontStyle.Regular );

      _dateTimeLbl = new SSMBaseLabel( new Rectangle( 180, 258, 53, 12 ), false );
      _dateTimeLbl.TextFont = stats;
      _dateTimeLbl.TextColor = Color.Black;
      _dateTimeLbl.Text = SSMMatrixStrings.STR( "Date/Time" );
      _dateTimeLbl.TextAlign = SSMBaseLabel.Alignment.TopCenter;
      AddLabel( _dateTimeLbl );

      _dateLbl = new SSMBaseLabel( new Rectangle( 180, 270, 53, 12 ), false );
      _dateLbl.TextFont = stats;
      _dateLbl.TextColor = Color.Black;
      _dateLbl.Text = "";
      _dateLbl.TextAlign = SSMBaseLabel.Alignment.TopCenter;
      AddLabel( _dateLbl );

      _timeLbl = new SSMBaseLabel( new Rectangle( 180, 281, 53, 12 ), false );
      _timeLbl.TextFont = stats;
      _timeLbl.TextColor = Color.Black;
      _timeLbl.Text = "";
      _timeLbl.TextAlign = SSMBaseLabel.Alignment.TopCenter;
      AddLabel( _timeLbl );

      _elapsedTimeLbl = new SSMBaseLabel( new Rectangle( 87, 269, 55, 17 ), false );
      _elapsedTimeLbl.TextFont = new Font( "Tahoma", 8, FontStyle.Bold );
      _elapsedTimeLbl.TextColor = Color.Black;
      _elapsedTimeLbl.Text = "";
      _elapsedTimeLbl.TextAlign = SSMBaseLabel.Alignment.TopCenter;
      AddLabel( _elapsedTimeLbl );

      // Starts the first tracker request and enables _trackerTimer, so tracker drawing begins only
      // after the labels exist.
      FetchTrackers( true );
    }

    /// <summary>
    /// Cancels the pending tracker request and stops its poll timer before the base form is
    /// disposed.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      StopTrackers();
      base.Dispose( disposing );
    }

    public bool LoadFailure
    {
      get { return _loadFailure; }
    }

    /// <summary>
    /// C runtime _spawnl. It is called with mode 1, which that runtime defines as _P_NOWAIT, so
    /// Notepad starts without blocking this form.
    /// </summary>
    [DllImport( "msvcrt.dll", EntryPoint = "_spawnl" )]
    private static extern int SpawnApp( int mode, string cmdname, string app, string arg1, string none );

    /// <summary>
    /// Win32 call that writes the Windows directory into the buffer, up to maxSize characters.
    /// </summary>
    [DllImport( "kernel32.dll", EntryPoint = "GetWindowsDirectory", SetLastError = true )]
    private static extern int GetWindowsDirectory( StringBuilder sb, int maxSize );

    #region Drawing

    /// <summary>
    /// Fills the lane's perimeter with the given colour and outlines it in white. A lane with no
    /// perimeter draws nothing.
    /// </summary>
    private void DrawLaneComponents( Graphics g, Color color, Lane lane )
    {
      if ( lane.Perimeter != null )
      {
        FPoint[] points = this.TransformLocation( lane.Perimeter.FPoints );
        BaseGlobals.FillPolygon( g, color, points, false );
        BaseGlobals.DrawPolygon( g, Color.White, points, false );
      }
    }

    /// <summary>
    /// Draws only lanes whose state is nonzero and below LaneError, the same test FetchLaneConfig
    /// uses to count usable lanes. Each stop bar is drawn right after its own lane, so it sits
    /// above that lane's fill.
    /// </summary>
    private void DrawLanes( Graphics g )
    {
      Color c = MatrixColors._Lane;
      Lane[] lanes = _editLaneList.UnselectedLanes;
      if ( lanes.Length != 0 )
      {
        for ( int lane = 0 ; lane < lanes.Length ; ++lane )
        {
          // Lanes with state zero or state LaneError and above are skipped entirely.
          if ( lanes[ lane ].State != 0 && lanes[ lane ].State < Lane.LaneState.LaneError )
          {
            DrawLaneComponents( g, c, lanes[ lane ] );
            // Now Draw the Stopbar suggestion on top of the lane polygons
            if ( lanes[ lane ].State != 0 && lanes[ lane ].State != Lane.LaneState.LaneInit && lanes[ lane ].StopbarStatus == Lane.StopbarState.Exists && lanes[ lane ].StopbarPolygon.Length > 0 )
            {
              // Reached only for lanes past LaneInit that report an existing, non-empty stop bar
              // polygon.
              FPoint[] points = this.TransformLocation( lanes[ lane ].StopbarPolygon );
              BaseGlobals.FillPolygon( g, MatrixColors._Stopbar, points, false );
              BaseGlobals.DrawPolygon( g, MatrixColors._Border, points, false );
            }
          }
        }
      }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Counts the usable lanes already held for the current sensor. Only when there are none does
    /// it query lanes 0 to 9 from the sensor, one SavedPathGetMsg each. The first failed exchange
    /// returns false at once, leaving earlier lanes already replaced: if lane 3 fails, lanes 0 to 2
    /// are updated and _editLaneList stays null. The list is then built from every lane, whatever
    /// its state.
    /// </summary>
    private bool FetchLaneConfig()
    {
      int numLanes = 0;
      for ( int lane = 0 ; lane < SSXDriver.CurrentSensor.Lanes.Count ; ++lane )
      {
        if ( SSXDriver.CurrentSensor.Lanes[ lane ].State != 0 && SSXDriver.CurrentSensor.Lanes[ lane ].State < Lane.LaneState.LaneError )
          ++numLanes;
      }

      if ( numLanes == 0 )
      {
        for ( int lane = 0 ; lane < 10 ; ++lane )
        {
          SavedPathGetMsg msg = new SavedPathGetMsg( lane );
          if ( msg.Communicate() )
          {
            SSXDriver.CurrentSensor.Lanes[ lane ] = msg.Lane;
          }
          else
          {
            return false;
          }
        }
      }
      _editLaneList = new LaneList( SSXDriver.CurrentSensor.Lanes.ToArray(), LaneList.ListType.working );
      return true;
    }

    /// <summary>
    /// Reads the log path from value "LogFile" under RegistryBaseKeyName + "Logging", the same key
    /// SavePrefsToRegistry writes.
    /// </summary>
    private void FetchPrefsFromRegistry()
    {
      BaseRegistry baseReg = new BaseRegistry( BaseGlobals.FullFramework );

      _sensorLocation = SSXDriver.UIOrientation;
      _logFile = baseReg.GetString( HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + "Logging", "LogFile" );
    }

    /// <summary>
    /// The poll timer is off while the request is swapped, and _newTrackers is cleared so the next
    /// paint draws no stale batch. Any earlier request is cancelled before the new FetchSensorData
    /// of type Trackers is created, and then polling resumes.
    /// </summary>
    private void FetchTrackers( bool clear )
    {
      _trackerTimer.Enabled = false;
      _newTrackers = null;

      // StopTrackers also disables _trackerTimer and nulls the field before the replacement is
      // made.
      if ( _fetchTrackers != null )
        this.StopTrackers();

      TrackersGetMsg trackersMsg = new TrackersGetMsg();
      _fetchTrackers = new FetchSensorData( trackersMsg, FetchSensorData.FetchType.Trackers, 100, true, 0 );

      _trackerTimer.Enabled = true;
    }

    /// <summary>
    /// Attached only to the viewer's Closed event. Dropping the reference makes the next view click
    /// create a fresh viewer.
    /// </summary>
    private void FormClosed( object sender, EventArgs e )
    {
      if ( sender == _fileViewerForm )
        _fileViewerForm = null;
    }

    #endregion

    #region virtual interface...
    /// <summary>
    /// Stops the elapsed-time timer, writes out any open log with SaveFile, and stores the current
    /// log path before the base close runs. The tracker fetch is stopped later, in Dispose.
    /// </summary>
    protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
    {
      _closeMe = true;
      if ( _closeMe )
      {
        _timer.Enabled = false;
        // _logger may still be non-null after switch-off, so SaveFile can run a second time here.
        if ( _logger != null )
          _logger.SaveFile();
        this.SavePrefsToRegistry();
        base.OnClosing( e );
      }
      else
        e.Cancel = true;
    }

    /// <summary>
    /// Composes every layer into _bitmap and copies it to the screen with one DrawImage. The layer
    /// order is background, beam, lanes, trackers, perimeter mask, sensor glyph, then the status
    /// strip. Because the perimeter is painted after the trackers, it covers any part of them
    /// outside the beam area.
    /// </summary>
    protected override void OnPaint( PaintEventArgs e )
    {
      // Relies on OnPaintBackground having created _bitmap at the form's size.
      Graphics g = Graphics.FromImage( _bitmap );
      PaintEventArgs _e = new PaintEventArgs( g, e.ClipRectangle );

      g.Clear( this.BackColor );
      base.OnPaintBackground( _e );
      base.OnPaint( _e );

      // Clears the full drawing area to the form background before the beam cone is laid down.
      BaseGlobals.FillRectangle( g, SSMColors._FormBackground, -1, 0, 236, 296, true );
      DrawBeam( g );
      DrawLanes( g );
      DrawTrackers( g );
      DrawPerimeter( g );

      DrawSensor( g );

      // White strip along the bottom that holds the switch, folder icon, elapsed time and clock.
      BaseGlobals.FillRectangle( g, Color.White, new Rectangle( 1, 258, 232, 36 ), true );
      BaseGlobals.DrawRectangle( g, Color.Gray, new Rectangle( 1, 258, 232, 36 ), true );

      // Highlights a pressed icon until OnMouseUp clears the flag and invalidates the same area.
      if ( _folderClick )
        BaseGlobals.FillRectangle( g, Color.Turquoise, _folderRect, true );
      if ( _viewClick )
        BaseGlobals.FillRectangle( g, Color.Turquoise, _viewLogRect, true );
      BaseGlobals.DrawIcon( g, _folderIcon, 11, 269, true );
      BaseGlobals.DrawIcon( g, _viewLogIcon, 151, 262, true );

      #region time frame...
      BaseGlobals.FillRectangle( g, MatrixColors._DefaultControls, new Rectangle( 87, 269, 55, 17 ), true );
      BaseGlobals.DrawRectangle( g, Color.Black, new Rectangle( 87, 269, 55, 17 ), true );
      BaseGlobals.DrawLine( g, Color.Gray, 87, 286, 142, 286, true );
      BaseGlobals.DrawLine( g, Color.Gray, 142, 269, 142, 286, true );

      // Label text is refreshed on every paint. The date and time read DateTime.Now here, so the
      // 50 ms invalidation from TimeTimerTick is what keeps the clock moving.
      _elapsedTimeLbl.Text = _elapsedTime;
      _elapsedTimeLbl.OnDraw( g, true );
      _dateTimeLbl.OnDraw( g, true );
      // The date format string itself goes through SSMMatrixStrings.STR, like the other display
      // text.
      _dateLbl.Text = DateTime.Now.ToString( SSMMatrixStrings.STR( "MM-dd-yy" ) );
      _timeLbl.Text = DateTime.Now.ToString( "HH:mm:ss" );
      _dateLbl.OnDraw( g, true );
      _timeLbl.OnDraw( g, true );
      #endregion

      // Copies the whole bitmap at (0,0); the clip rectangle is passed only to the base painting
      // above.
      e.Graphics.DrawImage( _bitmap, 0, 0 );
      g.Dispose();
    }

    /// <summary>
    /// Creates _bitmap once, at the form's current size, and paints the base background into it
    /// rather than onto the screen. Nothing shown here recreates it after a resize.
    /// </summary>
    protected override void OnPaintBackground( PaintEventArgs e )
    {
      if ( _bitmap == null )
        _bitmap = new Bitmap( this.Width, this.Height );
      Graphics g = Graphics.FromImage( _bitmap );
      PaintEventArgs _e = new PaintEventArgs( g, e.ClipRectangle );
      base.OnPaintBackground( _e );
      g.Dispose();
    }

    /// <summary>
    /// Only marks and highlights a pressed icon; the action waits for OnMouseUp. The rectangles are
    /// adjusted so they compare with device mouse coordinates.
    /// </summary>
    protected override void OnMouseDown( MouseEventArgs e )
    {
      Rectangle adjRect = BaseGlobals.MultiAdjust( _folderRect, true, true, true );
      if ( adjRect.Contains( e.X, e.Y ) )
      {
        _folderClick = true;
        this.Invalidate( adjRect );
      }

      adjRect = BaseGlobals.MultiAdjust( _viewLogRect, true, true, true );
      if ( adjRect.Contains( e.X, e.Y ) )
      {
        _viewClick = true;
        this.Invalidate( adjRect );
      }

      base.OnMouseDown( e );
    }

    /// <summary>
    /// Acts only when the button is released inside the same rectangle it was pressed in. Releasing
    /// elsewhere cancels the action but still clears the highlight.
    /// </summary>
    protected override void OnMouseUp( MouseEventArgs e )
    {
      if ( _folderClick )
      {
        Rectangle adjRect = BaseGlobals.MultiAdjust( _folderRect, true, true, true );
        if ( adjRect.Contains( e.X, e.Y ) )
        {
          // _logFile takes whatever path the browser holds after the dialog closes. It reaches the
          // registry only when the form closes.
          _fileBrowser.ShowDialog();
          _logFile = _fileBrowser.FilePath;
        }
        _folderClick = false;

        this.Invalidate( adjRect );
      }

      if ( _viewClick )
      {
        Rectangle adjRect = BaseGlobals.MultiAdjust( _viewLogRect, true, true, true );

        if ( adjRect.Contains( e.X, e.Y ) )
        {
          // With no log path set, a prompt dialog is shown instead of a viewer.
          if ( _logFile != null && _logFile != "" )
          {
            // On the full framework, Notepad from the Windows directory opens the log. Otherwise
            // the internal FileViewerForm is reused while it is still open.
            if ( BaseGlobals.FullFramework )
            {
              StringBuilder SysDir = new StringBuilder( 256 );
              // 256-character buffer for the Windows directory path.
              GetWindowsDirectory( SysDir, 256 );

              //Call function that launches external application.
              SpawnApp( 1, SysDir.ToString() + "\\Notepad.exe", "Notepad.exe", _logFile, null );
            }
            else
            {
              // A viewer is created only when none is open, and FormClosed is hooked so the
              // reference is dropped on close.
              if ( _fileViewerForm == null )
              {
                Form parent = null;

                _fileViewerForm = new FileViewerForm( ref parent, new Point( 0, 0 ), false, false, false, _logFile );
                _fileViewerForm.Closed += new EventHandler( this.FormClosed );
              }
              _fileViewerForm.Show();
              _fileViewerForm.BringToFront();
            }
          }
          else
          {
            // The dialog is positioned using the form's current location and size.
            Rectangle formBounds = new Rectangle( this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height );
            MessageDlg dlg = new MessageDlg( SSMMatrixStrings.STR( "Please specify a valid log file name." ), DialogButtonsOk, true, formBounds, 0, 150, 100 );
            dlg.Text = SSMMatrixStrings.STR( "File not specified" );
            dlg.Icon = this.Icon;
            dlg.ShowDialog();
          }
        }
        _viewClick = false;

        this.Invalidate( adjRect );
      }
      base.OnMouseUp( e );
    }

    #endregion

    #region Saving changes...
    /// <summary>
    /// Writes _logFile back to the same key and value that FetchPrefsFromRegistry reads.
    /// </summary>
    private void SavePrefsToRegistry()
    {
      BaseRegistry baseReg = new BaseRegistry( BaseGlobals.FullFramework );

      baseReg.SetString( HKEY_CURRENT_USER, SSXDriver.RegistryBaseKeyName + "Logging", "LogFile", _logFile );
    }

    #endregion

    #region Drawing Methods
    /// <summary>
    /// Fills the transformed beam cone without an outline. The copy keeps _beamPoly's own points
    /// untouched.
    /// </summary>
    private void DrawBeam( Graphics g )
    {
      Color fillColor = MatrixColors._BeamNoOyerlay;

      FPoint[] points = new FPoint[_beamPoly.FPoints.Length];
      _beamPoly.FPoints.CopyTo( points, 0 );
      points = this.TransformLocation( points );
      BaseGlobals.FillPolygon( g, fillColor, points, false );
    }

    /// <summary>
    /// Paints four background-coloured bands at the form edges, then fills the perimeter polygon
    /// (the square minus the quarter disk) in the same colour. This masks everything drawn outside
    /// the beam arc.
    /// </summary>
    private void DrawPerimeter( Graphics g )
    {
      Color innerColor = this.BackColor;
      Color perimeterColor = this.BackColor;

      FPoint[] points = new FPoint[_perimeterPoly.Points.Length];
      _perimeterPoly.FPoints.CopyTo( points, 0 );
      points = this.TransformLocation( points );

      // A vertical shift applied to the band positions; at zero they sit at y = 20, 243 and so on,
      // as written.
      int trimOffset = 0;
      //Wastes time drawing, but obscures the corners which are stair stepped.
      BaseGlobals.FillRectangle( g, perimeterColor, 0, 20 + trimOffset, 5, 224, true ); //left side.
      BaseGlobals.FillRectangle( g, perimeterColor, 0, 243 + trimOffset, 234, 52, true ); //bottom side.
      BaseGlobals.FillRectangle( g, perimeterColor, 0, 20 + trimOffset, 233, 3, true ); //top side.
      BaseGlobals.FillRectangle( g, perimeterColor, 228, 20 + trimOffset, 6, 224, true ); //right side.
      BaseGlobals.FillPolygon( g, innerColor, points, false );
    }

    /// <summary>
    /// Draws a nine-point closed glyph (its first and last points match) in the corner nearest
    /// _groundZero. Before RefPtAdjust, ground zero is (17,234) for top, (17,34) for right,
    /// (217,34) for bottom and (217,234) for left, and the glyph is placed at bottom-left,
    /// top-left, top-right and bottom-right to match. The bottom and left glyphs are mirrored from
    /// this.Width.
    /// </summary>
    private void DrawSensor( Graphics g )
    {
      Color rimColor = Color.DarkGray;
      Color fillColor = Color.White;
      // Shifts every glyph point down two pixels.
      double trim = 2;

      FPoint[] points = new FPoint[] { new FPoint( 10, 229 + trim ), new FPoint( 12, 229 + trim ), new FPoint( 21, 238 + trim ),
                       new FPoint( 21, 240 + trim ), new FPoint( 18, 243 + trim ), new FPoint( 17, 243 + trim ),
                       new FPoint( 7, 233 + trim ), new FPoint( 7, 232 + trim ), new FPoint( 10, 229 + trim ) };

      // There is no default branch, so a value outside the four constants would draw nothing;
      // SetGroundZero clamps the value to that range.
      switch ( _sensorLocation )
      {
        case SSXDriver.TOP_STICKER: //up.
          {
            BaseGlobals.FillPolygon( g, fillColor, points, true );
            BaseGlobals.DrawPolygon( g, rimColor, points, true );
          }
          break;

        case SSXDriver.RIGHT_STICKER: //right.
          {
            points = new FPoint[] { new FPoint( 10, 38 + trim ), new FPoint( 12, 38 + trim ), new FPoint( 21, 29 + trim ),
                        new FPoint( 21, 27 + trim ), new FPoint( 18, 24 + trim ), new FPoint( 17, 24 + trim ),
                        new FPoint( 7, 34 + trim ), new FPoint( 7, 35 + trim ), new FPoint( 10, 38 + trim ) };
            BaseGlobals.FillPolygon( g, fillColor, points, true );
            BaseGlobals.DrawPolygon( g, rimColor, points, true );
          }
          break;

        case SSXDriver.BOTTOM_STICKER: //down.
          {
            points = new FPoint[] { new FPoint( this.Width - 16, 38 + trim ), new FPoint( this.Width - 18, 38 + trim ), new FPoint( this.Width - 27, 29 + trim ),
                        new FPoint( this.Width - 27, 27 + trim ), new FPoint( this.Width - 24, 24 + trim ), new FPoint( this.Width - 23, 24 + trim ),
                        new FPoint( this.Width - 13, 34 + trim ), new FPoint( this.Width - 13, 35 + trim ), new FPoint( this.Width - 16, 38 + trim ) };
            BaseGlobals.FillPolygon( g, fillColor, points, true );
            BaseGlobals.DrawPolygon( g, rimColor, points, true );
          }
          break;

        case SSXDriver.LEFT_STICKER: //left.
          {
            points = new FPoint[] { new FPoint( this.Width - 16, 229 + trim ), new FPoint( this.Width - 18, 229 + trim ), new FPoint( this.Width - 27, 238 + trim ),
                        new FPoint( this.Width - 27, 240 + trim ), new FPoint( this.Width - 24, 243 + trim ), new FPoint( this.Width - 23, 243 + trim ),
                        new FPoint( this.Width - 13, 233 + trim ), new FPoint( this.Width - 13, 232 + trim ), new FPoint( this.Width - 16, 229 + trim ) };
            BaseGlobals.FillPolygon( g, fillColor, points, true );
            BaseGlobals.DrawPolygon( g, rimColor, points, true );
          }
          break;
      }
    }
    #endregion

    #region Logging methods

    /// <summary>
    /// Has two modes. After a log-open failure, it stops itself, restores the 1000 ms interval,
    /// turns the switch off and clears the flag. Otherwise it adds one second to _span and
    /// reformats the display.
    /// </summary>
    private void LogTimerTick( System.Object sender, EventArgs e )
    {
      if ( _loggingError )
      {
        _timer.Enabled = false;
        _timer.Interval = 1000;
        // Forces the switch back off after the failed open; the Invalidate makes the change
        // visible.
        _loggingSwitch.SwitchState = false;
        _loggingSwitch.Invalidate();
        _loggingError = false;
        return;
      }

      _span = _span.Add( new TimeSpan( 0, 0, 0, 1 ) ); //1000 milleseconds
      // Hours come from TotalHours, so the display does not wrap at a day: 25 h 3 min 7 s formats
      // as "25:03:07".
      _elapsedTime = string.Format( "{0:00}:{1:00}:{2:00}", ( int ) _span.TotalHours, _span.Minutes, _span.Seconds );
      this.Invalidate( BaseGlobals.MultiAdjust( _elapsedTimeRect, true, true, true ) );
    }

    /// <summary>
    /// Invalidates only the date/time labels (reference rectangle 188,270,60,26, adjusted by
    /// MultiAdjust); OnPaint then redraws them with fresh values.
    /// </summary>
    private void TimeTimerTick( System.Object sender, EventArgs e )
    {
      Rectangle invalidateRect = new Rectangle( 188, 270, 60, 26 ); //date/time.

      this.Invalidate( BaseGlobals.MultiAdjust( invalidateRect, true, true, true ) );
    }

    /// <summary>
    /// Resets the elapsed span. With no path set, it forces the switch off, prompts and returns
    /// without starting the timer. On success it opens a LoadSaveLog with mode "append" and writes
    /// its header. If the open throws, the code falls through and starts the timer with a 10 ms
    /// interval, so LogTimerTick undoes the switch about 10 ms later.
    /// </summary>
    public void LoggingSwitchedOn()
    {
      _span = new TimeSpan( 0 ); //set to zero.
      try
      {
        // Refresh repaints the switch at once, before the modal prompt blocks.
        if ( string.IsNullOrEmpty( _logFile ) )
        {
          _loggingSwitch.SwitchState = false;
          _loggingSwitch.Refresh();
          Rectangle formBounds = new Rectangle( this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height );
          MessageDlg dlg = new MessageDlg( SSMMatrixStrings.STR( "Please select a log file name." ), DialogButtonsOk, true, formBounds );
          dlg.ShowDialog();
          return;
        }
        // Opening and writing the header both happen inside the try, so a failure in either lands
        // in the catch.
        _logger = new LoadSaveLog( _logFile, "append" );
        _logger.PrintHeaderToLog();
      }
      catch
      {
        // Clearing _logger stops LogTrackerData from writing while the switch still reads as on.
        _logger = null;
        Rectangle formBounds = new Rectangle( this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height );
        MessageDlg dlg = new MessageDlg( SSMMatrixStrings.STR( "Cannot open log file!" ), DialogButtonsOk, true, formBounds );
        dlg.ShowDialog();
        _loggingError = true;
        _timer.Interval = 10;
      }
      // Shows zero as soon as logging starts, before the first one-second tick.
      _elapsedTime = "00:00:00";
      this.Invalidate( BaseGlobals.MultiAdjust( _elapsedTimeRect, true, true, true ) ); //Turn on the time watcher.
      _timer.Enabled = true;
    }

    /// <summary>
    /// Stops the timer, clears the display and flushes the log. _logger is left set; the next
    /// switch-on replaces it.
    /// </summary>
    public void LoggingSwitchedOff()
    {
      _timer.Enabled = false;
      _elapsedTime = "00:00:00";
      this.Invalidate( BaseGlobals.MultiAdjust( _elapsedTimeRect, true, true, true ) ); //turn off the time.
      if ( _logger != null )
        _logger.SaveFile();
    }

    /// <summary>
    /// Called for every tracker batch, including empty ones. It writes only while the switch is on
    /// and a logger was opened.
    /// </summary>
    public void LogTrackerData( Tracker[] trackers )
    {
      if ( _loggingSwitch.SwitchState )
      {
        if ( _logger != null )
          _logger.PrintTrackersToLog( trackers );
      }
      return;
    }
    #endregion

    #region Tracker Methods

    /// <summary>
    /// Disables polling first, so no tick can read a request that is being cancelled.
    /// </summary>
    private void StopTrackers()
    {
      _trackerTimer.Enabled = false;

      if ( _fetchTrackers != null )
      {
        _fetchTrackers.Cancel();
        _fetchTrackers = null;
      }
    }

    /// <summary>
    /// Does nothing until the fetcher reports results ready. It then decodes a clone of the
    /// fetcher's packet list through one reused TrackersGetMsg by swapping ResponsePacket, and
    /// flattens every packet's trackers into a single array; packets holding 2, 0 and 3 trackers
    /// give 5. The batch is invalidated and logged, and Update forces the paint to happen now only
    /// if something was invalidated.
    /// </summary>
    private void TrackerTimerTick( Object sender, EventArgs e )
    {
      bool trackersChanged = false;

      // The null check covers ticks after StopTrackers has released the request.
      if ( _fetchTrackers != null && _fetchTrackers.ResultsReady() )
      {
        TrackersGetMsg msg = new TrackersGetMsg();
        ArrayList packets = new ArrayList();
        ArrayList trackerList = new ArrayList();
        packets = ( ArrayList ) _fetchTrackers.DataList.Clone();

        for ( int packetCount = 0 ; packetCount < packets.Count ; ++packetCount )
        {
          msg.ResponsePacket = ( Packet ) packets[ packetCount ];
          Tracker[] trackers = msg.Trackers;
          if ( trackers != null && trackers.Length > 0 )
          {
            for ( int trackerCount = 0 ; trackerCount < trackers.Length ; ++trackerCount )
            {
              trackerList.Add( trackers[ trackerCount ] );
            }
          }
        }

        Tracker[] allTrackers = new Tracker[ trackerList.Count ];
        for ( int outCount = 0 ; outCount < allTrackers.Length ; ++outCount )
        {
          allTrackers[ outCount ] = ( Tracker ) trackerList[ outCount ];
          FPoint[] trcPts = allTrackers[ outCount ].Points;
          allTrackers[ outCount ].Points = trcPts;
        }

        // This also fills _newTrackers with copies, so the Update below paints the new batch.
        trackersChanged = InvalidateTrackers( allTrackers );
        LogTrackerData( allTrackers );
      }

      // Update paints the invalidated regions synchronously instead of waiting for the message
      // queue.
      if ( trackersChanged )
        this.Update(); //Update control now that we are finished.
    }

    /// <summary>
    /// Invalidates the screen area of every tracker from the last paint (to erase it) and of every
    /// incoming tracker (to draw it), and stores copies of the incoming ones in _newTrackers. A
    /// single-point tracker gets a small box around its location; others go through
    /// InvalidateTracker. It returns true if any old or new tracker existed, so two empty batches
    /// return false. The caller always passes a non-null array.
    /// </summary>
    private bool InvalidateTrackers( Tracker[] trackers )
    {
      bool invalidated = false;
      if ( _oldTrackers != null )
      {
        for ( int count = 0 ; count < _oldTrackers.Length ; ++count )
        {
          // The box is TRACKER_SIZE_PIXELS + 1 on each side, shifted up and left by the
          // width-based TransformLocation overload.
          if ( _oldTrackers[ count ].Points.Length == 1 )
          {
            FPoint loc = this.TransformLocation( _oldTrackers[ count ].Location, Tracker.TRACKER_SIZE_PIXELS );
            this.Invalidate( BaseGlobals.Zoom( loc.Point.X, loc.Point.Y, Tracker.TRACKER_SIZE_PIXELS + 1, Tracker.TRACKER_SIZE_PIXELS + 1 ) );
            invalidated = true;
          }
          else
          {
            InvalidateTracker( _oldTrackers[ count ] );
            invalidated = true;
          }
        }
      }
      // Allocated fresh each call, so the array DrawTrackers later moves into _oldTrackers is not
      // reused for the next batch.
      _newTrackers = new Tracker[ trackers.Length ];
      if ( trackers != null )
      {
        for ( int count = 0 ; count < trackers.Length ; ++count )
        {
          if ( trackers[ count ].Points.Length == 1 )
          {
            FPoint loc = this.TransformLocation( trackers[ count ].Location, Tracker.TRACKER_SIZE_PIXELS );
            _newTrackers[ count ] = trackers[ count ].Copy();
            this.Invalidate( BaseGlobals.Zoom( loc.Point.X, loc.Point.Y, Tracker.TRACKER_SIZE_PIXELS + 1, Tracker.TRACKER_SIZE_PIXELS + 1 ) );
            invalidated = true;
          }
          else
          {
            _newTrackers[ count ] = trackers[ count ].Copy();
            InvalidateTracker( trackers[ count ] );
            invalidated = true;
          }
        }
      }
      return invalidated;
    }

    /// <summary>
    /// Invalidates the screen areas of one multi-point tracker: a slightly enlarged box per
    /// perimeter ellipse and a widened bounding box per perimeter polygon. A null tracker does
    /// nothing.
    /// </summary>
    private void InvalidateTracker( Tracker tracker )
    {
      if ( tracker != null )
      {
        Rectangle[] ellipses = tracker.PerimeterEllipses;
        Polygon[] polygons = tracker.PerimeterPolygons;

        for ( int count2 = 0 ; count2 < ellipses.Length ; ++count2 )
        {
          // Grows each ellipse box by 4 pixels. The width overload then moves its corner up and
          // left by (Width + 4) / ZoomFactor: a 6-pixel ellipse shifts by 10 / 1.4285715 = 7
          // pixels.
          FPoint loc = this.TransformLocation( new FPoint( ellipses[ count2 ].X, ellipses[ count2 ].Y ), ellipses[ count2 ].Width + 4 );
          Rectangle invalidate = BaseGlobals.MultiAdjust( new Rectangle
                ( ( int ) loc.X, ( int ) loc.Y,
                  ellipses[ count2 ].Width + 4, ellipses[ count2 ].Height + 4 ),
                  true, true, false );
          this.Invalidate( invalidate ); //clear the ellipse border and do it now.
        }

        for ( int count2 = 0 ; count2 < polygons.Length ; ++count2 )
        {
          // Transforms and adjusts each polygon, then builds its box. Left and right are widened
          // by the shift value, while the top moves down by the shift and the height shrinks by
          // the diameter. If MultiAdjust leaves 10 and 20 unchanged, a polygon spanning x 50 to 80
          // and y 100 to 150 gives the rectangle (40,110,50,30).
          Polygon poly = new Polygon( BaseGlobals.MultiAdjust( this.TransformLocation( polygons[ count2 ].FPoints ), true, true, false ) );
          int shiftVal = BaseGlobals.MultiAdjust( 10, true, true );
          int diamVal = BaseGlobals.MultiAdjust( 20, true, true );
          Rectangle polyRect = new Rectangle( ( int ) ( poly.Left - shiftVal ), ( int ) ( poly.Top + shiftVal ),
                          ( int ) ( poly.Right - poly.Left + diamVal ),
                          ( int ) ( poly.Bottom - poly.Top - diamVal ) );
          this.Invalidate( polyRect ); //clear the portion of the polygon and do it now.
        }
      }
    }
    #endregion

    #region SetGroundZero.
    /// <summary>
    /// Same mapping as the two-argument overload, then moves both coordinates up and left by width
    /// / ZoomFactor so the result can serve as a box corner. A width of 4 shifts the point by 2.8
    /// pixels, which is less than half the box, so the box is not exactly centred.
    /// </summary>
    private FPoint TransformLocation( FPoint point, int width )
    {
      FPoint rPoint = new FPoint();

      // Top: sensor X runs right and sensor Y runs up the screen. Right: sensor Y runs right and X
      // runs down. Bottom: X runs left and Y runs down. Left: Y runs left and X runs up.
      if ( _sensorLocation == SSXDriver.TOP_STICKER )
      {
        rPoint.X = ( _groundZero.X + point.X * ZoomFactor - width / ( float ) ZoomFactor );
        rPoint.Y = ( _groundZero.Y - point.Y * ZoomFactor - width / ( float ) ZoomFactor );
      }
      else if ( _sensorLocation == SSXDriver.RIGHT_STICKER )
      {
        rPoint.X = ( _groundZero.X + point.Y * ZoomFactor - width / ( float ) ZoomFactor );
        rPoint.Y = ( _groundZero.Y + point.X * ZoomFactor - width / ( float ) ZoomFactor );
      }
      else if ( _sensorLocation == SSXDriver.BOTTOM_STICKER )
      {
        rPoint.X = ( _groundZero.X - point.X * ZoomFactor - width / ( float ) ZoomFactor );
        rPoint.Y = ( _groundZero.Y + point.Y * ZoomFactor - width / ( float ) ZoomFactor );
      }
      else if ( _sensorLocation == SSXDriver.LEFT_STICKER )
      {
        rPoint.X = ( _groundZero.X - point.Y * ZoomFactor - width / ( float ) ZoomFactor );
        rPoint.Y = ( _groundZero.Y - point.X * ZoomFactor - width / ( float ) ZoomFactor );
      }
      return rPoint;
    }

    /// <summary>
    /// Maps a sensor point to form pixels by orientation. Example for top, with ground zero
    /// (17,234) and RefPtAdjust leaving it unchanged: the point (10,20) becomes (17 + 14.29, 234 −
    /// 28.57) = (31.29, 205.43).
    /// </summary>
    private FPoint TransformLocation( FPoint point )
    {
      FPoint rPoint = new FPoint();

      if ( _sensorLocation == SSXDriver.TOP_STICKER )
      {
        rPoint.X = ( _groundZero.X + point.X * ZoomFactor );
        rPoint.Y = ( _groundZero.Y - point.Y * ZoomFactor );
      }
      else if ( _sensorLocation == SSXDriver.RIGHT_STICKER )
      {
        rPoint.X = ( _groundZero.X + point.Y * ZoomFactor );
        rPoint.Y = ( _groundZero.Y + point.X * ZoomFactor );
      }
      else if ( _sensorLocation == SSXDriver.BOTTOM_STICKER )
      {
        rPoint.X = ( _groundZero.X - point.X * ZoomFactor );
        rPoint.Y = ( _groundZero.Y + point.Y * ZoomFactor );
      }
      else if ( _sensorLocation == SSXDriver.LEFT_STICKER )
      {
        rPoint.X = ( _groundZero.X - point.Y * ZoomFactor );
        rPoint.Y = ( _groundZero.Y - point.X * ZoomFactor );
      }
      return rPoint;
    }

    /// <summary>
    /// Returns a new array and leaves the input points unchanged; each point is copied into a new
    /// FPoint before mapping.
    /// </summary>
    private FPoint[] TransformLocation( FPoint[] points )
    {
      FPoint[] rPoints = new FPoint[ points.Length ];
      for ( int count = 0 ; count < points.Length ; ++count )
      {
        rPoints[ count ] = this.TransformLocation( new FPoint( points[ count ].X, points[ count ].Y ) );
      }
      return rPoints;
    }

    /// <summary>
    /// Inverse of the two-argument TransformLocation. It first divides out BaseGlobals.ZoomFactor *
    /// DpiFactor to reach reference pixels, then removes the ground-zero offset and the
    /// orientation. For top with factors of 1, (31.29, 205.43) becomes ((31.29 − 17) / 1.4286,
    /// (205.43 − 234) / −1.4286) = (10, 20).
    /// </summary>
    private FPoint TransformLocationToSensor( FPoint point )
    {
      point = new FPoint( point.X / ( BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor ), point.Y / ( BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor ) ); //Need to remove the current zoom factor

      FPoint rPoint = new FPoint();
      if ( _sensorLocation == SSXDriver.TOP_STICKER )
      {
        rPoint.X = ( point.X - _groundZero.X ) / ZoomFactor;
        rPoint.Y = ( point.Y - _groundZero.Y ) / -ZoomFactor;
      }
      else if ( _sensorLocation == SSXDriver.RIGHT_STICKER )
      {
        rPoint.X = ( point.Y - _groundZero.Y ) / ZoomFactor;
        rPoint.Y = ( point.X - _groundZero.X ) / ZoomFactor;
      }
      else if ( _sensorLocation == SSXDriver.BOTTOM_STICKER )
      {
        rPoint.X = ( point.X - _groundZero.X ) / -ZoomFactor;
        rPoint.Y = ( point.Y - _groundZero.Y ) / ZoomFactor;
      }
      else if ( _sensorLocation == SSXDriver.LEFT_STICKER )
      {
        rPoint.X = ( point.Y - _groundZero.Y ) / -ZoomFactor;
        rPoint.Y = ( point.X - _groundZero.X ) / -ZoomFactor;
      }
      return rPoint;
    }

    //========================
    // Sets the _groundZero
    // location and builds the
    // beam and perimeter
    // polygons.
    //========================
    private void SetGroundZero()
    {
      // Ground-zero offsets. With the 200-pixel cone span they put the sensor origin in one corner
      // of a 200 by 200 drawing square that starts at (17,34).
      int graphicYoffset = 34;
      const int graphicXoffset = 17;

      // Defaults to top, replacing the value read in FetchPrefsFromRegistry. The default is kept
      // if the orientation exchange with the sensor fails.
      _sensorLocation = SSXDriver.TOP_STICKER;
      UIOrientationGetMsg orientationMsg = new UIOrientationGetMsg();
      if ( orientationMsg.Communicate() )
      {
        _sensorLocation = orientationMsg.Orientation;
      }

      // Values outside the TOP_STICKER to LEFT_STICKER range fall back to top, so the switches
      // below and in TransformLocation always get a handled case.
      if ( ( _sensorLocation < SSXDriver.TOP_STICKER ) || _sensorLocation > SSXDriver.LEFT_STICKER )
        _sensorLocation = SSXDriver.TOP_STICKER;

      switch ( _sensorLocation )
      {
        case SSXDriver.TOP_STICKER:
          _groundZero = BaseGlobals.RefPtAdjust( new FPoint( graphicXoffset, graphicYoffset + 200f ) );
          break;
        case SSXDriver.RIGHT_STICKER:
          _groundZero = BaseGlobals.RefPtAdjust( new FPoint( graphicXoffset, graphicYoffset ) );
          break;
        case SSXDriver.BOTTOM_STICKER:
          _groundZero = BaseGlobals.RefPtAdjust( new FPoint( 200 + graphicXoffset, graphicYoffset ) );
          break;
        case SSXDriver.LEFT_STICKER:
          _groundZero = BaseGlobals.RefPtAdjust( new FPoint( 200 + graphicXoffset, graphicYoffset + 200f ) );
          break;
        default:
          break;
      }

      // A quarter-circle pie slice of radius 100, running from (100,0) along the arc to (0,100)
      // and closing at the origin.
      FPoint[] polyPoints = {	new FPoint( 100.0, 0.0 ), //Fov Cone
									new FPoint( 99.514, 9.852 ),  
									new FPoint( 98.077, 19.517 ),
									new FPoint( 95.703, 28.998 ),
									new FPoint( 92.395, 38.252 ),
									new FPoint( 88.211, 47.105 ),
									new FPoint( 83.154, 55.547 ),
									new FPoint( 77.289, 63.454 ),
									new FPoint( 70.711, 70.711 ),
									new FPoint( 63.424, 77.314 ),
									new FPoint( 55.547, 83.154 ),
									new FPoint( 47.137, 88.194 ),
									new FPoint( 38.271, 92.387 ),
									new FPoint( 29.033, 95.693 ),
									new FPoint( 19.51, 98.078 ),
									new FPoint( 9.803, 99.518 ),
									new FPoint( 0.0, 100.0 ),
									new FPoint( 0.0, 0.0 ) };

      // The same arc, then out to (0,-5), around the square from -5 to 105, and back to the
      // origin. The result is the square minus the quarter disk, which DrawPerimeter fills to mask
      // the outside of the beam.
      FPoint[] edgePoints = { new FPoint( 100.000, 0.000 ),	//Edge of Viewable Area
									new FPoint( 99.514, 9.852 ),  
									new FPoint( 98.077, 19.517 ),
									new FPoint( 95.703, 28.998 ),
									new FPoint( 92.395, 38.252 ),
									new FPoint( 88.211, 47.105 ),
									new FPoint( 83.154, 55.547 ),
									new FPoint( 77.289, 63.454 ),
									new FPoint( 70.711, 70.711 ),
									new FPoint( 63.424, 77.314 ),
									new FPoint( 55.547, 83.154 ),
									new FPoint( 47.137, 88.194 ),
									new FPoint( 38.271, 92.387 ),
									new FPoint( 29.033, 95.693 ),
									new FPoint( 19.51, 98.078 ),
									new FPoint( 9.803, 99.518 ),
									new FPoint( 0.0, 100.0 ),
									new FPoint( 0.0, -5.000 ), 
									new FPoint( -5.000, -5.000 ), 
									new FPoint( -5.000, 105.000 ), 
									new FPoint( 105.000, 105.000 ), 
									new FPoint( 105.000, -5.000 ), 
									new FPoint( 0.0, -5.000 ),
									new FPoint( 0.0, 0.0 ) };
      // Scales both outlines in place, taking the radius from 100 to 140 sensor units.
      for ( int count = 0 ; count < polyPoints.Length ; count++ )
      {
        polyPoints[ count ].X *= BeamScale;
        polyPoints[ count ].Y *= BeamScale;
      }
      for ( int i = 0 ; i < edgePoints.Length ; ++i )
      {
        edgePoints[ i ].X *= BeamScale;
        edgePoints[ i ].Y *= BeamScale;
      }
      // The beam keeps fractional coordinates in fresh FPoint copies.
      FPoint[] scaledPoints = new FPoint[ polyPoints.Length ];
      for ( int count = 0 ; count < polyPoints.Length ; count++ )
      {
        scaledPoints[ count ] = new FPoint( polyPoints[ count ].X, polyPoints[ count ].Y );
      }

      FPoint[] edgesPoints = new FPoint[ edgePoints.Length ];
      for ( int count = 0 ; count < edgesPoints.Length ; count++ )
      {
        // The perimeter points go through the integer Point, so its corners land on whole units,
        // unlike the beam's.
        edgesPoints[ count ] = new FPoint( edgePoints[ count ].Point.X, edgePoints[ count ].Point.Y );
      }

      _beamPoly = new Polygon( scaledPoints );
      _perimeterPoly = new Polygon( edgesPoints );

      // Repaints at once, so the new beam and perimeter appear immediately.
      this.Refresh();
    }
    #endregion


    /// <summary>
    /// A single-point tracker is drawn as a 4 by 4 ellipse whose corner is moved 2.8 pixels by the
    /// width overload; multi-point trackers go through DrawTrackerComponents. Null entries are
    /// skipped. Assigning the array to _oldTrackers afterwards lets the next InvalidateTrackers
    /// erase exactly what was drawn.
    /// </summary>
    private void DrawTrackers( Graphics g )
    {
      if ( _newTrackers != null )
      {
        Color fillColor = MatrixColors._TrackerFill;
        Color borderColor = MatrixColors._TrackerBorder;

        for ( int count = 0 ; count < _newTrackers.Length ; ++count )
        {
          if ( _newTrackers[ count ] != null )
          {
            if ( _newTrackers[ count ].Points.Length == 1 )
            {
              FPoint p = this.TransformLocation( _newTrackers[ count ].Location, 4 );
              //Make 4x4 circle around (X,Y)
              BaseGlobals.FillEllipse( g, fillColor, new Rectangle( p.Point.X, p.Point.Y, 4, 4 ), false );
              BaseGlobals.DrawEllipse( g, borderColor, new Rectangle( p.Point.X, p.Point.Y, 4, 4 ), false );
            }
            else
            {
              DrawTrackerComponents( g, _newTrackers[ count ] );
            }
          }
        }
      }
      // Runs even when _newTrackers is null, so an empty paint also clears the erase list.
      _oldTrackers = _newTrackers;
    }

    /// <summary>
    /// Runs once per node except the last. Each pass fills the joint polygon from GetPolygonAtNode,
    /// then draws the side lines of the previous perimeter polygon and of this one. Example: a
    /// tracker with 3 points runs for nodes 0 and 1. Node 0 fills PerimeterPolygons[0] and draws
    /// its sides; node 1 fills the joint polygon and draws the sides of polygons 0 and 1.
    /// </summary>
    private void DrawTrackerComponents( Graphics g, Tracker tracker )
    {
      Color fillColor = MatrixColors._TrackerFill;
      Color borderColor = MatrixColors._TrackerBorder;

      for ( int nodeCount = 0 ; nodeCount < tracker.Points.Length - 1 ; ++nodeCount )
      {
        //Draw the polygons.
        FPoint[] points = this.GetPolygonAtNode( tracker, nodeCount ).FPoints;

        // A joint polygon may come back with no points; its fill and its border lines are then
        // both skipped.
        if ( points != null && points.Length > 0 )
        {
          BaseGlobals.FillPolygon( g, fillColor, this.TransformLocation( points ), false );

          //Draw the border lines.
          Line[] sLines = null;

          //Draw the left side lines on all polygons between the ending nodes.
          if ( nodeCount > 0 )
          {
            sLines = this.GetPolySidelines( tracker, nodeCount - 1 );
            if ( sLines != null && sLines.Length > 0 )
            {
              for ( int lineCount = 0 ; lineCount < sLines.Length ; ++lineCount )
              {
                FPoint a = new FPoint( sLines[ lineCount ].PointA.X, sLines[ lineCount ].PointA.Y );
                FPoint b = new FPoint( sLines[ lineCount ].PointB.X, sLines[ lineCount ].PointB.Y );
                // Only segments whose two X coordinates are above -1 in sensor units are drawn.
                if ( a.X > -1 && b.X > -1 )
                {
                  BaseGlobals.DrawLine( g, borderColor, new Line( this.TransformLocation( a ), this.TransformLocation( b ) ),
                                true, true, false );
                }
              }
            }
          }

          //Draw the right side lines on all polygons between the ending nodes.
          sLines = this.GetPolySidelines( tracker, nodeCount );
          // The current polygon's sides are drawn at every node, including node 0.
          if ( sLines != null && sLines.Length > 0 )
          {
            for ( int lineCount = 0 ; lineCount < sLines.Length ; ++lineCount )
            {
              FPoint a = new FPoint( sLines[ lineCount ].PointA.X, sLines[ lineCount ].PointA.Y );
              FPoint b = new FPoint( sLines[ lineCount ].PointB.X, sLines[ lineCount ].PointB.Y );
              if ( a.X > -1 && b.X > -1 )
              {
                BaseGlobals.DrawLine( g, borderColor, new Line( this.TransformLocation( a ), this.TransformLocation( b ) ),
                              true, true, false );
              }
            }
          }
        }//points!=null.
      }
    }

    /// <summary>
    /// Returns the shape drawn at one node. For an inner node of a tracker with more than two
    /// points, it builds a joint polygon between perimeter polygons node−1 and node; each polygon
    /// is read as a quad with its left side from corner 0 to 3 and its right side from corner 1 to
    /// 2. Node 0, or a tracker of two points or fewer, gets the first perimeter polygon, and the
    /// last node gets the last. An out-of-range node returns null.
    /// </summary>
    private Polygon GetPolygonAtNode( Tracker tracker, int node )
    {
      Polygon poly = null;

      if ( tracker != null && node >= 0 && node < tracker.Points.Length )
      {
        if ( tracker.Points.Length > 2 && node > 0 && node < tracker.Points.Length - 1 )
        {
          Polygon poly1 = tracker.PerimeterPolygons[ node - 1 ];
          Polygon poly2 = tracker.PerimeterPolygons[ node ];
          ArrayList pArray = new ArrayList();
          FPoint p = new FPoint();
          FPoint[] points = null;

          FPoint[] pts1 = poly1.FPoints;
          FPoint[] pts2 = poly2.FPoints;
          Line left1 = new Line( pts1[ 0 ], pts1[ 3 ] );
          Line right1 = new Line( pts1[ 1 ], pts1[ 2 ] );
          Line left2 = new Line( pts2[ 0 ], pts2[ 3 ] );
          Line right2 = new Line( pts2[ 1 ], pts2[ 2 ] );
          // The slopes are compared for exact equality. When they match, the joint is simply
          // poly1's first two corners followed by poly2's last two.
          if ( left1.Slope == left2.Slope ) //parallel
          {
            pArray.Add( pts1[ 0 ] );
            pArray.Add( pts1[ 1 ] );
            pArray.Add( pts2[ 2 ] );
            pArray.Add( pts2[ 3 ] );

            points = new FPoint[ pArray.Count ];
            for ( int count = 0 ; count < points.Length ; ++count )
            {
              points[ count ] = ( FPoint ) pArray[ count ];
            }
            poly = new Polygon( points );
            return poly;
          }

          /////////////////////////////
          //Left lines must join someplace... find out where.
          if ( poly2.Contains( left1 ) )
          {
            // When poly2 contains poly1's left side, left1 is replaced by poly1's front edge
            // (corners 0 to 1). The crossing point is added only if Intersection reports one.
            left1 = new Line( pts1[ 0 ], pts1[ 1 ] );
            if ( left1.Intersection( left2, ref p, true ) )
              pArray.Add( p );

          }
          else
            pArray.Add( pts1[ 0 ] );

          ///////////////////////////
          //Right lines must join someplace... find out where.
          if ( poly2.Contains( right1 ) )
          {
            // The right side gets the same treatment as the left; note that it also switches to
            // corners 0 to 1.
            right1 = new Line( pts1[ 0 ], pts1[ 1 ] );
            if ( right1.Intersection( right2, ref p, true ) )
              pArray.Add( p );
          }
          else
            pArray.Add( pts1[ 1 ] );

          // left1 may have been replaced above, so this slope test can differ from the parallel
          // test earlier.
          if ( left1.Slope != left2.Slope ) //lines intersect create three polygons
          {
            bool overlap = false;
            // The return value is ignored; p receives whatever Intersection computes.
            right1.Intersection( right2, ref p, false );
            if ( poly1.Contains( right2 ) ) //overlap.
            {
              overlap = true;
              right2 = new Line( pts2[ 2 ], pts2[ 3 ] );
              right2.Intersection( right1, ref p, true );
            }
            // If the crossing lies on either line, that single point joins the outline. Otherwise
            // both facing endpoints are added to bridge the gap.
            if ( right1.Contains( p ) || right2.Contains( p ) )
              pArray.Add( p );
            else
            {
              pArray.Add( right1.PointB );
              pArray.Add( right2.PointA );
            }
            // When right2 was redefined through pts2[2], that corner is already covered, so it is
            // not added again.
            if ( !overlap )
              pArray.Add( pts2[ 2 ] );
            pArray.Add( pts2[ 3 ] );
            overlap = false;
            left1.Intersection( left2, ref p, false );
            if ( poly1.Contains( left2 ) ) //overlap.
            {
              overlap = true;
              left2 = new Line( pts2[ 2 ], pts2[ 3 ] );
              left2.Intersection( left1, ref p, true );
            }
            if ( left1.Contains( p ) || left2.Contains( p ) )
              pArray.Add( p );
            else
            {
              pArray.Add( left2.PointA );
              pArray.Add( left1.PointB );
            }
          }

          // Copies the ArrayList into the array the Polygon constructor takes.
          points = new FPoint[ pArray.Count ];
          for ( int count = 0 ; count < points.Length ; ++count )
          {
            points[ count ] = ( FPoint ) pArray[ count ];
          }
          poly = new Polygon( points );
        } //Multiples Nodes yields a single polygon.
        else if ( tracker.Points.Length <= 2 || node == 0 )
        {
          return tracker.PerimeterPolygons[ 0 ];
        }
        else if ( node == tracker.Points.Length - 1 )
        {
          return tracker.PerimeterPolygons[ tracker.PerimeterPolygons.Length - 1 ];
        }
      }

      return poly;
    }

    /// <summary>
    /// Returns the left and right sides of one perimeter polygon, trimmed at the first crossing
    /// with each neighbour and omitted where a neighbour contains the trimmed side. When a side
    /// neither crosses nor lies inside the next polygon, a connector from the next polygon's front
    /// corner to that side's end is added too. It returns null when no line survives; when the
    /// range guard fails, the else branch returns the polygon's two untrimmed sides.
    /// </summary>
    private Line[] GetPolySidelines( Tracker tracker, int polyIndex )
    {
      ArrayList lineArray = new ArrayList();

      if ( tracker != null && polyIndex < tracker.PerimeterPolygons.Length )
      {
        Polygon prevPoly = null, poly = tracker.PerimeterPolygons[ polyIndex ], nextPoly = null;
        if ( polyIndex > 0 )
          prevPoly = tracker.PerimeterPolygons[ polyIndex - 1 ];
        if ( polyIndex + 1 < tracker.PerimeterPolygons.Length )
          nextPoly = tracker.PerimeterPolygons[ polyIndex + 1 ];
        Line sideLeft = new Line( poly.FPoints[ 0 ], poly.FPoints[ 3 ] );
        Line sideRight = new Line( poly.FPoints[ 1 ], poly.FPoints[ 2 ] );

        FPoint ptLeftA = sideLeft.PointA, ptLeftB = sideLeft.PointB,
            ptRightA = sideRight.PointA, ptRightB = sideRight.PointB;

        FPoint[] points = null;
        if ( prevPoly != null )
        {
          // The first intersection point replaces the start of that side.
          if ( prevPoly.Intersection( sideLeft, ref points ) > 0 ) //intersection
            ptLeftA = points[ 0 ];
          if ( prevPoly.Intersection( sideRight, ref points ) > 0 ) //intersection
            ptRightA = points[ 0 ];
        }
        if ( nextPoly != null )
        {
          // A crossing with the next polygon shortens the side's end.
          if ( nextPoly.Intersection( sideLeft, ref points ) > 0 ) //intersection
            ptLeftB = points[ 0 ];
          else if ( !nextPoly.Contains( sideLeft ) )
            lineArray.Add( new Line( nextPoly.FPoints[ 0 ], ptLeftB ) );
          if ( nextPoly.Intersection( sideRight, ref points ) > 0 ) //intersection
            ptRightB = points[ 0 ];
          else if ( !nextPoly.Contains( sideRight ) )
            lineArray.Add( new Line( nextPoly.FPoints[ 1 ], ptRightB ) );
        }
        // The sides are rebuilt from the trimmed endpoints before the containment tests.
        sideLeft = new Line( ptLeftA, ptLeftB );
        sideRight = new Line( ptRightA, ptRightB );

        // A side is dropped if either neighbour contains the trimmed line; this test is made
        // separately for each side.
        bool draw = true;
        if ( prevPoly != null && prevPoly.Contains( sideLeft ) )
          draw = false;
        if ( nextPoly != null && nextPoly.Contains( sideLeft ) )
          draw = false;
        bool draw2 = true;
        if ( prevPoly != null && prevPoly.Contains( sideRight ) )
          draw2 = false;
        if ( nextPoly != null && nextPoly.Contains( sideRight ) )
          draw2 = false;
        if ( draw )
          lineArray.Add( new Line( ptLeftA, ptLeftB ) );
        if ( draw2 )
          lineArray.Add( new Line( ptRightA, ptRightB ) );
        if ( lineArray.Count > 0 )
        {
          Line[] linesArr = new Line[ lineArray.Count ];
          for ( int count = 0 ; count < linesArr.Length ; ++count )
          {
            linesArr[ count ] = ( Line ) lineArray[ count ];
          }
          return linesArr;
        }
      } //Multiple Nodes yields a single polygon.
      else
      {
        Polygon poly = tracker.PerimeterPolygons[ polyIndex ];
        Line left = new Line( poly.FPoints[ 0 ], poly.FPoints[ 3 ] );
        Line right = new Line( poly.FPoints[ 1 ], poly.FPoints[ 2 ] );
        Line[] lines = new Line[] { left, right };
        return lines;
      }
      // Reached when every candidate line was suppressed.
      return null;
    }
    #region LabelMouse events
    /// <summary>
    /// LabelMouseDown and LabelMouseUp forward the switch label's mouse events, with the label's
    /// id, to the form's _labels.
    /// </summary>
    private void LabelMouseDown( MouseEventArgs e, int uID )
    {
      _labels.LabelMouseDown( e, uID );
    }

    private void LabelMouseUp( MouseEventArgs e, int uID )
    {
      _labels.LabelMouseUp( e, uID );
    }
    #endregion
  }
}
