/*
 * Runs one message on a background thread that each constructor starts, either once or repeatedly
 * with a delay. It publishes the replies for callers who poll ResultsReady, ResponsePacket,
 * DataList and MessageResult. In indexed mode it reads sub-ids 0 to indexCnt - 1, with up to seven
 * tries each. Otherwise it makes one exchange per pass, optionally followed by the rest of a
 * multi-part reply. Pause parks the thread on an auto-reset event, and Cancel sets a flag that the
 * thread turns into an exception at its next check.
 */
using System;
using System.Threading;
using System.Collections;

namespace SSMXProtocol
{
    public class FetchSensorData
    {
        /// <summary>
        /// The aliases share the two underlying values, so InitialFetch runs once and every other
        /// alias behaves exactly like interval.
        /// </summary>
        public enum FetchType { single, interval, InitialFetch = single, IndefiniteMonitoring = interval, Trackers = interval, NO_CHANGE = interval, BLINK_RACKCARDS = interval }

        private SSXMsg _msg;
        private Thread _dataThread = null;
        private bool _killDataThread = false;
        private int _interval;
        private FetchType _fetchType;
        private Packet _lastPacket;
        private bool _msgResult;
        private bool _newResults = false;
        private bool _multiPart;
        private int _numPacketIndex;
        private ArrayList _dataList;
        private ArrayList _lastDataList;
        private bool _indexed;
        private int _indexCount;
        private bool _paused;
        /// <summary>
        /// Auto-reset, so each Set releases a single WaitOne.
        /// </summary>
        private EventWaitHandle _pauseHandle;

        private readonly object _killLocker = new object();
        private readonly object _pauseLocker = new object();
        private readonly object _resultsLocker = new object();

        public FetchSensorData(SSXMsg msg, FetchType type = FetchType.single, int interval = 0)
        {
            _msg = msg;
            _fetchType = type;
            _interval = interval;
            _pauseHandle = new AutoResetEvent( false );
            _dataThread = new Thread( FetchDataThread );
            _dataThread.Start();
        }
        /// <summary>
        /// Called with ints in the third and fourth places, this overload is chosen; it takes the
        /// index count before the interval.
        /// </summary>
        public FetchSensorData(SSXMsg msg, FetchType type, int indexCnt, int interval)
        {
            _msg = msg;
            _fetchType = type;
            _interval = interval;
            _indexed = true;
            _indexCount = indexCnt;
            _pauseHandle = new AutoResetEvent(false);
            _dataThread = new Thread(FetchDataThread);
            _dataThread.Start();
        }
        /// <summary>
        /// numPacketIndex is the position, in the first reply's data, of the total packet count.
        /// </summary>
        public FetchSensorData(SSXMsg msg, FetchType type, int interval, bool multiPart, int numPacketIndex = 0)
        {
            _msg = msg;
            _fetchType = type;
            _interval = interval;
            _multiPart = multiPart;
            _numPacketIndex = numPacketIndex;
            _pauseHandle = new AutoResetEvent( false );
            _dataThread = new Thread( FetchDataThread );
            _dataThread.Start();
        }

        ~FetchSensorData()
        {
            if (ThreadIsAlive)
                this.Cancel();    // be damn sure we don't leave orphaned threads lying around
        }

        public bool ThreadIsAlive
        {
            get
            {
                bool aliveFlag = false;
                try
                {
                    if (!_dataThread.Join(0))  // wait for thread to end for up to 0 msec
                        aliveFlag = true;
                } catch (ThreadStateException) {
                }
                return (aliveFlag);
            }
        }

        public bool MessageResult
        {
            get { return (_msgResult ); }
        }

        public bool KillDataThread
        {
            get
            {
                lock (_killLocker)
                {
                    return (_killDataThread);
                }
            }
        }

        public bool NewResults
        {
            get
            {
                lock (_resultsLocker)
                {
                    return (_newResults);
                }
            }
            set
            {
                lock (_resultsLocker)
                {
                    _newResults = value;
                }
            }
        }

        public bool Pause
        {
            get
            {
                lock( _pauseLocker )
                {
                    return( _paused );
                }
            }
            set
            {
                lock( _pauseLocker )
                {
                    // Clearing a pause that is set signals the event to wake a waiting thread.
                    // Because the event is auto-reset, a signal that no thread is waiting on stays
                    // set, so the next pause lets one CheckPause through without waiting.
                    if( !value && _paused )
                    {
                        _paused = value;
                        _pauseHandle.Set();
                    }
                    _paused = value;
                }
            }
        }

        public Packet ResponsePacket
        {
            get
            {
                NewResults = false;
                // Like DataList, this is read without a lock from a field that the thread replaces
                // after each pass.
                return( _lastPacket );
            }
        }

        public ArrayList DataList
        {
            get
            {
                return( _lastDataList );
            }
        }


