/*
 * Runs a background loop that polls the current sensor so SSXDriver.HeartbeatResponse shows
 * whether it answers, and sends bursts of stop-push messages. Work is the thread body: each 100 ms
 * pass checks pause and cancel and resends stop-push when the flag is set. On a data port it sends
 * a contact-closure output-state request and result every HeartbeatInterval, otherwise an ID
 * configuration get every 3 s. All sensor traffic happens under SSXDriver._commLock. Other threads
 * steer the loop through PauseThread, StopPushOnly and Cancel, and a one-shot timer raises
 * SendStopPushFlag to repeat the burst later.
 */
using System.Threading;

namespace SSMXProtocol
{
    public class HeartbeatThread
    {
        /// <summary>
        ///   Initialize the thing
        /// </summary>
        public HeartbeatThread()
        {
            _killThread = false;
            // Created disarmed, with both due time and period Infinite; SendStopPush arms it as a
            // one-shot.
            _stopPushTimer = new Timer(StopPushTimerTick, null, Timeout.Infinite, Timeout.Infinite);
            _sendStopPush = false;
            // _pauseHandle is static, so every instance shares it and each construction replaces
            // it.
            _pauseHandle = new AutoResetEvent(false);
            _stopPushOnly = false;
            // Sets the shared driver value, so any interval set before construction is overwritten
            // with 200 ms.
            SSXDriver.HeartbeatInterval = 200;
        }

        /// <summary>
        ///   Gets or sets wether to stop sending heartbeat messages.
        /// </summary>
        public bool CancelHeartbeat
        {
            get
            {
                lock (_killLocker)
                    return _killThread;
            }
            set
            {
                lock (_killLocker)
                    _killThread = value;
            }
        }

        /// <summary>
        ///   True if the background thread is paused, false is it's not. If the thread was paused but no longer is,
        ///   the background thread will be signaled so that it can resume normal operation.
        /// </summary>
        public bool PauseThread
        {
            get
            {
                lock (_pauseLocker)
                    return _pauseThread;
            }
            set
            {
                lock (_pauseLocker)
                {
                    // Only a change from paused to unpaused signals the event, releasing the
                    // thread blocked in CheckPause.
                    if (!value && _pauseThread)
                    {
                        _pauseThread = value;
                        _pauseHandle.Set();
                    }

                    _pauseThread = value;
                }
            }
        }

        public bool SendStopPushFlag
        {
            get
            {
                lock (_stopPushLocker)
                    return _sendStopPush;
            }
            set
            {
                lock (_stopPushLocker)
                    _sendStopPush = value;
            }
        }

        /// <summary>
        /// When true, Work still sends stop-push bursts but skips heartbeat requests, so
        /// HeartbeatResponse stops being updated.
        /// </summary>
        public bool StopPushOnly
        {
            set
            {
                lock (_stopPushLocker)
                    _stopPushOnly = value;
            }
        }

        public bool IsDataPort
        {
            get { return SSXDriver.CurrentSensor.Settings.DataPort; }
        }

        public bool PushBothPorts
        {
            get { return SSXDriver.CurrentSensor.Settings.DataPush == PushCfg.both_on; }
        }

