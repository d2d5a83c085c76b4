/*
 * Finds sensors on a background thread and sends each one to the ConnectMenuPanel through
 * BeginInvoke. In virtual mode it walks directories for .vsf files. Otherwise it first silences
 * pushed traffic. A full search then runs four dynamic time-slot passes that give each new
 * responder a static slot. A plain search gathers only sensors that answer a static time-slot
 * query. A sensor is kept only if its serial number starts with SSXDriver.ProductModel; its
 * version and settings are then read. Cancel sets a locked flag that ThrowIfCancelRequest checks
 * between steps. The exception it throws unwinds through Run's finally block, which restores push,
 * closes the port and sends the final "finished" update.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SSMXProtocol;
using WxCommunication;

namespace TelreRio
{
    public class SearchThread
    {
        /// <summary>
        /// Chooses the dynamic slot discovery over the static one in Run, and whether VirtualSearch
        /// walks into subdirectories.
        /// </summary>
        private bool _doFullSearch;
        /// <summary>
        /// Written by Cancel on another thread and read by the search thread, so both sides take
        /// _cancelLocker.
        /// </summary>
        private bool _cancelSearch;
        private ConnectMenuPanel _parent;

        /// <summary>
        /// Slot length sent to the sensors; the stop and query messages must carry the same value.
        /// </summary>
        const byte _deviceDiscoveryTimeSlotMs = 25;

        public SearchThread(bool doFullSearch, ConnectMenuPanel parent)
        {
            _cancelSearch = false;
            _doFullSearch = doFullSearch; 
            _parent = parent;
        }

        public bool CancelSearch
        {
            get
            {
                lock (_cancelLocker)
                {
                    return _cancelSearch;
                }
            }
        }

        public bool DoFullSearch
        {
            get { return _doFullSearch; }
            set { _doFullSearch = value; }
        }

		private object _cancelLocker = new object();

        /// <summary>
        /// The stop-push message is sent five times, 50 ms apart, with this Duration, so that
        /// pending pushed messages are cleared before discovery starts.
        /// </summary>
        const int _stopPushDurationSecs = 150;
        const int _numStopPushCommands = 5;

        /// <summary>
        /// Intended to be the thread body. The finally block still runs after an early return or a
        /// cancel exception, so the port is always closed and the panel always gets the (null,
        /// true) completion call.
        /// </summary>
        public void Run()
        {
            // Extra timeout applied only to the user-string read in the static path.
            const int addedMS = 200;

            // tempRetIds holds the raw responders of one pass; sensorIDs and sensorSerialNums are
            // filled in parallel, so index k in one matches index k in the other.
            List<int> tempRetIds = new List<int>();
            List<int> sensorIDs = new List<int>();
            List<string> sensorSerialNums = new List<string>();
            int numFound = 0;
            int numSensorsFoundSoFar = 0;

            try
            {
                if (SSMXProtocol.TelreRio.CommunicationType == CommType.Virtual)
                {
                    VirtualSearch();
                    return;
                }

                StopPushMsg msg = new StopPushMsg();
                msg.ChangeCommID = (int)SSXMsg.PacketAddress.AnySensor;
                msg.IgnoreError = true;
                msg.Mode = SSXMsg.MsgMode.SendOverPush;
                msg.Duration = _stopPushDurationSecs;

                // try to clear any outstanding messages
                for (int j = 0; j < _numStopPushCommands; ++j)
                {
                    ThrowIfCancelRequest();
                    msg.Communicate();
                    Thread.Sleep(50);
                }

                if (DoFullSearch)
                {
                    // The driver lock is held for the whole discovery, so no other code can use
                    // the link between these messages.
                    lock (SSXDriver._commLock)
                    {

                        // The broadcast clear is sent twice with errors ignored, which removes any
                        // static slots left from earlier runs.
                        ClearStaticTimeSlotMsg clear = new ClearStaticTimeSlotMsg();
                        clear.RequestPacket.Header.DestID = (int)SSXMsg.PacketAddress.AnySensor;
                        clear.IgnoreError = true;
                        ThrowIfCancelRequest();
                        clear.Communicate();
                        ThrowIfCancelRequest();
                        clear.Communicate();

                        // This SendOverPush message sets which IDs answer in the coming window,
                        // because its BytesMask is changed before each pass.
                        DynamicTimeSlotRequestIDMsg stop = new DynamicTimeSlotRequestIDMsg();
                        stop.ChangeCommID = (int)SSXMsg.PacketAddress.AnySensor;
                        stop.IgnoreError = true;
                        stop.Mode = SSXMsg.MsgMode.SendOverPush; // stop from sending dynamic timeslot requests
                        stop.TimeSlotDuration = _deviceDiscoveryTimeSlotMs;    // must keep the same as the query message or it will stop listening (since the period is specified in the request message)

                        DynamicTimeSlotRequestIDMsg query = new DynamicTimeSlotRequestIDMsg();
                        query.ChangeCommID = (int)SSXMsg.PacketAddress.AnySensor;
                        query.Mode = SSXMsg.MsgMode.ReturnResponseMode;
                        query.IgnoreError = true;

                        // The mask shifts left by two after each of the four passes: 0x03, 0x0C,
                        // 0x30, 0xC0.
                        byte reqMask = 0x03; // first pass, get all IDs from 0-15                
                        // Counts across all passes, so each sensor found is given the next free
                        // static slot: 0, 1, 2 and so on.
                        int tsCnt = 0;

                        for (int j = 0; j < 4; ++j)
                        {
                            numFound = 0;
                            tempRetIds.Clear();

                            ThrowIfCancelRequest();
                            // set the time slot
                            stop.BytesMask = reqMask;
                            stop.Communicate();

                            Stopwatch sw = new Stopwatch();
                            sw.Start();
                            // The listening window comes from the mask and the slot duration; the
                            // loop polls for answers until the stopwatch passes it.
                            int temp = query.CalculateDiscoveryPeriodMs(stop.BytesMask, stop.TimeSlotDuration);
                            while (sw.Elapsed < TimeSpan.FromMilliseconds(temp))
                            {
                                ThrowIfCancelRequest();
                                SSXDriver.DecrementSSXSequence();
                                // IDs already accepted in earlier passes are ignored, so a sensor
                                // answering again is not handled twice.
                                if (query.Communicate() && (!sensorIDs.Contains(query.SensorID)))
                                {
                                    tempRetIds.Add(query.SensorID);
                                }
                                // The error is reset after every poll, so timeouts in the
                                // listening window do not carry over into the calls that follow.
                                SSXDriver.LastError = 0;
                            }
                            sw.Stop();

                            // Every responder in this pass gets a slot before its serial number is
                            // checked, so sensors that are rejected later still receive one.
                            StaticTimeSlotSetMsg ts = new StaticTimeSlotSetMsg();
                            SaveToFlashMsg save = new SaveToFlashMsg();
                            for (int i = 0; i < tempRetIds.Count; ++i)
                            {
                                ts.ChangeCommID = tempRetIds[i];
                                ts.TimeSlot = tsCnt++;
                                ts.Communicate();

                                SerialNumberGetMsg m = new SerialNumberGetMsg();
                                m.ChangeCommID = tempRetIds[i];
                                string serialNum = "";
                                if (m.Communicate())
                                {
                                    serialNum = m.SerialNumber;
                                }

                                try
                                {
                                    // An empty or short serial number makes Substring throw; the
                                    // catch swallows it and the ID is dropped without being
                                    // reported.
                                    if (serialNum.Substring(0, SSXDriver.ProductModel.Length).Equals(SSXDriver.ProductModel))
                                    {
                                        sensorIDs.Add(tempRetIds[i]);
                                        sensorSerialNums.Add(serialNum);
                                        ++numFound;
                                    }
                                }
                                catch (Exception e)
                                {
                                    if (e is ArgumentOutOfRangeException)
                                    {
                                        // dont have prefixed serial #, ignore me
                                    }
                                }
                            }

                            ThrowIfCancelRequest();

                            if (numFound > 0 && sensorIDs.Count != 0)
                            {
                                // Starting at numSensorsFoundSoFar reports only the sensors
                                // accepted in this pass; if pass one accepts 2 and pass two
                                // accepts 1, pass two handles index 2 only.
                                for (int k = numSensorsFoundSoFar; k < sensorIDs.Count; ++k)
                                {
                                    SensorInfo si = new SensorInfo(sensorIDs[k]);
                                    si.GetVersionInfo();

                                    // Sensors that support the single config message are read in
                                    // one call; other sensors are queried field by field.
                                    if (si.Supports.OneConfigMsg)
                                    {
                                        si.GetConfig();
                                    }
                                    else
                                    {
                                        UserStringsGetMsg userStrings = new UserStringsGetMsg();
                                        userStrings.ChangeCommID = si.ID;
                                        if (userStrings.Communicate())
                                        {
                                            si.Settings.Approach = userStrings.ApproachName;
                                            si.Settings.Location = userStrings.Location;
                                            si.Settings.Description = userStrings.Description;
                                        }
                                        RadarChannelGetMsg rc = new RadarChannelGetMsg();
                                        rc.ChangeCommID = si.ID;
                                        if (rc.Communicate())
                                        {
                                            si.Settings.RFChannel = rc.Channel;
                                        }
                                    }

                                    si.SerialNumber = sensorSerialNums[k];
                                    si.CommPort = SSMXProtocol.TelreRio.SerialPortName;
                                    StatusUpdate(si, false);

                                    // Saving to flash comes after the report, and it uses the slot
                                    // set earlier in this pass.
                                    save.ChangeCommID = sensorIDs[k];
                                    save.Communicate();
                                }

                                numSensorsFoundSoFar += numFound;
                            }

                            reqMask <<= 2;
                        }
                    }
                    // The finally block below still runs after this return.
                    return;
                }
                else
                {

                    lock (SSXDriver._commLock)
                    {
                        ThrowIfCancelRequest();

                        // Static path: one stop message, then repeated queries until the first
                        // failed reply ends the list of responders.
                        StaticTimeSlotRequestIDMsg stop = new StaticTimeSlotRequestIDMsg();
                        stop.IgnoreError = true;
                        stop.ChangeCommID = (int)SSXMsg.PacketAddress.AnySensor;
                        stop.Mode = SSXMsg.MsgMode.SendOverPush; // stop from sending times
                        stop.TimeSlotDuration = _deviceDiscoveryTimeSlotMs;    // must keep the same as the query message or it will stop listening (since the period is specified in the request message)

                        StaticTimeSlotRequestIDMsg query = new StaticTimeSlotRequestIDMsg();
                        query.Mode = SSXMsg.MsgMode.ReturnResponseMode;
                        query.IgnoreError = true;

                        stop.Communicate();

                        bool success = true;

                        while (success)
                        {
                            ThrowIfCancelRequest();
                            // Each query waits an extra slot duration so that a sensor in a later
                            // slot has time to answer.
                            query.AddedTimeout = stop.TimeSlotDuration;
                            if (query.Communicate())
                            {
                                tempRetIds.Add(query.SensorID);
                            }
                            else
                                success = false;
                        }

                        for (int i = 0; i < tempRetIds.Count; ++i)
                        {
                            ThrowIfCancelRequest();

                            SerialNumberGetMsg m = new SerialNumberGetMsg();
                            m.ChangeCommID = tempRetIds[i];
                            string serialNum = "";
                            if (m.Communicate())
                            {
                                serialNum = m.SerialNumber;
                            }

                            try
                            {
                                if (serialNum.Substring(0, SSXDriver.ProductModel.Length).Equals(SSXDriver.ProductModel))
                                {
                                    sensorIDs.Add(tempRetIds[i]);
                                    sensorSerialNums.Add(serialNum);
                                    ++numFound;
                                }
                            }
                            catch (Exception e)
                            {
                                if (e is ArgumentOutOfRangeException)
                                {
                                    // dont have prefixed serial #, ignore me
                                }
                            }
                        }

                        // There is only one pass here, so every accepted sensor is reported. This
                        // path also reads the data port and UART ID when the single config message
                        // is not supported.
                        if (numFound > 0 && sensorIDs.Count > 0)
                        {
                            for (int j = 0; j < sensorIDs.Count; ++j)
                            {
                                ThrowIfCancelRequest();

                                SensorInfo si = new SensorInfo(sensorIDs[j]);
                                si.GetVersionInfo();

                                ThrowIfCancelRequest();
                                if (si.Supports.OneConfigMsg)
                                {
                                    si.GetConfig();
                                }
                                else
                                {
                                    UserStringsGetMsg userStrings = new UserStringsGetMsg();
                                    userStrings.AddedTimeout = addedMS;
                                    userStrings.ChangeCommID = si.ID;
                                    if (userStrings.Communicate())
                                    {
                                        si.Settings.Approach = userStrings.ApproachName;
                                        si.Settings.Location = userStrings.Location;
                                        si.Settings.Description = userStrings.Description;
                                    }
                                    RadarChannelGetMsg rc = new RadarChannelGetMsg();
                                    rc.ChangeCommID = si.ID;
                                    if (rc.Communicate())
                                    {
                                        si.Settings.RFChannel = rc.Channel;
                                    }
                                    DataPortGetMsg ps = new DataPortGetMsg();
                                    ps.ChangeCommID = si.ID;
                                    if (ps.Communicate())
                                    {
                                        si.Settings.DataPush = ps.DataPort;
                                    }
                                    UARTIDGetMsg ud = new UARTIDGetMsg();
                                    ud.ChangeCommID = si.ID;
                                    if (ud.Communicate())
                                    {
                                        si.Settings.CurrentPort = ud.CurrentIDValue;
                                    }
                                }

                                si.SerialNumber = sensorSerialNums[j];
                                si.CommPort = SSMXProtocol.TelreRio.SerialPortName;
                                StatusUpdate(si, false);
                            }


                        }
                    }
                }
            }
            finally
            {

                // Duration 0 is sent to every sensor in both the normal and the cancelled case,
                // after which the port is closed and the panel is told the search has finished.
                StopPushMsg msg = new StopPushMsg();
                msg.ChangeCommID = (int)SSXMsg.PacketAddress.AnySensor;
                msg.Mode = SSXMsg.MsgMode.SendOverPush;
                msg.Duration = 0;
                msg.IgnoreError = true;
                msg.Communicate();

                SSXDriver.ClosePort();

                StatusUpdate(null, true);
            }
        }

        /// <summary>
        /// BeginInvoke queues the call on the panel's UI thread and does not wait, so the search
        /// keeps going while the list updates; null with finished=true marks the end.
        /// </summary>
        private void StatusUpdate(SensorInfo sensorInfo, bool finished)
        {
            _parent.BeginInvoke(_parent.addSensorDelegate, sensorInfo, finished);
        }

        /// <summary>
        /// Only sets the flag; the search stops at its next ThrowIfCancelRequest check.
        /// </summary>
        public void Cancel()
        {
            lock (_cancelLocker)
            {
                _cancelSearch = true;
            }
        }

        /// <summary>
        /// Breadth-first scan that starts in the directory of VirtualFilePath; a path containing
        /// ".vsf" is cut at its last backslash first.
        /// </summary>
        public void VirtualSearch()
        {
            string path = SSMXProtocol.TelreRio.VirtualFilePath;
            int numFiles = 0;

            if( path.IndexOf(".vsf") >= 0 )
            {
                path = path.Substring(0,path.LastIndexOf('\\'));
            }

			try
			{

				ArrayList dirs = new ArrayList();

				dirs.Add(path);

				while( dirs.Count > 0 )
				{
                    ThrowIfCancelRequest();

					string []files = null;

					try
					{
						// A failed directory listing ends a plain search, while a full search goes
						// on with the directories still in the queue.
						files = Directory.GetDirectories((string)dirs[0]);
					}
					catch( Exception exc )
					{
						// error so don't go deeper, we this only applies to full search
						if( !_doFullSearch )
						{
                            _ = exc.Message;
                            return;
						}
					}
					
					// Subdirectories are queued only in a full search, so a plain search reads the
					// start directory alone.
					if(( _doFullSearch )
						&& (files != null ) )
					{
						for( int i = 0; i < files.Length; ++i )
						{
							dirs.Add(files[i]);
						}

					}

					try
					{

						string []fileArray = Directory.GetFiles( (string)dirs[0], "*.vsf");

						for( int i = 0; i < fileArray.Length; ++i )
						{
                            ThrowIfCancelRequest();

                            SensorInfo info = new SensorInfo(fileArray[i]);
                            // The simulator's virtual sensor is set to each file's info before
                            // that file's config is loaded.
                            SSXDriver._simulator.VirtualSensor = info;

                            bool[] merge = new bool[4] { true, true, true, true };
                            info.LoadSensorConfig(fileArray[i], ref merge, true);


                            // Only the first five characters are compared, and names of 6 or more
                            // characters are needed; with model "ABCDE", "ABCDE123" passes, while
                            // a serial of exactly "ABCDE" is skipped.
                            if (info.SerialNumber.Length < 6 || !info.SerialNumber.Substring(0,5).Equals(SSXDriver.ProductModel))
                            {
                                continue;
                            }

							numFiles++;

							StatusUpdate(info, false);
						}

					}
					catch( Exception exc )
					{
						// error so don't go deeper, we this only applies to full search
						if( !_doFullSearch )
						{
                            _ = exc.Message;
                            return;
						}
					}

					// The queue is processed from the front, which gives breadth-first order; in a
					// plain search it is empty after the first directory.
					dirs.RemoveAt(0);
				}

			}
			finally
			{
				// The port is closed here, and Run's own finally block then closes it again.
				SSXDriver.ClosePort();
			}
        }


        /// <summary>
        /// Throws a plain SystemException, which unwinds through the finally blocks and leaves Run,
        /// unless a catch inside VirtualSearch takes it first.
        /// </summary>
        public void ThrowIfCancelRequest()
        {
            if (CancelSearch)
            {
                throw new System.SystemException();
            }
        }
    }
}
