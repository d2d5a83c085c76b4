/*
 * Runs the home page's Connect tile and its connect menu, and keeps the connection state in a
 * static struct shared by every CommJob. Clicking the tile opens the menu. Choosing a serial,
 * cloud or virtual type in the menu copies the menu's type onto the tile. The menu's connect click
 * toggles between connected and disconnected, starting the driver heartbeat or closing the port.
 * It then pushes the new state to both panels and raises ConnectStatusChange. SystemExit closes
 * the port when the state is anything but disconnected.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMXProtocol;

namespace TelreRio
{
	/// <summary>
	/// The connection job of the home page: the Connect tile, the connect menu
	/// and the state of the connection to the sensor.
	/// </summary>
	public class CommJob : BaseJob
	{
		/// <summary>
		/// ConnectionInfo returns this struct by value, so changing the returned copy leaves the
		/// shared state as it was.
		/// </summary>
		public struct ConnectionInfoStruct
		{
			public CommStatus _status;
		}

		public delegate void ConnectStatusEvent(CommStatus status);

		public ConnectStatusEvent ConnectStatusChange;
		public ConnectPanel _connectPanel;
		public ConnectMenuPanel _connectMenuPanel;
		/// <summary>
		/// Static, so all CommJob instances read and write one connection state.
		/// </summary>
		public static ConnectionInfoStruct _connectionInfo;
		private bool _cancelConnection;

		public CommJob(ref Form parent) : base(ref parent)
		{
			_homepageString = "Connect";
			_connectionInfo._status = CommStatus.disconnected;

			_connectPanel = new ConnectPanel();
			_connectPanel.PanelClick += new TextImagePanel.PanelEvent(ConnectPanelClick);

			_connectMenuPanel = new ConnectMenuPanel(parent);
			_connectMenuPanel.ConnectClick += new TextImagePanel.PanelEvent(ConnectMenuConnectClick);
			_connectMenuPanel.SerialClick += new TextImagePanel.PanelImageItemEvent(ConnectMenuTypeClick);
			_connectMenuPanel.CloudClick += new TextImagePanel.PanelImageItemEvent(ConnectMenuTypeClick);
			_connectMenuPanel.VirtualClick += new TextImagePanel.PanelImageItemEvent(ConnectMenuTypeClick);
		}

		public ConnectionInfoStruct ConnectionInfo
		{
			get { return _connectionInfo; }
		}

		public bool CancelConnection
		{
			set { _cancelConnection = value; }
		}

		public override int StartJob(Point pos)
		{
			Active = true;
			_connectMenuPanel.Show();
			_connectMenuPanel.BringToFront();
			return 1;
		}

		public override void QuitJob()
		{
			Active = false;
			_connectMenuPanel.Hide();
		}

		public void QuickStart(Point pos)
		{
			StartJob(pos);
			// StartJob must run first so the menu is shown and in front before QuickStart works on
			// it.
			_connectMenuPanel.QuickStart();
		}

		public void SystemExit()
		{
			if (_connectionInfo._status != CommStatus.disconnected)
			{
				SSXDriver.ClosePort();
				_connectionInfo._status = CommStatus.disconnected;
			}
		}

		private void ConnectPanelClick(object sender, Point p)
		{
			StartJob(p);
		}

		private void ConnectMenuTypeClick(string name, int index)
		{
			_connectPanel.ConnectionType = _connectMenuPanel.ConnectionType;
		}

		// raised by the connect menu once a sensor answered, and again to disconnect it
		private void ConnectMenuConnectClick(object sender, Point p)
		{
			// Any status other than disconnected is treated as connected, so the else branch
			// disconnects.
			if (_connectionInfo._status == CommStatus.disconnected)
			{
				_connectionInfo._status = CommStatus.connected;
				SSXDriver.HeartbeatResponse = true;
				SSXDriver.StartHeartBeat();
				// Once connected, the menu is hidden and the job is marked inactive.
				QuitJob();
			}
			else
			{
				_connectionInfo._status = CommStatus.disconnected;
				SSXDriver.ClosePort();
			}
			// Both panels are updated before listeners are told, so the tile and the menu already
			// show the new state when ConnectStatusChange runs.
			_connectMenuPanel.ConnectionState = _connectionInfo._status;
			_connectPanel.ConnectionState = _connectionInfo._status;

			if (ConnectStatusChange != null)
			{
				ConnectStatusChange(_connectionInfo._status);
			}
		}
	}
}