        /// <summary>
        ///   Entry-point of the heartbeat thread. Breaks when an exception is occurred or the worker
        ///   thread closes.
        /// </summary>
        public void Work()
        {
            try
            {
                // timer counts 100 ms passes; a poll fires once timer * 100 reaches the threshold,
                // and timer then restarts from 0.
                int timeExpired = 100;
                int timer = 0;
                int slowPollRate = 3000;
                // A stop-push burst goes out before any heartbeat. A cancel raised inside it is
                // swallowed by SendStopPush and caught by the next check in the loop.
                SendStopPush(_stopPushDuration);
                // Creating requests and results outside the loop.
                ContactClosureOutputStateRequestMsg request = new ContactClosureOutputStateRequestMsg();
                request.IgnoreError = true;
                request.Mode = SSXMsg.MsgMode.send;
                Z4ContactClosureOutputStateResultMsg result = new Z4ContactClosureOutputStateResultMsg();
                result.Mode = SSXMsg.MsgMode.recv;
                IDConfigurationGetMsg slowRequest = new IDConfigurationGetMsg();
                slowRequest.IgnoreError = false;
                while (true)
                {
                    // Raised by the timer tick after a burst, or by CheckPause after a resume.
                    if (SendStopPushFlag)
                        SendStopPush(_stopPushDuration);

                    // Skip the heartbeat while mass configurations are going on.
                    if (!SSXDriver._sensorSetupActive)
                    {
                        if (IsDataPort)
                        {
                            CheckPause();
                            ThrowIfCancelRequest();
                            // With HeartbeatInterval 200, passes at timer 0 and 1 fall short and
                            // timer 2 gives 200 and fires. A heartbeat therefore goes out about
                            // every third pass.
                            if (timer * timeExpired >= SSXDriver.HeartbeatInterval)
                            {
                                timer = -1; // Set timer to -1 so it gets overwritten to 0.
                                lock (_stopPushLocker)
                                {
                                    if (!_stopPushOnly)
                                    {
                                        // lock access to _comm, then issue heartbeat
                                        lock (SSXDriver._commLock)
                                        {
                                            // Connected is reported only if the request sends and
                                            // the result reads back; either failing reports false.
                                            if (request.Communicate())
                                            {
                                                if (result.Communicate())
                                                {
                                                    StatusUpdate(true);
                                                }
                                                else
                                                {
                                                    StatusUpdate(false);
                                                }
                                            }
                                            else
                                            {
                                                StatusUpdate(false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            CheckPause();
                            ThrowIfCancelRequest();
                            // 3000 ms needs timer 30, so the slow poll fires on about every 31st
                            // pass, roughly 3.1 s plus time spent communicating.
                            if (timer * timeExpired >= slowPollRate)
                            {
                                timer = -1; // Set timer to -1 so it gets overwritten to 0.
                                lock (_stopPushLocker)
                                {
                                    if (!_stopPushOnly)
                                    {
                                        lock (SSXDriver._commLock)
                                        {
                                            if (slowRequest.Communicate())
                                            {
                                                StatusUpdate(true);
                                            }
                                            else
                                            {
                                                StatusUpdate(false);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // Counted only outside sensor setup, so polling resumes from the same
                        // count afterward.
                        timer++;
                    }

                    ThrowIfCancelRequest();
                    Thread.Sleep(timeExpired);
                    CheckPause();
                    ThrowIfCancelRequest();
                }
            }
            catch (System.SystemException)
            {
                // ThrowIfCancelRequest's SystemException lands here and ends the thread; any other
                // SystemException ends it the same way.
                return;
            }
            finally
            {
                // Runs on every exit. Duration 0 skips the pause and cancel checks inside
                // SendStopPush, so the final burst still goes out after Cancel, and the timer
                // stays disarmed.
                SendStopPush(0);
            }
        }

        /// <summary>
        ///   Update the internal copy of the last heartbeat response.
        /// </summary>
        private void StatusUpdate(bool connected)
        {
            SSXDriver.HeartbeatResponse = connected;
        }

        /// <summary>
        /// Runs on a thread-pool thread and only raises the flag, leaving the actual send to Work.
        /// </summary>
        private void StopPushTimerTick(object stateInfo)
        {
            lock (_stopPushLocker)
                _sendStopPush = true;
        }

        /// <summary>
        ///   Send the stop push command over the ssxdriver connection.
        /// </summary>
        private void SendStopPush(int duration)
        {
            lock (SSXDriver._commLock)
            {
                try
                {
                    // Disarms any pending tick; the timer is re-armed at the end only when
                    // duration is positive.
                    _stopPushTimer.Change(-1, -1);
                    StopPushMsg request = new StopPushMsg();
                    
                    if (PushBothPorts)
                    {
                        // When both ports push, the payload uses the stop-all message ID instead
                        // of the default.
                        request.RequestPacket.Payload.MsgID = _stopAllPushMsgId;
                    }

                    request.Mode = SSXMsg.MsgMode.send;
                    request.ChangeCommID = 0xFFFFFF;
                    request.Duration = duration;
                    request.IgnoreError = true;
                    // send numStopPushMessages (5)
                    for (int i = 0; i < _numStopPushMessages; i++)
                    {
                        if (duration > 0)
                        {
                            // The comm lock is released while a pause may block, so other threads
                            // can use the link meanwhile. It is re-entered in finally so the
                            // enclosing lock statement releases a lock it still holds.
                            Monitor.Exit(SSXDriver._commLock);
                            try
                            {
                                CheckPause();
                            }
                            finally
                            {
                                Monitor.Enter(SSXDriver._commLock);
                            }
                            ThrowIfCancelRequest();
                        }

                        if (request.Communicate())
                        {
                            SSXDriver.DecrementSSXSequence();
                        }

                        Thread.Sleep(10);
                    }

                    SendStopPushFlag = false;
                    if (duration == 0)
                    {
                        _stopPushTimer.Change(-1, -1);
                    }
                    else
                    {
                        // Period -1 means no repeat: the timer fires once after 120000 ms, raising
                        // the flag so Work sends another burst.
                        _stopPushTimer.Change(_stopPushTime, -1);
                    }
                }
                catch (System.SystemException)
                {
                    // Any SystemException, including a cancel thrown mid-burst, ends the burst
                    // silently and leaves the flag and timer as they were.
                    return;
                }
            }
        }

        /// <summary>
        ///   Check if the thread is paused, by a user, and if so, wait until it's no longer paused.
        /// </summary>
        private void CheckPause()
        {
            if (PauseThread)
            {
                // Blocks until PauseThread is set false, which Cancel also does. The timer is then
                // disarmed and the flag raised, so the next pass resends stop-push.
                _pauseHandle.WaitOne();
                _stopPushTimer.Change(-1, -1);
                SendStopPushFlag = true;
            }
        }

        /// <summary>
        /// Sets the kill flag and unpauses inside the same lock, so a thread waiting in CheckPause
        /// wakes and then throws at its next ThrowIfCancelRequest.
        /// </summary>
        public void Cancel()
        {
            lock (_killLocker)
            {
                _killThread = true;
                PauseThread = false;
            }
        }

        /// <summary>
        ///   Throw an exception if the thread is requested to be cancelled.
        /// </summary>
        private void ThrowIfCancelRequest()
        {
            // The thrown SystemException is the shutdown signal caught in Work and in
            // SendStopPush.
            if (CancelHeartbeat)
                throw new System.SystemException();
        }

        private readonly object _killLocker = new object();
        private readonly object _stopPushLocker = new object();
        private readonly object _pauseLocker = new object();
        private readonly object _stopPushOnlyLocker = new object();
        private bool _killThread;
        private bool _pauseThread;
        private bool _stopPushOnly;
        /// <summary>
        /// _stopPushDuration is the Duration sent in normal bursts; _stopPushTime is the re-arm
        /// delay in milliseconds.
        /// </summary>
        private int _stopPushDuration = 150;
        private int _stopPushTime = 120000;
        private Timer _stopPushTimer;
        private bool _sendStopPush;
        private const int _numStopPushMessages = 5;
        private static EventWaitHandle _pauseHandle;
        private const int _stopAllPushMsgId = 5;
    }
}
