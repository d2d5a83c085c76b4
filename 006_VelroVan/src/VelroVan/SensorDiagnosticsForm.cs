/*
 * Runs the connected sensor's self test and shows its progress, pass/fail result and failsafe
 * state on one form. The constructor lays out the labels and buttons and then starts a run
 * immediately. StartTestsBtnClick sends the run request and launches SelfTestThread, which polls
 * for results every 100 ms and writes them into shared fields. A 10 ms UI timer, StatusTimerTick,
 * copies those results into _testResults and repaints the form. Once the run is finished or the
 * thread has stopped, the timer re-enables the start button, stops itself and asks the sensor for
 * its failsafe state.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using System.Windows.Forms;


using LorvoRa;
using SSMCommon;
using SSMXProtocol;


namespace VelroVan
{
	public class SensorDiagnosticsForm:BaseForm
	{
		private SSMBaseButton			_closeBtn;
		private SSMBaseButton			_startTestsBtn;
		private Font					_font;
		private string					_testStatus;
		private string					_failsafeSensorStatusString;
		private string					_failsafeDetailsString;
		/// <summary>
		/// Single-entry array with the result shown on screen; only the UI thread writes to it, in
		/// StatusTimerTick, by copying from _msgResults.
		/// </summary>
		private SelfTestResultsMsg.SelfTestResult[]	_testResults;
		/// <summary>
		/// Written by SelfTestThread on each successful poll; stays null until the first poll
		/// succeeds, and the timer only copies it once it is set.
		/// </summary>
		private SelfTestResultsMsg.SelfTestResult[]	_msgResults;
		private SensorFailsafeStatusMsg.SensorFailsafeState _sensorFailsafeState;
		private System.Threading.Thread	_selfTestThread;
		/// <summary>
		/// Set by SelfTestThread just before it returns, whether the run finished or a close asked
		/// it to stop; StatusTimerTick treats this as the end of the run.
		/// </summary>
		private bool					_selfTestThreadKilled;
		/// <summary>
		/// Stop request checked by SelfTestThread before and after each 100 ms sleep; OnClosing
		/// sets it and each new run clears it.
		/// </summary>
		private bool					_killSelfTestThread;
		private Timer					_statusTimer;
		private SSMBaseLabel				_selfTestStatusLbl;
		private SSMBaseLabel				_statusLbl;
		private SSMBaseLabel				_selfTestLbl;
		private SSMBaseLabel				_resultLbl;
		private SSMBaseLabel				_sensorFailsafeHeadingLbl;
		private SSMBaseLabel				_sensorFailsafeStatusLbl;
		private SSMBaseLabel				_sensorFailsafeDetailsLbl;
		public PortalsPanel _portals;

		public SensorDiagnosticsForm(ref Form parent, Point pos,
                                     Boolean startIcon, Boolean taskbar,
                                     Boolean sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
		{
			BackColor = MatrixColors._SelfTestBackground;
            //	load icon
			System.Reflection.Assembly	exe;
			// The same embedded icon resource is opened twice: once as a 32x32 form icon and
			// again, with a fresh stream, for IconCE at the size MultiAdjust gives for 16.
			exe = System.Reflection.Assembly.GetExecutingAssembly();
			System.IO.Stream				iconStream;
			iconStream = exe.GetManifestResourceStream( "VelroVan.ToolsJob.Graphics.sensorDiagnostics.ico" );
			Icon	icon = new Icon( iconStream, 32, 32 );
			Icon = icon;
			iconStream = exe.GetManifestResourceStream( "VelroVan.ToolsJob.Graphics.sensorDiagnostics.ico" );
			IconCE=new Icon(iconStream,BaseGlobals.MultiAdjust(16,true,true),BaseGlobals.MultiAdjust(16,true,true));
			Text=SSMMatrixStrings.STR("Sensor Diagnostics");
			ShowTitleBar=true;
			ActualLocation=pos;
			_font=BaseGlobals.MultiAdjust("Tahoma",8,System.Drawing.FontStyle.Bold,true,true);
			Font	font = new Font("Tahoma", 8f, FontStyle.Bold);
			_testResults=new SelfTestResultsMsg.SelfTestResult[1];

			_statusTimer=new Timer();
			// The timer stays disabled until a run starts, so it only ticks while a run is being
			// monitored.
			_statusTimer.Interval=10;
			_statusTimer.Enabled=false;
			_statusTimer.Tick+=new EventHandler(StatusTimerTick);

			// Self Test header
			int yOffset = 30;
			_testStatus= SSMMatrixStrings.STR("Not yet run");
			_selfTestStatusLbl=new SSMBaseLabel(new Rectangle(12, yOffset, 120, 14), false);
			_selfTestStatusLbl.TextFont=font;
			_selfTestStatusLbl.TextColor = MatrixColors._SelfTestStatusText;
			_selfTestStatusLbl.Text= SSMMatrixStrings.STR("Self Test Status:");
			_selfTestStatusLbl.TextAlign= SSMBaseLabel.Alignment.MiddleRight;
			AddLabel(_selfTestStatusLbl);

			_statusLbl=new SSMBaseLabel(new Rectangle(135, yOffset, 110, 14), false);
			_statusLbl.TextFont=font;
			_statusLbl.TextColor = MatrixColors._SelfTestStatusText;
			_statusLbl.Text=_testStatus;
			_statusLbl.TextAlign= SSMBaseLabel.Alignment.MiddleLeft;
			AddLabel(_statusLbl);

			// Control Buttons
			_startTestsBtn = new SSMBaseButton();
			_startTestsBtn.Text= SSMMatrixStrings.STR("Run Sensor Self Tests");
			_startTestsBtn.Font=_font;
			_startTestsBtn.Bounds=BaseGlobals.MultiAdjust(47, 19 + yOffset , 140, 20, true, true, true);
			_startTestsBtn.BackColor= MatrixColors._DefaultControls;
			_startTestsBtn.Click+=new EventHandler(StartTestsBtnClick);
			_startTestsBtn.GrowDirection=SSMBaseButton.Grow.ExtendRight;
			_startTestsBtn.MaxWidth = 222;

			Controls.Add(_startTestsBtn);

			// Self Test Result
			_selfTestLbl=new SSMBaseLabel(new Rectangle(1, 70 + yOffset , 233, 15), false);
			_selfTestLbl.TextFont=font;
			_selfTestLbl.TextColor=Color.White;
			_selfTestLbl.Text= SSMMatrixStrings.STR("Self Test Results");
			_selfTestLbl.TextAlign= SSMBaseLabel.Alignment.MiddleCenter;
			AddLabel(_selfTestLbl);

			_resultLbl=new SSMBaseLabel(new Rectangle(1, 90 + yOffset, 233, 14), false);
			_resultLbl.TextFont=font;
			_resultLbl.TextColor=Color.Black;
			_resultLbl.Text= SSMMatrixStrings.STR("Unknown");
			_resultLbl.TextAlign= SSMBaseLabel.Alignment.MiddleCenter;
			AddLabel(_resultLbl);

			// Sensor Failsafe status
			_sensorFailsafeHeadingLbl=new SSMBaseLabel(new Rectangle(1, 135 + yOffset, 233, 14), false);
			_sensorFailsafeHeadingLbl.TextFont=font;
			_sensorFailsafeHeadingLbl.TextColor = MatrixColors._SelfTestStatusText;
			_sensorFailsafeHeadingLbl.Text= SSMMatrixStrings.STR("Sensor Failsafe");
			_sensorFailsafeHeadingLbl.TextAlign= SSMBaseLabel.Alignment.MiddleCenter;
			AddLabel(_sensorFailsafeHeadingLbl);

			_sensorFailsafeStatusLbl=new SSMBaseLabel(new Rectangle(1, 155 + yOffset, 233, 14), false);
			_sensorFailsafeStatusLbl.TextFont=font;
			_sensorFailsafeStatusLbl.TextColor = LorvoRa.SSMColors._DefaultText;
			// The field is still unset here; DrawFailsafeStatus copies the current string into
			// this label on every paint.
			_sensorFailsafeStatusLbl.Text= _failsafeSensorStatusString;
			_sensorFailsafeStatusLbl.TextAlign= SSMBaseLabel.Alignment.MiddleCenter;
			AddLabel(_sensorFailsafeStatusLbl);

			Font tinyFont = new Font("Tahoma", 7f, FontStyle.Regular);

			_failsafeSensorStatusString = SSMMatrixStrings.STR("Unknown");
			_sensorFailsafeState = SensorFailsafeStatusMsg.SensorFailsafeState.Unknown;

			// This label is 100 px tall, not one line, because FetchFailsafeState can build up to
			// seven newline-separated failure reasons.
			_sensorFailsafeDetailsLbl=new SSMBaseLabel(new Rectangle(1, 175 + yOffset, 233, 100), false);
			_sensorFailsafeDetailsLbl.TextFont=tinyFont;
			_sensorFailsafeDetailsLbl.TextColor = LorvoRa.SSMColors._DefaultText;
			_sensorFailsafeDetailsLbl.Text= _failsafeDetailsString;
			_sensorFailsafeDetailsLbl.TextAlign= SSMBaseLabel.Alignment.TopCenter;
			AddLabel(_sensorFailsafeDetailsLbl);

			// Close button
			_closeBtn=new SSMBaseButton();
			_closeBtn.Text= SSMMatrixStrings.STR("Close");
			_closeBtn.Font=_font;
			_closeBtn.Bounds=BaseGlobals.MultiAdjust(3, 276, 54, 17, true, true,true);
			_closeBtn.BackColor= MatrixColors._DefaultControls;
			_closeBtn.Click+=new EventHandler(CloseBtnClick);
			_closeBtn.MaxWidth = 222;
			_closeBtn.GrowDirection=SSMBaseButton.Grow.ExtendLeft;
			Controls.Add(_closeBtn);

			// Starts a self test as soon as the form is built, as if the user had pressed the
			// button; sender and args are unused.
			StartTestsBtnClick(null, null);
		}
		public bool LoadFailure
		{get;set;}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Draw the self test status
		/// </summary>
		/// <param name="g">Graphics object</param>
		/// <param name="status">The self test status</param>
		/// <param name="x">Center X</param>
		/// <param name="y">Top Y</param>
		private void DrawTestStatus(Graphics g, SelfTestResultsMsg.SelfTestResult status, int x, int y)
		{
			string statusStr = "";
			Color borderColor = Color.Gray;
			Color fillColor = Color.White;

			switch(status)
			{
				case SelfTestResultsMsg.SelfTestResult.Unknown:
					statusStr = SSMMatrixStrings.STR("Unknown");
					break;
				case SelfTestResultsMsg.SelfTestResult.Failed:
					statusStr = SSMMatrixStrings.STR("Failed");
					borderColor = Color.DarkRed;
					fillColor = Color.Red;
					break;
				case SelfTestResultsMsg.SelfTestResult.Success:
					statusStr = SSMMatrixStrings.STR("Success");
					borderColor = Color.Green;
					fillColor = Color.LimeGreen;
					break;
			}
			Font font = new Font("Tahoma", 8f, FontStyle.Regular);
			SizeF stringBounds = g.MeasureString(statusStr, font);
			
			int width = (int) stringBounds.Width + 20;
			if (width > 222)
				width = 222;
			// Centers the box on x; for example, text measuring 60 px gives width 80, so at x =
			// 118 the box starts at 78. The +20 padding and the 222 cap match the button MaxWidth.
			int stringX = (int) (x - width / 2.0);
			BaseGlobals.FillRectangle(g, fillColor, stringX, y, width, 15, true);
			BaseGlobals.DrawRectangle(g, borderColor, stringX, y, width, 15, true);
			// The result label is redrawn on top of the filled box, so the box must be drawn first
			// or it would hide the text.
			_resultLbl.Text = statusStr;
			_resultLbl.OnDraw(g, true);
		}

		private void DrawFailsafeStatus(Graphics g, int x, int y)
		{
			string statusStr = _failsafeSensorStatusString;

			Color borderColor = Color.Gray;
			Color fillColor = Color.White;

			// Only Failsafe (red) and NotFailsafe (green) get colors; Unknown and any other state
			// keep the gray border on white.
			switch(_sensorFailsafeState)
			{
				case SensorFailsafeStatusMsg.SensorFailsafeState.Failsafe:
					borderColor = Color.DarkRed;
					fillColor = Color.Red;
					break;
				case SensorFailsafeStatusMsg.SensorFailsafeState.NotFailsafe:
					borderColor = Color.Green;
					fillColor = Color.LimeGreen;
					break;
			}

			Font font = new Font("Tahoma", 8f, FontStyle.Regular);
		
			SizeF stringBounds = g.MeasureString(statusStr, font);
			
			int width = (int) stringBounds.Width + 20;
			if (width > 222)
				width = 222;
			int stringX = (int) (x - width / 2.0);
			BaseGlobals.FillRectangle(g, fillColor, stringX, y, width, 15, true);
			BaseGlobals.DrawRectangle(g, borderColor, stringX, y, width, 15, true);

			// Label text is set again on each paint, so changes FetchFailsafeState makes on the
			// timer show up on the next repaint.
			_sensorFailsafeStatusLbl.Text = _failsafeSensorStatusString;
			_sensorFailsafeStatusLbl.OnDraw(g, true);

			_sensorFailsafeDetailsLbl.Text = _failsafeDetailsString;
			_sensorFailsafeDetailsLbl.TextColor = Color.White;
			_sensorFailsafeDetailsLbl.OnDraw(g, true);
		}
		

		private void FetchFailsafeState()
		{
			SensorFailsafeStatusMsg msg = new SensorFailsafeStatusMsg();

			// If the request fails, the else branch at the end reports the state as unknown and
			// clears the details, the same as an Unknown reply.
			if(msg.Communicate())
			{
				_sensorFailsafeState = msg.FailsafeState;
				if(_sensorFailsafeState == SensorFailsafeStatusMsg.SensorFailsafeState.Unknown)
				{
					_failsafeSensorStatusString = SSMMatrixStrings.STR("Sensor Failsafe State Unknown");
					_failsafeDetailsString = "";
				}
				else if(_sensorFailsafeState == SensorFailsafeStatusMsg.SensorFailsafeState.NotFailsafe)
				{
					_failsafeSensorStatusString = SSMMatrixStrings.STR("Sensor Is NOT In Failsafe");
					_failsafeDetailsString = "";
				}
				else
				{
					// This branch covers every state other than Unknown and NotFailsafe, not only
					// Failsafe.
					_failsafeSensorStatusString = SSMMatrixStrings.STR("Sensor Is In Failsafe");

					if(msg.AllRFChannelFailureStatus)
					{
						// Each flag that is set adds one line. The text is built on top of the
						// empty string StartTestsBtnClick sets, so when the first flag is clear
						// the later lines still start from an empty value.
						_failsafeDetailsString = SSMMatrixStrings.STR("All RF channels failing") + System.Environment.NewLine;
					}

					if(msg.OneOrMoreRFChannelFailureStatus)
					{
						_failsafeDetailsString += SSMMatrixStrings.STR("One or more RF channels failing") + System.Environment.NewLine;
					}

					if(msg.NoActiveOutputChannelsStatus)
					{
						_failsafeDetailsString += SSMMatrixStrings.STR("No output channels defined") + System.Environment.NewLine;
					}

					if(msg.ConfigurationSizeChangeStatus)
					{
						_failsafeDetailsString += SSMMatrixStrings.STR("Configuration Size Changed") + System.Environment.NewLine;
					}

					if(msg.CorruptedFlashStatus)
					{
						_failsafeDetailsString += SSMMatrixStrings.STR("Corrupted Flash") + System.Environment.NewLine;
					}

					if(msg.AdcFailureStatus)
					{
						_failsafeDetailsString += SSMMatrixStrings.STR("ADC Failure") + System.Environment.NewLine;
					}

					if(msg.BlindSensorStatus)
					{
						// The last reason has no trailing newline, so it adds no blank line at the
						// bottom of the label.
						_failsafeDetailsString += SSMMatrixStrings.STR("Blind Sensor");
					}
				}
			}
			else
			{
				_failsafeSensorStatusString = SSMMatrixStrings.STR("Sensor Failsafe State Unknown");
				_failsafeDetailsString = "";
			}
		}

		/// <summary>
		/// Communicates with the sensor and updates self test results and overall self test status
		/// </summary>
		private void FetchSelfTestState()
		{
			SelfTestResultsMsg selfTestMsg = new SelfTestResultsMsg();

			if (selfTestMsg.Communicate())
			{
				// Let's update the status string
				switch (selfTestMsg.TestState)
				{
					case SelfTestResultsMsg.SelfTestState.NotYetRun:
						_testStatus = SSMMatrixStrings.STR("Not yet run");
						break;
					case SelfTestResultsMsg.SelfTestState.Running:
						_testStatus = SSMMatrixStrings.STR("Running");
						break;
					case SelfTestResultsMsg.SelfTestState.Finished:
						_testStatus = SSMMatrixStrings.STR("Finished");
						break;
					case SelfTestResultsMsg.SelfTestState.NotApplicable:
						_testStatus = SSMMatrixStrings.STR("N/A");
						break;
					default:
						_testStatus = "";
						break;
				}
					
				// Let's update the self test results
				if (selfTestMsg.TestState == SelfTestResultsMsg.SelfTestState.Running || selfTestMsg.TestState == SelfTestResultsMsg.SelfTestState.Finished)
				{
					if (selfTestMsg.TestState == SelfTestResultsMsg.SelfTestState.Running)
					{
						_startTestsBtn.Enabled = false;
					}

					// Just update the result for the one test, since that's all the Sensor does
					if(selfTestMsg.AllTestsPassed)
					{
						_testResults[0] = SelfTestResultsMsg.SelfTestResult.Success;
					}
					else
					{
						_testResults[0] = SelfTestResultsMsg.SelfTestResult.Failed;
					}
				}
			}
			else
			{
				_testStatus= SSMMatrixStrings.STR("N/A");
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The off-screen _bitmap is created here the first time it is needed and kept at the
			// form's size from that point; OnPaint draws into it and expects it to exist.
			if(_bitmap==null)
			{
				_bitmap=new Bitmap(Width,Height);
			}

			Graphics	g = Graphics.FromImage(_bitmap);
			PaintEventArgs	pe = new PaintEventArgs(g,e.ClipRectangle);

			base.OnPaintBackground(pe);
			g.Dispose();

		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics	g = Graphics.FromImage(_bitmap);
			PaintEventArgs	pe = new PaintEventArgs(g,e.ClipRectangle);

			// Each paint redraws every label and status box into the bitmap from scratch, then
			// copies only the clip rectangle to the screen at the end.
			g.Clear(BackColor);
			
			base.OnPaintBackground(pe);
			base.OnPaint(pe);

			Font	font = new Font("Tahoma", 8f, FontStyle.Bold);

			_selfTestStatusLbl.OnDraw(g, true);
			_statusLbl.Text=_testStatus;
			_statusLbl.OnDraw(g, true);
					
			_selfTestLbl.OnDraw(g, true);
			_sensorFailsafeHeadingLbl.OnDraw(g, true);

			_sensorFailsafeDetailsLbl.Text = _failsafeDetailsString;
			_sensorFailsafeDetailsLbl.OnDraw(g, true);
			
			// Both status boxes are centered at x = 118 and placed at the top of their labels'
			// text rectangles.
			DrawTestStatus(g, _testResults[0], 118,_resultLbl.TextRect.Y);
			DrawFailsafeStatus(g, 118 ,_sensorFailsafeStatusLbl.TextRect.Y);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Only asks the polling thread to stop; it leaves the loop after its current sleep or
			// request.
			_killSelfTestThread = true;
			base.OnClosing (e);
		}

		private void StartTestsBtnClick(object sender, EventArgs e)
		{
			_failsafeDetailsString = "";

			// The button stays disabled while a run is active; StatusTimerTick re-enables it, or
			// the failure branch below does if the run request fails.
			_startTestsBtn.Enabled= false;

			SelfTestRunMsg msg=new SelfTestRunMsg();

			Cursor.Current=Cursors.WaitCursor;
			if (msg.Communicate())
			{
				_testStatus = SSMMatrixStrings.STR("Running");
				//Start up the monitoring thread so the status can be updated after the run is complete
				_selfTestThread=new System.Threading.Thread(new System.Threading.ThreadStart(SelfTestThread));
				// Both flags are reset before Start so a thread left over from an earlier run, or
				// a close, cannot end the new run at once.
				_selfTestThreadKilled=false;
     			_killSelfTestThread=false;
				_selfTestThread.Start();
				_statusTimer.Enabled = true;

				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(20, 50, Width-20, 30),true,true,true));
				Cursor.Current = Cursors.Default;
			}
			else
			{
				Cursor.Current=Cursors.Default;
				_startTestsBtn.Enabled= true;
				Rectangle _r=new Rectangle(ActualLocation.X,ActualLocation.Y,Width,Height);
				MessageDlg n = new MessageDlg(SSMMatrixStrings.STR("Self tests failed to start."), MsgButtons.OK, true, _r);
				n.Text = SSMMatrixStrings.STR("Self Tests Failed");
				n.Icon=Icon;
				n.ShowDialog();
			}
		}

		private void SelfTestThread()
		{
			while(!_killSelfTestThread)
			{
				// Polls every 100 ms. The stop flag is checked again after the sleep so a close
				// during the sleep skips the request.
				System.Threading.Thread.Sleep(100);
				SelfTestResultsMsg selfTestResults=new SelfTestResultsMsg();

				if (!_killSelfTestThread && selfTestResults.Communicate())
				{
					// A fresh array on each poll. If the state is neither Running nor Finished,
					// entry 0 keeps its default value and the timer still copies it.
					_msgResults= new SelfTestResultsMsg.SelfTestResult[1];

					// Let's update the status string
					switch (selfTestResults.TestState)
					{
						case SelfTestResultsMsg.SelfTestState.NotYetRun:
							_testStatus= SSMMatrixStrings.STR("Not yet run");
							break;
						case SelfTestResultsMsg.SelfTestState.Running:
							_testStatus= SSMMatrixStrings.STR("Running");
							break;
						case SelfTestResultsMsg.SelfTestState.Finished:
							_testStatus= SSMMatrixStrings.STR("Finished");
							break;
						case SelfTestResultsMsg.SelfTestState.NotApplicable:
							_testStatus= SSMMatrixStrings.STR("N/A");
							break;
						default:
							_testStatus="";
							break;
					}
					
					// Let's update the self test results
					if (selfTestResults.TestState == SelfTestResultsMsg.SelfTestState.Running || selfTestResults.TestState == SelfTestResultsMsg.SelfTestState.Finished)
					{
						if(selfTestResults.AllTestsPassed)
						{
							_msgResults[0] = SelfTestResultsMsg.SelfTestResult.Success;
						}
						else
						{
							_msgResults[0] = SelfTestResultsMsg.SelfTestResult.Failed;
						}

						if (selfTestResults.TestState==SelfTestResultsMsg.SelfTestState.Running)
						{
							_testStatus=SSMMatrixStrings.STR("Running");
						}

						if (selfTestResults.TestState == SelfTestResultsMsg.SelfTestState.Finished)
						{
							_testStatus = SSMMatrixStrings.STR("Finished"); 
							// Leaves the polling loop once the sensor reports Finished, so the
							// thread ends and sets _selfTestThreadKilled.
							break;
						}
					}
				}
			}
			_selfTestThreadKilled = true;
		}


		private void StatusTimerTick(object sender, System.EventArgs e)
		{
			// Finished is detected by comparing against the same localized string the thread
			// writes, so both must go through SSMMatrixStrings.STR in the same way.
			if (_testStatus == SSMMatrixStrings.STR("Finished") || _selfTestThreadKilled) 
			{
				_startTestsBtn.Enabled= true;

				_statusTimer.Enabled=false;

				// The failsafe state is fetched only once per run, after the self test ends,
				// because the timer turns itself off on the line above.
				FetchFailsafeState();
			}

			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(20, 48, Width-20, 30),true,true,true));

			if (_msgResults!=null) 
			{
				// Copies the thread's latest result into the displayed array on the UI thread, so
				// painting always reads _testResults.
				_msgResults.CopyTo(_testResults, 0);
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(6, 120, 228, 185),true,true,true));
			}

			// After the partial invalidations, the whole form is invalidated and Update paints it
			// synchronously on every tick.
			Invalidate();
			Update();

		}


	}
}
