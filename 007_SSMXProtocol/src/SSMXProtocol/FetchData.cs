/*
 * Polls a set of SSX messages on a background thread that the constructor starts, publishing each
 * reply through ResponsePacket and DataList and raising NewResults when the last message of a pass
 * succeeds. Multi-part replies are gathered by repeated receives, and while StartLogging is on
 * with a Logger set, replies are written to that logger. The first pass after logging starts runs
 * a one-time capture of the first messages and state messages, reporting progress through
 * StateProgress. It then arms a one-shot timer whose tick makes later passes re-read the state
 * messages, one sub-ID per pass. Cancel sets a flag that the thread turns into a SystemException
 * at its next check point, ending the loop.
 */
using System;
using System.Threading;
using SSMCommon;
using System.Collections.Generic;

namespace SSMXProtocol
{
    public class FetchMultiData
    {
        #region Constants

        /// <summary>
        /// Payload message IDs that select special handling: raw-data and CW raw-data take the
        /// sample-count exchange, histogram gets its request bytes stepped, radar image takes the
        /// single-frame path, and ghost track has a looser rule for which replies are logged.
        /// </summary>
        private const byte rawDataId = 0xD2;
        private const byte histogramId = 0xDD;
        private const byte radarImageId = 0xE9;
        private const byte cwRawDataId = 0xEF;
        private const byte ghostTrackId = 0x65;

        /// <summary>
        /// One-shot delay of 120,000 ms, that is two minutes, between the end of one state cycle
        /// and the start of the next.
        /// </summary>
        private const int _stateTime_mSecs = 120 * 1000;
        /// <summary>
        /// A state sub-ID that fails this many attempts in a row is skipped, so with 2 each sub-ID
        /// gets at most two attempts per cycle.
        /// </summary>
        private const int _maxTries = 2;

        #endregion

        private SSXMsg[] _msg;
        private Thread _dataThread = null;
        private bool _killDataThread = false;
        private int _interval;
        private Packet _lastPacket;
        private bool _msgResult;
        private bool _newResults = false;
        private bool _multiPart;
        /// <summary>
        /// Index in the first reply's payload Data of the byte giving the total packet count of a
        /// multi-part reply; replies whose Data does not reach this index are handled as
        /// single-part.
        /// </summary>
        private int _numPacketIndex;
        /// <summary>
        /// _dataList holds the packets being gathered for each message during a pass, and
        /// _lastDataList holds the last completed set, which DataList exposes.
        /// </summary>
        private List<Packet>[] _dataList;
        private List<Packet>[] _lastDataList;
        private bool _firstTime = true;
        private List<SSXMsg> _stateMessages;
        /// <summary>
        /// Parallel to _stateMessages: entry i lists the sub-IDs to request for state message i,
        /// and _firstSubIdsList does the same for _firstMessages.
        /// </summary>
        private List<List<byte>> _subIdsList;
        private List<SSXMsg> _firstMessages;
        private List<List<byte>> _firstSubIdsList;
        private DebugLog _logger;
        /// <summary>
        /// Set by the timer callback on a thread-pool thread and cleared by the data thread once
        /// every state message has been read.
        /// </summary>
        private bool _getStateMessages;
        private System.Threading.Timer _stateTimer;
        public delegate void StateEvent(int progress);
        public event StateEvent StateProgress; 

        private readonly object _killLocker = new object();
        private readonly object _resultsLocker = new object();
        private bool _startLogging;
        private readonly object _startLoggingLocker = new object();
        private bool _packetMsg;
        private readonly object _packetLocker = new object();
        private readonly object _loggingLocker = new object();
        private readonly object _listLocker = new object();

