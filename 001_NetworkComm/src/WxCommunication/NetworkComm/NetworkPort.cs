using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text.RegularExpressions;
using System.Collections;
using Wx.libProtocol;

namespace WxCommunication.NetworkComm
{
	/// <summary>
	/// Network Port object for communicating between PC and WxPendants over the network
	/// </summary>
	public class NetworkPort
	{
		private WxError _lastError;
		
		/// <summary>
		/// Length of the receive buffer
		/// </summary>
		protected UInt32 _rxBufferSize;
		/// <summary>
		/// Length of the transmit buffer
		/// </summary>
		protected UInt32 _txBufferSize;
		/// <summary>
		/// Time to wait before timing out on receiving data
		/// </summary>
		public Int32 _rxTimeout = 100;
		/// <summary>
		/// Time to wait before timing out on sending data 
		/// </summary>
		protected Int32 _txTimeout;
		private byte _rxEscChar;
		private byte _rxTerminator;
		private byte _txEscChar;
		private byte _txTerminator;
		/// <summary>
		/// Pointer to the top of the receive buffer
		/// </summary>
		protected UInt32 _prxBuffer;
		/// <summary>
		/// Memory buffer that holds received 
		/// </summary>
		protected Byte[] _rxBuffer;
		/// <summary>
		/// Number of bytes sent with the last transmission
		/// </summary>
		protected Int32 _numBytesSent;
		/// <summary>
		/// Number of bytes that were received during the last receive
		/// </summary>
		protected Int32 _numBytesRecvd;	
		/// <summary>
		/// Indicates whether the port is open or not
		/// </summary>
		protected bool _isOpen;
		/// <summary>
		/// Network protocol used by NetworkPort
		/// </summary>
		protected Protocol _protocol;
		/// <summary>
		/// IP Address of the WxPendant
		/// </summary>
		protected IPAddress _ipAddress;
		/// <summary>
		/// Port number of the WxPendant
		/// </summary>
		protected PortNumber _tcpPort;

		// winsock 2.0 classes for sockets
		/// <summary>
		/// TCP Client
		/// </summary>
		protected TcpClient _tcpClient;

		/// <summary>
		/// Network Stream for TCP/IP client
		/// </summary>
		protected NetworkStream _socketStream;

		private bool _portError;
		/// <summary>
		/// Is the port in error
		/// </summary>
		public bool _portInError;

		private bool _portIsOpen;

		Thread _reconnectThread;
		Mutex _reconnectMutex;
		bool _stopThread;


		/// <summary>
		/// Initialize the Network Port with the protocol to use, the 
		/// </summary>
		/// <param name="protocol"></param>
		/// <param name="ipAddress">IP address to use</param>
		/// <param name="port">Port numer</param>
		/// <param name="rxBufSize"></param>
		/// <param name="txBufSize"></param>
		/// <param name="rxTimeout"></param>
		/// <param name="txTimeout"></param>
		/// <param name="rxEscChar"></param>
		/// <param name="rxTerminator">Termination character</param>
		/// <param name="txEscChar"></param>
		/// <param name="txTerminator">Termination character</param>
		public NetworkPort( Protocol protocol, IPAddress ipAddress, PortNumber port,
								UInt32 rxBufSize, UInt32 txBufSize, Int32 rxTimeout, Int32 txTimeout,
								byte rxEscChar, byte rxTerminator, byte txEscChar, byte txTerminator )
		{
			_protocol = protocol;
			_ipAddress = ipAddress;
			_tcpPort = port;

			// Must exist before OpenPort below, because OpenPort and the reconnect thread both
			// lock it.
			_reconnectMutex = new Mutex();

			// Init the port to defaults
			InitPort( );

			// Then set port properties according to parameters passed in
			_rxTimeout = rxTimeout;
			_txTimeout = txTimeout;

			_rxEscChar = rxEscChar;
			_rxTerminator = rxTerminator;

			_txEscChar = txEscChar;
			_txTerminator = txTerminator;

			// Goes through the setter, which replaces the buffer InitPort allocated with a new
			// zero-filled one of this size.
			RxBufferLen = rxBufSize;
			_txBufferSize = txBufSize;

			// The constructor connects at once. A failed connect throws nothing; it leaves IsOpen
			// false and the error flag set.
			OpenPort( );
		}



