using System;
using System.IO.Ports;
using System.Threading;
using Wx.libProtocol;
using WxCommunication.NetworkComm;

namespace WxCommunication
{
	/// <summary>
	/// Communication port to the sensor. According to the port type it talks
	/// through a serial port, through a NetworkPort, or (virtual sensor) through nothing.
	/// </summary>
	public class WxCommPort
	{
		/// <summary>
		/// Settings of one kind of link
		/// </summary>
		public struct WxCommSettingsStruct
		{
			/// <summary>
			/// Kind of link
			/// </summary>
			public CommType _portType;
			/// <summary>
			/// Serial port name
			/// </summary>
			public string _portName;
			/// <summary>
			/// Serial baud rate
			/// </summary>
			public SerialComm.Baud _portBaud;
			/// <summary>
			/// Time in ms the user allows the sensor to answer
			/// </summary>
			public int _rxUserTimeout;
			/// <summary>
			/// Kind of network
			/// </summary>
			public TargetNetwork _targetNet;
			/// <summary>
			/// Receive termination character (0 = none)
			/// </summary>
			public byte _rxTerminator;
			/// <summary>
			/// Transmit termination character (0 = none)
			/// </summary>
			public byte _txTerminator;
			/// <summary>
			/// Receive escape character
			/// </summary>
			public byte _rxEscapeChar;
			/// <summary>
			/// Transmit escape character
			/// </summary>
			public byte _txEscapeChar;
			/// <summary>
			/// IP address of the sensor
			/// </summary>
			public IPAddress _netAddress;
			/// <summary>
			/// TCP port of the sensor
			/// </summary>
			public PortNumber _portNum;

			/// <summary>
			/// Settings for the given kind of link
			/// </summary>
			/// <param name="portType">Kind of link</param>
			public WxCommSettingsStruct( CommType portType )
			{
				_portType = portType;
				_portName = "";
				_portBaud = SerialComm.Baud.BAUD_9K6;
				_rxUserTimeout = 0;
				_targetNet = TargetNetwork.ASCII;
				_rxTerminator = 0;
				_txTerminator = 0;
				_rxEscapeChar = 0;
				_txEscapeChar = 0;
				_netAddress = new IPAddress( );
				_portNum = new PortNumber( );
			}
		}

		private WxCommSettingsStruct _settingsStruct;
		private CommType _portType;
		private byte _rxTerminator;
		private byte _txTerminator;
		private Int32 _rxTimeout = 100;
		private Int32 _rxUserDelay;
		private Int32 _numBytesRecvd;
		private WxError _lastError;

		private SerialPort _serialPort;
		private NetworkPort _networkPort;

		/// <summary>
		/// Creates a closed serial port
		/// </summary>
		public WxCommPort( )
		{
			_portType = CommType.SERIAL;
			_settingsStruct = new WxCommSettingsStruct( CommType.SERIAL );
			_lastError = WxError.WXERR_SUCCESS;
		}

		/// <summary>
		/// Get and Set the kind of link
		/// </summary>
		public CommType PortType
		{
			get { return _portType; }
			set { _portType = value; }
		}

		/// <summary>
		/// Get and Set the settings; setting them also sets the port type,
		/// the terminators and the user delay. They are used at the next OpenPort.
		/// </summary>
		public WxCommSettingsStruct SettingsStruct
		{
			get { return _settingsStruct; }
			set
			{
				_settingsStruct = value;
				_portType = value._portType;
				_rxTerminator = value._rxTerminator;
				_txTerminator = value._txTerminator;
				_rxUserDelay = value._rxUserTimeout;
			}
		}

		/// <summary>
		/// Get and Set the receive terminator
		/// </summary>
		public byte RxTerminator
		{
			get { return _rxTerminator; }
			set { _rxTerminator = value; }
		}

		/// <summary>
		/// Get and Set the transmit terminator
		/// </summary>
		public byte TxTerminator
		{
			get { return _txTerminator; }
			set { _txTerminator = value; }
		}

		/// <summary>
		/// Time in ms the next Receive waits for its data
		/// </summary>
		public Int32 RxTimeout
		{
			get { return _rxTimeout; }
			set { _rxTimeout = value; }
		}

		/// <summary>
		/// Time in ms the user adds to the receive waits
		/// </summary>
		public Int32 RxUserDelay
		{
			get { return _rxUserDelay; }
			set { _rxUserDelay = value; }
		}

		/// <summary>
		/// Number of bytes received by the last Receive
		/// </summary>
		public Int32 NumBytesRecvd
		{
			get { return _numBytesRecvd; }
		}

		/// <summary>
		/// Last error
		/// </summary>
		public WxError LastError
		{
			get { return _lastError; }
		}

