/*
 * Runs the application's main window. Main restores a saved zoom, copies command-line arguments
 * into the protocol settings, builds this form and runs it, and sends unhandled exceptions to a
 * dialog that can save an XML report and mail it through SendGrid. The form first paints a splash
 * screen; a WinForms timer then builds the homepage panels and, on each later tick, matches the
 * shown connection status to the driver's heartbeat. Mouse handling works in pairs: OnMouseDown
 * records which hot spot was pressed (zoom tool, language globe, error log, address book) and
 * OnMouseUp acts on it. Panels are enabled or disabled as the CommJob raises connection status
 * changes, and portals open and close through a PortalKeeper.
 */
namespace Matrix
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Reflection;
	using System.Windows.Forms;
	using System.ComponentModel;
	using TelreRio;
	using SSMXProtocol;
	using VelroVan;
	using LorvoRa;
	using LorvoRa.Language;
	using System.IO;
	using SendGrid.Helpers.Mail;
	using SendGrid;
	using Matrix.ErrorReports;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Text;
	using System.Configuration;
	using System.Collections.Generic;
	using System.Linq;
	using SSMCommon;
	using System.Threading;

	/// <summary>
	/// Summary description for HomepageForm.
	/// </summary>
	public class HomepageForm : BaseForm
	{
		/// <summary>
		/// Folder under the user's temp path that holds error reports; HandleException writes to
		/// temp/ErrorFolder/ErrorReports and CheckForErrorReports reads from the same path.
		/// </summary>
		const string ErrorFolder = "Obdelin";

		/// <summary>
		/// Opens named portals for panel clicks and closes all open portals on disconnect or before
		/// a zoom change.
		/// </summary>
		private PortalKeeper _keeper;
		/// <summary>
		/// About dialog opened from the context menu; PopupContextMenu disposes any earlier
		/// instance before rebuilding the menu.
		/// </summary>
		public AboutDlgForm _aboutDlg;
		/// <summary>
		/// While true, OnPaint draws only the splash screen and OnMouseDown ignores every press;
		/// the first timer tick clears it and builds the homepage.
		/// </summary>
		private bool _doSplash;
		/// <summary>
		/// Holds connection state and the connect panels; a language change replaces it with a new
		/// instance.
		/// </summary>
		public CommJob _commJob;
		private ContextMenu _contextMenu;
		/// <summary>
		/// Zoom level picked on the zoom tool but not yet applied, with -1 meaning none.
		/// ZoomSelected sets it on mouse down, OnMouseUp applies it, and ResizeHomepage resets it
		/// to -1.
		/// </summary>
		private double _tmpZoom;

		SSMBaseImage _globe;
		SSMBaseImage _matrixLogo;
		SSMBaseImage _obdelinLogo;
		SSMBaseImage _ssmText;
		SSMBaseImage _errorLog;
		/// <summary>
		/// Hot-spot rectangles are kept in unzoomed 240x320 coordinates; hit tests scale them with
		/// BaseGlobals.MultiAdjust before comparing with the mouse point.
		/// </summary>
		Rectangle _errorLogRect;
		/// <summary>
		/// Each *Clicked flag carries a press from OnMouseDown to OnMouseUp, and OnPaint draws a
		/// highlight over the pressed hot spot while it is set.
		/// </summary>
		bool _errorLogClicked;
		SSMBaseImage _addressBook;
		Rectangle _addressBookRect;
		bool _addressBookClicked;
		bool _languageClicked;
		Rectangle _languageRect;
		/// <summary>
		/// True only when SSMMatrixStrings lists at least one language; it gates both drawing and
		/// clicking the language globe.
		/// </summary>
		bool _languageSupport;
		MenuItem _cmenuItem1;
		MenuItem _cmenuItem2;
		MenuItem _cmenuItem3;
		MenuItem _cmenuItem4;
		MenuItem _cmenuItem5;
		/// <summary>
		/// Zoom selector area, set only on the full framework by InitializeHomepage and recomputed
		/// by ResizeHomepage for the new factor.
		/// </summary>
		Rectangle _zoomToolRect;
		CommStatusDlg _commStatusDlg;
		SensorInfoDlg _sensorInfoDlg;
		SettingsPanel _settingsPanel;
		SetupPanel _setupPanel;
		ToolsPanel _toolsPanel;
		ToolsMenuPanel _toolsMenuPanel;
		AddressBookForm _addressBookForm;

		/// <summary>
		/// Drives the switch from splash to homepage, the quick-start connection and heartbeat
		/// polling.
		/// </summary>
		private System.Windows.Forms.Timer _timer;
		/// <summary>
		/// Set by Main when arguments are given; the next tick outside the splash builds the
		/// homepage, calls QuickStart and clears the flag.
		/// </summary>
		private bool _connectNow;
		/// <summary>
		/// Recorded in OnMouseDown from whether a menu panel was visible; OnClosing cancels closing
		/// while it is true.
		/// </summary>
		private bool _menuVisible;

		/// <summary>
		/// Win32 query used to skip mailing error reports when no internet connection is reported.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("wininet.dll")]
		private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

		/// <summary>
		/// Sets up a fixed 240x320 borderless window, loads the embedded icons and image sets,
		/// creates the CommJob and panels, and starts the timer. The panels are not added to
		/// Controls here; InitializeHomepage does that on a later timer tick.
		/// </summary>
		public HomepageForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			this.AutoScaleMode = AutoScaleMode.None;

			_languageSupport = false;
			if(SSMMatrixStrings.LanguageNames.Count > 0)
				_languageSupport = true;

			// Mask passed to ScreenMode in HomepageLoad to hide the start icon, taskbar and input
			// panel button.
			_screenModeMask = SHFS_HIDESTARTICON | SHFS_HIDETASKBAR | SHFS_HIDESIPBUTTON;

			Text = SSMMatrixStrings.STR("Loading...");
			FormBorderStyle = FormBorderStyle.None;
			ControlBox = false;

			Width = 240;
			Height = 320;
			BackColor = SSMColors._FormBackground;

			Assembly _assembly = Assembly.GetExecutingAssembly();
			string[] lstnames = _assembly.GetManifestResourceNames();
			Icon = new Icon(_assembly.GetManifestResourceStream("Matrix.Graphics.DalleLia.ico"));
			// Small icon whose 16-pixel size is scaled by MultiAdjust; ResizeHomepage rebuilds it
			// after a zoom change.
			_iconCE = new Icon(_assembly.GetManifestResourceStream("Matrix.Graphics.DalleLia.ico"), BaseGlobals.MultiAdjust(16,true,true),BaseGlobals.MultiAdjust(16,true,true));

			// Each SSMBaseImage gets its small, medium and large resource names, in that order.
			ArrayList images = new ArrayList();
			images.Add("Matrix.Graphics.GlobeS.png");
			images.Add("Matrix.Graphics.GlobeM.png");
			images.Add("Matrix.Graphics.GlobeL.png");
			_globe = new SSMBaseImage(images);

			images = new ArrayList();
			images.Add("Matrix.Graphics.IR_Blue_Gold_S.png");
			images.Add("Matrix.Graphics.IR_Blue_Gold_M.png");
			images.Add("Matrix.Graphics.IR_Blue_Gold_L.png");
			_obdelinLogo = new SSMBaseImage(images);

			images = new ArrayList();
			images.Add("Matrix.Graphics.DalleLia_S.png");
			images.Add("Matrix.Graphics.DalleLia_M.png");
			images.Add("Matrix.Graphics.DalleLia_L.png");
			_matrixLogo = new SSMBaseImage(images);

			images = new ArrayList();
			images.Add("Matrix.Graphics.ssmrTextS.png");
			images.Add("Matrix.Graphics.ssmrTextM.png");
			images.Add("Matrix.Graphics.ssmrTextL.png");
			_ssmText = new SSMBaseImage(images);

			_doSplash = true;
			_languageClicked = false;

			BaseGlobals.InitBaseGlobals();
			// The globe hot spot sits at base coordinates (19, 268) and takes the size of the
			// first (small) image; it is scaled only when hit-tested or drawn.
			_languageRect = new Rectangle(19, 268, _globe.GetImageSize(0).Width, _globe.GetImageSize(0).Height);

			Load += new EventHandler(HomepageLoad);

			if(BaseGlobals.FullFramework)
				Location = pos;
			else
				Location = new Point(0,0);

			images = new ArrayList();
			images.Add("Matrix.Graphics.ErrorLogS.png");
			images.Add("Matrix.Graphics.ErrorLogM.png");
			images.Add("Matrix.Graphics.ErrorLogL.png");
			_errorLog = new SSMBaseImage(images);
			_errorLogRect = new Rectangle(175, 268, _errorLog.GetImageSize(0).Width, _errorLog.GetImageSize(0).Height);
			_errorLogClicked = false;

			images = new ArrayList();
			images.Add("Matrix.Graphics.PhonebookS.png");
			images.Add("Matrix.Graphics.PhonebookM.png");
			images.Add("Matrix.Graphics.PhonebookL.png");
			_addressBook = new SSMBaseImage(images);
			_addressBookRect = new Rectangle(205, 268, _addressBook.GetImageSize(0).Width, _addressBook.GetImageSize(0).Height);
			_addressBookClicked = false;

			// CommJob and the other child objects take the owner by ref, and `this` cannot be
			// passed by ref, so it is copied into a local first.
			Form form = this;
			_commJob = new CommJob(ref form);
			_commJob.ConnectStatusChange += HandleConnectStatusChange;
			// Right-clicking the connect panel opens the same context menu as the form.
			_commJob._connectPanel.MouseDown += PanelContextMenu;
			_commJob._connectMenuPanel.ShowIpAddress = true;

			if(!BaseGlobals.FullFramework)
				HideTaskbar();

			CreatePanels(); 
			// At start only the connect and tools panels are enabled; settings and setup follow
			// once HandleConnectStatusChange sees CONNECTED.
			EnablePanels(true,false,false,true);

			_keeper = new PortalKeeper(ref form);
			_timer = new System.Windows.Forms.Timer();
			// _doSplash was set true above, so the first tick comes after 2.5 s; the DoSplash
			// setter changes the interval to 320 ms when Main turns the splash off.
			if(_doSplash)
				_timer.Interval = 2500;
			else
				_timer.Interval = 320;
			_timer.Tick += new EventHandler(UpdateTimerTick);
			_timer.Enabled = true;
		}

		protected override void Dispose(bool disposing)
		{
			// Ends the communication job before the form's own resources are released.
			_commJob.SystemExit();
			base.Dispose(disposing);
		}

		public bool ConnectNow
		{
			set{_connectNow = value;}
		}
		
		public bool DoSplash
		{
			// Retunes the timer that is already running, so the first tick comes after the
			// matching delay; Main sets this to false whenever arguments are passed.
			set
			{
				_doSplash = value;
				if(value)
					_timer.Interval = 2500;
				else
					_timer.Interval = 320;
			}
		}

		private void ToolsPortalClick(string name, int index)
		{
			// Opens the named portal, then hides the connect and tools menus so they do not cover
			// it.
			_keeper.EnterPortal(name);
			HideMenuPanels();
			Refresh();
		}
		
		private void ToolsPanelMouseDown(object sender,MouseEventArgs e)
		{   
			// Left click on the enabled tools panel opens the tools menu while connected;
			// otherwise it shows a RackCardForm at the form's location. A right click goes to the
			// shared context menu.
			if(e.Button == MouseButtons.Left)
			{
				if(_toolsPanel.Enabled)
				{
					if(_commJob.ConnectionInfo._status == CommStatus.CONNECTED)
					{
						ShowMenuPanel(sender);
						Refresh();
					}
					else
					{
						Form form = this;
						Control rc = new RackCardForm(ref form,ActualLocation,false,false,false);
						rc.Show();
						rc.BringToFront();
					}
				}
			}
			else if(e.Button == MouseButtons.Right)
			{
				PanelContextMenu(sender,e);
			}
		}
		
		private void ToolsMenuPanelMouseDown(object sender,MouseEventArgs e)
		{   HideMenuPanels();   }

		/// <summary>
		/// Rebuilds the menu items each time it opens: the first three items are always present,
		/// and the firmware and hardware items are added only while connected because they query
		/// the sensor. Callers assign a new ContextMenu to _contextMenu before calling this.
		/// </summary>
		private void PopupContextMenu()
		{
			if(_aboutDlg != null)
			{
				_aboutDlg.Dispose();
				_aboutDlg = null;
			}
			_contextMenu.MenuItems.Clear();

			_cmenuItem1 = new MenuItem();
			// The leading "&" makes the first character the item's keyboard accelerator.
			_cmenuItem1.Text = "&"+SSMMatrixStrings.STR("About SSM Matrix Rail");
			_cmenuItem1.Enabled = true;
			_cmenuItem1.Click += new EventHandler(ContextMenuItem1Click);
			_contextMenu.MenuItems.Add(_cmenuItem1);

			_cmenuItem2 = new MenuItem();
			_cmenuItem2.Text = "&"+SSMMatrixStrings.STR("SSM Matrix Rail Version");
			_cmenuItem2.Enabled = true;
			_cmenuItem2.Click += new EventHandler(ContextMenuItem2Click);
			_contextMenu.MenuItems.Add(_cmenuItem2);

			_cmenuItem3 = new MenuItem();
			_cmenuItem3.Text = "&"+SSMMatrixStrings.STR("Component Versions");
			_cmenuItem3.Enabled = true;
			_cmenuItem3.Click += new EventHandler(ContextMenuItem3Click);
			_contextMenu.MenuItems.Add(_cmenuItem3);

			if (_commJob.ConnectionInfo._status == CommStatus.CONNECTED)
			{
				_cmenuItem4 = new MenuItem();
				_cmenuItem4.Text = "&"+SSMMatrixStrings.STR("Firmware Versions");
				_cmenuItem4.Enabled = true;
				_cmenuItem4.Click += new EventHandler(ContextMenuItem4Click);
				_contextMenu.MenuItems.Add(_cmenuItem4);

				_cmenuItem5 = new MenuItem();
				_cmenuItem5.Text = "&"+SSMMatrixStrings.STR("Hardware Version");
				_cmenuItem5.Enabled = true;
				_cmenuItem5.Click += new EventHandler(ContextMenuItem5Click);
				_contextMenu.MenuItems.Add(_cmenuItem5);
			}
		}

		private void ContextMenuItem1Click(object sender, EventArgs e)
		{
			Form form = this;
			_aboutDlg = new AboutDlgForm(ref form, ActualLocation,false,false,false);
			if(!BaseGlobals.FullFramework)
				_aboutDlg.ShowDialog();
			else
				_aboutDlg.Show();
		}

		private void ContextMenuItem2Click(object sender, EventArgs e)
		{
			int width = BaseGlobals.Zoom(180);
			int height = BaseGlobals.Zoom(80);
			_cmenuItem2.Text = "&"+SSMMatrixStrings.STR("SSM Matrix Rail Version");
			// Shows the executable's assembly version plus the build stamp from GetJobVersion,
			// which loads an assembly by the localized product name given here.
			string about = String.Format("    v: {0}\r\n\r\n    {1}", Assembly.GetExecutingAssembly().GetName().Version, GetJobVersion(SSMMatrixStrings.STR("SSM Matrix Rail")));
			string aboutTitle = SSMMatrixStrings.STR("SSM Matrix Rail") ?? "";
			
			BaseDlgBox versionDlg = new AboutVersionDlg(about, aboutTitle, width, height, this);
			CreatePopup(versionDlg, "", true);
		}

		private void ContextMenuItem3Click(object sender, EventArgs e)
		{
			int width = BaseGlobals.Zoom(175);
			int height = BaseGlobals.Zoom(258);
			// Each entry pairs a component assembly name with its GetJobVersion text;
			// Assembly.Load throws if a named assembly cannot be found.
			BaseDlgBox versionDlg = new AboutVersionDlg("   TelreRio:\n        "+GetJobVersion("TelreRio")+
				"\n\n   VelroVan:\n        "+GetJobVersion("VelroVan")+
				"\n\n   SSMXProtocol:\n        "+GetJobVersion("SSMXProtocol")+
				"\n\n   SSMCommon:\n        "+GetJobVersion("SSMCommon")+
				"\n\n   LorvoRa:\n        "+GetJobVersion("LorvoRa")+
				"\n\n   WxCommunication:\n        "+GetJobVersion("WxCommunication"),
				SSMMatrixStrings.STR("Component Build Versions"),width,height,this);
			CreatePopup(versionDlg, SSMMatrixStrings.STR("Component Build Versions"), true);
		}

		private void ContextMenuItem4Click(object sender, EventArgs e)
		{
			VersionInformationGetMsg verMsg = new VersionInformationGetMsg();
			Thread.Sleep(100);

			string data = SSMMatrixStrings.STR("Data not available.");
			// If Communicate returns false, the dialog shows the not-available text instead of the
			// version fields.
			if (verMsg.Communicate())
			{
				string swVersion = verMsg.SensorVersion;
				// A sensor version of "V0.0.0" is shown as "???".
				if (swVersion == "V0.0.0") 
					swVersion = "???";

				data = SSMMatrixStrings.STR("Sensor Version:") + "\n           " + swVersion 
					+ "\n\n  " + SSMMatrixStrings.STR("Digital Code Revision:") + "\n           " + verMsg.DSPCodeRev
					+ "\n\n  " + SSMMatrixStrings.STR("Algorithm Revision:") + "\n           " + verMsg.AlgorithmRev
					+ "\n\n  " + SSMMatrixStrings.STR("FPGAVersion:") + "\n           " + verMsg.FPGAVersion
					+ "\n\n  " + SSMMatrixStrings.STR("FPAA Version:") + "\n           " + verMsg.FPAAVersion;
			}

			int width = BaseGlobals.Zoom(152);
			int height = BaseGlobals.Zoom(218);
			BaseDlgBox verDlg = new AboutVersionDlg(data, SSMMatrixStrings.STR("Firmware Versions"),width,height,this);
			CreatePopup(verDlg, SSMMatrixStrings.STR("Firmware Versions"), true);	
		}

		void ContextMenuItem5Click(object sender, EventArgs e)
		{
			DSPHardwareInformationGetMsg dspHardwareMsg = new DSPHardwareInformationGetMsg();
			RFHardwareInformationGetMsg rfHardwareMsg = new RFHardwareInformationGetMsg();

			// Build sensor hardware info message
			string data = "  DSP Hardware Info:";
			if (dspHardwareMsg.Communicate())
			{
				// NUL characters are trimmed from both ends of the serial number and expansion
				// strings before display; each part falls back to the not-available text on its
				// own.
				data += "\n      " + dspHardwareMsg.DSPBuildDate + "\n      " + dspHardwareMsg.DSPSerialNumber.Trim('\0')
					+ "\n      " + dspHardwareMsg.DSPExpansionStr1.Trim('\0') + "\n      " + dspHardwareMsg.DSPExpansionStr2.Trim('\0') + "\n\n  ";
			}
			else
				data += "\n      "+SSMMatrixStrings.STR("Data not available.")+"\n\n  ";
			// Waits 100 ms between the DSP and RF requests.
			Thread.Sleep(100);
			
			data += "RF Hardware Info:";
			if(rfHardwareMsg.Communicate())
			{
				data += "\n      " + rfHardwareMsg.RFBuildDate + "\n      " + rfHardwareMsg.RFSerialNumber.Trim('\0')
                    + "\n      " + rfHardwareMsg.RFExpansionStr1.Trim('\0') + "\n      " + rfHardwareMsg.RFExpansionStr2.Trim('\0');
            }
			else
				data += "\n      "+SSMMatrixStrings.STR("Data not available.");

			int width = BaseGlobals.Zoom(152);
			int height = BaseGlobals.Zoom(190);
			BaseDlgBox versionDlg = new AboutVersionDlg(data, SSMMatrixStrings.STR("Hardware Version"),width,height,this);
			CreatePopup(versionDlg, SSMMatrixStrings.STR("Firmware Versions"), true);
		}

		/// <summary>
		/// Zoom tool hit test, active only on the full framework. Inside the rectangle, the x
		/// offset from its left edge picks a level in the same Zoom-scaled units: 10 to 28 gives 1,
		/// 28 to 48 gives 2, 48 to width minus 10 gives 3. With the base rectangle at x 77 and
		/// width 85, a press at x 100 (offset 23) picks 1 and one at x 130 (offset 53) picks 3.
		/// </summary>
		private bool ZoomSelected(Point p)
		{
			if(!BaseGlobals.FullFramework)
				return false;

			double selected = -1;

			if(_zoomToolRect.Contains(p))
			{
				if(p.X > _zoomToolRect.X + BaseGlobals.Zoom(10) && p.X < _zoomToolRect.X + BaseGlobals.Zoom(28))
					selected = 1;
				else if (p.X > _zoomToolRect.X + BaseGlobals.Zoom(10) && p.X < _zoomToolRect.X + BaseGlobals.Zoom(48))
					selected = 2;
				else if (p.X > _zoomToolRect.X + BaseGlobals.Zoom(10) && p.X < _zoomToolRect.Right - BaseGlobals.Zoom(10))
					selected = 3;
				if(selected < 0)
					return false;

				// The first pick while nothing is pending is stored; later calls return true only
				// for the same level, so the press and the release must land on the same segment.
				if(_tmpZoom < 0)
				{
					_tmpZoom = selected;
					return(true);
				}
				else if(_tmpZoom == selected)
					return true;
				else
					return false;
			}
			else
			{
				// A point outside the tool clears any pending pick and repaints the tool at once.
				if(_tmpZoom > 0)
				{
					_tmpZoom = -1;
					Invalidate(_zoomToolRect);
					Update();
				}
				return false;
			}		
		}

		void HomepageLoad(object sender, EventArgs e)
		{
			// Applies the hide mask once the window exists.
			ScreenMode(_screenModeMask);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			// OnMouseDown tests the zoom tool, the language globe, the error log and the address
			// book in that order. The first hit records its flag, repaints its area and returns,
			// leaving OnMouseUp to act; otherwise open menus are hidden and the context menu may
			// appear.
			if(_doSplash)
				return;

			Point P = new Point(e.X, e.Y);
			if(e.Button == MouseButtons.Left && ZoomSelected(P))
			{
				Invalidate(_zoomToolRect);
				return;
			}
			// The globe takes presses only while not connected, connecting or searching, the same
			// states in which OnPaint draws it.
			if (_commJob.ConnectionInfo._status != CommStatus.CONNECTED && _commJob._connectMenuPanel.ConnectionState != CommStatus.CONNECTING 
				&& _commJob._connectMenuPanel.ConnectionState != CommStatus.SEARCHING && e.Button == MouseButtons.Left && _languageSupport)
			{
				if(BaseGlobals.MultiAdjust(_languageRect,true,true,true).Contains(P))
				{
					_languageClicked = true;
					Invalidate(BaseGlobals.MultiAdjust(_languageRect,true,true,true));
					base.OnMouseDown(e);
					return;
				}
			}
			// The error log icon is live only while the driver log has entries, the connect menu
			// is visible and the tools menu is hidden.
			if(!_toolsMenuPanel.Visible && e.Button == MouseButtons.Left && SSXDriver.DriverErrorLog.NumEntries > 0 && _commJob._connectMenuPanel.Visible)
			{
                if (BaseGlobals.MultiAdjust(_errorLogRect, true, true, true).Contains(P)) 
				{
					_errorLogClicked = true;
					Invalidate(BaseGlobals.MultiAdjust(_errorLogRect,true,true,true));
					base.OnMouseDown(e);
					return;
				}
			}
			if (!_toolsMenuPanel.Visible && _commJob._connectMenuPanel.ConnectionState != CommStatus.CONNECTING
				&& _commJob._connectMenuPanel.ConnectionState != CommStatus.SEARCHING && e.Button == MouseButtons.Left)
			{
				if (BaseGlobals.MultiAdjust(_addressBookRect, true, true, true).Contains(P)) 
				{
					_addressBookClicked = true;
					Invalidate(BaseGlobals.MultiAdjust(_addressBookRect, true, true, true));
					base.OnMouseDown(e);
					return;
				}
			}

			_menuVisible = _commJob._connectMenuPanel.Visible || _toolsMenuPanel.Visible;
			// A press elsewhere closes open menus, unless a hot-spot press or the address book
			// form is still pending.
			if(_menuVisible && !_errorLogClicked && _addressBookForm == null && !_addressBookClicked)
				 HideMenuPanels();
			
			// Context menu trigger: the right button on the full framework, any press below y 20
			// elsewhere. The second check repeats it with y 20 scaled by Zoom, so at a factor of 2
			// a tap at y 30 passes the first test but not the second.
			bool doPopup = false;
			if (BaseGlobals.FullFramework)
			{
				if(e.Button == MouseButtons.Right)
					doPopup = true;
			}
			else
			{
				if(e.Y > 20)
					doPopup = true;
			}
			if(doPopup == true)
			{
				doPopup = false;
				if(BaseGlobals.FullFramework)
				{
					if(e.Button == MouseButtons.Right)
						doPopup = true;
				}
				else
				{
					if(P.Y > BaseGlobals.Zoom(20))
						doPopup = true;
				}

				if(doPopup == true)
				{
					// The menu is attached only while it is shown and detached afterwards, so the
					// form keeps no default context menu.
					_contextMenu = new ContextMenu();
					PopupContextMenu();
					ContextMenu = _contextMenu;
					ContextMenu.Show(this, P);
					ContextMenu = null;
				}
			}

			base.OnMouseDown(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			Point P = new Point(e.X, e.Y);
			// OnMouseUp completes the press started in OnMouseDown. A zoom pick that differs from
			// the current factor is checked against the screen and then applied; otherwise the
			// pending flags open the language popup, the error log or the address book.
			if (e.Button == MouseButtons.Left && ZoomSelected(P) && _tmpZoom != BaseGlobals.ZoomFactor)
			{
				if (!ValidateZoom(_tmpZoom))
				{
					_tmpZoom = -1;
					Invalidate(_zoomToolRect);
					Update();
					Rectangle r = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
					MessageDlg msgDlg = new MessageDlg(SSMMatrixStrings.STR("Magnification too large for current screen resolution."), 6, true, r, 3000, 170, 80);
					msgDlg.Text = "Cannot magnify";
					msgDlg.Icon = Icon;
					msgDlg.ShowDialog();
				}
				else
				{
					// Order matters: windows and portals close, the form hides, RelocateHomepage
					// uses the old size and the pending _tmpZoom, and ResizeHomepage then commits
					// the factor and clears _tmpZoom. Each child panel rescales before the form is
					// shown again and the zoom is saved.
					CloseWindows();
					base.Hide();
					RelocateHomepage();
					ResizeHomepage();
					this.BringToFront();

					//zoom the children
					_toolsMenuPanel.Zoom();
					_commJob._connectMenuPanel.Zoom();
					_commJob._connectPanel.Zoom();
					_settingsPanel.Zoom();
					_setupPanel.Zoom();
					_toolsPanel.Zoom();

					Show();
					Refresh();
					SaveZoomToRegistry();
					return;
				}
			}
			if (_languageClicked == true)
			{
				_languageClicked = false;
				Rectangle r = BaseGlobals.MultiAdjust(_languageRect,true,true,true);
				Invalidate(r);
				if(e.Button == MouseButtons.Left && r.Contains(P))
				{
					if(_commJob.ConnectionInfo._status != CommStatus.CONNECTED)
					{
						Form form = this;
						LanguagePopup popup = new LanguagePopup(ref form);

						// CreatePopup can change CurrentIndex, so the index is read before and
						// after it to detect a language change.
						int prevIndex = popup.CurrentIndex;
						CreatePopup(popup, "Language", true);	//this can change CurrentIndex

						if (popup.CurrentIndex != prevIndex)
						{
							Invalidate(popup.Bounds);
                            Update();

							//kill panels
							Controls.Remove(_commJob._connectMenuPanel);
							Controls.Remove(_commJob._connectPanel);
							Controls.Remove(_settingsPanel);
							Controls.Remove(_setupPanel);
							Controls.Remove(_toolsPanel);
							Controls.Remove(_toolsMenuPanel);

							//recreate panels
							CreatePanels();
							_commJob = new CommJob(ref form);
							_commJob.ConnectStatusChange += HandleConnectStatusChange;

							EnablePanels(true,false,false,true);
							InitializeHomepage();

							if(!BaseGlobals.FullFramework)
								HideTaskbar();

							_timer = new System.Windows.Forms.Timer();
							_timer.Interval = 20500;
							_timer.Tick += new System.EventHandler(UpdateTimerTick);
							_timer.Enabled = true;
							Text = SSMMatrixStrings.STR("SSM Matrix Rail") + " v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(2) ?? "";
							Refresh();
						}
					}
					else
					{
						MessageDlg msgDlg = new MessageDlg(SSMMatrixStrings.STR("Language cannot be changed while connected!"), 6, true, ActualBounds, 4000, 170, 80);
						msgDlg.Text = SSMMatrixStrings.STR("Cannot_change...");
						msgDlg.Icon = Icon;
						msgDlg.ShowDialog();
					}
				}
			}
			if (_errorLogClicked == true)
			{
				_errorLogClicked = false;
				// A temporary CommStatusDlg owned by the parent form builds and shows the error
				// log, and is disposed afterwards.
				CommStatusDlg csd = new CommStatusDlg((Form)Parent);
				csd.BuildErrorLog();
				csd.DisplayErrorLog();
				csd.Dispose();
				Invalidate();
			}
			if (_addressBookClicked == true)
			{
				_addressBookClicked = false;
				// Only one address book form exists at a time; it opens filled with the current IP
				// address and port, and a second click brings it to the front.
				if (_addressBookForm == null)
				{
					AddressBookItem item = new AddressBookItem();
					item.IP_Address = SSMXProtocol.TelreRio.IpAddress;
					item.IP_Port = SSMXProtocol.TelreRio.IpPort.ToString();
					Form form = this;
					_addressBookForm = new AddressBookForm(ref form, item, ActualLocation, false, false, false);
					_addressBookForm.Closed += AddressBookFormClosed;
					_addressBookForm.BringToFront();
					_addressBookForm.Show();
				}
				else
					_addressBookForm.BringToFront();
			}

			base.OnMouseUp(e);
		}

		void CloseWindows()
		{
			// Closes the about dialog, any base popup and all portals so none is left behind when
			// the form hides to rescale.
			if(_aboutDlg != null)
				_aboutDlg.Close();
			if(BaseFormPopup != null)
				BaseFormPopup.Dispose();
			_keeper.CloseOpenPortals(this, null);
		}

		void AddressBookFormClosed(object sender, EventArgs e)
		{
			// On OK, ConnectBtnClick is called first while connected; the chosen address and port
			// then become the Ethernet target, and the connect menu reloads its controls, clears
			// old devices and starts a search. Convert.ToInt32 throws on a port that is not
			// numeric.
			if (_addressBookForm.DialogResult == DialogResult.OK)
			{
				if(_commJob.ConnectionInfo._status == CommStatus.CONNECTED)
					_commJob._connectMenuPanel.ConnectBtnClick(null, null);

				SSMXProtocol.TelreRio.IpAddress = _addressBookForm.FormItem.IP_Address;
				SSMXProtocol.TelreRio.IpPort = Convert.ToInt32(_addressBookForm.FormItem.IP_Port);
				SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.Ethernet;
				_commJob._connectMenuPanel.LoadControls(SSMXProtocol.TelreRio.CommunicationType);
				_commJob._connectMenuPanel.IpAddress = _addressBookForm.FormItem.IP_Address;
				_commJob._connectMenuPanel.IpPort = Convert.ToInt32(_addressBookForm.FormItem.IP_Port);
				_commJob._connectMenuPanel.ClearDevices();
				_commJob._connectMenuPanel.SearchBtnClick(null, null);
				_commJob._connectMenuPanel.Show();
				Refresh();
			}
			// Clearing the field lets the next address book click create a new form.
			_addressBookForm = null;
			Refresh();
		}

		void InitializeHomepage()
		{
			// Adds the panels to the form, with both menu panels hidden, and then shows the
			// connect menu. It runs on the first tick after the splash, on quick start and after a
			// language change.
			Controls.Add(_toolsMenuPanel);
			_toolsMenuPanel.Visible = false;

			Controls.Add(_commJob._connectMenuPanel);
			_commJob._connectMenuPanel.Visible = false;
			Controls.Add(_commJob._connectPanel);
			Controls.Add(_setupPanel);
			Controls.Add(_settingsPanel);
			Controls.Add(_toolsPanel);
			if(BaseGlobals.FullFramework)
			{
				_zoomToolRect = BaseGlobals.Zoom(77, 292, 85, 21);
				_tmpZoom = -1;
			}

			_commJob._connectMenuPanel.LoadControls(SSMXProtocol.TelreRio.CommunicationType);	
			_commJob._connectMenuPanel.Show();
			Refresh();
		}

		void RelocateHomepage()
		{
			// Keeps the form centred on its old centre when its size changes, then clamps it 20
			// pixels inside the primary screen. With DpiFactor 1, Width 240 at factor 1 and a pick
			// of 2, oldWidth is 240 and newWidth 480, so X moves left by 120; a result below 20
			// becomes 20.
			if(_tmpZoom != BaseGlobals.ZoomFactor)
			{
				Point P = ActualLocation;

				int oldWidth = BaseGlobals.Zoom(Width);
				int oldHeight = BaseGlobals.Zoom(Height);

				int newWidth = (int)((Width*BaseGlobals.DpiFactor*_tmpZoom)+0.5);
				int newHeight = (int)((Height*BaseGlobals.DpiFactor*_tmpZoom)+0.5);

				P.X = P.X + ((oldWidth-newWidth)/2);
				P.Y = P.Y + ((oldHeight-newHeight)/2);

				Rectangle screen = Screen.PrimaryScreen.Bounds;
				if(P.X < 20)
					P.X = 20;
				if(P.X + newWidth > (screen.Right - 20))
					P.X = screen.Right - newWidth - 20;
				if(P.Y < 20)
					P.Y = 20;
				if(P.Y + newHeight > screen.Bottom - 20)
					P.Y = screen.Bottom - newHeight - 20;

				ActualLocation = P;
			}
		}

		void ResizeHomepage()
		{
			// Commits the pending zoom as the global factor, then rebuilds the zoom tool rectangle
			// and the icon and reassigns the base 240x320 size; _tmpZoom returns to -1 so nothing
			// is pending.
			BaseGlobals.ZoomFactor = _tmpZoom;
			_zoomToolRect = BaseGlobals.Zoom(77, 292, 85, 21);

			Assembly _assembly = Assembly.GetExecutingAssembly();
			IconCE = new Icon(_assembly.GetManifestResourceStream("Matrix.Graphics.DalleLia.ico"), BaseGlobals.MultiAdjust(16,true,true), BaseGlobals.MultiAdjust(16,true,true));

			Width = 240;
			Height = 320;

			_tmpZoom = -1;
		}

		bool ValidateZoom(double zoom)
		{
			// Tests the pending _tmpZoom: the base 240x320 size times DpiFactor and the zoom must
			// fit the primary screen. With DpiFactor 1, zoom 3 needs 720x960, so a 1366x768 screen
			// fails on height.
			Rectangle screen = Screen.PrimaryScreen.Bounds;

			int newWidth = (int)(240 * BaseGlobals.DpiFactor * _tmpZoom);
			int newHeight = (int)(320 * BaseGlobals.DpiFactor * _tmpZoom);

			if (screen.Width < newWidth)
				return false;

			if (screen.Height < newHeight)
				return false;

			return true;
		}

		[STAThread]
		static void Main(string[] args)
		{
			// Entry point: first sends any saved error reports, then hooks both exception
			// handlers, restores the zoom, applies the arguments, saves the settings, and runs a
			// form centred on the screen.
			CheckForErrorReports();
			Application.ThreadException += Application_ThreadException;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			Rectangle screen = Screen.PrimaryScreen.Bounds;

			bool doSecure = false;

			//validate zoom factor and max desk resolution.
			int zoomFactor = registry.GetInt(0x80000001, SSXDriver.RegistryBaseKeyName + "Homepage", "Zoom");
			// The stored zoom is used only if it is 1 to 3 and the scaled window fits the screen;
			// otherwise the default stays. Zoom 2 with DpiFactor 1 needs 480x640.
			if (zoomFactor > 0 && zoomFactor <= 3)
			{
				int newWidth = (int)(240 * BaseGlobals.DpiFactor * zoomFactor);
				int newHeight = (int)(320 * BaseGlobals.DpiFactor * zoomFactor);

				if (screen.Width >= newWidth && screen.Height >= newHeight)
					BaseGlobals.ZoomFactor = (double)zoomFactor;
			}

			// Check for command line arguments . . . 
			if( args != null )
			{			
				// Arguments are positional, and the literal "null" skips a slot. Slot 0 picks the
				// link type (internet, internetsecure, virtual, anything else serial;
				// case-insensitive), slot 1 picks auto-detect or broadcast, and slot 2 is a comma
				// list of device IDs where entries that fail to parse are dropped and "unknown"
				// leaves the IDs unchanged.
				for(int i=0; i < args.Length; i++)
				{
					if(args[i] != "null") {
						switch(i)
						{
							case 0:
								if( args[0].ToLower() == "internet" ) {
									SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.Ethernet;
								} else if (args[0].ToLower() == "internetsecure") {
									SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.Ethernet;
									doSecure = true;
								} else if (args[0].ToLower() == "virtual") {
									SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.VirtualSensor;
								} else {
									SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.Serial;
								}
								break;
							case 1:
								if( args[1].ToLower() == "autodetect" ) {
									SSMXProtocol.TelreRio.AutoDetect = true;
									SSMXProtocol.TelreRio.BroadcastUpgrade = false;
								} else if (args[1].ToLower() == "broadcast" ) {
									SSMXProtocol.TelreRio.BroadcastUpgrade = true;
									SSMXProtocol.TelreRio.AutoDetect = false;
								} else {
									SSMXProtocol.TelreRio.AutoDetect = false;
								}
								break;
							case 2:
								List<int> devices = new List<int>();
								if (args[2].ToLower() != "unknown")
								{
									foreach (string str in args[2].Split(','))
									{
										try
										{
											int id = int.Parse(str);
											devices.Add(id);
										}
										catch { }
									}
									SSMXProtocol.TelreRio.DeviceIDs = devices.ToArray();
								}

								break;
						}
						// Later slots depend on slot 0. Exactly "Serial" uses slot 3 as the port
						// (only if CommPorts lists it), slot 5 as a timeout from 1 to 9998, and
						// slot 11 for autoupgrade. A slot 0 containing "internet" uses slot 3 as
						// the IP, slot 4 as the port, slot 5 as the timeout and slot 7 for the
						// case-sensitive "AutoUpgrade".
						if (args[0] == "Serial" && i >= 3 && i < 12)
						{
							switch (i)
							{
								case 3:
									foreach (string com in SSMXProtocol.TelreRio.CommPorts)
									{
										if (com == args[i])
											SSMXProtocol.TelreRio.SerialPortName = args[i];
									}
									break;
								case 5:
									try
									{
										int timeout = int.Parse(args[i]);
										if (timeout > 0 && timeout < 9999)
											SSMXProtocol.TelreRio.SerialTimeout = timeout;
									}
									catch { }
									break;
								case 11:
									if (args[i].ToLower().Contains("autoupgrade"))
									{
										SSMXProtocol.TelreRio.AutoUpgrade = true;
										SSXDriver.AutoUpgrade = 1;
									}
									break;
							}
						}
						else if (args[0].ToLower().Contains("internet") && i >= 3 && i <= 7)
						{
							switch (i)
							{
								case 3:
									SSMXProtocol.TelreRio.IpAddress = args[i];
									break;
								case 4:
									try
									{
										SSMXProtocol.TelreRio.IpPort = int.Parse(args[i]);
									}
									catch { }
									break;
								case 5:
									try
									{
										int timeout = int.Parse(args[i]);
										if (timeout > 0 && timeout < 9999)
											SSMXProtocol.TelreRio.IpTimeout = timeout;
									}
									catch { }
									break;
								case 7:
									if (args[i].Contains("AutoUpgrade"))
									{
										SSMXProtocol.TelreRio.AutoUpgrade = true;
										SSXDriver.AutoUpgrade = 1;
									}
									break;
							}
						}

						// Translation mode needs at least 18 arguments with slot 15 set to "true":
						// slot 17 is the language files path, and the language named in slot 16 is
						// registered and loaded into both string tables.
						if (args.Length >= 18 && args[15] == "true" && args[16] != null && args[17] != null)
						{
							//we are in translation mode
							SSMMatrixStrings.TranslationBuild = true;
							SSMMatrixStrings.TranslationLanguageFilesPath = args[17];
							SSMMatrixStrings.RegisterLanguage(args[16]);
							SSMMatrixStrings.LoadLanguage(args[16]);
							BaseStrings.LoadLanguage(args[16]);
						}
					}
				}
				// The parsed settings are saved once, after the loop, and only when args is not
				// null.
				SSMXProtocol.TelreRio.SaveSettingsToRegistry();
			}
			// Centres the 240x320 base window on the primary screen; 1920x1080 gives (840, 380).
			int x = screen.Width / 2 - 120;
			int y = screen.Height/2  - 160;
			Form form = null;
			HomepageForm hpf = new HomepageForm(ref form, new Point(x,y), false, false, false);

			// Any argument outside translation mode means quick start: no splash, and a connection
			// on the first tick. internetsecure also hides the IP address in the connect menu.
			if ((args != null) && (args.Length != 0) && !SSMMatrixStrings.TranslationBuild)
			{
				hpf.ConnectNow = true;
				hpf.DoSplash = false;
				if(doSecure)
					hpf._commJob._connectMenuPanel.ShowIpAddress = false;
			}

			try
			{
				// On the non-full framework the taskbar is shown again when Run returns, and also
				// when it throws, since that exception is caught here.
				Application.Run(hpf);
				if(!BaseGlobals.FullFramework)
					hpf.ShowTaskbar();
			}
			catch
			{
				if(!BaseGlobals.FullFramework)
					hpf.ShowTaskbar();
			}
		}
		private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			// Routes the unhandled exception object to HandleException.
			Exception exception = (Exception)e.ExceptionObject;
			if (exception != null)
				HandleException(exception);
		}
		private static void Application_ThreadException(object sender, ThreadExceptionEventArgs e)
		{
			// After reporting, the same exception is thrown again.
			if (e?.Exception != null)
				HandleException(e.Exception);

			throw e.Exception;
		}
		private static void CheckForErrorReports()
		{
			// Sends reports saved by earlier runs. It returns quietly when offline or when the
			// folder is missing or empty; each XML file is read with DTDs prohibited and no
			// resolver, deserialized and mailed, and the mailer deletes the file. Any exception
			// ends the loop silently.
			try
			{
				//check for internet
				if (!InternetGetConnectedState(out int _, 0))
					return;

				string folderPath = Path.Combine(Path.GetTempPath(), ErrorFolder, "ErrorReports");
				if (!Directory.Exists(folderPath))
					return;

				List<string> files = Directory.GetFiles(folderPath, "*.xml").ToList();
				if (files.Count == 0)
					return;

				XmlSerializer serializer = new XmlSerializer(typeof(ExceptionDetails));
				XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				foreach (string file in files)
				{
					ExceptionDetails exceptionDetails = null;
					using (FileStream fs = new FileStream(file, FileMode.Open))
					using (XmlReader reader = XmlReader.Create(fs, readerSettings))
						exceptionDetails = (ExceptionDetails)serializer.Deserialize(reader);

					//send the old reports
					SendErrorReportEmail(new FileInfo(file), exceptionDetails);
				}
			}
			catch (Exception)
			{ }
		}
		private static void HandleException(Exception exception)
		{
			// Shows an ExceptionBox. If the user asks to send, the details are saved as Matrix_
			// plus a yyyyMMdd_HHmmss stamp and mailed at once when online; offline, the file stays
			// for CheckForErrorReports on the next start. A restart request launches the same
			// executable again, and any failure is thrown again.
			try
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ExceptionDetails));
				ExceptionDetails exceptionDetails = new ExceptionDetails(exception);
				string folderPath = Path.Combine(Path.GetTempPath(), ErrorFolder, "ErrorReports");

				if (!Directory.Exists(folderPath))
					Directory.CreateDirectory(folderPath);

				//raise message
				ExceptionBox box = new ExceptionBox(exceptionDetails);
				box.ShowDialog();

				//send error report
				if (box.SendReport)
				{
					string fileName = $"Matrix_{DateTime.Now.ToString("yyyyMMdd_HHmmss")}.xml";
					FileInfo info = new FileInfo(Path.Combine(folderPath, fileName));
					using (FileStream fs = new FileStream(info.FullName, FileMode.Create))
						serializer.Serialize(fs, exceptionDetails);

					//check for internet
					if (InternetGetConnectedState(out int _, 0))
						SendErrorReportEmail(info, exceptionDetails);
				}

				//restart application
                if (box.Restart)
                    System.Diagnostics.Process.Start(Assembly.GetExecutingAssembly().Location);
            }
			catch (Exception)
			{
                throw;
            }
		}
		private static void SendErrorReportEmail(FileInfo info, ExceptionDetails details)
		{
			// Mails one saved report. If any of the three app settings is empty it returns without
			// sending, but the finally block still deletes the report file, as it does after a
			// failed send.
			try
			{
				string apiKey = ConfigurationManager.AppSettings["SendGrid"];
				string to = ConfigurationManager.AppSettings["ErrorReportReceiver"];
				string from = ConfigurationManager.AppSettings["ErrorReportSender"];

				if (string.IsNullOrEmpty(apiKey) || string.IsNullOrEmpty(to) || string.IsNullOrEmpty(from))
					return;

				var client = new SendGridClient(apiKey);
				var sender = new EmailAddress(from);
				var receiver = new EmailAddress(to);
				string subject = $"Exception has ocurred: {details.Exception.Message}";
				string body = $"{subject}\r\n\r\n{details.Exception.StackTrace}";
				SendGridMessage attach = MailHelper.CreateSingleEmail(sender, receiver, subject, body, null);

				//add attachment
				string stringContent = Convert.ToBase64String(Encoding.UTF8.GetBytes(File.ReadAllText(info.FullName)));
								
				attach.AddAttachment(info.Name, stringContent);

				// Result blocks the calling thread until the send completes.
				var response = client.SendEmailAsync(attach).Result;
			}
			catch (Exception)
			{ throw; }
			finally
			{
				if (File.Exists(info.FullName))
					File.Delete(info.FullName);
			}
		}
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Disabling to prevent screen flickering
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Draws into the off-screen _bitmap and copies only the clip rectangle to the screen;
			// the splash branch instead hands the original event to base.OnPaint and returns
			// early.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);

			//change title
			Text = SSMMatrixStrings.STR("SSM Matrix Rail") + " v" + Assembly.GetExecutingAssembly().GetName().Version.ToString(2) ?? "";

			if(_doSplash)
			{
				ShowTitleBar = false;
				UseCloseBtn = false;

				Font fnt = new Font("Verdana", 7, FontStyle.Regular);
				string date = "Version "+Assembly.GetExecutingAssembly().GetName().Version.ToString(2);
				SizeF sz = g.MeasureString(date, fnt);

				base.OnPaintBackground (pe);
				_matrixLogo.DrawImage(g, BaseGlobals.MultiAdjust(90, 15, true, true, true));
				_ssmText.DrawImage(g, BaseGlobals.MultiAdjust(21, 115, true, true, true));
				_obdelinLogo.DrawImage(g,BaseGlobals.MultiAdjust(78,240,true,true,true));
				// Centres the version text in the 240-wide base layout: a 60-pixel string starts
				// at x (240-60)/2 = 90.
				BaseGlobals.DrawString(g, date, fnt, Color.White, (int)(((float)(240-sz.Width))/2.0), 185, false);
				g.Dispose();

				base.OnPaint (e);
				return;
			}

			ShowTitleBar = true;
			UseCloseBtn = true;

			base.OnPaintBackground (pe);
			DisplayZoomTool(g);
			// The globe is drawn only while fully disconnected with no connect or search in
			// progress, matching the states in which OnMouseDown accepts it.
			if(_languageSupport && _commJob.ConnectionInfo._status == CommStatus.DISCONNECTED && _commJob._connectMenuPanel.ConnectionState != CommStatus.CONNECTING 
				&& _commJob._connectMenuPanel.ConnectionState != CommStatus.SEARCHING)
			{
				_globe.DrawImage(g, BaseGlobals.MultiAdjust(_languageRect.X,_languageRect.Y,true,true,true));

				if(_languageClicked == true)
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlSelectedFill, _languageRect,true);
			}

			if(SSXDriver.DriverErrorLog.NumEntries > 0 && _commJob._connectMenuPanel.Visible) 
			{
				_errorLog.DrawImage(g, BaseGlobals.MultiAdjust(_errorLogRect.X,_errorLogRect.Y,true,true,true));

				if(_errorLogClicked == true)
					BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlSelectedFill, _errorLogRect,true);
			}
			if(!_toolsMenuPanel.Visible && _commJob._connectMenuPanel.ConnectionState != CommStatus.CONNECTING 
				&& _commJob._connectMenuPanel.ConnectionState != CommStatus.SEARCHING)
			{
				_addressBook.DrawImage(g, BaseGlobals.MultiAdjust(_addressBookRect.X, _addressBookRect.Y, true, true, true));
			}
			if (_addressBookClicked == true)
				BaseGlobals.DrawRectangle(g, SSMColors._HomepageZoomControlSelectedFill, _addressBookRect, true);


			base.OnPaint (pe);
			// Copies the clip rectangle from the same coordinates in the bitmap.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		private void UpdateTimerTick(object sender, System.EventArgs args)
		{
			// The first tick after the splash stops the timer, sets the 320 ms interval, builds
			// the homepage and restarts the timer. Without a splash, a pending quick start builds
			// the homepage and connects instead.
			if(_doSplash)
			{
				_timer.Enabled = false;
				_timer.Interval = 320;
				_doSplash = false;
				InitializeHomepage();
				_timer.Enabled = true;
			}
			else if(_connectNow)
			{
				InitializeHomepage();
				_connectNow = false;
				_commJob.QuickStart(ActualLocation);
			}

			// Closes the form when the driver reports AutoUpgrade state 3.
			if(SSXDriver.AutoUpgrade == 3)	//failure state
				Close();

			if (_commStatusDlg != null)
			{
				if(_commStatusDlg.Visible == true)
					_commStatusDlg.RefreshStatusDlg();
			}

			// Set the connect status
			if((SSXDriver.HeartbeatResponse) && (_commJob.ConnectionInfo._status == CommStatus.HEARTBEAT_FAILURE))
			{
				CommJob._connectionInfo._status = CommStatus.CONNECTED;
				_commJob._connectPanel.ConnectionState = CommStatus.CONNECTED;
				_commJob._connectMenuPanel.StatusMessage = SSMMatrixStrings.STR("You are connected!");

				if(_commJob.ConnectStatusChange != null)
					_commJob.ConnectStatusChange(CommStatus.CONNECTED);

				Refresh();
			}
			else if((!SSXDriver.HeartbeatResponse) && (_commJob.ConnectionInfo._status == CommStatus.CONNECTED))
			{
				CommJob._connectionInfo._status = CommStatus.HEARTBEAT_FAILURE;
				_commJob._connectPanel.ConnectionState = CommStatus.HEARTBEAT_FAILURE;
				_commJob._connectMenuPanel.StatusMessage = SSMMatrixStrings.STR("Response failed...");

				if(_commJob.ConnectStatusChange != null)
					_commJob.ConnectStatusChange(CommStatus.HEARTBEAT_FAILURE);

				Refresh();
			}
		}

		private string GetJobVersion(string job)
		{
			// Formats an assembly's "Version=a.b.c.d" as "a.b MM-DD-Y hh:mm:ss": c counts days
			// from 1 Jan 2000 and d counts two-second steps after midnight. For 1.2.100.3600 this
			// gives "1.2 04-10-0 02:00:00". Without a Version part, the text is "none ? ?" plus an
			// extra "?".
			Assembly compAssembly = Assembly.Load(job);
			string ch = "none";
			string major = "?", minor = "?", day = "?", half = "?";

			string[] parsedString = compAssembly.FullName.Split(',');
			int numChars = parsedString.Length;
			for (int i=0; i < numChars; i++)
			{
				if(parsedString[i].LastIndexOf("Version=")  >= 0)
				{
					ch = parsedString[i];
					// The comma split leaves a leading space, so the first 9 characters removed
					// are " Version=".
					ch = ch.Remove(0,9);
					break;
				}
			}

			if (ch.Length > 0)  
				parsedString = ch.Split('.');

			numChars = parsedString.Length;
			if (numChars > 0) {major = parsedString[0];}
			if (numChars > 1) {minor = parsedString[1];}
			if (numChars > 2) 
			{
				day = parsedString[2];

				// Convert Day to mm-dd-yy
				if (day.Length > 0)
				{
					int days = System.Convert.ToInt32(day,10);
					DateTime dt1 = new DateTime(2000,1,1,0,0,0,0);
					TimeSpan span = new TimeSpan(days,0,0,0);
					DateTime dt2 = dt1.Add(span);

					day = dt2.Month.ToString("D2") + "-" + dt2.Day.ToString("D2") + "-" + (dt2.Year - dt1.Year);
				}
			}
			if (numChars > 3) 
			{
				half = parsedString[3];

				// Convert Half to hh:mm:ss
				if (half.Length > 0)
				{
					int seconds = System.Convert.ToInt32(half,10);
					seconds *= 2;

					TimeSpan span = new TimeSpan(0,0,0,seconds);

					DateTime dt1 = new DateTime(2000,1,1,0,0,0,0);
					dt1 = dt1.Add(span);

					half = dt1.Hour.ToString("D2") + ":"  + dt1.Minute.ToString("D2") + ":" + dt1.Second.ToString("D2");
				}
			}

			ch = major + "." + minor + " " + day + " " + half;
			return(ch);
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// Closing is cancelled while a menu was visible at the last press or while connecting
			// or searching; when connecting, cancellation of the connection is also requested. An
			// open address book form is hidden.
			if(_menuVisible || _commJob.ConnectionInfo._status == CommStatus.CONNECTING || _commJob.ConnectionInfo._status == CommStatus.SEARCHING)
			{
				if(_commJob.ConnectionInfo._status == CommStatus.CONNECTING)
					_commJob.CancelConnection = true;
				e.Cancel = true;
			}
            if (_addressBookForm != null)
                _addressBookForm.Hide();
			base.OnClosing(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			// Disposes the address book form so it does not outlive the homepage.
			if (_addressBookForm != null)
			{
				_addressBookForm.Dispose();
				_addressBookForm = null;
			}

			base.OnClosed(e);
		}

		void SaveZoomToRegistry()
		{
			// Saves the integer part of the zoom factor as "Zoom" under the Homepage key, the
			// value Main reads on the next start.
			BaseRegistry registry = new BaseRegistry(BaseGlobals.FullFramework);
			int value = (int)BaseGlobals.ZoomFactor;

			uint hKeyBaseSearch = 0x80000001;
			string keyPathSearch = SSXDriver.RegistryBaseKeyName + "Homepage\\";
			string keyValueSearch = "Zoom";

			registry.SetInt(hKeyBaseSearch, keyPathSearch, keyValueSearch, value);
		}

		void CloseCommStatusDlg()
		{
			// Stops the dialog's timer before closing and disposing it, and clears the field so
			// later null checks see no dialog.
			if (_commStatusDlg != null)
			{
				_commStatusDlg.KillTimer();
				_commStatusDlg.Close();
				_commStatusDlg.Dispose();
				_commStatusDlg = null;
			}
		}

		void CloseSensorInfoDlg()
		{
			// Closes and disposes the sensor info dialog and clears the field.
			if (_sensorInfoDlg != null)
			{
				_sensorInfoDlg.Close();
				_sensorInfoDlg.Dispose();
				_sensorInfoDlg = null;
			}
		}

		protected void DisplayZoomTool(Graphics g)
		{
			// Draws the boxes for levels 2 and 3, filled in the border colour when that level is
			// current or pending; nothing is drawn off the full framework. The rectangles are in
			// base coordinates.
			if (!BaseGlobals.FullFramework)
				return;

			Rectangle b1 = new Rectangle(110, 297, 11, 11);
			Rectangle b2 = new Rectangle(130, 295, 15, 15);

			if(BaseGlobals.ZoomFactor == 2.0 || _tmpZoom == 2)	
			{	
				//fill with selected color
				BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlUnselectedBorder, b1, false);
				g.DrawRectangle(new Pen(SSMColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(b1, true, true, false));
			}
			else
			{
				//fill with unselected fill color
				BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlUnselectedFill, b1, false);
				g.DrawRectangle(new Pen(SSMColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(b1, true, true, false));
			}

			if(BaseGlobals.ZoomFactor == 3.0 || _tmpZoom == 3)	
			{	
				//fill selected box
				BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlUnselectedBorder, b2, false);
				g.DrawRectangle(new Pen(SSMColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(b2, true, true, false));
			}
			else
			{
				//fill unselected box
				BaseGlobals.FillRectangle(g, SSMColors._HomepageZoomControlUnselectedFill, b2, false);
				g.DrawRectangle(new Pen(SSMColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(b2, true, true, false));
			}
		}

		private void EnablePanels(bool connect, bool settings, bool setup, bool tools)
		{
			// Changes only the panels whose state differs and repaints once if any changed; the
			// tools panel changes only while it is visible.
			bool invalidate = false;
			if(_commJob._connectPanel.Enabled != connect)
			{
				_commJob._connectPanel.Enabled = connect;
				invalidate = true;
			}
			if(_settingsPanel.Enabled != settings)
			{
				_settingsPanel.Enabled = settings;
				invalidate = true;
			}
			if(_setupPanel.Enabled != setup)
			{
				_setupPanel.Enabled = setup;
				invalidate = true;
			}
			if(_toolsPanel.Enabled != tools && _toolsPanel.Visible)
			{
				_toolsPanel.Enabled = tools;
				invalidate = true;
			}

			if(invalidate)
			{
				Invalidate();
				Refresh();
			}
		}

		private void CreatePanels()
		{
			// Creates the panels and wires their events; InitializeHomepage adds them to the form.
			_settingsPanel = new SettingsPanel();
			_settingsPanel.PanelClick += SettingsPanelClick;
			_settingsPanel.MouseDown += PanelContextMenu;

			_setupPanel = new SetupPanel();
			_setupPanel.PanelClick += SetupPanelClick;
			_setupPanel.MouseDown += PanelContextMenu;

			_toolsPanel = new ToolsPanel();
			_toolsPanel.PortalClick += ToolsPortalClick;
			_toolsPanel.MouseDown += ToolsPanelMouseDown;

			_toolsMenuPanel = new ToolsMenuPanel();
			_toolsMenuPanel.PortalClick += ToolsPortalClick;
			_toolsMenuPanel.MouseDown += ToolsMenuPanelMouseDown;
		}
		private void PanelContextMenu(object sender,MouseEventArgs e)
		{   
			if(e.Button == MouseButtons.Right)
			{
				// Turns the panel-relative point into form coordinates by adding the panel's
				// location: a click at (5, 5) in a panel at (0, 200) opens the menu at (5, 205).
				Point panelPoint = ((Control)sender).Location;
				_contextMenu = new ContextMenu();
				PopupContextMenu();
				ContextMenu = _contextMenu;
				ContextMenu.Show(this, new Point(e.X + panelPoint.X, e.Y + panelPoint.Y));
				ContextMenu = null;
			}
		}

		void SettingsPanelClick(object sender, Point p)
		{
			_keeper.EnterPortal("Settings");
		}

		void SetupPanelClick(object sender, Point p)
		{
			_keeper.EnterPortal("Setup");
		}
		private void HandleConnectStatusChange(CommStatus state)
		{
			// CONNECTED enables every panel; DISCONNECTED enables connect and tools and closes all
			// portals; any other state leaves only the connect panel enabled.
			_toolsPanel.ConnectionStatus = state;
			if(state == CommStatus.CONNECTED)
				EnablePanels(true,true,true,true);
			else if(state == CommStatus.DISCONNECTED)
			{
				EnablePanels(true,false,false,true);
				_keeper.CloseOpenPortals(this, null);
			}
			else
				EnablePanels(true,false,false,false);
		}

		private void ShowMenuPanel(Object sender)
		{
			// Shows the tools menu only when the tools panel is in its selected state, after
			// refreshing the menu for the current communication type.
			if(sender == _toolsPanel)
			{
				if(_toolsPanel.State == PanelState.STATE_SELECTED)
				{
					_toolsMenuPanel.ChangeCommunicationType();
					_toolsMenuPanel.Show();
				}
			}
		}

		void HideMenuPanels()
		{
			// Hides whichever menu is visible and then repaints.
			if (_commJob._connectMenuPanel.Visible == true)
				_commJob._connectMenuPanel.Hide();

			if (_toolsMenuPanel.Visible == true)
				_toolsMenuPanel.Hide();

			Refresh();
		}
	}
}
