/*
 * A bordered panel that holds four tool tiles: backup/restore, sensor diagnostics, a text-only
 * tracker logging tile and debug. Every tile's click goes to ToolClicked, which maps the sending
 * tile to a portal name and index (Portal7/0 to Portal10/3) and raises PortalClick with them.
 * ChangeCommunicationType enables or disables the debug tile from the current communication type.
 * Zoom passes the zoom on to each tile. Painting goes off-screen into _bitmap and is then copied
 * to the screen.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SSMCommon;
using LorvoRa;
using WxCommunication;
using SSMXProtocol;

namespace VelroVan
{
	/// <summary>
	/// The menu the Tools tile opens on the home page while a sensor is connected:
	/// one tile per tool, each one raising the tool's portal (Portal7 - Portal10).
	/// </summary>
	public class ToolsMenuPanel : TextImagePanel
	{
		private BackupRestorePanel _backupRestorePanel;
		private SensorDiagnosticsPanel _sensorDiagnosticsPanel;
		private TextImagePanel _trackerLoggingPanel;
		private DebugPanel _debugPanel;

		public event PanelImageItemEvent PortalClick;

		public ToolsMenuPanel()
		{
			UseRefPt = true;
			Rect = new Rectangle(9, 5, 218, 259);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85, 85, 85);
			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.Disabled;
			ShowBackgroundImage = true;
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			Clickable = true;

			_backupRestorePanel = new BackupRestorePanel();
			//line the tile up with the other tool tiles
			_backupRestorePanel.Rect = new Rectangle(45, 5, 125, 60);
			// All four tiles share ToolClicked, which tells them apart only by sender.
			_backupRestorePanel.PanelClick += new PanelEvent(ToolClicked);
			Controls.Add(_backupRestorePanel);

			_sensorDiagnosticsPanel = new SensorDiagnosticsPanel();
			_sensorDiagnosticsPanel.PanelClick += new PanelEvent(ToolClicked);
			Controls.Add(_sensorDiagnosticsPanel);

			//tracker logging has no tile of its own: a text tile in the gap between the others
			_trackerLoggingPanel = new TextImagePanel();
			// Same x, width and height as the backup/restore tile (45, 5, 125, 60), lower down at
			// y 131.
			_trackerLoggingPanel.Rect = new Rectangle(45, 131, 125, 60);
			_trackerLoggingPanel.BorderWidth = 1;
			_trackerLoggingPanel.BorderColorEnabled = Color.FromArgb(85, 85, 85);
			_trackerLoggingPanel.CropBackgroundImage = true;
			_trackerLoggingPanel.BackgroundImageEnabled = BackgroundImageType.Center;
			_trackerLoggingPanel.ShowBackgroundImage = true;
			_trackerLoggingPanel.BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			_trackerLoggingPanel.Clickable = true;
			StringPanelItem item = new StringPanelItem(new SSMBaseLabel(), Color.White, Color.White, Color.Black);
			item.Label.Text = SSMMatrixStrings.STR("Tracker Logging");
			item.Label.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
			// The 16-pixel text row starts at y 22 of the 60-pixel tile, leaving 22 pixels above
			// and below it.
			item.Label.TextRect = new Rectangle(0, 22, 125, 16);
			item.Label.ShowDots = true;
			item.Label.TextAlign = SSMBaseLabel.Alignment.MiddleCenter;
			_trackerLoggingPanel.AddString(item);
			_trackerLoggingPanel.PanelClick += new PanelEvent(ToolClicked);
			Controls.Add(_trackerLoggingPanel);

			_debugPanel = new DebugPanel();
			_debugPanel.PanelClick += new PanelEvent(ToolClicked);
			Controls.Add(_debugPanel);
		}

		/// <summary>
		/// The manufacturer's tool is not offered over the network (as on the Tools tile).
		/// </summary>
		public void ChangeCommunicationType()
		{
			if (SSMXProtocol.TelreRio.CommunicationType == CommType.NETWORK)
			{
				// Only the network type disables the debug tile; any other type enables it.
				_debugPanel.State = PanelState.disabled;
			}
			else
			{
				_debugPanel.State = PanelState.enabled;
			}
			// Repaints the tile so the new state shows.
			_debugPanel.Invalidate();
		}

		public override void Zoom()
		{
			base.Zoom();
			_backupRestorePanel.Zoom();
			_sensorDiagnosticsPanel.Zoom();
			_trackerLoggingPanel.Zoom();
			_debugPanel.Zoom();
		}

		private void ToolClicked(object sender, Point p)
		{
			string name;
			int index;
			if (sender == _backupRestorePanel)
			{
				name = "Portal7";
				index = 0;
			}
			else if (sender == _sensorDiagnosticsPanel)
			{
				name = "Portal8";
				index = 1;
			}
			else if (sender == _trackerLoggingPanel)
			{
				name = "Portal9";
				index = 2;
			}
			else
			{
				name = "Portal10";
				index = 3;
			}

			if (PortalClick != null)
			{
				PortalClick(name, index);
			}
		}

		/// <summary>
		/// Left empty so the base class does not paint the background on its own. OnPaint paints it
		/// into _bitmap instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			// Background and content are both painted onto the off-screen bitmap with the original
			// clip. Only the clip area is copied back: a clip of (10, 20, 50, 30) copies that
			// region of the bitmap to (10, 20) on screen.
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(pe);
			base.OnPaint(pe);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}
	}
}