        /// <summary>
        /// Every field the thread reads must be assigned before Start, because the thread begins
        /// polling at once; the state timer is created disarmed, with an infinite due time, and is
        /// armed only after the one-time capture or a completed state cycle.
        /// </summary>
        public FetchMultiData(SSXMsg[] msg, int interval, bool multiPart, int numPacketIndex, List <SSXMsg>stateMessages,
            List <List<byte>>subIdsList, List<SSXMsg>firstMessages, List <List<byte>>firstSubIdsList, bool packetMsg)
        {
            _msg = msg;
            _packetMsg = packetMsg;
            _interval = interval;
            _multiPart = multiPart;
            _numPacketIndex = numPacketIndex;
            // One working list and one published list per message, indexed like _msg.
            _dataList = new List<Packet>[msg.Length];
            _lastDataList = new List<Packet>[msg.Length];
            for (int n = 0; n < msg.Length; n++)
            {
                _dataList[n] = new List<Packet>();
                _lastDataList[n] = new List<Packet>();
            }
            _stateMessages = stateMessages;
            _subIdsList = subIdsList;
            _firstMessages = firstMessages;
            _firstSubIdsList = firstSubIdsList;
            _logger = null;
            _stateTimer = new System.Threading.Timer(new System.Threading.TimerCallback(StateTimerTick),
                null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            _startLogging = false;
            _firstTime = true;
            _dataThread = new Thread( FetchDataThread );
            _dataThread.Start();
        }

        /// <summary>
        /// Only raises the kill flag; it does not wait for the thread to exit.
        /// </summary>
        ~FetchMultiData()
        {
            if (ThreadIsAlive)
                this.Cancel();    // be damn sure we don't leave orphaned threads lying around
        }

        public bool ThreadIsAlive
        {
            get
            {
                // Join(0) returns at once, true if the thread has ended; an unstarted thread
                // throws ThreadStateException, which is reported as not alive.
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

        /// <summary>
        /// The setter takes the same lock that the polling pass holds, so a change waits until the
        /// current pass over all messages has finished.
        /// </summary>
        public bool StartLogging
        {
            get
            {
                lock (_startLoggingLocker)
                {
                    return (_startLogging);
                }
            }
            set
            {
                lock (_startLoggingLocker)
                {
                    _startLogging = value;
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

        public bool FirstTime
        {
            // Setting true makes the one-time capture run again on a later pass, provided
            // StartLogging is on and a Logger is set.
            set { _firstTime = value; }
        }
        public Packet ResponsePacket
        {
            get
            {
                // Reading the packet also clears NewResults, so ResultsReady reports false until
                // the thread publishes again.
                NewResults = false;
                lock (_packetLocker)
                {
                    return (_lastPacket);
                }
            }
            set
            {
                lock (_packetLocker)
                {
                    _lastPacket = value;
                }
            }
        }

        public List<Packet>[] DataList
        {
            get
            {
                lock (_listLocker)
                {
                    // Returns the array itself, not a copy; the thread replaces whole elements
                    // with fresh lists instead of changing lists already published.
                    return (_lastDataList);
                }
            }
            set
            {
                lock (_listLocker)
                {
                    _lastDataList = value;
                }
            }
        }
		
        public DebugLog Logger
        {
            get
            {
                lock (_loggingLocker)
                {
                   return (_logger);
                }
            }
            set
            {
                lock (_loggingLocker)
                {
                    _logger = value;
                }
            }
        }

        private void FetchDataThread()
        {
            // Each pass does, in order: one state request if a state cycle is due, a poll of every
            // message in _msg, the one-time capture if logging has just started, then the delay
            // between passes. stateMsg and stateSub persist across passes, so a state cycle is
            // spread out at one sub-ID per pass.
            int stateMsg = 0;
            int stateSub = 0;
            SSXPacket packet = null;
            int antCount = 0;
            int ccb = 0;
            int histSub = 0;
            int tries = 0;

            try
            {
                while (true)    // everything will be cancelled via an exception
                {
                    ThrowIfCancelRequest();
                    if (_getStateMessages)
                    {
                        // Disarms the timer while a cycle runs so no tick arrives in the middle of
                        // it; the timer is armed again when the cycle ends.
                        _stateTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                        if(stateMsg < _stateMessages.Count && stateSub < _subIdsList[stateMsg].Count)
                        {
                            SSXMsg msg = _stateMessages[stateMsg];
                            msg.RequestPacket.Payload.MsgSubID = _subIdsList[stateMsg][stateSub];

                            // A radar image message with a single sub-ID is driven through its
                            // SSXPacket form with Mode forced to normal; every other state message
                            // calls Communicate on the SSXMsg directly.
                            if(msg.RequestPacket.Payload.MsgID == radarImageId && _subIdsList[stateMsg].Count == 1)
                            {
                                // only the single frame message can handle this quirk
                                packet = (SSXPacket)msg;
                                msg.Mode = SSXMsg.MsgMode.normal;
                                _msgResult = packet.Communicate();
                                if(_msgResult)
                                {
                                    Logger.WriteStateByteArray(packet.ResponsePacket.Buffer);
                                    stateSub++;
                                    tries = 0;
                                }
                                else
                                {
                                    // A failed sub-ID is tried again on the next pass; after
                                    // _maxTries failures it is skipped, so fail then fail moves on
                                    // with tries back at 0.
                                    tries++;
                                    if(tries >= _maxTries)
                                    {
                                        tries = 0;
                                        stateSub++;
                                    }
                                }
                            }
                            else
                            {
                                _msgResult = msg.Communicate();
                                if(_msgResult)
                                {
                                    Logger.WriteStateByteArray(msg.ResponsePacket.Buffer);
                                    stateSub++;
                                    tries = 0;
                                }
                                else
                                {
                                    tries++;
                                    if(tries >= _maxTries)
                                    {
                                        tries = 0;
                                        stateSub++;
                                    }
                                }
                            }
                        }
                        // Passing the last sub-ID moves on to the next message; passing the last
                        // message ends the cycle, closes the frame in the log and arms the timer
                        // to start the next cycle 120 s later.
                        if(stateSub >= _subIdsList[stateMsg].Count)
                        {
                            stateSub = 0;
                            stateMsg++;
                            if(stateMsg >= _stateMessages.Count)
                            {
                                Logger.StateFrameFinished();
                                stateMsg = 0;
                                _getStateMessages = false;
                                _stateTimer.Change(_stateTime_mSecs, System.Threading.Timeout.Infinite);
                            }
                        }
                    }

                    // Holding this lock for the whole poll keeps StartLogging from changing while
                    // messages are exchanged and logged.
                    lock (_startLoggingLocker)
                    {
                        for (int m = 0; m < _msg.Length; m++)
                        {
                            _msg[m].Mode = SSXMsg.MsgMode.normal;
                            // Each exchange holds SSXDriver._commLock, which other holders of that
                            // lock share, so their traffic does not interleave with this exchange.
                            lock (SSXDriver._commLock)
                            {
                                if (_packetMsg)
                                {
                                    packet = (SSXPacket)_msg[m];
                                    _msgResult = packet.Communicate();
                                } 
                                else
                                {
                                    _msgResult = _msg[m].Communicate();
                                }
                                #region Manage multi-packet messages
                                // A reply is multi-part only when multi-part mode is on, the
                                // exchange succeeded and its Data reaches _numPacketIndex.
                                if (_multiPart && _msgResult && (_msg[m].ResponsePacket.Payload.Data != null) &&
                                    (_msg[m].ResponsePacket.Payload.Data.Length > _numPacketIndex))
                                {
                                    // Replies are logged only after the one-time capture has run,
                                    // so no data is written before the state snapshot.
                                    if (this._msgResult && _startLogging && Logger != null && !_firstTime)
                                    {
                                        Logger.WriteByteArray(_msg[m].ResponsePacket.Buffer);
                                    }
                                    _dataList[m].Add(_msg[m].ResponsePacket);
                                    // Recv mode makes the following Communicate calls collect the
                                    // remaining packets: a count byte of 4 gives three more
                                    // receives and four packets in the list, while 0 or 1 gives
                                    // none. A failed receive stops the collection and keeps the
                                    // packets that arrived.
                                    _msg[m].Mode = SSXMsg.MsgMode.recv;
                                    for (int n = 1; n < _msg[m].ResponsePacket.Payload.Data[_numPacketIndex]; n++)
                                    {
                                        _msgResult = _msg[m].Communicate();
                                        ThrowIfCancelRequest();
                                        if (!_msgResult)
                                            break;
                                        if (this._msgResult && _startLogging && Logger != null && !_firstTime)
                                        {
                                            Logger.WriteByteArray(_msg[m].ResponsePacket.Buffer);
                                        }
                                        _dataList[m].Add(_msg[m].ResponsePacket);
                                    }
                                    // Returns to normal so that the next pass sends a fresh
                                    // request.
                                    _msg[m].Mode = SSXMsg.MsgMode.normal;
                                }
                                #endregion
                                else
                                {
                                    // Single-part replies; when _packetMsg is set, the reply of
                                    // the SSXPacket form is logged.
                                    if (this._msgResult && _startLogging && Logger != null && !_firstTime)
                                    {
                                        if (_packetMsg && packet != null)
                                        {
                                            Logger.WriteByteArray(packet.ResponsePacket.Buffer);
                                        }
                                        else
                                        {
                                            Logger.WriteByteArray(_msg[m].ResponsePacket.Buffer);
                                        }
                                    }
                                }
                                // Publishes the gathered list and starts a new one, so a list
                                // handed to readers is never added to afterwards.
                                DataList[m] = _dataList[m];
                                _dataList[m] = new List<Packet>();
                                if (_packetMsg && packet != null)
                                {
                                    ResponsePacket = packet.ResponsePacket;
                                } 
                                else
                                {
                                    ResponsePacket = _msg[m].ResponsePacket;
                                }
                                // NewResults depends only on the final message of the pass;
                                // failures of earlier messages do not stop it from being raised.
                                if (m == _msg.Length - 1 && _msgResult)
                                    NewResults = true;
                                ThrowIfCancelRequest();
                                // With _interval of 0 or less the delay loop below does nothing,
                                // so this sleep is the only pause between exchanges.
                                if (_interval <= 0)
                                    Thread.Sleep(10);  // need these or the laptops will lock up because we do not give up the thread
                            }
                        }
                    }
                    // check for start or stop logging
                    if (_firstTime && StartLogging && Logger != null)
                    {
                        // The one-time capture runs with the driver heartbeat suspended; the
                        // finally block restores it even when cancellation throws.
                        SSXDriver.SuspendHeartbeat = true;
                        try
                        {
                        _firstTime = false; // only do this once
                        // totalSteps is the denominator for StateProgress: one step per sub-ID of
                        // each state and first message, except raw-data messages, which count
                        // their NumPackets instead.
                        int totalSteps = 0;
                        int currentStep = 0;
						#region Get totalSteps
						for (int m = 0; m < _stateMessages.Count; m++)
                        {
                            totalSteps += _subIdsList[m].Count;
                        }
                        for (int m = 0; m < _firstMessages.Count; m++)
                        {
                            if (_firstMessages[m].RequestPacket.Payload.MsgID == rawDataId || 
                                _firstMessages[m].RequestPacket.Payload.MsgID == cwRawDataId)
                            {
                                EngRawDataGetMsg rawMsg = (EngRawDataGetMsg)_firstMessages[m];
                                totalSteps += rawMsg.NumPackets;
                            } 
                            else
                            {
                                totalSteps += _firstSubIdsList[m].Count;
                            }
                        }
						#endregion
						#region Get First time stuff
						// If StartLogging is turned off during the capture, both loops stop early
						// and _firstTime goes back to true, so the whole capture repeats when
						// logging is turned on again.
						for (int m = 0; m < _firstMessages.Count; m++)
                        {
                            ThrowIfCancelRequest();
                            for (int n = 0; n < _firstSubIdsList[m].Count; n++)
                            {
                                SSXMsg msg = _firstMessages[m];
                                msg.RequestPacket.Payload.MsgSubID = _firstSubIdsList[m][n];
                                // Raw-data messages take three exchanges in order: SetNumSampsMsg
                                // then a send, GetNumSampsMsg then a send whose reply is logged,
                                // then ReadSampsMsg with one send per packet. Any failed send ends
                                // the sequence for that sub-ID.
                                if (msg.RequestPacket.Payload.MsgID == rawDataId || 
                                    msg.RequestPacket.Payload.MsgID == cwRawDataId)
                                {
                                    EngRawDataGetMsg rawMsg = (EngRawDataGetMsg)msg;
                                    rawMsg.SetNumSampsMsg();
                                    _msgResult = rawMsg.Communicate();
                                    if (_msgResult)
                                    {
                                        // get number of samples
                                        rawMsg.GetNumSampsMsg();
                                        _msgResult = rawMsg.Communicate();
                                        if (_msgResult)
                                        {
                                            Logger.WriteStateByteArray(rawMsg.ResponsePacket.Buffer);
                                            int msb = rawMsg.ResponsePacket.Payload.Data[0];
                                            int csb = rawMsg.ResponsePacket.Payload.Data[1];
                                            int lsb = rawMsg.ResponsePacket.Payload.Data[2];
                                            // Samples are split across NumPackets requests of at
                                            // most maxSamplesPerPacket each; two and a half times
                                            // the maximum gives requests for the maximum, the
                                            // maximum, then the remaining half, and any packets
                                            // after numSamples reaches 0 ask for 0.
                                            int numSamples = rawMsg.NumSampsToGet;  // get all samples
                                            rawMsg.ReadSampsMsg();
                                            for (int p = 0; p < rawMsg.NumPackets; p++)
                                            {
                                                if (numSamples > EngRawDataGetMsg.maxSamplesPerPacket)
                                                {
                                                    rawMsg.NumSampsToRetrieve = EngRawDataGetMsg.maxSamplesPerPacket;
                                                    numSamples -= EngRawDataGetMsg.maxSamplesPerPacket;
                                                }
                                                else
                                                {
                                                    rawMsg.NumSampsToRetrieve = numSamples;
                                                    numSamples = 0;
                                                }
                                                _msgResult = rawMsg.Communicate();
                                                if (!_msgResult)
                                                    break;
                                                Logger.WriteStateByteArray(rawMsg.ResponsePacket.Buffer);
                                                currentStep++;
                                                if (StateProgress != null)
                                                {
                                                    ThrowIfCancelRequest();
                                                    // Progress is a whole percentage; step 15 of 60
                                                    // gives 25.
                                                    StateProgress((int)(((double)currentStep / (double)totalSteps) * 100.0));
                                                }     
                                            }
                                        }
                                    }
                                }
                                else // Get one complete packet
                                {
                                    // Histogram requests step through their request bytes: Data[1]
                                    // counts from 0 to 79, each wrap advances antCount, and after
                                    // 16 wraps antCount restarts at 0 with bit 0x80 set, so
                                    // Data[0] runs 0x00 to 0x0F, then 0x80 to 0x8F. These counters
                                    // live on the thread and keep their values across captures.
                                    if (msg.RequestPacket.Payload.MsgID == histogramId)
                                    {
                                        msg.RequestPacket.Payload.Data[0] = (byte)(antCount | ccb);
                                        msg.RequestPacket.Payload.Data[1] = (byte)histSub;
                                        histSub++;
                                        if (histSub >= 80)
                                        {
                                            histSub = 0;
                                            antCount++;
                                            if (antCount >= 16)
                                            {
                                                ccb = 0x80;
                                                antCount = 0;
                                            }
                                        }
                                    }
                                    _msgResult = msg.Communicate();
                                    // The step counts even when the exchange fails, unlike the
                                    // raw-data and state loops, which count only successes.
                                    currentStep++;
										
                                    // A reply is logged when the exchange succeeded, or when a
                                    // ghost track request got back a reply carrying a different
                                    // message ID.
                                    if (_msgResult || (((msg.RequestPacket.Payload.MsgID == ghostTrackId) &&
                                        (msg.ResponsePacket.Payload.MsgID != ghostTrackId))))  // only allow good responses
                                    {
                                        Logger.WriteStateByteArray(msg.ResponsePacket.Buffer);
                                        if (StateProgress != null)
                                        {
                                            ThrowIfCancelRequest();
                                            StateProgress((int)(((double)currentStep / (double)totalSteps) * 100.0));
                                        }
                                    }
                                }
                                if (!StartLogging)
                                {
                                    _firstTime = true;
                                    break;
                                }
                            }
                            if (!StartLogging)
                                break;
                        }
						#endregion
						#region Get regular state messages
						// Reads every state sub-ID in one go and counts progress only for
						// successful reads.
						for (int m = 0; m < _stateMessages.Count; m++)
                        {
                            ThrowIfCancelRequest();
                            for (int n = 0; n < _subIdsList[m].Count; n++)
                            {
                                SSXMsg msg = _stateMessages[m];
                                msg.RequestPacket.Payload.MsgSubID = _subIdsList[m][n];
                                if (msg.RequestPacket.Payload.MsgID == radarImageId && _subIdsList[m].Count == 1)
                                {
                                    // only the single frame message can handle this quirk
                                    packet = (SSXPacket)msg;
                                    _msgResult = packet.Communicate();
                                    if (_msgResult)
                                    {
                                        Logger.WriteStateByteArray(packet.ResponsePacket.Buffer);
                                        currentStep++;
                                        if (StateProgress != null)
                                        {
                                            ThrowIfCancelRequest();
                                            StateProgress((int)(((double)currentStep / (double)totalSteps) * 100.0));
                                        }
                                    }
                                }
                                else
                                {
                                    _msgResult = msg.Communicate();
                                    if (_msgResult)
                                    {
                                        Logger.WriteStateByteArray(msg.ResponsePacket.Buffer);
                                        currentStep++;
                                        if (StateProgress != null)
                                        {
                                            ThrowIfCancelRequest();
                                            StateProgress((int)(((double)currentStep / (double)totalSteps) * 100.0));
                                        }
                                    }
                                }
                                if (!StartLogging)
                                {
                                    _firstTime = true;
                                    break;
                                }
                            }
                            if (!StartLogging)
                                break;
                        }
						#endregion
						// With logging still on, the frame is closed and an OutputStateGetMsg is
						// sent with its result ignored. The state timer is armed for 120 s and the
						// counters reset, so the periodic cycle starts from the first sub-ID.
						if (StartLogging)
                        {
                            Logger.StateFrameFinished();
                            OutputStateGetMsg statemsg = new OutputStateGetMsg();
                            statemsg.Communicate();
                            _stateTimer.Change(_stateTime_mSecs, System.Threading.Timeout.Infinite);
                            stateMsg = 0;
                            stateSub = 0;
                        }
                        else if (StateProgress != null) {
                            // Logging was switched off during the capture, so one last report
                            // gives the fraction reached.
                            ThrowIfCancelRequest();
                            StateProgress((int)(((double)currentStep / (double)totalSteps) * 100.0));
                        }
                        }
                        finally
                        {
                            SSXDriver.SuspendHeartbeat = false;
                        }
                    }
                    // regular delay in between message grabs
                    int delay = _interval;
                    // The interval is slept in chunks of at most 100 ms with a cancel check before
                    // each, so a cancel waits at most about 100 ms of delay; 250 ms sleeps 100,
                    // 100, then 50.
                    while (delay > 0)
                    {
                        ThrowIfCancelRequest();
                        int delta = 100; // 100 msec bursts
                        if (delay < delta)
                            delta = delay;
                        delay -= delta;
                        System.Threading.Thread.Sleep(delta);
                    }
                }
            }
            catch (SystemException)  // Thread aborted
            {
                // ThrowIfCancelRequest throws SystemException; any SystemException raised while
                // the kill flag is set ends the thread quietly, and any raised without it is
                // rethrown.
                if (!KillDataThread)
                    throw;
                Thread.Sleep(1);   // give the sucker a chance to die (it will soon enough)
            }
        }  

        /// <summary>
        /// Reports whether a completed pass has been published since the last check and clears the
        /// flag either way, so each result set is reported once.
        /// </summary>
        public bool ResultsReady()
        {
            if (NewResults)
            {
                NewResults = false;
                return (true);
            }
            NewResults = false;
            return (false);
        }

        /// <summary>
        /// Runs on a timer thread and only sets the flag; the data thread starts the state cycle on
        /// its next pass.
        /// </summary>
        private void StateTimerTick(object stateInfo)
        {
            _getStateMessages = true;
        }

        /// <summary>
        /// Only sets the kill flag and does not wait; the thread stops at its next
        /// ThrowIfCancelRequest, which may come after an exchange already under way. If the thread
        /// has already ended, the flag stays unchanged.
        /// </summary>
        public void Cancel()
        {
            if (ThreadIsAlive)
            {
                lock (_killLocker)
                {
                    _killDataThread = true;
                }
            }
        }

        private void ThrowIfCancelRequest()
        {
            // Check points are spread through the loops so that a cancel interrupts long captures
            // between exchanges.
            if (KillDataThread)  // every good thread must be cancellable, so we will allow it
            {
                throw new SystemException();  // Watch out for this being supressed in the loop
            }
        }
    }
}