        private void FetchDataThread()
        {
            // Any exception, cancellation included, ends the thread silently through the empty
            // catch.
            try
            {
                _dataList = new ArrayList();
                bool alreadyReturned = false;
                while (!alreadyReturned)  // everything will be cancelled via an exception
                {
                    ThrowIfCancelRequest();
                    CheckPause();
                    if (_indexed)
                    {
                        for (int n = 0; n < _indexCount; n++)
                        {
                            ThrowIfCancelRequest();
                            CheckPause();
                            // The sub-id is the index cast to a byte, so counts above 256 wrap. An
                            // index that fails all seven tries adds nothing, so the list can hold
                            // fewer than indexCnt packets.
                            _msg.RequestPacket.Payload.MsgSubID = (byte)n;
                            for (int m = 0; m < 7; m++)
                            {
                                _msgResult = _msg.Communicate();
                                if (_msgResult)
                                {
                                    _dataList.Add(_msg.ResponsePacket);
                                    break;
                                }
                                else
                                {
                                    Console.WriteLine( String.Format( "Autolane error {0} Retry {1}", SSXDriver.LastError, m ) );
                                }
                            }
                            // These sleeps pause between indexes and between passes, so indexed
                            // mode skips the 10 ms sleep below.
                            Thread.Sleep(20);  // allow CPU to breath
                        }
                        Thread.Sleep(10); // will allow CPU to breath between loops
                    } 
                    else
                    {
                        _msg.Mode = SSXMsg.MsgMode.normal;
                        lock (SSXDriver._commLock)
                        {
                            _msgResult = _msg.Communicate();
                            // For a multi-part reply, the byte at _numPacketIndex of the first
                            // reply gives the total packet count, and the rest are read in recv
                            // mode. A count of 3 gives two more reads, and a failed follow-up
                            // leaves a partial list.
                            if (_multiPart && _msgResult && (_msg.ResponsePacket.Payload.Data != null) &&
                                (_msg.ResponsePacket.Payload.Data.Length > _numPacketIndex))
                            {
                                _dataList.Add(_msg.ResponsePacket);
                                _msg.Mode = SSXMsg.MsgMode.recv;
                                for (int n = 1; n < _msg.ResponsePacket.Payload.Data[_numPacketIndex]; n++)
                                {
                                    ThrowIfCancelRequest();
                                    _msgResult = _msg.Communicate();
                                    ThrowIfCancelRequest();
                                    if (!_msgResult)
                                        break;
                                    _dataList.Add(_msg.ResponsePacket);
                                }
                                _msg.Mode = SSXMsg.MsgMode.normal;
                            }
                            else if (!_multiPart) {
                                if (_msgResult)
                                    _dataList.Add(_msg.ResponsePacket);
                            }
                            else {
                                // A multi-part message whose first reply failed or lacks the count
                                // byte is reported as failed, with an empty list.
                                _msgResult = false;
                            }
                        }
                        CheckPause();
                    }
                    // Each pass publishes its list and last reply and raises NewResults even when
                    // the exchange failed, so callers must check MessageResult. A single fetch
                    // still sleeps out its interval before the thread ends.
                    _lastDataList = _dataList;
                    _dataList = new ArrayList();
                    _lastPacket = _msg.ResponsePacket;
                    if (_fetchType == FetchType.single)
                        alreadyReturned = true;
                    NewResults = true;
                    ThrowIfCancelRequest();
                    if (_interval <= 0 && !_indexed)
                        Thread.Sleep(10);  // need these or the laptops will lock up because we do not give up the thread
                    int delay = _interval;
                    while (delay > 0)
                    {
                        ThrowIfCancelRequest();
                        CheckPause();
                        int delta = 100; // 100 msec bursts
                        if (delay < delta)
                            delta = delay;
                        delay -= delta;
                        System.Threading.Thread.Sleep(delta);
                    }
                }
            }
            catch { }
        }  

        public bool ResultsReady()
        {
            // For a single fetch with no result yet, this blocks, checking every 100 ms, until the
            // thread ends. It then returns true whether the fetch succeeded, failed or was
            // cancelled.
            if (NewResults)
            {
                NewResults = false;
                return( true );
            }
            NewResults = false;
            if( _fetchType == FetchType.single )
            {
                while (ThreadIsAlive)
                    Thread.Sleep(100);
                return( true );
            }
            return( false );
        }

        public void Cancel()
        {
            if (ThreadIsAlive)
            {
                lock (_killLocker)
                {
                    _killDataThread = true;
                    // Waking a paused thread lets it leave WaitOne and reach a cancel check;
                    // without this, a paused thread would never see the flag.
                    _pauseHandle.Set();  // must cancel before pause checked
                }
            }
        }

        /// <summary>
        /// Blocks only if the thread is paused at the moment of the check; a pause set later takes
        /// effect at the next call.
        /// </summary>
        private void CheckPause()
        {
            // come out of sleep state if needed to handle pause
            if( Pause )
                _pauseHandle.WaitOne();
        }

        private void ThrowIfCancelRequest()
        {
            if (KillDataThread)  // every good thread must be cancellable, so we will allow it
            {
                throw new SystemException();  // Watch out for this being supressed in the loop
            }
        }
    }
}