		/// <summary>
		/// Open the port with the current settings
		/// </summary>
		/// <returns>1 if the port is open, 0 if not</returns>
		public Int32 OpenPort( )
		{
			ClosePort( );
			_lastError = WxError.WXERR_SUCCESS;

			if( _portType == CommType.SERIAL )
			{
				// the settings hold the Win32 device path (//./COM1) or the CE name (COM1:),
				// the serial port wants the plain name
				string portName = _settingsStruct._portName;
				if( portName.StartsWith( "//./" ) )
					portName = portName.Substring( 4 );
				portName = portName.TrimEnd( ':' );

				try
				{
					_serialPort = new SerialPort( portName, (Int32)_settingsStruct._portBaud );
					_serialPort.Open( );
				}
				catch
				{
					_serialPort = null;
					_lastError = WxError.WXERR_SERIALPORT_UNAVAILABLE;
					return 0;
				}
				return 1;
			}

			if( _portType == CommType.INTERNET )
			{
				// NetworkPort opens itself
				_networkPort = new NetworkPort( Protocol.Z3, _settingsStruct._netAddress, _settingsStruct._portNum,
												2 * 1024, 1 * 1024, _rxTimeout, 0,
												_settingsStruct._rxEscapeChar, _rxTerminator,
												_settingsStruct._txEscapeChar, _txTerminator );
				if( !_networkPort.IsOpen )
				{
					_networkPort = null;
					_lastError = WxError.WXERR_NETWORKPORT_ERROR;
					return 0;
				}
				return 1;
			}

			// virtual sensor: there is nothing to open
			return 1;
		}

		/// <summary>
		/// Close the port
		/// </summary>
		/// <returns>1 if the port was closed, 0 if it was not open</returns>
		public Int32 ClosePort( )
		{
			Int32 retVal = 0;

			if( null != _serialPort )
			{
				try
				{
					_serialPort.Close( );
					retVal = 1;
				}
				catch { }
				_serialPort = null;
			}

			if( null != _networkPort )
			{
				if( _networkPort.ClosePort( ) )
					retVal = 1;
				_networkPort = null;
			}

			return retVal;
		}

		/// <summary>
		/// Throw away everything received so far
		/// </summary>
		public void FlushRxBuffer( )
		{
			if( null != _serialPort )
			{
				try
				{
					_serialPort.DiscardInBuffer( );
				}
				catch { }
			}

			if( null != _networkPort )
			{
				_ = _networkPort.FlushRx;
			}
		}

		/// <summary>
		/// Send data
		/// </summary>
		/// <param name="txBuf">Buffer containing data to transmit</param>
		/// <param name="count">Number of bytes to send</param>
		/// <returns>1 if sent, 0 if not</returns>
		public Int32 Send( Byte[ ] txBuf, Int32 count )
		{
			_lastError = WxError.WXERR_SUCCESS;

			if( null != _networkPort )
			{
				Int32 sent = _networkPort.Send( txBuf, count );
				_lastError = _networkPort.LastError;
				return sent;
			}

			if( null == _serialPort )
			{
				_lastError = ( _portType == CommType.INTERNET ) ? WxError.WXERR_NETWORKPORT_CLOSED : WxError.WXERR_SERIALPORT_CLOSED;
				return 0;
			}

			try
			{
				_serialPort.Write( txBuf, 0, count );
			}
			catch
			{
				_lastError = WxError.WXERR_SERIALPORT_CLOSED;
				return 0;
			}
			return 1;
		}

		/// <summary>
		/// Receive data, waiting at most RxTimeout ms
		/// </summary>
		/// <param name="rxBuf">Receive buffer</param>
		/// <param name="count">Expected number of bytes</param>
		/// <returns>Number of bytes received if all came, otherwise 0</returns>
		public Int32 Receive( ref Byte[ ] rxBuf, Int32 count )
		{
			_lastError = WxError.WXERR_SUCCESS;
			_numBytesRecvd = 0;

			if( null != _networkPort )
			{
				_networkPort._rxTimeout = _rxTimeout;
				Int32 received = _networkPort.Receive( ref rxBuf, count );
				_numBytesRecvd = _networkPort.NumBytesRecvd;
				_lastError = _networkPort.LastError;
				return received;
			}

			if( null == _serialPort )
			{
				_lastError = ( _portType == CommType.INTERNET ) ? WxError.WXERR_NETWORKPORT_CLOSED : WxError.WXERR_SERIALPORT_CLOSED;
				return 0;
			}

			Int32 delay = 0;
			try
			{
				while( _numBytesRecvd < count )
				{
					Int32 available = _serialPort.BytesToRead;
					if( available > 0 )
					{
						_numBytesRecvd += _serialPort.Read( rxBuf, _numBytesRecvd, Math.Min( available, count - _numBytesRecvd ) );
					}
					else if( delay > _rxTimeout )
					{
						_lastError = WxError.WXERR_SERIALPORT_TIMEOUT;
						return 0;
					}
					else
					{
						delay += 10;
						Thread.Sleep( 10 );
					}
				}
			}
			catch
			{
				_lastError = WxError.WXERR_SERIALPORT_CLOSED;
				return 0;
			}

			return _numBytesRecvd;
		}
	}
}