		/// <summary>
		/// Indicates whether port is open or not (read-only)
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return _isOpen;
			}
		}

		/// <summary>
		/// Get and Set the receive terminator
		/// </summary>
		public byte RxTerminator
		{
			get
			{
				return _rxTerminator;
			}
			set
			{
				_rxTerminator = value;
			}
		}

		/// <summary>
		/// Get and Set the receive escape character
		/// </summary>
		public byte RxEscChar
		{
			get
			{
				return _rxEscChar;
			}
			set
			{
				_rxEscChar = value;
			}
		}

		/// <summary>
		/// Get and Set the receive buffer length
		/// </summary>
		public UInt32 RxBufferLen
		{
			get
			{
				return _rxBufferSize;
			}
			set
			{
				_rxBufferSize = value;
				// Any bytes held in the old array are dropped.
				_rxBuffer = new Byte[_rxBufferSize];
			}
		}

		/// <summary>
		/// Flushes the receive buffer
		/// </summary>
		public UInt32 FlushRx
		{
			get
			{
				bool bHaveNewData = true;
				UInt32 retVal = 0;

				// Keeps reading and discarding until a read brings nothing or the buffer is empty.
				// The return value is the total discarded, e.g. 30 then 12 bytes gives 42.
				while( bHaveNewData )
				{
					if( false == LoadNewData )
						bHaveNewData = false;

					if( 0 == InBufferCount )
						bHaveNewData = false;
					
					// Counted before clearing, so the bytes loaded by each pass are included.
					retVal += _prxBuffer;
					// Now do the actual 'flush' of anything in the buffer already
					if( _prxBuffer > 0 )
					{
						Array.Clear( _rxBuffer, 0, (Int32)_prxBuffer );
						_prxBuffer = 0;
					}
				}
				return retVal;
			}
		}
				
		/// <summary>
		/// Amount of data in the buffer
		/// </summary>
		public UInt32 InBufferCount
		{
			get
			{
				// Reports 0 while closed, even if bytes are still buffered.
				if( !_isOpen ) return 0;

				// Otherwise return the current count
				return _prxBuffer;
			}
		}


		/// <summary>
		/// Get / Set the transmit buffer length
		/// </summary>
		public UInt32 TxBufferLen
		{
			get
			{
				return _txBufferSize;
			}
			set
			{
				_txBufferSize = value;
			}
		}

		/// <summary>
		/// Get the number of bytes sent 
		/// </summary>
		public Int32 NumBytesSent
		{
			get
			{
				return _numBytesSent;
			}
		}
		/// <summary>
		/// Get the number of bytes that were received
		/// </summary>
		public Int32 NumBytesRecvd
		{
			get
			{
				return _numBytesRecvd;
			}
		}


		/// <summary>
		/// Load new data in the receive buffer
		/// </summary>
		public bool LoadNewData
		{
			get
			{
				Byte[ ] data = new Byte[1];
				Int32 i;
				// Reads one byte at a time and never waits. It stops as soon as the stream has
				// nothing available, and takes at most one buffer length per call.
				for( i = 0 ; i < _rxBuffer.GetLength( 0 ) ; i++ )
				{
					// If there's nothing left to read, bug out
					try
					{
						if( _socketStream.DataAvailable )
							data[ 0 ] = (Byte)_socketStream.ReadByte( );
						else break;
					}
					catch { break; }
					// Buffer full: the oldest byte is shifted out and the byte just read is not
					// stored. With 2048 bytes, 2047 remain and the call returns false.
					if( _prxBuffer >= _rxBufferSize )
					{
						for( int j = 0 ; j < _rxBufferSize - 1 ; j++ )
							_rxBuffer[ j ] = _rxBuffer[ j + 1 ];

						_prxBuffer = (UInt32)_rxBufferSize - 1;
						_lastError = WxError.WXERR_BUFFER_DATA_OVERWRITE;
						return false;
					}
					_rxBuffer[ _prxBuffer ] = data[ 0 ];
					_prxBuffer++;
				}
				// True only if at least one byte was stored by this call.
				if( i > 0 ) return true;
				return false;
			}
		}

		/// <summary>
		/// Loads a bunch of new values into the rx buffer
		/// </summary>
		public bool LoadNewBulkData
		{
			get
			{
				Byte[ ] data = new Byte[ 100 ];
				Int32 sizeRead = 0;
				Int32 i;
				// Reads in 100-byte chunks, so a 2048-byte buffer allows 20 passes. Idle waits use
				// up passes as well.
				Int32 limit = _rxBuffer.GetLength( 0 ) / 100;
				Int32 delay = 0;

				for( i = 0 ; i < limit ; i++ )
				{
					// If there's nothing left to read, bug out
					try
					{
						if( _socketStream.DataAvailable )
						{
							// Read is asked for at most 100 bytes, so the count fits in a byte.
							sizeRead = (Byte)_socketStream.Read( data, 0, 100 );
							delay = 0;

							// Fill the buffer with the recieved data
							for( Int32 j = 0 ; j < sizeRead ; j++ )
							{
								// Now clear out the buffer if it's filled
								if( _prxBuffer >= _rxBufferSize )
								{
									// Unlike LoadNewData, a full buffer drops its oldest byte and
									// keeps storing, so the newest data is always kept.
									for( Int32 k = 0 ; k < _rxBufferSize - 1 ; k++ )
										_rxBuffer[ k ] = _rxBuffer[ k + 1 ];

									_prxBuffer = (UInt32)_rxBufferSize - 1;
									_lastError = WxError.WXERR_BUFFER_DATA_OVERWRITE;
								}

								_rxBuffer[ _prxBuffer ] = data[ j ];
								_prxBuffer++;
							}
						}
						else
						{
							// With no data, waits in 10 ms steps until _rxTimeout is reached. The
							// wait restarts after every successful read.
							if( delay >= _rxTimeout ) break;
							Thread.Sleep( 10 );
							delay += 10;
						}
					}
					catch { break; }
				}
				// True once any pass completes, including an idle wait, so it does not prove that
				// data arrived.
				if( i > 0 ) return true;
				return false;
			}
		}

		/// <summary>
		/// Get the last error
		/// </summary>
		public WxError LastError
		{
			get
			{
				return _lastError;
			}
		}

		/// <summary>
		/// Initialize the port
		/// </summary>
		protected void InitPort( )
		{
			// Defaults only. The constructor overwrites the timeouts and buffer sizes afterwards.
			_rxTimeout = 200;
			_txTimeout = 0;

			_rxBufferSize = 2 * 1024;		// Set to something real
			_txBufferSize = 1 * 1024;		// Set to something real

			_rxBuffer = new Byte[ _rxBufferSize ];

			_lastError = WxError.WXERR_SUCCESS;
		}

		/// <summary>
		/// Dispose of the port and any resources it was using
		/// </summary>
		public void Dispose( )
		{
			if( _isOpen )
				ClosePort( );
		}

		~NetworkPort( )
		{
			if( _isOpen )
				ClosePort( );
		}

		/// <summary>
		/// Open the network port
		/// </summary>
		/// <returns>True if successful, False if not</returns>
		public bool OpenPort( )
		{
			// Returns false, not true, when the port is already open.
			if( _isOpen ) return false;

			// according to protocol, open the appropriate socket
			_tcpClient = new TcpClient( );

			// Picks up state left by the reconnect thread. _portIsOpen is reset after reading, so
			// each successful reconnect is reported only once.
			_reconnectMutex.WaitOne( );
			_portInError = _portError;
			_isOpen = _portIsOpen;
			_portIsOpen = false;
			_reconnectMutex.ReleaseMutex( );

			// After a failure, this call does not connect. It starts at most one background retry
			// thread and reports the current state.
			if( _portInError )
			{
				if( null == _reconnectThread )
				{
					_reconnectThread = new Thread( new ThreadStart( ReconnectThread ) );
					_stopThread = false;
					_reconnectThread.Start( );
				}
				return _isOpen;
			}

			if( _isOpen )
				return _isOpen;

			// Try to open the connection
			try
			{
				// A dotted quad needs three dots after the first character and only digits, dots
				// or '^' in the string.
				int dot1 = _ipAddress.AddressString.IndexOf( "." );
				int dot2 = _ipAddress.AddressString.IndexOf(".",dot1+1);
				int dot3 = _ipAddress.AddressString.IndexOf(".",dot2+1);
				Regex pattern = new Regex( "[^0-9^.]" );

				// Connect according to type given in
				// IP string
				if( 0 < dot1 && 0 < dot2 && 0 < dot3 && !pattern.IsMatch( _ipAddress.AddressString ) )
				{
					String ipString  = _ipAddress.AddressString;
					String address   = "" + int.Parse( ipString.Substring( 0, dot1 ) );
					address = address + "." + int.Parse( ipString.Substring( dot1 + 1, dot2 - (dot1+1) ) );
					address = address + "." + int.Parse( ipString.Substring( dot2 + 1, dot3 - (dot2+1) ) );
					address = address + "." + int.Parse( ipString.Substring( dot3 + 1 ) );
					_tcpClient.Connect( System.Net.IPAddress.Parse( address ), _tcpPort.Port );
				}
				else
				{
					// Anything else is passed to TcpClient as a host name to resolve.
					_tcpClient.Connect( _ipAddress.AddressString, _tcpPort.Port );
				}
				_socketStream = _tcpClient.GetStream( );

				_isOpen = true;
			}
			catch
			{
				// Setting the error flag makes the next OpenPort start the reconnect thread
				// instead of connecting directly.
				_portError = true;
				_isOpen = false;
			}
			return _isOpen;
		}

		/// <summary>
		/// Retries every 5 s until a connect succeeds or ClosePort sets _stopThread. It never sets
		/// _isOpen; the result reaches the caller through _portIsOpen on the next OpenPort.
		/// </summary>
		void ReconnectThread( )
		{
			_portIsOpen = false;

			_reconnectMutex.WaitOne( );
			bool done = _stopThread != true;
			_reconnectMutex.ReleaseMutex( );

			while( done )
			{
				try
				{
					int dot1 = _ipAddress.AddressString.IndexOf( "." );
					int dot2 = _ipAddress.AddressString.IndexOf( ".", dot1 + 1 );
					int dot3 = _ipAddress.AddressString.IndexOf( ".", dot2 + 1 );
					Regex pattern = new Regex( "[^0-9^.]" );

					// Connect according to type given in
					// IP string
					if( 0 < dot1 && 0 < dot2 && 0 < dot3 && !pattern.IsMatch( _ipAddress.AddressString ) )
					{
						// Here the address string goes to IPAddress.Parse unchanged, without the
						// per-part rebuilding OpenPort does.
						_tcpClient.Connect( System.Net.IPAddress.Parse( _ipAddress.AddressString ), _tcpPort.Port );
					}
					else
					{
						_tcpClient.Connect( _ipAddress.AddressString, _tcpPort.Port );
					}
					_socketStream = _tcpClient.GetStream( );

					_reconnectMutex.WaitOne( );
					_portError = false;
					_portIsOpen = true;
					_reconnectMutex.ReleaseMutex( );
					break;
				}
				catch
				{
					_reconnectMutex.WaitOne( );
					_portError = true;
					_portIsOpen = false;
					_reconnectMutex.ReleaseMutex( );

					_lastError = WxError.WXERR_NETWORKPORT_ERROR;
				}

				Thread.Sleep( 5000 );

				_reconnectMutex.WaitOne( );
				done = _stopThread != true;
				_reconnectMutex.ReleaseMutex( );
			}
			// Clearing this lets a later OpenPort start a new retry thread.
			_reconnectThread = null;
		}


		/// <summary>
		/// Close the port
		/// </summary>
		/// <returns>True if port successfully closed. Otherwise, false.</returns>
		public bool ClosePort( )
		{
			// The stop flag is set even when the port is not open, so a running retry thread exits
			// at its next check, after its sleep.
			_reconnectMutex.WaitOne( );
			_stopThread = true;
			_reconnectMutex.ReleaseMutex( );

			if( false == _isOpen )
				return false;

			try
			{
				_socketStream.Close( );
				_tcpClient.Close( );

				_socketStream = null;
				_tcpClient = null;

				_isOpen = false;
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Send the data
		/// </summary>
		/// <param name="txBuf">Buffer containing data to transmit</param>
		/// <param name="count">Total Number of bytes to send</param>
		/// <returns> 1, if transmission successful, 0 if not </returns>
		public Int32 Send( Byte[ ] txBuf, Int32 count )
		{
			// Create variables for keeping trach of characters:
			byte prevChar = 0;
			byte currChar = 0;

			_portInError = false;

			// Okay, now we're starting a new transmission, so we start everything
			// back at the top.
			_lastError = WxError.WXERR_SUCCESS;

			// Before anything, check to see if the port is open, because
			// there is no point in going any further if it isn't
			if( false == IsOpen )
			{
				_lastError = WxError.WXERR_NETWORKPORT_CLOSED;
				if( _portInError )
					_lastError = WxError.WXERR_NETWORKPORT_ERROR;
				return 0;
			}

			// check to see the size of the buffer
			Int32 totalNumToTransmit = txBuf.GetLength( 0 );

			// A count of 0 means use the whole buffer
			if( count == 0 ) count = totalNumToTransmit;

			// Only transmit what's in the buffer, if it's too small
			if( totalNumToTransmit < count ) count = totalNumToTransmit;

			// Check to see if there is a terminator in the txBuf [within the user
			// defined length 'count'], and if so, terminate the transmission of the buffer there
			if( _txTerminator != 0 )
			{
				Int32 i;
				for( i = 0 ; i < count ; i++ )
				{

					// prevChar starts at 0, so a terminator at index 0 counts as unescaped unless
					// the escape char is 0.
					prevChar = currChar;
					currChar = (Byte)txBuf[ i ];
					if( currChar == _txTerminator )
					{
						if( _txEscChar != 0 )
						{
							if( prevChar != _txEscChar )
							{
								i++;
								break;
							}
						}
						else
						{
							i++;
							break;
						}
					}
				}
				// count now includes the first unescaped terminator. Example: terminator 0D,
				// escape 1B, data 41 1B 0D 42 0D 43 gives count 5. With no terminator, count is
				// unchanged.
				count = (Int32)i;
			}

			// Now we know how many chars to transmit, we call the appropriate
			// function to do that

			// Part of this task is to ensure that the buffer is large enough
			// to receive the data
			if( (UInt32)count > _txBufferSize )
			{
				// The socket send buffer only grows, to fit the largest message sent so far.
				_txBufferSize = (UInt32)count;
				_tcpClient.SendBufferSize = (Int32)_txBufferSize;
			}

			try
			{
				// A failed write marks the error and closes the port. The next OpenPort then
				// retries in the background.
				_socketStream.Write( txBuf, 0, count );
				_numBytesSent = count;
			}
			catch
			{
				_reconnectMutex.WaitOne( );
				_portInError = _portError = true;
				_reconnectMutex.ReleaseMutex( );

				_lastError = WxError.WXERR_NETWORKPORT_ERROR;
				ClosePort( );
				return 0;
			}
	
			// Returns 1 or 0, not a byte count; NumBytesSent holds the count.
			return 1;
		}

		/// <summary>
		/// Receive Data
		/// </summary>
		/// <param name="rxBuf">Receive Buffer</param>
		/// <param name="count">The expected number of bytes</param>
		/// <returns> Number of bytes received if successful, otherwise 0 (-1 when count is negative) </returns>
		public Int32 Receive(ref Byte[] rxBuf, Int32 count )
		{
			byte prevChar = 0;
			byte currChar = 0;

			Int32 delay = 0;
			UInt32 numReceived = 0;

			bool timedOut = false;

			bool receivedAll = false;

			Int32 i = 0, j = 0;
			bool haveNewData;


			// Okay, we are starting receive afresh.

			_lastError = WxError.WXERR_SUCCESS;

			// Before anything, check to see if the port is open, because
			// there is no point in going any further if it isn't
			if( !IsOpen )
			{
				_lastError = WxError.WXERR_NETWORKPORT_CLOSED;
				return 0;
			}

			// Get the size of the buffer we're supposed to receive into
			// and cross check to make sure the size the user wants is
			// not larger than the buffer space allocated
			Int32 totalCount = rxBuf.GetLength( 0 );

			// Load new data
			haveNewData = LoadNewData;

			// FIRST, make sure there is data in the buffer
			// after scanning for an address character

			// A count < 0 indicates to the port to anticipate a packet with multiple
			// commands in it
			if( count < 0 )
			{
				// Copy what's in rxBuf
				count = (Int32)InBufferCount;
				// count < 0 means take everything buffered, cut to rxBuf's length. If cut, the
				// bytes are still copied but the return value is -1.
				if( totalCount < count )
				{
					count = totalCount;
					_lastError = WxError.WXERR_RXBUFFER_TOOSMALL;
				}

				// Copy buffer
				for( i = 0 ; i < count ; i++ )
				{
					rxBuf[ i ] = _rxBuffer[ i ];
					numReceived++;
				}

				// Clear out the buffer that we just copied 
				if( count < _prxBuffer )
				{
					// Copy all the missed data down in the buffer
					for( i = 0 ; i < (Int32)_prxBuffer - count ; i++ )
						_rxBuffer[ i ] = _rxBuffer[ count + i ];

					// Clear out the rest
					for( i = (Int32)_prxBuffer - count ; i < (Int32)_prxBuffer ; i++ )
						_rxBuffer[ i ] = 0;

					// The unread remainder moves to the front and the tail is zeroed, so index 0
					// is always the oldest byte.
					_prxBuffer -= (UInt32)count;
				}
				else
				{
					Array.Clear( _rxBuffer, 0, (Int32)_rxBufferSize );
					_prxBuffer = 0;
				}

				_numBytesRecvd = count;

				if( _lastError != WxError.WXERR_SUCCESS )
					return -1;
				return _numBytesRecvd;
			}

			// Receive what we're told. If we're told to receive 0 bytes, then
			// we'll try receiving in the total buffer size space
			if( count == 0 ) count = totalCount;

			// Now we figure out if the receive buffer is big enough to accomodate the request
			// to receive some number of data bytes. If it isn't big enough, it's an error
			if( totalCount < count )
			{
				// The rxBuffer is too small to hold all of the data anticipated
				count = totalCount;
				_lastError = WxError.WXERR_RXBUFFER_TOOSMALL;
			}		

			// Now we're going to loop waiting for a response from the expected endpoint
			while( !timedOut && !receivedAll )
			{			

				// Load new data into the rx buffer. LoadNewData determines whether
				// there is any new data and if so, it loads it.
				haveNewData = LoadNewData;

				// Now (after scanning for an address character) see if there's
				// data in the buffer for us
				if( 0 < InBufferCount )
				{
					//  SECOND, look for the terminating character or the count of
					// num bytes total (whichever is bigger )

					// First skip forward to the location after a previously used termination
					// character

					// Then, check each integer to see if it is the terminating char
					// with an escape character or not
					for( i = 0 ; ( i < InBufferCount ) && !receivedAll ; i++ )
					{
						// prevChar and currChar carry over between polls, so an escape at the end
						// of one poll still applies to the next.
						prevChar = currChar;
						currChar = _rxBuffer[ i ];
						// If the count is still to big, keep receiving
						if( (numReceived + i) != count )
						{
							// If the user has chosen to terminate the receive operation
							// based on a terminating character in the receive buffer
							// continue to look for the character 
							if( _rxTerminator != 0 )
							{
								// Search the buffer for a character
								if( (currChar == _rxTerminator) && (prevChar != _rxEscChar) )
								{
									// A terminator right after a 0 byte does not end the receive.
									// That includes the very first byte, because prevChar starts
									// at 0.
									if( prevChar != 0 )
									{
										// Found it, yahoo!, até lógo!
										receivedAll = true;
									}
								}
							}
						}
						else
						{
							// Count reached. The decrement cancels the loop increment, so i equals
							// the bytes still needed, e.g. count 4 with nothing received copies
							// exactly 4.
							receivedAll = true;
							i--;
						}
					}

					//THIRD

					// Remove the data, that has been found, from the rx buffer
					// Store it in the rxBuf buffer instead
					for( j = 0 ; j < i ; j++ )
					{
						// Copies up to and including any terminator found, because the loop
						// increment runs before exit.
						rxBuf[ numReceived ] = _rxBuffer[ j ];
						numReceived++;
					}
					
					// Clear out the rest of the buffer, because we've got what we want
					if( i < _prxBuffer && i >= 0 )
					{
						// Unconsumed bytes move to the front so the next scan starts at index 0.
						Int32 numToMove = (Int32)_prxBuffer - i;
						for( int k = 0 ; k < numToMove ; k++ )
							_rxBuffer[ k ] = _rxBuffer[ i + k ];

						Array.Clear( _rxBuffer, numToMove, (Int32)_rxBufferSize - numToMove);

						_prxBuffer -= (UInt32)i;

					}
					else
					{
						Array.Clear( _rxBuffer, 0, _rxBuffer.Length );
						_prxBuffer = 0;
					}

					// We ran into a bug where we would continue to pull in lots of
					// data when no terminator character was specified as the characters
					// arrived. This was because the check was being done outside of the
					// statement that sped through each received character looking for a termination
					// character
					if( (UInt32)numReceived == count )
					{
						// This means that we found a terminating character without looking
						// for it because the termination character was 0:
						if( _rxTerminator == 0 ) receivedAll = true;
					}

				}

				// Polls every 10 ms. With _rxTimeout 200 it sleeps 21 times, about 210 ms, before
				// timing out.
				if( !receivedAll )
				{
					// FOURTH wait before trying again if the data isn't there yet
					// if we have been waiting more than allocated time, time-out is true
					if( delay > _rxTimeout )
					{
						_lastError = WxError.WXERR_NETWORKPORT_TIMEOUT;
						timedOut = true;
					}
					else
					{
						delay += 10;
						Thread.Sleep( 10 );
					}
				}
			}
			// Stuff all that data in the rxBuf
			_numBytesRecvd = (Int32)numReceived;

			// Any error, including a truncated rxBuf, returns 0 even though bytes were copied.
			// NumBytesRecvd still holds the number copied.
			if( _lastError != WxError.WXERR_SUCCESS )
				return 0;

			return (Int32)numReceived;
		}


		/// <summary>
		/// Receive a buffer full of numbers. This is called in response to the show keypad command
		/// and the encoder data command. 
		/// </summary>
		/// <param name="rxBuf">Receive Buffer</param>
		/// <param name="count">The expected number of bytes</param>
		/// <param name="data">List that receives one list of bytes per packet found</param>
		/// <returns> Number of bytes in the receive buffer, 0 if the port is closed </returns>
		public Int32 ReceiveBulk(ref Byte[ ] rxBuf, Int32 count, ref ArrayList data )
        {
            // Okay, we are starting receive afresh.

			_lastError = WxError.WXERR_SUCCESS;

			// Before anything, check to see if the port is open, because
			// there is no point in going any further if it isn't
			if( false == IsOpen )
			{
				_lastError = WxError.WXERR_NETWORKPORT_CLOSED;
				return 0;
			}

			// Get the size of the buffer we're supposed to receive into
			// and cross check to make sure the size the user wants is
			// not larger than the buffer space allocated
			Int32 totalCount = rxBuf.GetLength( 0 );

			// Load new data
			bool haveNewData = LoadNewBulkData;

			// Now we have all the chars we're going to get, go through them and strip them out

			// Base is for keeping track o how much data we've actually 'processed'
			// It includes all the data we've gone through except 
			// the data we're keeping in our array of things the
			// base will also trend forward into the data we're 'overlooking'
			// this so we can move the last little bits of it to the front of the buffer
			// and it will trend back as we go forward

			ArrayList currList = null;

			// Splits the buffered bytes into packets, each starting at the byte pair 90, 49. Bytes
			// before the first such pair go into no list.
			for( Int32 i = 0 ; i < _prxBuffer ; i++ )
			{
				// Check 'Z', '1'
				if( _rxBuffer[ i ] == 90 && i + 1 < _prxBuffer && _rxBuffer[ i + 1 ] == 49 )
				{
					if( null != currList )
						data.Add( currList );
					currList = new ArrayList( );
				}

				if( null != currList )
					currList.Add( _rxBuffer[ i ] );
			}

			if( null != currList )
				data.Add( currList );

			// The receive buffer is not consumed, so the same bytes are scanned again on the next
			// call.
			return (Int32)_prxBuffer;
        }
	}
}
