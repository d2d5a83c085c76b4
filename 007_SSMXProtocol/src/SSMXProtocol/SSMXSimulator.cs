/*
 * Simulates a sensor for a protocol client: a background thread replays a tracker log frame by
 * frame, and ProcessRequest answers protocol packets from that replayed state and from the
 * VirtualSensor's settings. Start builds the per-channel and per-zone state, the beam polygon and
 * the replay thread; Stop and the restart handlers end that thread by setting _killLogReplayThread
 * and waiting for _logReplayThreadKilled. Each published frame goes through IsTrackerConstrained,
 * ChannelZoneOutput and UpdateAutoLanes while _trackersMutex is held, and the handlers copy
 * _trackers and _channelZoneOutput under the same mutex. Most handlers fill in the request packet
 * and hand it back, and ProcessRequest then swaps its addresses, raises the sequence and
 * regenerates the CRCs. Long answers are cut into parts that later multipart calls serve one at a
 * time.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using LorvoRa;
using SSMCommon;

namespace SSMXProtocol
{
	// Class used to handle the SS220/100-X/500-X protocol.
	public class SSMXSimulator
	{
		public static int MAX_INTERVALS = 1000;

		/// <summary>
		/// Version fields reported by VersionInformation and, for the date, by HardwareInformation;
		/// VersionInformation replaces them from VirtualSensor when that has a version, so
		/// HardwareInformation shows the initial values until VersionInformation has run.
		/// </summary>
		private int _versionSub;
		private int _versionMinor;
		/// <summary>
		/// Kept as digit text so each two-digit piece can be parsed in base 16 into one BCD byte;
		/// the text must stay decimal digits, or Convert.ToByte throws.
		/// </summary>
		private string _versionYear = "2009";
		private string _versionMonth = "03";
		private string _versionDay = "03";
		private int _versionMajor = 1;
		/// <summary>
		/// Set from the constructor's path, but Start replaces it.
		/// </summary>
		private string _simulationName;
		private ushort _simulationId;
		private byte _simulationSubnet;
		private bool _isRunning;

		/// <summary>
		/// Thread running StartLogReplayThread; Start and RestartAutoConfig each create a new one.
		/// </summary>
		private Thread _logReplayThread;
		/// <summary>
		/// Set by the replay thread as its last act, whether it left through the kill flag or
		/// through an exception; Stop and RestartAutoConfig poll it, and SelfTests reports it.
		/// </summary>
		private bool _logReplayThreadKilled;
		/// <summary>
		/// Polled by the replay thread at each loop pass and between its 10 ms sleeps, so setting
		/// it ends the thread at the next check, not at once.
		/// </summary>
		private bool _killLogReplayThread;
		/// <summary>
		/// Trackers of the frame being shown, refilled as a whole by the replay thread; read and
		/// written only while holding _trackersMutex, and null until the replay thread starts.
		/// </summary>
		private ArrayList _trackers;
		/// <summary>
		/// Guards _trackers and the _channelZoneOutput update between the replay thread and the
		/// request handlers; Start creates a fresh one each time it runs.
		/// </summary>
		private Mutex _trackersMutex;
		/// <summary>
		/// Drives ModeTimerTick; a Windows Forms timer raises Tick through the message loop of the
		/// thread that created it.
		/// </summary>
		private System.Windows.Forms.Timer _modeTimer;
		private int _modeCount;
		private int _lastMode;
		/// <summary>
		/// Latest result of ChannelZoneOutput: 32 entries, channels 0-15 then zones 0-15, in the
		/// layout GetOutputState and TrackZonesChannels read.
		/// </summary>
		private bool[] _channelZoneOutput;
		/// <summary>
		/// Per channel, when its current timed state (delay, min_duration, on, extend) began;
		/// compared with DateTime.Now against Delay, Extend and MinChannelWidth.
		/// </summary>
		private DateTime[] _channelTimes; //when an invalid_to_valid transition occurs
		private DateTime[] _zoneTimes; //when an invalid_to_valid transition occurs
		/// <summary>
		/// Per channel, when the current pulse phase began, for the pulsed and counting machines;
		/// compared with the minimum pulse width.
		/// </summary>
		private DateTime[] _channelPulseTimer;
		/// <summary>
		/// Channel output machines, one per channel; Start makes 16, so an enabled channel past
		/// index 15 has no machine.
		/// </summary>
		private ChannelState[] _presenceStateMachineState;
		/// <summary>
		/// Zone presence machines, one per zone, all starting at off, which is value 0.
		/// </summary>
		private ZoneState[] _presenceZoneStateMachineState;
		public int _lastError;
		private string _initString = "";

		/// <summary>
		/// Constrained trackers not yet sent: GetConstrainedTrackers and GetOutputStatePlusTrackers
		/// fill it on a first call and drain it on later ones; whichever first call ran last has
		/// replaced the other's leftovers.
		/// </summary>
		private ArrayList _requestedTrackers;
		/// <summary>
		/// Quarter-circle beam outline built by Start; UpdateAutoLanes clips the ends of new lanes
		/// to it.
		/// </summary>
		private Polygon _beamPoly;

		/// <summary>
		/// Self-test state byte handed back by SelfTests; starts at 0.
		/// </summary>
		private byte _selfTestResults;
		/// <summary>
		/// Sample count set and read back by RawData, kept to 24 bits.
		/// </summary>
		private int _rawDataSamples;
		/// <summary>
		/// Set while LoadFactoryDefaults runs VirtualSensor.LoadDefaults, so a defaults request
		/// arriving during that call answers without loading again.
		/// </summary>
		private bool _loadingDefaults;
		/// <summary>
		/// Message ID and protocol of the last request, so ProcessRequest can rebuild a request
		/// when asked for the next part of a multipart answer with no packet.
		/// </summary>
		private byte _lastRequest;
		private Protocol _lastProto;
		/// <summary>
		/// Read and written only by ModeTimerTick: 0 until its tick count runs out, then 1.
		/// </summary>
		private int _currentMode;
		/// <summary>
		/// Per lane ID, when a tracker on that lane was last seen; ten slots, so lane IDs must be
		/// 0-9.
		/// </summary>
		private DateTime[] _autoLaneUsage;
		/// <summary>
		/// Lanes learned from tracker paths by UpdateAutoLanes, served by index through AutoLanes.
		/// </summary>
		private List<Lane> _autoLaneCfg;
		/// <summary>
		/// Stopbar candidate per lane ID, ten slots; see UpdateAutoStopbar.
		/// </summary>
		private AutoStopbar[] _autoStopbars;
		private bool _pushEnabled;
		/// <summary>
		/// Sensor whose settings the request handlers read and change; most check for null and fall
		/// back to fixed values, but SensorConfig reads it without a check.
		/// </summary>
		private SensorInfo _virtualSensor;
		/// <summary>
		/// First tracker of the next frame: when a read tracker's time leaves the current frame it
		/// is held here and seeds the next frame's table.
		/// </summary>
		private FileTracker lastReadTracker;
		/// <summary>
		/// Remaining parts of the last SensorConfig and TrackZonesChannels answers; NextPart takes
		/// one from the front per call.
		/// </summary>
		private List<byte[]> _configParts;
		private List<byte[]> _trackZonesChannelsParts;

		/// <summary>
		/// Stores the path as the simulation name and creates the auto-lane list; nothing runs
		/// until Start.
		/// </summary>
		public SSMXSimulator(string path)
		{
			_simulationName = path;
			_autoLaneCfg = new List<Lane>();
		}
		#region Properties

		public bool IsRunning
		{
			get { return _isRunning; }
		}

		public string SimulationName
		{
			get { return _simulationName; }
			set { _simulationName = value; }
		}

		public ushort SimulationId
		{
			get { return _simulationId; }
			set { _simulationId = value; }
		}

		public byte SimulationSubnet
		{
			get { return _simulationSubnet; }
			set { _simulationSubnet = value; }
		}

		public string InitString
		{
			set { _initString = value; }
		}

		public SensorInfo VirtualSensor
		{
			get { return _virtualSensor; }
			set { _virtualSensor = value; }
		}
		#endregion
		/// <summary>
		/// Used to indicate a new cycle in the replay file.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ModeTimerTick(object sender, System.EventArgs e)
		{
			// Counts ticks only while the mode is 0; the tick that finds the count at 100, the
			// 101st at 200 ms, about 20 s after Start, switches to mode 1, after which the counter
			// stops, since nothing here sets the mode back to 0.
			if (_currentMode == 0)
			{
				if (_modeCount == 100)
				{
					_lastMode = _currentMode;
					_currentMode = 1;
					_modeCount = 0;
				}
				else
				{
					_modeCount++;
				}
			}
		}
		/// <summary>Make a ChannelState (indexed by int) to ChannelState.off.
		/// </summary>
		/// <param name="index">The channel number.</param>
		private void ResetChannelOutput(int index)
		{
			// Tests both that the array exists, meaning Start has run, and that the index is in
			// range, so a channel ID of 16 or more, or a call before Start, does nothing.
			if (this._presenceStateMachineState != null)
			{
				if (index < this._presenceStateMachineState.Length)
				{
					this._presenceStateMachineState[index] = ChannelState.off;
				}
			}
		}
		/// <summary>
		/// Starts the message responder.
		/// </summary>
		/// <returns>Success or error.</returns>
		public int Start()
		{
			string a = "";

			_simulationName = a;

			// A new mutex on each start; the replay thread and the handlers share whichever one is
			// current.
			_trackersMutex = new Mutex();

			// used to simulate different states/usage of the sensor
			_modeTimer = new System.Windows.Forms.Timer();
			_modeTimer.Interval = 200; // (5 times a second)
			_modeTimer.Tick += new EventHandler(this.ModeTimerTick);
			// Enabling starts the timer; its ticks need a message loop on the calling thread.
			_modeTimer.Enabled = true;

			// 32 outputs, channels 0-15 then zones 0-15, all false until the first frame is
			// played.
			_channelZoneOutput = new bool[32];
			_presenceStateMachineState = new ChannelState[16];
			// Sized from SSXDriver.CurrentSensor at this moment; zones or channels added later are
			// not covered until the next Start.
			_presenceZoneStateMachineState = new ZoneState[SSXDriver.CurrentSensor.Zones.Count];
			_channelTimes = new DateTime[SSXDriver.CurrentSensor.Channels.Count];
			_zoneTimes = new DateTime[SSXDriver.CurrentSensor.Zones.Count];
			// Timers start at now so the first delay or extend is measured from Start.
			for (int i = 0; i < _zoneTimes.Length; i++)
			{
				_zoneTimes[i] = DateTime.Now;
			}
			_channelPulseTimer = new DateTime[SSXDriver.CurrentSensor.Channels.Count];
			for (int i = 0; i < _channelTimes.Length; i++)
			{
				_channelTimes[i] = DateTime.Now;
				_channelPulseTimer[i] = DateTime.Now;
			}

			// 140 ft radius beam approximated by FPoint[]
			FPoint[] beamPoints = new FPoint[]
				{
					new FPoint(100.00, 0.000),
					new FPoint(99.514, 9.8520),
					new FPoint(98.077, 19.5170),
					new FPoint(95.703, 28.9980),
					new FPoint(92.395, 38.2520),
					new FPoint(88.211, 47.1050),
					new FPoint(83.154, 55.5470),
					new FPoint(77.289, 63.4540),
					new FPoint(70.711, 70.7110),
					new FPoint(63.424, 77.3140),
					new FPoint(55.547, 83.1540),
					new FPoint(47.137, 88.1940),
					new FPoint(38.271, 92.3870),
					new FPoint(29.033, 95.6930),
					new FPoint(19.510, 98.0780),
					new FPoint(9.8030, 99.5180),
					new FPoint(0.00, 100.000),
					new FPoint(0.00, 0.000)
				};
			// The table is a 100-unit quarter circle from (100,0) to (0,100) plus the origin;
			// scaling both coordinates by 1.4 gives the 140 radius, e.g. (70.711, 70.711) becomes
			// about (98.995, 98.995).
			for (int i = 0; i < beamPoints.Length; i++)
			{
				beamPoints[i].X *= 1.4;
				beamPoints[i].Y *= 1.4;
			}
			_beamPoly = new Polygon(beamPoints);

			// Background thread, so it does not keep the process alive; the flags are cleared
			// before it starts so it does not see a kill left over from an earlier Stop.
			_logReplayThread = new Thread(new ThreadStart(this.StartLogReplayThread));
			_logReplayThread.IsBackground = true;
			_logReplayThread.Name = "Sim";
			_logReplayThreadKilled = false;
			_killLogReplayThread = false;
			_logReplayThread.Start();

			_isRunning = true;
			// Returns 1 as the success code; exceptions from the setup above propagate to the
			// caller.
			return 1;
		}

        /// <summary>
        /// Scans from the given line for one starting with FileVersion whose second field is in the
        /// compatible list, then skips as many lines as its third field gives. Example:
        /// FileVersion=X,5 with X compatible skips the next 5 lines. When one is found, line stays
        /// on the FileVersion line and the reader sits after the skipped lines; when none is,
        /// reading runs to the end and line becomes null, which callers take as no usable header.
        /// </summary>
        private void ParseFileHeader(ref StreamReader _sr, ref string line)
        {
            bool foundHeaderVersion = false;
            int numberOfLinesToRead = 12;

            while (line != null)
            {
                if (line.StartsWith("FileVersion"))
                {
                    for (int i = 0; i < SSXDriver._compatibleConfigAndSimulatorFileVersions.Length; i++)
                    {
                        try
                        {
                            // Split on '=' and ','; a line with fewer than three fields or a
                            // non-numeric count throws, and the catch stops checking this line, so
                            // the scan moves on to the next one.
                            string[] matchParts = line.Split(new char[] { '=', ',' });
                            if (matchParts[1] == SSXDriver._compatibleConfigAndSimulatorFileVersions[i])
                            {
                                numberOfLinesToRead = int.Parse(matchParts[2]);
                                foundHeaderVersion = true;
                                break;
                            }
                        }
                        catch
                        {
                            break;
                        }
                    }
                }
                if (foundHeaderVersion)
                {
                    for (int i = 0; i < numberOfLinesToRead; i++)
                    {
                        _sr.ReadLine();
                    }
                    // Stops right after the header, so the caller's next ReadLine gets the first
                    // data line.
                    break;
                }

                line = _sr.ReadLine();
            }
        }
		/// <summary>
		/// Thread function which replays a tracker log file.
		/// </summary>
		private void StartLogReplayThread()
		{
			// Each pass of the outer loop plays one frame, the trackers read together with
			// matching times; the thread runs until the kill flag is seen or an exception escapes.
			StreamReader sr = null;

			// A new empty list on each thread start; handlers return no trackers until the first
			// frame is published.
			_trackers = new ArrayList();
			// Frame being played (oldTrackerDemo) and frame being read (curTrackerDemo), each
			// keyed by tracker ID; Hashtable.Add throws on an ID repeated within one frame, which
			// ends the thread through the outer catch.
			Hashtable oldTrackerDemo = new Hashtable();
			Hashtable curTrackerDemo = new Hashtable();

			try
			{
				// True at the start and after the end of the file: the log is reopened and replay
				// starts over from its first frame.
				bool newCycle = true;
				while (true)
				{
					if (_killLogReplayThread) break;

					if (newCycle)
					{
						// Clears the carried tracker and both frames so nothing from the last pass
						// reaches the restarted one.
						lastReadTracker = null;
						oldTrackerDemo.Clear();
						curTrackerDemo.Clear();
						if (sr != null)
						{
							sr.Close();
							sr = null;
						}
						// The sensor's log file when it exists, otherwise the default tracker list
						// embedded in this assembly.
						if (File.Exists(SSXDriver.CurrentSensor.TrackerLogFile))
						{
							sr = new StreamReader(SSXDriver.CurrentSensor.TrackerLogFile);
						}
						else
						{
                            sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream("SSMXProtocol.SSXDefaultTrackers.txt"));
						}

                        string line = sr.ReadLine();
                        ParseFileHeader(ref sr, ref line);

						// No compatible FileVersion header was found: the whole open is retried
						// after a second rather than playing data with an unknown layout.
						if (line == null)
						{
							newCycle = true;
							Thread.Sleep(1000);
							continue;
						}
						else
						{
							newCycle = false;
						}

						// Reads the first frame: every tracker up to the first whose time differs
						// from the one before; that tracker is held in lastReadTracker to begin
						// the next frame. Unlike the later loop, any time difference at all splits
						// here.
						while (true)
						{
							if (_killLogReplayThread) break;
							FileTracker tracker = new FileTracker(sr.ReadLine());
							if (lastReadTracker != null)
							{
								if (!tracker.Time.Equals(lastReadTracker.Time))
								{
									lastReadTracker = tracker;
									break;
								}
							}
							lastReadTracker = tracker;
							curTrackerDemo.Add(lastReadTracker.ID, lastReadTracker);
						}
					}

					// Carries each tracker's per-zone counted flags from the frame just played to
					// the tracker with the same ID in the frame just read, so ChannelZoneOutput
					// counts a track inside a zone once; on the first frame after opening,
					// oldTrackerDemo is empty and this is skipped.
					if (!newCycle && oldTrackerDemo.Count > 0)
					{
						IDictionaryEnumerator Enum = oldTrackerDemo.GetEnumerator();
						// MoveNext is called before the do-while so the first entry is current;
						// the Count check above guarantees there is one.
						Enum.MoveNext();
						do
						{
							FileTracker trackerOld = (FileTracker)curTrackerDemo[Enum.Key];
							if (trackerOld != null)
							{
								((FileTracker)Enum.Value)._detectedInZone.CopyTo(trackerOld._detectedInZone, 0);
							}
						}
						while (Enum.MoveNext());
					}

					// The frame just read becomes the one to play, and the carried tracker starts
					// the next frame's table.
					oldTrackerDemo = curTrackerDemo;
					curTrackerDemo = new Hashtable();
					curTrackerDemo.Add(lastReadTracker.ID, lastReadTracker);

					// Scheduled time, in TickCount milliseconds, of the frame about to play; each
					// frame gap below advances it.
					double lastTickCount = Environment.TickCount;

					// Reads the next frame. A line that is not a tracker (ID -1) may be the header
					// of an appended log, so it goes to ParseFileHeader and reading continues
					// after it; a second non-tracker line, or an exception there, marks the end of
					// the file and a new cycle.
					while (!newCycle)
					{
						if (_killLogReplayThread) break;

						string line = sr.ReadLine();
						FileTracker tracker = new FileTracker(line);
						if (tracker.ID == -1)
						{
							try
							{
                                ParseFileHeader(ref sr, ref line);

								tracker = new FileTracker(sr.ReadLine());
								if (tracker.ID == -1)
								{
									newCycle = true;
									break;
								}

							}
							catch
							{
								newCycle = true;
								break;
							}
						}

						// add this read tracker to the hashtable and check if the next tracker
						// read is the next cycle tracker.  If so break, otherwise continue reading.
						TimeSpan tsDelta = tracker.Time.Subtract(lastReadTracker.Time);
						// The time is compared with the tracker read just before, not with the
						// frame's first, so trackers each within 50 ms of the previous stay in one
						// frame. Example: 10.000, 10.030 and 10.070 s make one frame; 10.000 then
						// 10.100 s starts a new one, and the 10.100 tracker is carried over.
						if (lastReadTracker != null && Math.Abs(tsDelta.TotalMilliseconds) > 50) // new tracker chunk
						{
							// push this read tracker to the next iteration of the loop.
							lastReadTracker = tracker;
							break;
						}
						lastReadTracker = tracker;
						curTrackerDemo.Add(lastReadTracker.ID, lastReadTracker);
					}
					// Plays the frame in oldTrackerDemo, then waits out the gap to the next frame.
					if (!newCycle || oldTrackerDemo.Count > 0)
					{
						IDictionaryEnumerator oldTrackerEnum = oldTrackerDemo.GetEnumerator();
						IDictionaryEnumerator curTrackerEnum = curTrackerDemo.GetEnumerator();

						int playTickCount = Environment.TickCount;
						TimeSpan deltaTime = new TimeSpan(0);
						TimeSpan msSoFar = new TimeSpan(0);

						long ticksOld = 0;
						long ticksNew = 0;
						// Hashtable enumeration follows hash order, not reading order, so the gap
						// is taken between whichever entries come first in each table; within a
						// frame each time is within 50 ms of another.
						oldTrackerEnum.MoveNext();
						curTrackerEnum.MoveNext();

						FileTracker firstOldTracker = (FileTracker)oldTrackerEnum.Value;
						ticksNew = ((FileTracker)curTrackerEnum.Value).Time.Ticks;
						ticksOld = firstOldTracker.Time.Ticks;
						// Example: first entries at 1.000 s and 1.250 s of the log give a 250 ms
						// gap.
						deltaTime = new TimeSpan(ticksNew - ticksOld);

						bool offsetTickCount = false;
						// Catch-up: when the frame's scheduled end, lastTickCount plus the gap,
						// has already passed, the frame is skipped unpublished and only the
						// schedule moves on, so a slow pass drops frames instead of drifting
						// behind the log. Example: schedule 5000, gap 100 ms, now 5200: 5100 <
						// 5200, so this frame is skipped.
						if ((lastTickCount + deltaTime.TotalMilliseconds) < Environment.TickCount)
						{
							lastTickCount = lastTickCount + deltaTime.TotalMilliseconds;
							offsetTickCount = true;
						}
						if (!offsetTickCount)
						{
							lastTickCount = lastTickCount + deltaTime.TotalMilliseconds;
							

							// Publishes the frame: trackers are fitted to lanes, outputs
							// recomputed and auto lanes updated all inside one mutex hold, so a
							// handler that takes the mutex sees trackers and outputs from the same
							// frame.
							_trackersMutex.WaitOne();
							_trackers.Clear();
							do
							{
								_trackers.Add(IsTrackerConstrained((FileTracker)oldTrackerEnum.Value));
							}
							while (oldTrackerEnum.MoveNext());

							_channelZoneOutput = ChannelZoneOutput(this._trackers);
							UpdateAutoLanes(_trackers);
							_trackersMutex.ReleaseMutex();

							// Sleeps in 10 ms steps until the gap has passed since playTickCount,
							// checking the kill flag at each step; a gap of zero or less still
							// sleeps one step.
							int ms = 0;
							do
							{
								if (_killLogReplayThread)
								{
									break;
								}
								int sleepMS = 10;
								Thread.Sleep(sleepMS);
								ms += sleepMS;
								msSoFar = new TimeSpan(0, 0, 0, 0, Environment.TickCount - playTickCount);
							}
							while (msSoFar.TotalMilliseconds < deltaTime.TotalMilliseconds);

							// At the end of the file the last frame read is published as well,
							// since no further frame follows to bring it out.
							if (newCycle)
							{
								_trackersMutex.WaitOne();
								_trackers.Clear();
								do
								{
									_trackers.Add(IsTrackerConstrained((FileTracker)curTrackerEnum.Value));
								}
								while (curTrackerEnum.MoveNext());
								_channelZoneOutput = ChannelZoneOutput(_trackers);
								UpdateAutoLanes(_trackers);
								_trackersMutex.ReleaseMutex();
                                //pause for 600ms before appending another file 
                                //to make it easier to see when a new cycle starts
                                Thread.Sleep(600);
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any exception ends replay for good; only Start or RestartAutoConfig begin a new
				// thread.
				Console.Out.WriteLine(e.Message);
				try { _trackersMutex.ReleaseMutex(); } catch (ApplicationException) { } // not held when the sensor went before the mutex was taken
			}

			// Set on every way out so Stop and RestartAutoConfig stop waiting.
			_logReplayThreadKilled = true;
			if (sr != null)
			{
				sr.Close();
			}
			return;
		}

		/// <summary>
		/// Fits a tracker to the first usable lane that holds all of its points: the constrained
		/// path runs from where a perpendicular at the track's start meets the lane's node path,
		/// through the lane nodes in between, to where a perpendicular at its end meets it. It then
		/// sets _constrained from the direction of travel or a bidirectional lane, records the lane
		/// ID, and returns the same tracker object changed in place; a tracker no lane holds comes
		/// back as read.
		/// </summary>
		private FileTracker IsTrackerConstrained(FileTracker tracker)
		{
			// Lanes come from SSXDriver.CurrentSensor, not from VirtualSensor.
			Lane[] lanes = SSXDriver.CurrentSensor.Lanes.ToArray();
			try
			{
				for (int i = 0; i < lanes.Length; i++)
				{
					bool pointInPerimeter = true;
					// Only lanes that are defined and whose state orders before detection in
					// Lane.LaneState are used for fitting.
					if (lanes[i].State != Lane.LaneState.undefined && lanes[i].State < Lane.LaneState.detection)
					{
						for (int j = 0; j < tracker.Points.Length; j++)
						{
							if (!lanes[i].Perimeter.Contains(tracker.Points[j]))
							{
								pointInPerimeter = false;
								break;
							}
						}
						if (pointInPerimeter)
						{
							Node[] nodes = lanes[i].Nodes;
							FPoint start = tracker.Points[0];
							FPoint end = tracker.Points[tracker.Points.Length - 1];

							//Find the first node on the lane that the first trace point crosses
							//and the first node on the lane that the last trace point crosses.
							Line track = new Line(start, end);
							// Perpendiculars at each end of the straight start-to-end line, built
							// with the argument 10, are what gets intersected with the lane's node
							// segments.
							Line startPerp = track.GetPointAPerpLine(10);
							Line endPerp = track.GetPointBPerpLine(10);
							int index1 = -1;
							int index2 = -1;
							ArrayList intersections = new ArrayList();
							// Walks the node segments in order and keeps the first segment each
							// perpendicular crosses, with its crossing point; the crossings are
							// added in the order their segments come along the lane.
							for (int j = 0; j < nodes.Length - 1; j++)
							{
								Line nodePath = new Line(nodes[j].Location, nodes[j + 1].Location);
								FPoint p = new FPoint();
								if (index1 < 0 && nodePath.Intersection(startPerp, ref p, true))
								{
									intersections.Add(p);
									index1 = j;
								}
								if (index2 < 0 && nodePath.Intersection(endPerp, ref p, true))
								{
									intersections.Add(p);
									index2 = j;
								}
								if (index2 >= 0 && index1 >= 0)
								{
									break;
								}
							}

							//Insert all neccessary nodes into the constrained tracker
							//path in the order the intersections happend from start to end.
							//If end happens on an earlier node, then reverse it so it starts
							//at the earlier and goes to the later.
							int numBetween = Math.Abs(index2 - index1);
							// Example: start crossing on segment 1 and end on segment 3 gives
							// numBetween 2 and the path [start crossing, node 2, node 3, end
							// crossing]. Reversed, start on 3 and end on 1, the end crossing was
							// found first, index1 becomes 1 and the same nodes go in: [end
							// crossing, node 2, node 3, start crossing], so the path follows the
							// lane's node order.
							int insert = 1;
							if (index1 > index2)
							{
								if (intersections.Count > 1)
								{
									index1 = index2;
								}
							}
							while (numBetween > 0)
							{
								index1++;
								intersections.Insert(insert, nodes[index1].Location);
								numBetween--;
								insert++;
							}

							FPoint[] constrained = new FPoint[intersections.Count];
							for (int j = 0; j < constrained.Length; j++)
							{
								constrained[j] = (FPoint)intersections[j];
							}
							// A path needs two points; with fewer crossings the tracker keeps its
							// previous PointsNoPerimeter.
							if (constrained.Length >= 2)
							{
								tracker.PointsNoPerimeter = constrained;
							}
							// Constrained when the start lies nearer the lane's first node than
							// the end, i.e. the tracker moves away from node 0; a bidirectional
							// lane is accepted in either direction below.
							Line fromStop1 = new Line(nodes[0].Location, start);
							Line fromStop2 = new Line(nodes[0].Location, end);
							if (fromStop1.Length < fromStop2.Length)
							{
								tracker._constrained = true;
							}
							//Mono mode lanes don't take into account the reversed 
							//direction because the return lane uses the same lane as the first.
							if (lanes[i].State == Lane.LaneState.activeBidirectional && !tracker._constrained)
							{
								tracker._constrained = true;
							}
							// Stops at the first lane containing every point, so where lanes
							// overlap the earlier one in the list wins.
							tracker.Lane = lanes[i].ID;
							break;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure in the geometry, such as an index past the lane's nodes, leaves the
				// tracker unconstrained.
				string t = e.Message;
				tracker._constrained = false;
			}
			return tracker;
		}

		/// <summary>
		/// Learns lanes from trackers. A tracker whose ID has an auto lane containing all its
		/// points feeds that lane's stopbar candidate; otherwise a lane is built from the tracker's
		/// first and last points with nodes 12 wide, narrowed against auto lanes it overlaps, and
		/// added. An auto lane that fails to contain a tracker of its ID is removed and rebuilt
		/// from that tracker.
		/// </summary>
		private void UpdateAutoLanes(ArrayList trackers)
		{
			// Made on first use with ten slots; t.Lane indexes it, so a lane ID outside 0-9 throws
			// and ends the replay thread through its catch.
			if (_autoLaneUsage == null)
			{
				_autoLaneUsage = new DateTime[10];
			}
			for (int i = 0; i < trackers.Count; i++)
			{
				FileTracker t = (FileTracker)trackers[i];
				int index = -1;
				for (int j = 0; j < _autoLaneCfg.Count; j++)
				{
					Lane lane = _autoLaneCfg[j];
					if (lane.ID == t.Lane)
					{
						// index is set at every point and cleared, with the lane removed, at the
						// first point outside, so it keeps j only when all points are inside.
						for (int k = 0; k < t.Points.Length; k++)
						{
							index = j;
							if (!lane.Perimeter.Contains(t.Points[k]))
							{
								if (_autoLaneCfg.Count > index)
								{
									_autoLaneCfg.RemoveAt(index);
								}
								index = -1;
								break;
							}
						}
					}
				}
				_autoLaneUsage[t.Lane] = DateTime.Now;
				//convert point list and add to Lanes array
				if (index >= 0)
				{
					for (int j = 0; j < _autoLaneCfg.Count; j++)
					{
						Lane lane = _autoLaneCfg[j];
						if (t.Lane == lane.ID)
						{
							UpdateAutoStopbar(t, ref lane);
						}
					}
				}
				else
				{
					// New lane: ID from the tracker, state activeThrough, nodes 12 wide.
					Lane lane = new Lane();
					lane.ID = t.Lane;
					lane.State = Lane.LaneState.activeThrough;
					for (int j = 0; j < t.Points.Length; j++)
					{
						Node node = new Node();
						node.Location = t.Points[j];
						node.Width = 12;
						bool newNode = true;
						// The first point is pushed outward: FindPointOnLine goes 140 from the
						// second point past the first, and the lane's start is put where that
						// segment crosses the beam outline, if it does; the last point is extended
						// the same way from the one before it. Both need the tracker to have at
						// least two points.
						if (j == 0)
						{
							Line line = new Line(t.Points[j+1], node.Location);
							FPoint intersect = FindPointOnLine(line, 140);
							FPoint[] points = new FPoint[0];
							_beamPoly.Intersection(new Line(line.PointA, intersect), ref points);
							if (points.Length > 0)
							{
								node.Location = points[0];
							}
						}
						else if (j == t.Points.Length - 1)
						{
							Line line = new Line(t.Points[j-1], node.Location);
							FPoint intersect = FindPointOnLine(line, 140);
							FPoint[] points = new FPoint[0];
							_beamPoly.Intersection(new Line(line.PointA, intersect), ref points);
							if (points.Length > 0)
							{
								node.Location = points[0];
							}
						}
						else
						{
							// Interior points: newNode ends false on every branch, so the built
							// lane keeps only its two end nodes.
							newNode = false;
							if (t.Points[j].FX == t.Points[j - 1].FX && t.Points[j].FY == t.Points[j - 1].FY ||
								t.Points[j].FX == t.Points[j + 1].FX && t.Points[j].FY == t.Points[j + 1].FY)
							{
								newNode = false;
							}
							else if (t.Points[j].FX == t.Points[j - 1].FX && Math.Abs(t.Points[j].FY - t.Points[j - 1].FY) <= 5 ||
									t.Points[j].FX == t.Points[j + 1].FX && Math.Abs(t.Points[j].FY - t.Points[j + 1].FY) <= 5 ||
									t.Points[j].FY == t.Points[j - 1].FY && Math.Abs(t.Points[j].FX - t.Points[j - 1].FX) <= 5 ||
									t.Points[j].FY == t.Points[j + 1].FY && Math.Abs(t.Points[j].FX - t.Points[j + 1].FX) <= 5)
							{
								newNode = false;
							}
						}

						if (newNode)
						{
							lane.AddNode(node);
						}
					}
					
					//There might be some intersections between tracker lanes, if there are we
					//need to reduce the width of the nodes to not catch this othe tracker.
					if (lane.Perimeter != null)
					{
						for (int intChecker=0; intChecker < this._autoLaneCfg.Count; intChecker++)
						{
							// Each round narrows every node of both lanes by 1 down to 8 and tests
							// again; it ends when they no longer overlap or, in the round that
							// finds a node already at 8, leaves the overlap as it is. From width
							// 12 on both lanes that is at most five rounds.
							while (lane.Perimeter.IntersectsWith(this._autoLaneCfg[intChecker].Perimeter))
							{
								bool maxReached = false;
								Node[] nodes = lane.Nodes;
								for (int nodeIndex = 0; nodeIndex < nodes.Length; nodeIndex ++)
								{
									if (nodes[nodeIndex].Width > 8)
									{
										nodes[nodeIndex].Width--;
									}
									else
									{
										maxReached = true;
									}
								}
								lane.Nodes = nodes;
								nodes = this._autoLaneCfg[intChecker].Nodes;
								for (int nodeIndex = 0; nodeIndex < nodes.Length; nodeIndex++)
								{
									if (nodes[nodeIndex].Width > 8)
									{
										nodes[nodeIndex].Width--;
									}
									else
									{
										maxReached = true;
									}
							}
								this._autoLaneCfg[intChecker].Nodes = nodes;
								if (maxReached)
								{
									break;
								}
							}
						}
					}

					// Added even when the overlap could not be removed.
					_autoLaneCfg.Add(lane);
				}
			}
		}

		/// <summary>
		/// Looks for a stopbar on an auto lane from a tracker that stops. distance runs from the
		/// lane's last node to the tracker, and each lane's candidate follows the tracker nearest
		/// that node; when the same tracker is seen again at exactly the same location until the
		/// hit count reaches 3, that location becomes the stopbar and, if the lane had none, is
		/// inserted with the stored distance through InsertStopbar at NodeCount-2.
		/// </summary>
		private void UpdateAutoStopbar(FileTracker tracker, ref Lane lane)
		{
			if (_autoStopbars == null)
			{
				_autoStopbars = new AutoStopbar[10];
			}
			float distance = (float)new Line(lane.Nodes[lane.NodeCount-1].Location, tracker.Location).Length;
			if (_autoStopbars[lane.ID] == null)
			{
				_autoStopbars[lane.ID] = new AutoStopbar(tracker);
				_autoStopbars[lane.ID]._distance = distance;
			}
			else
			{
				// Same ID and equal coordinates: the tracker has not moved since the last frame
				// that touched this candidate.
				if (_autoStopbars[lane.ID]._lastTracker.ID == tracker.ID &&
					_autoStopbars[lane.ID]._lastTracker.Location.X == tracker.Location.X && 
					_autoStopbars[lane.ID]._lastTracker.Location.Y == tracker.Location.Y)
				{
					_autoStopbars[lane.ID]._locationHits++;
					_autoStopbars[lane.ID]._lastTracker = tracker;
					if (_autoStopbars[lane.ID]._locationHits == 3)
					{
						_autoStopbars[lane.ID]._stopbarLocation = tracker.Location;
						if (lane.StopbarStatus == Lane.StopbarState.undefined)
						{
							lane.StopbarStatus = Lane.StopbarState.defined;
							lane.StopbarDistance = _autoStopbars[lane.ID]._distance;
							lane.InsertStopbar(_autoStopbars[lane.ID]._stopbarLocation, lane.NodeCount-2);
						}
					}
				}
				else if (lane.StopbarStatus == Lane.StopbarState.undefined)
				{
					if (distance < _autoStopbars[lane.ID]._distance)
					{
						_autoStopbars[lane.ID]._lastTracker = tracker;
						_autoStopbars[lane.ID]._distance = distance;
						_autoStopbars[lane.ID]._locationHits = 1;
					}
					else
					{
						_autoStopbars[lane.ID] = null;
					}
				}
			}


		}

		/// <summary>
		/// Returns the point at the given distance from PointA toward PointB. Vertical and
		/// horizontal lines move along one axis; otherwise deltaX = distance / sqrt(1 + slope²) and
		/// deltaY = slope × deltaX, with signs from B's position relative to A. Example: A(0,0),
		/// B(3,4), slope 4/3, distance 140: deltaX = 140 × 0.6 = 84, deltaY = 112, giving (84,
		/// 112).
		/// </summary>
		private FPoint FindPointOnLine(Line line, double distance)
		{
			FPoint f = new FPoint();

			int moveXDirection = -1;
			int moveYDirection = -1;
			if (line.PointA.X <= line.PointB.X)
			{
				moveXDirection = 1;
			}
			if (line.PointA.Y <= line.PointB.Y)
			{
				moveYDirection = 1;
			}
			// In the two axis-parallel cases the moved coordinate is truncated to a whole number
			// by the int cast.
			if (double.IsInfinity(line.Slope))
			{
				f = new FPoint(line.PointA.X, (int)(line.PointA.Y + distance * moveYDirection));
			}
			else if (line.Slope == 0)
			{
				f = new FPoint((int)(line.PointA.X + distance * moveXDirection), line.PointA.Y);
			}
			else
			{
				double deltaX = (distance) * Math.Sqrt(1 / (1 + Math.Pow(line.Slope, 2)));
				double deltaY = (line.Slope) * deltaX;
				deltaX = Math.Abs(deltaX);
				deltaY = Math.Abs(deltaY);
				f = new FPoint(line.PointA.X + deltaX * moveXDirection, line.PointA.Y + deltaY * moveYDirection);
			}

			return f;
		}

		/// <summary>
		/// Turns the trackers of one frame into 32 outputs. Each enabled zone gets presence when a
		/// constrained tracker's path touches its polygon and runs its presence machine; it also
		/// gets a count hit when a track's average point is inside for the first time. Each channel
		/// then combines its mapped zones with OR or AND logic and runs its normal or pulsed
		/// machine, timed with DateTime.Now, so timing only advances once per published frame.
		/// Called with the mutex held.
		/// </summary>
		private bool[] ChannelZoneOutput(ArrayList trackers)
		{
			// Entries for disabled zones stay false.
			bool[] zoneDetections = new bool[SSXDriver.CurrentSensor.Zones.Count];
			bool[] counterDetections = new bool[SSXDriver.CurrentSensor.Zones.Count];
			bool[] channelTimers = new bool[SSXDriver.CurrentSensor.Channels.Count];
			// Minimum pulse width in milliseconds, truncated: 0.2 s gives 200 ms; shared by every
			// pulsed and counting channel.
			TimeSpan minWidth = new TimeSpan(0, 0, 0, 0, (int)(SSXDriver.CurrentSensor.Settings.MinPulseWidth * 1000));

			for (int i = 0; i < SSXDriver.CurrentSensor.Zones.Count; i++)
			{
				Zone zone = SSXDriver.CurrentSensor.Zones[i];
				zoneDetections[i] = false;
				counterDetections[i] = false;
				bool zonePresent = false;
				if (zone.State == Zone.ZoneState.ENABLED)
				{
					Polygon zonePoly = new Polygon(zone.Polygon);
					for (int y = 0; y < trackers.Count; y++)
					{
						// Only constrained trackers count toward zones; a path touches a zone when
						// any of its segments crosses the polygon's edge or lies inside it, and a
						// one-point tracker when that point is inside.
						if (((FileTracker)trackers[y])._constrained)
						{
							FPoint[] trackerPoints = ((Tracker)trackers[y]).Points;
							if (trackerPoints.Length > 1)
							{
								for (int c = 0; c < trackerPoints.Length - 1; c++)
								{
									Line trackerTest = new Line(trackerPoints[c], trackerPoints[c + 1]);
									FPoint[] intersections = new FPoint[0];
									if ((zonePoly.Intersection(trackerTest, ref intersections) > 0) ||
										zonePoly.Contains(trackerTest))
									{
										zonePresent = true;
										break;
									}
								}
							}
							else if (zonePoly.Contains(trackerPoints[0]))
							{
								zonePresent = true;
							}
						}
					}
					// Time since this zone's current state began is endtime − ts, compared below
					// with the zone's Delay or Extend in seconds.
					TimeSpan ts = TimeSpan.FromTicks(_zoneTimes[i].Ticks);
					TimeSpan endtime = TimeSpan.FromTicks(DateTime.Now.Ticks);
					// Example with Delay 2 s: presence at t = 0 moves off to delay with output
					// false; still present at a frame at t ≥ 2 s it goes on with output true;
					// presence lost during delay goes back to off.
					switch (_presenceZoneStateMachineState[i])
					{
						case ZoneState.off:
							if (zonePresent)
							{
								if (zone.Delay > 0)
								{
									_presenceZoneStateMachineState[i] = ZoneState.delay;
									_zoneTimes[i] = DateTime.Now;
								}
								else
								{
									_presenceZoneStateMachineState[i] = ZoneState.on;
									zoneDetections[i] = true;
									_zoneTimes[i] = DateTime.Now;
								}
							}
							break;
						case ZoneState.on:
							if (!zonePresent)
							{
								if (zone.Extend > 0)
								{
									_presenceZoneStateMachineState[i] = ZoneState.extend;
									_zoneTimes[i] = DateTime.Now;
									zoneDetections[i] = true;
								}
								else
								{
									_presenceZoneStateMachineState[i] = ZoneState.off;
								}
							}
							else
							{
								zoneDetections[i] = true;
							}
							break;
						// Extend holds the output true until Extend seconds after presence ended,
						// unless presence returns and sends the zone back to on.
						case ZoneState.extend:
							if (zonePresent)
							{
								_presenceZoneStateMachineState[i] = ZoneState.on;
							}
							else if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(zone.Extend * 1000))) >= 0)
							{
								_presenceZoneStateMachineState[i] = ZoneState.off;
							}
							else
							{
								zoneDetections[i] = true;
							}
							break;
						case ZoneState.delay:
							zoneDetections[i] = false;
							if (!zonePresent)
							{
								_presenceZoneStateMachineState[i] = ZoneState.off;
								_zoneTimes[i] = DateTime.Now;
							}
							else if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(zone.Delay * 1000))) >= 0)
							{
								_presenceZoneStateMachineState[i] = ZoneState.on;
								zoneDetections[i] = true;
								_zoneTimes[i] = DateTime.Now;
							}
							break;
						default:
							Debug.Assert(false);
							break;
					}

					//Also for pulsed and counting channels, we need to count the number of real
					//tracks within this zone.  Only count the pt with the tail angle up of each track.
					for (int y = 0; y < trackers.Count; y++)
					{
						if (((FileTracker)trackers[y])._constrained)
						{
							// The average is written into a new array, not into the one Points
							// returned.
							FPoint[] trackerPoints = new FPoint[((Tracker)trackers[y]).Points.Length];
							((Tracker)trackers[y]).Points.CopyTo(trackerPoints, 0);
							double avgX = 0;
							double avgY = 0;
							for (int i2 = 0; i2 < trackerPoints.Length; i2++)
							{
								avgX += trackerPoints[i2].FX;
								avgY += trackerPoints[i2].FY;
							}
							avgX /= trackerPoints.Length;
							avgY /= trackerPoints.Length;
							trackerPoints[0] = new FPoint(avgX, avgY);
							if (zonePoly.Contains(trackerPoints[0]) && !((FileTracker)trackers[y])._detectedInZone[i])
							{
								counterDetections[i] = true;
								((FileTracker)trackers[y])._detectedInZone[i] = true;
							}
						}
					}
				}
			}

			// Channel presence: OR (Logic 0) is true when any mapped zone is; AND (Logic 1) only
			// when every mapped zone is, and false when none is mapped. Example: zones 0 and 2
			// mapped, zone 0 on, zone 2 off: OR true, AND false. Normal and pulsed channels use
			// zone presence, counting channels the per-track hits.
			for (int i = 0; i < SSXDriver.CurrentSensor.Channels.Count; i++)
			{
				bool channelPresent = false;
				Channel channel = SSXDriver.CurrentSensor.Channels[i];
				if (channel.State == Channel.ChannelState.ENABLED_NORMAL || channel.State == Channel.ChannelState.ENABLED_PULSED)
				{
					for (int j = 0; j < channel.MappedZones.Length; j++)
					{
						if (channel.MappedZones[j])
						{
							if (channel.Logic == 0)//or
							{
								if (zoneDetections[j])
								{
									channelPresent = true;
									break;
								}
							}
							else if (channel.Logic == 1)//and
							{
								if (zoneDetections[j])
								{
									channelPresent = true;
								}
								else
								{
									channelPresent = false;
									break;
								}
							}
						}
					}
				}
				else if (channel.State == Channel.ChannelState.ENABLED_COUNTING)
				{
					for (int j = 0; j < channel.MappedZones.Length; j++)
					{
						if (channel.MappedZones[j])
						{
							if (channel.Logic == 0)//or
							{
								if (counterDetections[j])
								{
									channelPresent = true;
									break;
								}
							}
							else if (channel.Logic == 1)//and
							{
								if (counterDetections[j])
								{
									channelPresent = true;
								}
								else
								{
									channelPresent = false;
									break;
								}
							}
						}
					}
				}
				// ts is when the channel's current timed state began and pulseStart when its
				// current pulse phase began; pulsedtime is the time since the latter.
				TimeSpan ts = TimeSpan.FromTicks(_channelTimes[i].Ticks);
				TimeSpan endtime = TimeSpan.FromTicks(DateTime.Now.Ticks);
				TimeSpan pulseStart = TimeSpan.FromTicks(_channelPulseTimer[i].Ticks);
				TimeSpan pulsedtime = endtime.Subtract(pulseStart);
				channelTimers[i] = false;
                switch (channel.State)
				{

					// Normal channel: delay with output off for Delay seconds, then at least
					// MinChannelWidth seconds on (min_duration), then on while present, then
					// extend for Extend seconds after presence ends. Example: Delay 0,
					// MinChannelWidth 1 s, Extend 0, a vehicle for 0.3 s: the output stays on
					// until 1 s has passed, then goes off.
					case Channel.ChannelState.ENABLED_NORMAL:
						switch (_presenceStateMachineState[i])
						{
							case ChannelState.off:
								if (channelPresent)
								{
									if (channel.Delay > 0)
									{
										_presenceStateMachineState[i] = ChannelState.delay;
										_channelTimes[i] = DateTime.Now;
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.min_duration;
										channelTimers[i] = true;
										_channelTimes[i] = DateTime.Now;
									}
								}
								break;
							// At the end of the minimum, presence or a nonzero Extend moves on to
							// on; from on, lost presence then leads to extend or off.
							case ChannelState.min_duration:
								if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(SSXDriver.CurrentSensor.Settings.MinChannelWidth * 1000))) >= 0)
								{
									if (!channelPresent && channel.Extend == 0)
									{
										_presenceStateMachineState[i] = ChannelState.off;
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.on;
										_channelTimes[i] = DateTime.Now;
										channelTimers[i] = true;
									}
								}
								else
								{
									channelTimers[i] = true;
								}
								break;
                            case ChannelState.on:
                                if(channelPresent)
                                {
                                    channelTimers[i] = true;
                                }
                                //Need minimum extend, then start extend.
                                else if(channel.Extend > 0)
                                {
                                    _presenceStateMachineState[i] = ChannelState.extend;
                                    _channelTimes[i] = DateTime.Now;
                                    channelTimers[i] = true;
                                }
                                else
                                {
                                    _presenceStateMachineState[i] = ChannelState.off;
                                }
                                break;

                            // Extend times out regardless of presence; presence returning during
                            // extend does not go back to on.
                            case ChannelState.extend:
								if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(channel.Extend * 1000))) >= 0)
								{
									_presenceStateMachineState[i] = ChannelState.off;
								}
								else
								{
									channelTimers[i] = true;
								}
								break;
							// Once Delay has passed the machine goes to min_duration without
							// testing presence in that call.
							case ChannelState.delay:
								if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(channel.Delay * 1000))) >= 0)
								{
									_presenceStateMachineState[i] = ChannelState.min_duration;
									channelTimers[i] = true;
									_channelTimes[i] = DateTime.Now;
								}
								else
								{
									if (!channelPresent)
									{
										_presenceStateMachineState[i] = ChannelState.off;
									}
								}
								break;
							default:
								Debug.Assert(false);
								break;
						}
						break;
					// Pulsed and counting channels give pulses of minWidth instead of following
					// presence. Example, counting, minWidth 200 ms, frames 100 ms apart: a hit at
					// 0 goes off to pulseInit (on); at 100 no hit and 100 < 200 gives pulse (on);
					// at 200 the width is reached, pulseResetDeassert (off, timer reset); at 400
					// off. A further hit during pulse goes through pulseResetAssert, low for
					// minWidth, then pulseInit for the next pulse.
					case Channel.ChannelState.ENABLED_COUNTING:
					case Channel.ChannelState.ENABLED_PULSED:
						switch (_presenceStateMachineState[i])
						{
							//low for off - on
							case ChannelState.off:
								channelTimers[i] = false;
								if (channelPresent)
								{
									if (channel.Delay > 0)
									{
										_presenceStateMachineState[i] = ChannelState.delay;
										_channelTimes[i] = DateTime.Now;
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.pulseInit;
										_channelPulseTimer[i] = DateTime.Now;
										channelTimers[i] = true;
									}
								}
								break;

							//low for delay - off
							case ChannelState.delay:
								channelTimers[i] = false;
								if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(channel.Delay * 1000))) >= 0)
								{
									_presenceStateMachineState[i] = ChannelState.pulseInit;
									_channelPulseTimer[i] = DateTime.Now;
									channelTimers[i] = true;
								}
								else
								{
									if (!channelPresent)
									{
										_presenceStateMachineState[i] = ChannelState.off;
									}
								}
								break;

							//on for 200ms - off
							case ChannelState.pulseInit:
								channelTimers[i] = true;
								if (!channelPresent && pulsedtime < minWidth)
								{
									_presenceStateMachineState[i] = ChannelState.pulse;
									channelTimers[i] = true;
								}
								else if (pulsedtime >= minWidth)
								{
									if (channelPresent)
									{
										_presenceStateMachineState[i] = ChannelState.pulseWait;
										channelTimers[i] = false;
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.off;
										channelTimers[i] = false;
									}
								}
								break;

							//on for (<200ms and presence OR 200ms) - off/delay from presence
							case ChannelState.pulse:
								channelTimers[i] = true;
								if (channelPresent)
								{
									if (channel.Delay > 0)
									{
										_presenceStateMachineState[i] = ChannelState.pulseDelayed;
										_channelTimes[i] = DateTime.Now;
										channelTimers[i] = true;
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.pulseResetAssert;
										_channelPulseTimer[i] = DateTime.Now;
										channelTimers[i] = false;
									}
								}
								else if (pulsedtime >= minWidth)
								{
									_presenceStateMachineState[i] = ChannelState.pulseResetDeassert;
									_channelPulseTimer[i] = DateTime.Now;
									channelTimers[i] = false;
								}
								break;

							//on for delay after presence started (<200ms or 200ms) -
							//on for 200ms when presence ends or off if presence ends after 200ms
							case ChannelState.pulseDelayed:
								channelTimers[i] = true;
								if (channelPresent)
								{
									if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(channel.Delay * 1000))) < 0)
									{
										if (pulsedtime >= minWidth)
										{
											_presenceStateMachineState[i] = ChannelState.pulseResetDelayed;
											_channelPulseTimer[i] = DateTime.Now;
											channelTimers[i] = false;
										}
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.pulseResetAssert;
										_channelPulseTimer[i] = DateTime.Now;
										channelTimers[i] = false;
									}
								}
								else if (pulsedtime >= minWidth)
								{
									_presenceStateMachineState[i] = ChannelState.pulseResetDeassert;
									_channelPulseTimer[i] = DateTime.Now;
									channelTimers[i] = false;
								}
								else
								{
									_presenceStateMachineState[i] = ChannelState.pulse;
									channelTimers[i] = true;
								}
								break;

							//low for (delay after start amt or presence still present) (<200ms or 200ms)
							case ChannelState.pulseResetDelayed:
								channelTimers[i] = false;
								if (channelPresent)
								{
									if (endtime.Subtract(ts).CompareTo(new TimeSpan(0, 0, 0, 0, (int)(channel.Delay * 1000))) < 0)
									{
										if (pulsedtime >= minWidth)
										{
											_presenceStateMachineState[i] = ChannelState.delay;
											channelTimers[i] = false;
										}
									}
									else
									{
										if (pulsedtime >= minWidth)
										{
											_presenceStateMachineState[i] = ChannelState.pulseInit;
											_channelPulseTimer[i] = DateTime.Now;
											channelTimers[i] = true;
										}
										else
										{
											_presenceStateMachineState[i] = ChannelState.pulseResetAssert;
											channelTimers[i] = false;
										}
									}
								}
								else
								{
									if (pulsedtime >= minWidth)
									{
										_presenceStateMachineState[i] = ChannelState.off;
										channelTimers[i] = false;
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.pulseResetDeassert;
										channelTimers[i] = false;
									}
								}
								break;

							//high for (delay after presence ends) (<200ms or 200ms)

							case ChannelState.pulseResetDeassert:
								channelTimers[i] = false;
								if (channelPresent)
								{
									if (channel.Delay == 0)
									{
										_presenceStateMachineState[i] = ChannelState.pulseResetAssert;
										channelTimers[i] = false;
									}
									else
									{
										_presenceStateMachineState[i] = ChannelState.delay;
										_channelTimes[i] = DateTime.Now;
										channelTimers[i] = false;
									}
								}
								else if (pulsedtime >= minWidth)
								{
									_presenceStateMachineState[i] = ChannelState.off;
									channelTimers[i] = false;
								}
								break;

							// pulseWait stays low while presence lasts, so one long presence gives
							// one pulse; its end leads through pulseResetDeassert to off.
							case ChannelState.pulseWait:
								channelTimers[i] = false;
								if (!channelPresent)
								{
									_presenceStateMachineState[i] = ChannelState.pulseResetDeassert;
									_channelPulseTimer[i] = DateTime.Now;
									channelTimers[i] = false;
								}
								break;
							//high for (off-time)
							case ChannelState.pulseResetAssert:
								channelTimers[i] = false;
								if (pulsedtime >= minWidth)
								{
									_presenceStateMachineState[i] = ChannelState.pulseInit;
									_channelPulseTimer[i] = DateTime.Now;
									channelTimers[i] = false;
								}
								break;
							default:
								Debug.Assert(false);
								break;
						}
						break;
					default:
						Debug.Assert(false);
						break;
				}
				// Inversion is applied after the machine, so the machine's states keep their
				// meaning.
				if (channel.Inverted)
				{
					channelTimers[i] = !channelTimers[i];
				}
			}

			// Reads entries 0-15 of both arrays, so this needs at least 16 channels and 16 zones
			// configured.
			return new bool[]{channelTimers[0], channelTimers[1], channelTimers[2], 
								channelTimers[3], channelTimers[4], channelTimers[5], 
								channelTimers[6], channelTimers[7], channelTimers[8],
								channelTimers[9], channelTimers[10], channelTimers[11], 
								channelTimers[12], channelTimers[13], channelTimers[14], 
								channelTimers[15], zoneDetections[0], zoneDetections[1], 
								zoneDetections[2], zoneDetections[3], zoneDetections[4], 
								zoneDetections[5], zoneDetections[6], zoneDetections[7],
								zoneDetections[8], zoneDetections[9], zoneDetections[10],
								zoneDetections[11], zoneDetections[12], zoneDetections[13],
								zoneDetections[14], zoneDetections[15]};
		}

		/// <summary>
		/// Checks to see if a tracker is within the filters of the zones mapped to enabled channels.
		/// </summary>
		/// <param name="tracker">The tracker to check the filters for.</param>
		/// <param name="reference"></param>
		/// <returns>Always 0.</returns>
		private byte TrackerHighlight(FileTracker tracker, byte reference)
		{
			Zone[] zones = SSXDriver.CurrentSensor.Zones.ToArray();
			bool passedFilters = false;

			for (int i = 0; i < SSXDriver.CurrentSensor.Channels.Count; i++)
			{
				Channel channel = SSXDriver.CurrentSensor.Channels[i];
				if (channel.State != Channel.ChannelState.DISABLED)
				{
					bool[] mappedZones = channel.MappedZones;
					for (int j = 0; j < mappedZones.Length; j++)
					{
						if (mappedZones[j] && zones[j].State != Zone.ZoneState.DISABLED)
						{
							passedFilters = TrackerMeetsZoneFilters(zones[j], tracker, i);
							if (passedFilters == true)
							{
								break;
							}
						}
					}
				}
			}
			return 0x00;
		}

		/// <summary>
		/// True when the zone is not disabled and its polygon contains the tracker's Location;
		/// curZone does not enter the test.
		/// </summary>
		private bool TrackerMeetsZoneFilters(Zone zone, FileTracker tracker, int curZone)
		{
			bool passedFilters = false;

			if (zone.State != Zone.ZoneState.DISABLED)
			{
				Polygon poly = new Polygon(zone.Polygon);
				if (poly.Contains(tracker.Location))
				{
					passedFilters = true;
				}
			}

			return passedFilters;
		}

		/// <summary>
		/// Stops the message responder.
		/// </summary>
		/// <returns>Success or error.</returns>
		public int Stop()
		{
			// Stops the mode timer, flags the replay thread and polls every 50 ms until it reports
			// finished; the thread checks the flag between reads and 10 ms sleeps but may first be
			// in a 1 s or 600 ms sleep. Needs Start to have run, since _modeTimer is created
			// there.
			_modeTimer.Enabled = false;
			_killLogReplayThread = true;
			// No wait when no thread was ever made.
			while (!_logReplayThreadKilled && _logReplayThread != null)
			{
				Thread.Sleep(50);
			}

			_isRunning = false;
			return 1;
		}

		/// <summary>
		/// Entry point for each request. A null request with multipart set stands for the next part
		/// of the previous answer and is rebuilt from the last protocol and message ID; without
		/// multipart it gets no reply. Z3 and Z4 requests go to their dispatchers, and a null from
		/// them means no reply.
		/// </summary>
		public Packet ProcessRequest(Packet request, bool multipart)
		{
			if (request == null)
			{
				if (multipart)
				{
					request = new Packet(_lastProto);
					request.Payload.MsgID = _lastRequest;
				}
				else
				{
					return null;
				}
			}

			// Recorded before dispatch so a following multipart call can be rebuilt.
			_lastRequest = request.Payload.MsgID;
			_lastProto = request.Proto;
			if (request.Proto == Protocol.Z3)
			{
				Packet p = ProcessRequestZ3(request, multipart);
				if (p != null)
				{
					// Most handlers return the request packet itself, so the exchange through
					// eTemp swaps its source and destination and the reply goes back to the
					// sender. The sequence is the request's plus one, wrapping from 255 to 0 in
					// the byte cast; the payload size is set before the CRCs so they cover the
					// final header and payload.
					int eTemp = request.Header.DestID;
					p.Header.DestID = p.Header.SourceID;
					p.Header.SourceID = eTemp;
					p.Header.Sequence = (byte)(request.Header.Sequence + 1);
					p.Header.PayloadSz = (byte)p.Payload.Length;
					p.HeaderCRC = p.GenerateHeaderCRC();
					p.PayloadCRC = p.GeneratePayloadCRC();
				}
				return p;
			}
			else if (request.Proto == Protocol.Z4)
			{
				Packet p = ProcessRequestZ4(request);
				if (p != null)
				{
					int eTemp = p.Header.DestID;
					p.Header.DestID = p.Header.SourceID;
					p.Header.SourceID = eTemp;
					p.Header.Sequence = (byte)(request.Header.Sequence + 1);
					p.Header.PayloadSz = (byte)p.Payload.Length;
					p.HeaderCRC = p.GenerateHeaderCRC();
					p.PayloadCRC = p.GeneratePayloadCRC();
				}
				return p;
			}
			else
			{
				Console.Out.WriteLine("Protocol message " + request.Payload.MsgID + " using unsupported protocol.");
				return null;
			}
		}

		public Packet ProcessRequestZ3(Packet request, bool multipart)
		{
			// Maps each message ID to its handler; IDs not listed are logged to the console and
			// get no reply, and for 0x1F and 0x20 any access other than read returns the request
			// as it came.
			switch (request.Payload.MsgID)
			{
				case 0x00: return IDConfiguration(request);
				case 0x01: return VersionInformation(request);
				case 0x02: return SaveToFlash(request);
				case 0x03: return LoadFactoryDefaults(request);
				case 0x04: return RestartAutoConfig(request);
				case 0x05: return RestartSensor(request);
				case 0x06: return CurrentUART(request);
				case 0x07: return RadarChannel(request);
				case 0x09: return ReplayHWInstalled(request);
				case 0x0A: return ZoneConfig(request);
				case 0x0B: return SavedLanes(request);
				case 0x0C: return AutoLanes(request);
				case 0x0D: return ChannelConfig(request);
				case 0x0E: return ThresholdConfig(request);
				case 0x10: return IDConfiguration(request);	// dynamic time slot ID request: the sensor answers with its ID
				case 0x11: return IDConfiguration(request);	// static time slot ID request
				case 0x12: return StaticTimeSlot(request);
				case 0x14: return SerialNumber(request);
				case 0x15: return UIOrientation(request);
				case 0x16: return DataPort(request);
				case 0x17: return UserStrings(request);
				case 0x18: return SensorHeight(request);
				case 0x19: return ResponseDelay(request);
                case 0x1A: return DataSource(request);
                case 0x1B: return SelfTests(request);
                case 0x1C: return SensorFailsafe(request);
                case 0x1D: return SystemPulseWidths(request);
				case 0x1E: return EngineeringCount(request);	// identify rack cards: the cards flash their lights, nothing kept; answered as done
				case 0x1F: return (request.Payload.Access == AccessType.read) ? HardwareInformation(request) : request;//edge reference; read: DSP hardware information
				case 0x20: return (request.Payload.Access == AccessType.read) ? HardwareInformation(request) : request;//detection reference; read: RF hardware information
				case 0x21: return MeasurementUnits(request);
				case 0x22: return WashoutTime(request);
				case 0x24: return SnowAlgorithm(request);
				case 0x25: return BlindSensorCheck(request);
				case 0x27: return SensorConfig(request, multipart);
				case 0x28: return PhaseMap(request);
				case 0x29: return UseConstrainedTracks(request);
				case 0x2A: return QueueForming(request);
				case 0x2B: return PresenceUpdateTime(request);
				case 0x2D: return UserChannelMode(request);
				case 0x2E: return ChannelSpeed(request);
				case 0x2F: return AdaptiveFilter(request);
				case 0x30: return TrackHoldTime(request);
				case 0x31: return NewTracksStopBar(request);
				case 0x32: return ChannelInactiveFailsafe(request);
				case 0x60: return GetUnconstrainedTrackers(request);
				case 0x61: return GetConstrainedTrackers(request);
				case 0x62: return GetOutputStatePlusTrackers(request, multipart);
				case 0x63: return GetOutputState(request);
				case 0x66: return TrackZonesChannels(request, multipart);
				case 0xCE: return EngineeringCount(request);	// error log: nothing logged
				case 0xD0: return GetPga(request);
				case 0xD2: return RawData(request);
				case 0xD3: return EngineeringCount(request);	// missed pulses: none missed
				case 0xD5: return GetAntennaCoefficients(request);
                case 0xDB: return GetSensorThresholds(request);
                case 0xE4: return RangeBins(request);	// clutter map of a beam
                case 0xE6: return EngineeringCount(request);	// bright clutter: none seen
                case 0xE8: return GetHistMode(request);
                case 0xE9: return RangeBins(request);	// radar image
                case 0xEB: return RangeBins(request);	// dominant active bins
                case 0xED: return EngineeringCount(request);	// system time stamp: no sensor clock kept
				default:
					{
						Console.Out.WriteLine("Protocol message " + request.Payload.MsgID + " not implemented.");
						return null;
					}
			}
		}

        /// <summary>
        /// Answers with one zero data byte whatever the access; no setting is kept.
        /// </summary>
        private Packet SensorFailsafe(Packet request)
        {
            SelfTestResultsMsg resultsMsg = new SelfTestResultsMsg();
            resultsMsg.RequestPacket = request;
            resultsMsg.RequestPacket.Payload.Data = new byte[1];
            resultsMsg.RequestPacket.Payload.Data[0] = 0x00;
            return resultsMsg.RequestPacket;
        }

		/// <summary>
		/// Only the push start and stop messages are answered; ID 0x00 and unknown IDs get no
		/// reply.
		/// </summary>
		public Packet ProcessRequestZ4(Packet request)
		{
			switch (request.Payload.MsgID)
			{
				case 0x00: return null;
				case 0x03: return StopPush(request);
				case 0x05: return StartPush(request);
				default:
					{
						Console.Out.WriteLine("Protocol message " + request.Payload.MsgID + " not implemented.");
						return null;
					}
			}
		}

		/// <summary>
		/// Saves VirtualSensor to its VirtualFile; in the two-byte reply byte 1 is 1 when there is
		/// no virtual sensor or the save returns false.
		/// </summary>
		private Packet SaveToFlash(Packet request)
		{
			bool success = false;
			if (this.VirtualSensor != null)
			{
				success = this.VirtualSensor.SaveConfigToFile(this.VirtualSensor.VirtualFile);
			}
			SaveToFlashMsg msg = new SaveToFlashMsg();
			msg.RequestPacket = request;
			msg.RequestPacket.Payload.Data = new byte[2];
			if (!success)
			{
				msg.RequestPacket.Payload.Data[1] = 0x01;
			}
			return msg.RequestPacket;
		}

		private Packet LoadFactoryDefaults(Packet request)
		{
			bool success = _loadingDefaults; // the virtual sensor's own defaults message, sent just below
			// The flag around LoadDefaults makes a defaults request arriving during that call
			// report success at once instead of loading again.
			if (this.VirtualSensor != null && !_loadingDefaults)
			{
				_loadingDefaults = true;
				this.VirtualSensor.LoadDefaults(); // the sensor's settings, lanes, zones and channels back to the factory's
				_loadingDefaults = false;
				// The log name becomes the localized "< default >" text, so unless a file by that
				// name exists the replay thread opens the embedded default trackers the next time
				// it opens the log.
				this.VirtualSensor.TrackerLogFile = SSMMatrixStrings.STR("< default >");
				success = this.VirtualSensor.SaveConfigToFile(this.VirtualSensor.VirtualFile);
			}
			LoadFactoryDefaultsMsg msg = new LoadFactoryDefaultsMsg();
			msg.RequestPacket = request;
			msg.RequestPacket.Payload.Data = new byte[2];
			if (!success)
			{
				msg.RequestPacket.Payload.Data[1] = 0x01;
			}
			return msg.RequestPacket;
		}

		/// <summary>
		/// Acknowledges with two zero bytes; push state is not tracked.
		/// </summary>
		private Packet StopPush(Packet request)
        {
            StopPushMsg msg = new StopPushMsg();
            msg.RequestPacket = request;
            msg.RequestPacket.Payload.Data = new byte[2];
            return msg.RequestPacket;
        }

        /// <summary>
        /// Acknowledges with two zero bytes; no time slot is stored.
        /// </summary>
        private Packet StaticTimeSlot(Packet request)
        {
            StaticTimeSlotSetMsg msg = new StaticTimeSlotSetMsg();
            msg.RequestPacket = request;
            msg.RequestPacket.Payload.Data = new byte[2];
            return msg.RequestPacket;
        }

        /// <summary>
        /// Acknowledged like StopPush, with two zero bytes.
        /// </summary>
        private Packet StartPush(Packet request)
        {
            StopPushMsg msg = new StopPushMsg();
            msg.RequestPacket = request;
            msg.RequestPacket.Payload.Data = new byte[2];
            return msg.RequestPacket;
        }

        /// <summary>
        /// Sub ID 0x01 also clears all 16 threshold sets to 80 zeros. Then the replay thread is
        /// stopped and a new one started, so the log plays again from its first frame; learned auto
        /// lanes and stopbars are kept.
        /// </summary>
        private Packet RestartAutoConfig(Packet request)
        {
            RebootSensorMsg msg = new RebootSensorMsg();
            msg.RequestPacket = request;
            msg.RequestPacket.Payload.Data = new byte[2];
			if (msg.RequestPacket.Payload.MsgSubID == 0x01)
			{
				for (int i = 0; i < 16; i++)
				{
					VirtualSensor.Settings.Thresholds[i] = new int[80];
				}
			}
			_killLogReplayThread = true;
			// Polls every 10 ms until the old thread has set its finished flag, so it has left
			// before the new one starts.
			while (!_logReplayThreadKilled)
			{
				Thread.Sleep(10);
			}
			// Flags are cleared before the thread starts, for the same reason as in Start.
			_logReplayThread = new Thread(new ThreadStart(StartLogReplayThread));
			_logReplayThread.Name = "Sim";
			_logReplayThread.IsBackground = true;
			_logReplayThreadKilled = false;
			_killLogReplayThread = false;
			_logReplayThread.Start();
			return msg.RequestPacket;
		}

        /// <summary>
        /// Stop waits for the replay thread; after a 1 s pause Start rebuilds the timer, state
        /// machines, mutex and thread, so all channel and zone outputs restart from off.
        /// </summary>
        private Packet RestartSensor(Packet request)
        {
            RebootSensorMsg msg = new RebootSensorMsg();
            msg.RequestPacket = request;
            msg.RequestPacket.Payload.Data = new byte[2];
            if (Stop() == 1)
			{
				System.Threading.Thread.Sleep(1000);
				Start();
			}
            return msg.RequestPacket;
        }

        /// <summary>
        /// One zero data byte on the request packet.
        /// </summary>
        private Packet CurrentUART(Packet request)
        {
            UARTIDGetMsg msg = new UARTIDGetMsg();
            msg.ResponsePacket = request;
            msg.ResponsePacket.Payload.Data = new byte[1];
            return msg.ResponsePacket;
        }

        /// <summary>
        /// Access 0x00 reads: the strings go into a 158-byte payload through the message's setters.
        /// Any other access writes: the strings are parsed from the request into VirtualSensor, and
        /// the acknowledgement is a fresh message's packet with a two-byte payload rather than the
        /// request.
        /// </summary>
        private Packet UserStrings(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				UserStringsSetMsg msg = new UserStringsSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[158];
				if (this.VirtualSensor != null)
				{
					msg.ApproachName = this.VirtualSensor.Settings.Approach;
					msg.Location = this.VirtualSensor.Settings.Location;
					msg.Description = this.VirtualSensor.Settings.Description;
				}
				return msg.RequestPacket;
			}
			else
			{
				UserStringsGetMsg getMsg = new UserStringsGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.Approach = getMsg.ApproachName;
					this.VirtualSensor.Settings.Location = getMsg.Location;
					this.VirtualSensor.Settings.Description = getMsg.Description;
				}
				UserStringsSetMsg msg = new UserStringsSetMsg();
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		/// <summary>
		/// Same read and write pattern as UserStrings; without a virtual sensor the read reports
		/// 20.
		/// </summary>
		private Packet SensorHeight(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				SensorHeightSetMsg msg = new SensorHeightSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				if (this.VirtualSensor != null)
				{
					msg.SensorHeight = this.VirtualSensor.Settings.Height;
				}
				else
				{
					msg.SensorHeight = 20;
				}
				return msg.RequestPacket;
			}
			else
			{
				SensorHeightGetMsg getMsg = new SensorHeightGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.Height = getMsg.SensorHeight;
				}
				SensorHeightSetMsg msg = new SensorHeightSetMsg();
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		/// <summary>
		/// A read reports both ports' delays in four bytes, 10 each without a virtual sensor; a
		/// write stores both from the request.
		/// </summary>
		private Packet ResponseDelay(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				ResponseDelaySetMsg msg = new ResponseDelaySetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[4];
				if (this.VirtualSensor != null)
				{
					msg.Port0_Delay = this.VirtualSensor.Settings.Port[0].ResponseDelay;
					msg.Port1_Delay = this.VirtualSensor.Settings.Port[1].ResponseDelay;
				}
				else
				{
					msg.Port0_Delay = 10;
					msg.Port1_Delay = 10;
				}
				return msg.RequestPacket;
			}
			else
			{
				ResponseDelayGetMsg getMsg = new ResponseDelayGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.Port[0].ResponseDelay = getMsg.Port0_Delay;
					this.VirtualSensor.Settings.Port[1].ResponseDelay = getMsg.Port1_Delay;
				}
				ResponseDelaySetMsg msg = new ResponseDelaySetMsg();
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

        private Packet VersionInformation(Packet request)
        {
            // The cast to object makes the null test a reference comparison, bypassing any ==
            // operator the version type defines; when a version is present, its major, minor and
            // build and the DSP date replace the fields reported here.
            if (this.VirtualSensor != null && (object)this.VirtualSensor.Version != null)
            {
                // the virtual sensor's firmware, as its file was loaded
                _versionMajor = this.VirtualSensor.Version._major;
                _versionSub = this.VirtualSensor.Version._minor;
                _versionMinor = this.VirtualSensor.Version._build;
                _versionYear = this.VirtualSensor.DspVersion.ToString("yyyy");
                _versionMonth = this.VirtualSensor.DspVersion.ToString("MM");
                _versionDay = this.VirtualSensor.DspVersion.ToString("dd");
            }
            VersionInformationGetMsg versionMsg = new VersionInformationGetMsg();
            versionMsg.RequestPacket = request;
            versionMsg.RequestPacket.Payload.Data = new byte[7];
            // Bytes 0-2 are the three version fields, then the date in BCD: each two-digit piece
            // of text is parsed in base 16, so a year text "1234" gives 0x12, 0x34 and a month
            // text "11" gives 0x11.
            versionMsg.RequestPacket.Payload.Data[0] = (byte)_versionMajor;
            versionMsg.RequestPacket.Payload.Data[1] = (byte)_versionSub;
            versionMsg.RequestPacket.Payload.Data[2] = (byte)_versionMinor;
            versionMsg.RequestPacket.Payload.Data[3] = Convert.ToByte(_versionYear.Substring(0, 2), 16);
            versionMsg.RequestPacket.Payload.Data[4] = Convert.ToByte(_versionYear.Substring(2), 16);
            versionMsg.RequestPacket.Payload.Data[5] = Convert.ToByte(_versionMonth, 16);
            versionMsg.RequestPacket.Payload.Data[6] = Convert.ToByte(_versionDay, 16);
            return versionMsg.RequestPacket;
        }

        /// <summary>
        /// The whole configuration in one message (SensorConfigGetMsg): channels, enabled zones, lanes
        /// and settings, laid out for the virtual sensor's firmware date as the message class parses it.
        /// It is sent in parts: the first part's sub ID counts the parts (SSXPacket receives the rest).
        /// </summary>
        private Packet SensorConfig(Packet request, bool multipart)
        {
            // Only a first, non-multipart call builds the data; multipart calls take the next
            // stored part, so they need a first call before them. VirtualSensor must be set here.
            if (!multipart)
            {
                DateTime dspVersion = this.VirtualSensor.DspVersion;
                SensorSettings settings = this.VirtualSensor.Settings;
                List<byte> data = new List<byte>();

                // Per channel: ID, a 2-byte mask with bit z set for each mapped zone z (zones 0
                // and 2 give 0x0005, zones past 15 are dropped), logic, inverted, detector input,
                // phase, delay and extend in tenths of a second (1.5 s gives 15), state, and from
                // firmware v200 the speed limits in 10.6 form.
                data.Add((byte)this.VirtualSensor.Channels.Count);
                foreach (Channel channel in this.VirtualSensor.Channels)
                {
                    data.Add((byte)channel.ID);
                    int mapped = 0;
                    for (int z = 0; z < channel.MappedZones.Length; z++)
                    {
                        if (channel.MappedZones[z])
                        {
                            mapped |= 1 << z;
                        }
                    }
                    AddConfigInt(data, mapped, 2);
                    data.Add((byte)channel.Logic);
                    data.Add((byte)(channel.Inverted ? 1 : 0));
                    data.Add((byte)channel.DetectorInput);
                    data.Add((byte)channel.Phase);
                    // The tenths go into one byte, so values above 25.5 s wrap modulo 256.
                    data.Add((byte)Math.Round(channel.Delay * 10));
                    data.Add((byte)Math.Round(channel.Extend * 10));
                    data.Add((byte)channel.State);
                    if (dspVersion >= SensorSupport.v200)
                    {
                        AddConfig10Dot6(data, channel.MinSpeed);
                        AddConfig10Dot6(data, channel.MaxSpeed);
                    }
                }

                // Only enabled zones are sent, each with its ID, four corner points and delay and
                // extend in tenths; each polygon needs at least four points.
                List<Zone> zones = new List<Zone>();
                foreach (Zone zone in this.VirtualSensor.Zones)
                {
                    if (zone.State == Zone.ZoneState.ENABLED)
                    {
                        zones.Add(zone);
                    }
                }
                data.Add((byte)zones.Count);
                foreach (Zone zone in zones)
                {
                    data.Add((byte)zone.ID);
                    for (int p = 0; p < 4; p++)
                    {
                        AddConfig10Dot6(data, zone.Polygon[p].X);
                        AddConfig10Dot6(data, zone.Polygon[p].Y);
                    }
                    data.Add((byte)Math.Round(zone.Delay * 10));
                    data.Add((byte)Math.Round(zone.Extend * 10));
                }

                // Lanes with no nodes are left out; each lane sends ID, state, stopbar status,
                // lane length minus stopbar distance, its nodes as X, Y and half the width, and
                // from v200 its two phases.
                List<Lane> lanes = new List<Lane>();
                foreach (Lane lane in this.VirtualSensor.Lanes)
                {
                    if (lane.NodeCount > 0)
                    {
                        lanes.Add(lane);
                    }
                }
                data.Add((byte)lanes.Count);
                foreach (Lane lane in lanes)
                {
                    data.Add((byte)lane.ID);
                    data.Add((byte)lane.State);
                    data.Add((byte)lane.StopbarStatus);
                    AddConfig10Dot6(data, lane.LaneLengthFt - lane.StopbarDistance);
                    Node[] nodes = lane.Nodes;
                    data.Add((byte)nodes.Length);
                    foreach (Node node in nodes)
                    {
                        AddConfig10Dot6(data, node.Location.X);
                        AddConfig10Dot6(data, node.Location.Y);
                        AddConfig10Dot6(data, node.Width / 2.0);
                    }
                    if (dspVersion >= SensorSupport.v200)
                    {
                        data.Add((byte)lane.ProtectedPhase);	// -1 (none) is sent as 255
                        data.Add((byte)lane.PermissivePhase);
                    }
                }

                // Location, description and approach as ASCII with trailing NULs trimmed, each
                // followed by one zero byte.
                foreach (string text in new string[] { settings.Location, settings.Description, settings.Approach })
                {
                    data.AddRange(System.Text.Encoding.ASCII.GetBytes(text.TrimEnd((char)0)));
                    data.Add(0);
                }
                // Settings block; some fields depend on the firmware date, e.g. the washout time
                // takes two bytes from v201b and one before.
                AddConfigInt(data, settings.Orientation, 4);
                data.Add((byte)settings.RFChannel);
                AddConfigInt(data, settings.WashoutTime, (dspVersion >= SensorSupport.v201b) ? 2 : 1);
                for (int i = 0; i < 2; i++)
                {
                    AddConfigInt(data, settings.Port[i].ResponseDelay, 2);
                }
                AddConfig10Dot6(data, settings.Height);
                for (int i = 0; i < 2; i++)
                {
                    data.Add((byte)settings.Port[i].BaudRate);
                }
                data.Add((byte)Math.Round(settings.MinChannelWidth * 10));
                data.Add((byte)Math.Round(settings.MinPulseWidth * 10));
                // Data source in the low four bits and the push setting from bit 4 up; the
                // presence update time is sent divided by 4, so 100 goes as 25.
                data.Add((byte)(((int)settings.Source & 0x0F) | ((int)settings.DataPush << 4)));
                data.Add((byte)(settings.PresenceUpdateTime / 4));
                // Flag bits 0-5 are snow, blind sensor, units, queue forming, current port and
                // replay installed; v211Alpha adds bit 6 and v220Alpha bit 7 below.
                int flags = (settings.SnowAlgorithms ? 0x01 : 0) | (settings.BlindSensor ? 0x02 : 0) | (((int)settings.Units & 0x01) << 2)
                    | (settings.QueueForming ? 0x08 : 0) | ((settings.CurrentPort & 0x01) << 4) | (settings.ReplayInstalled ? 0x20 : 0);
                if (dspVersion >= SensorSupport.v211Alpha)
                {
                    flags |= settings.PossiblyBlindCheck ? 0x40 : 0;
                }
                data.Add((byte)flags);
                if (dspVersion >= SensorSupport.v220Alpha)
                {
                    // Bit 7 is ORed into the flags byte just added, before the v220Alpha fields
                    // are appended.
                    data[data.Count - 1] |= (byte)(settings.AdaptiveFilter ? 0x80 : 0);
                    data.Add((byte)((settings.ChannelInactiveFailsafe ? 0x01 : 0) | (settings.NewTrackStopBar ? 0x02 : 0)));
                    AddConfigInt(data, settings.ChannelInactiveTime, 3);
                    AddConfig10Dot6(data, settings.MinDetectionInactiveTime);
                    AddConfigInt(data, settings.TrackHoldTime, 2);
                    data.Add((byte)settings.DiagnosticPush);
                }

                _configParts = InParts(data);
            }
            return NextPart(request, _configParts);
        }

        /// <summary>
        /// Appends the low length bytes of value, most significant first: 0x012345 with length 2
        /// gives 0x23, 0x45; higher bytes are dropped and negatives go as two's complement.
        /// </summary>
        private static void AddConfigInt(List<byte> data, int value, int length)
        {
            for (int i = length - 1; i >= 0; i--)
            {
                data.Add((byte)(value >> (i * 8)));
            }
        }

        /// <summary>
        /// Fixed point with 6 fraction bits: value × 64 truncated toward zero, in two bytes.
        /// Example: 12.5 gives 800, bytes 0x03, 0x20; negatives go as two's complement, and 1024 or
        /// more loses its high bits.
        /// </summary>
        private static void AddConfig10Dot6(List<byte> data, double value)
        {
            AddConfigInt(data, (int)(value * 64), 2);
        }

        // a long answer's data in the parts of at most 200 bytes that are sent one per request
        private static List<byte[]> InParts(List<byte> data)
        {
            // Example: 450 bytes make parts of 200, 200 and 50; empty data makes no parts.
            List<byte[]> parts = new List<byte[]>();
            for (int i = 0; i < data.Count; i += 200)
            {
                parts.Add(data.GetRange(i, Math.Min(200, data.Count - i)).ToArray());
            }
            return parts;
        }

        /// <summary>
        /// Builds a reply on the request's buffer carrying the front part and removes it from the
        /// list. The sub ID is the count before removal, so three parts go out with sub IDs 3, 2
        /// and 1. The list must still hold a part, or parts[0] throws.
        /// </summary>
        private static Packet NextPart(Packet request, List<byte[]> parts)
        {
            Packet response = new Packet(request.Proto, request.Buffer);
            response.Payload.MsgSubID = (byte)parts.Count;	// the first part: how many there are
            response.Payload.Data = parts[0];
            parts.RemoveAt(0);
            return response;
        }

        private Packet IDConfiguration(Packet request)
        {
            // Three-byte big-endian sensor ID: ID 0x012345 gives 0x01, 0x23, 0x45. Reading
            // VirtualSensor.ID inside try makes a missing virtual sensor fall back to the fixed ID
            // below.
            IDConfigurationGetMsg idMsg = new IDConfigurationGetMsg();
            idMsg.RequestPacket = request;
            idMsg.RequestPacket.Payload.Data = new byte[3];
            int sensorID = -1;
            try
            {
                sensorID = this.VirtualSensor.ID;
            }
            catch
            {
                sensorID = 16777214;
            }
            idMsg.RequestPacket.Payload.Data[2] = (byte)(sensorID);
            idMsg.RequestPacket.Payload.Data[1] = (byte)(sensorID >> 8);
            idMsg.RequestPacket.Payload.Data[0] = (byte)(sensorID >> 16);
            return idMsg.RequestPacket;
        }

        private Packet ZoneConfig(Packet request)
        {
            // Write: the zone parsed from the request replaces the one at the sub ID index, and
            // every channel machine is reset to off so outputs restart under the new zone; zone
            // machines and timers are left as they are. Read: the zone at the sub ID, or a new
            // Zone without a virtual sensor.
            if (request.Payload.Access == AccessType.write)
            {
                ZoneConfigGetMsg zoneMsgGet = new ZoneConfigGetMsg(0x00);
                zoneMsgGet.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Zones[(int)zoneMsgGet.ResponsePacket.Payload.MsgSubID] = zoneMsgGet.Zone;
                }
                ZoneConfigGetMsg zoneMsg = new ZoneConfigGetMsg((int)zoneMsgGet.ResponsePacket.Payload.MsgSubID);
                zoneMsg.ResponsePacket = request;
                zoneMsg.ResponsePacket.Payload.Data = new byte[2];
				if (this._presenceStateMachineState != null)
				{
					for (int i = 0; i < this._presenceStateMachineState.Length; i++)
					{
						ResetChannelOutput(i);
					}
				}
                return zoneMsg.ResponsePacket;
            }
            else
            {
                ZoneConfigSetMsg zoneMsg = new ZoneConfigSetMsg(0x00);
                zoneMsg.RequestPacket = request;
                if (this.VirtualSensor != null)
                {
                    zoneMsg.Zone = this.VirtualSensor.Zones[(int)zoneMsg.RequestPacket.Payload.MsgSubID];
                }
                else
                {
                    zoneMsg.Zone = new Zone();
                }
                return zoneMsg.RequestPacket;
            }
        }

        private Packet SavedLanes(Packet request)
        {
            // Same as ZoneConfig for VirtualSensor.Lanes, without resetting channel machines.
            if (request.Payload.Access == AccessType.write)
            {
                SavedPathGetMsg laneMsgGet = new SavedPathGetMsg(0x00);
                laneMsgGet.ResponsePacket = request;
                if (VirtualSensor != null)
                {
                    this.VirtualSensor.Lanes[laneMsgGet.ResponsePacket.Payload.MsgSubID] = laneMsgGet.Lane;
                }
                SavedPathGetMsg laneMsg = new SavedPathGetMsg(laneMsgGet.ResponsePacket.Payload.MsgSubID);
                laneMsg.ResponsePacket = request;
                laneMsg.ResponsePacket.Payload.Data = new byte[2];
                return laneMsg.ResponsePacket;
            }
            else
            {
                SavedPathSetMsg laneMsg = new SavedPathSetMsg(0x00);
                laneMsg.RequestPacket = request;
                if (this.VirtualSensor != null)
                {
                    laneMsg.Lane = this.VirtualSensor.Lanes[(int)laneMsg.RequestPacket.Payload.MsgSubID];
                }
                else
                {
                    laneMsg.Lane = new Lane();
                }
                return laneMsg.RequestPacket;
            }
        }

        private Packet AutoLanes(Packet request)
        {
			// Read only: the learned lane at the sub ID if there is one, otherwise the message
			// goes back without a lane set; writes get no reply.
			if (request.Payload.Access == 0x00)
			{
				AutoPathSetMsg laneMsg = new AutoPathSetMsg(0x00);
				laneMsg.RequestPacket = request;
				if (laneMsg.RequestPacket.Payload.MsgSubID < this._autoLaneCfg.Count)
				{
					laneMsg.Lane = this._autoLaneCfg[laneMsg.RequestPacket.Payload.MsgSubID];
				}
				return laneMsg.RequestPacket;
			}
			else
			{
				return null;
			}
        }
        

        private Packet ChannelConfig(Packet request)
        {
            // A write stores the channel at the sub ID index, then resets the machine of the
            // channel's own ID, which ResetChannelOutput ignores past 15.
            if (request.Payload.Access == AccessType.write)
            {
                ChannelConfigGetMsg channelMsgGet = new ChannelConfigGetMsg(0x00);
                channelMsgGet.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Channels[(int)channelMsgGet.ResponsePacket.Payload.MsgSubID] = channelMsgGet.Channel;
                }

                ChannelConfigGetMsg channelMsg = new ChannelConfigGetMsg((int)channelMsgGet.ResponsePacket.Payload.MsgSubID);
                channelMsg.ResponsePacket = request;
                channelMsg.ResponsePacket.Payload.Data = new byte[2];

                this.ResetChannelOutput(channelMsgGet.Channel.ID);
                return channelMsg.ResponsePacket;
            }
            else
            {
                ChannelConfigSetMsg channelMsg = new ChannelConfigSetMsg(0x00);
                channelMsg.RequestPacket = request;
                if (this.VirtualSensor != null)
                {
                    channelMsg.Channel = this.VirtualSensor.Channels[(int)channelMsg.RequestPacket.Payload.MsgSubID];
                }
                else
                {
                    channelMsg.Channel = new Channel();
                }
                return channelMsg.RequestPacket;
            }
        }

		private Packet ThresholdConfig(Packet request)
		{
			// Threshold bins per sub ID; a read without a virtual sensor returns 80 zero bins.
			if (request.Payload.Access == AccessType.write)
			{
				ThresholdTuningGetMsg thresholdMsgTemp = new ThresholdTuningGetMsg(0x00);
				thresholdMsgTemp.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
                    this.VirtualSensor.Settings.Thresholds[(int)thresholdMsgTemp.ResponsePacket.Payload.MsgSubID] = thresholdMsgTemp.Bins;
				}

				ThresholdTuningGetMsg thresholdMsg = new ThresholdTuningGetMsg((int)thresholdMsgTemp.ResponsePacket.Payload.MsgSubID);
				thresholdMsg.ResponsePacket = request;
                thresholdMsg.ResponsePacket.Payload.Data = new byte[2];
                
				return thresholdMsg.ResponsePacket;
			}
			else
			{
				ThresholdTuningSetMsg thresholdMsg = new ThresholdTuningSetMsg(0x00);
				thresholdMsg.RequestPacket = request;
				if (this.VirtualSensor != null)
				{
                    thresholdMsg.Bins = this.VirtualSensor.Settings.Thresholds[(int)thresholdMsg.RequestPacket.Payload.MsgSubID];
				}
				else
				{
					thresholdMsg.Bins = new int[80];
				}
				return thresholdMsg.RequestPacket;
			}
		}

        private Packet SerialNumber(Packet request)
        {	
            // 16-byte payload for the serial text; without a virtual sensor a fixed text is sent.
            SerialNumberGetMsg serialMsg = new SerialNumberGetMsg();
            serialMsg.ResponsePacket = request;
            serialMsg.ResponsePacket.Payload.Data = new byte[16];

            if (this.VirtualSensor != null)
            {
                serialMsg.SerialNumber = this.VirtualSensor.SerialNumber;
            }
            else
            {
                serialMsg.SerialNumber = "SS225 U1000000000";
            }

            return serialMsg.ResponsePacket;
        }

        private Packet UIOrientation(Packet request)
        {
            // A write stores the orientation from the request. The read reply is built on a fresh
            // message's packet with a four-byte payload, not on the request, and reports 0 without
            // a virtual sensor.
            if (request.Payload.Access == AccessType.write)
            {
                UIOrientationGetMsg UIorientMsg = new UIOrientationGetMsg();
                UIorientMsg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Settings.Orientation = UIorientMsg.Orientation;
                }
				UIOrientationSetMsg UIsetMsg = new UIOrientationSetMsg();
                UIsetMsg.ResponsePacket = request;
				UIsetMsg.RequestPacket.Payload.Data = new byte[2];
                return UIsetMsg.RequestPacket;
            }
            else
            {
                UIOrientationSetMsg UIorientMsg = new UIOrientationSetMsg();
                UIorientMsg.RequestPacket.Payload.Data = new byte[4];

                if (this.VirtualSensor != null)
                {
                    UIorientMsg.Orientation = this.VirtualSensor.Settings.Orientation;
                }
                else
                {

                    UIorientMsg.Orientation = 0;
                }

                return UIorientMsg.RequestPacket;
            }
        }

		/// <summary>
		/// Push configuration: a read reports it in one byte, uart_1 without a virtual sensor; a
		/// write stores it.
		/// </summary>
		private Packet DataPort(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				DataPortSetMsg msg = new DataPortSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[1];
				if (this.VirtualSensor != null)
				{
					msg.DataPort = this.VirtualSensor.Settings.DataPush;
				}
				else
				{
                    msg.DataPort = PushCfg.uart_1;
				}
				return msg.RequestPacket;
			}
			else
			{
				DataPortGetMsg getMsg = new DataPortGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.DataPush = getMsg.DataPort;
				}
				DataPortSetMsg msg = new DataPortSetMsg();
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		/// <summary>
		/// Stores the enable flag parsed from the request and acknowledges with two zero bytes.
		/// </summary>
		private Packet PushEnable(Packet request)
		{
			PushEnableDisableSetMsg msg = new PushEnableDisableSetMsg();
			msg.RequestPacket = request;
			this._pushEnabled = msg.Enabled;
			msg.RequestPacket.Payload.Data = new byte[2];
			return msg.RequestPacket;
		}

        /// <summary>
        /// Data source setting: one byte on read, antenna without a virtual sensor; a write stores
        /// it.
        /// </summary>
        private Packet DataSource(Packet request)
        {            
			if (request.Payload.Access == 0x00)
			{
				DataSourceSetMsg msg = new DataSourceSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[1];
				if (this.VirtualSensor != null)
				{
					msg.Source = this.VirtualSensor.Settings.Source;
				}
				else
				{
					msg.Source = SSMXProtocol.DataSource.antenna;
				}


				return msg.RequestPacket;
			}
			else
			{
				DataSourceGetMsg getMsg = new DataSourceGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.Source = getMsg.Source;
				}
				DataSourceSetMsg msg = new DataSourceSetMsg();
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
        }

        /// <summary>
        /// Read: byte 0 is the current self-test state and byte 1 is 1 when the replay thread has
        /// stopped. A write starts a test: the state becomes running, the next read reports
        /// running, and that read moves it to finished.
        /// </summary>
        private Packet SelfTests(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
				SelfTestResultsMsg msg = new SelfTestResultsMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
                msg.RequestPacket.Payload.Data[0] = this._selfTestResults;
                if (this._selfTestResults == (byte)SelfTestResultsMsg.SelfTestState.running)
                    this._selfTestResults = (byte)SelfTestResultsMsg.SelfTestState.finished; // the run's tests are over by the next poll
                byte reserved = 0x00;
				if (this._logReplayThreadKilled)
				{
					reserved = 0x01;
				}
                msg.RequestPacket.Payload.Data[1] = reserved;
				return msg.RequestPacket;
            }
            else
            {
                SelfTestRunMsg msg = new SelfTestRunMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                this._selfTestResults = (byte)SelfTestResultsMsg.SelfTestState.running;
				return msg.RequestPacket;
            }
        }

        /// <summary>
        /// Sub ID 0 is the minimum channel width, any other the minimum pulse width, in seconds,
        /// with 0.2 s reported without a virtual sensor. ChannelZoneOutput reads the same-named
        /// settings from SSXDriver.CurrentSensor for min_duration and pulse length.
        /// </summary>
        private Packet SystemPulseWidths(Packet request)
        {
            
            if (request.Payload.Access == 0x00)
            {
                SystemPulseWidthSetMsg msg = new SystemPulseWidthSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[1];
                //channel
                if (request.Payload.MsgSubID == 0)
                {
                    if (this.VirtualSensor != null)
                    {
                        msg.PulseWidth = this.VirtualSensor.Settings.MinChannelWidth;
                    }
                    else
                    {
                        msg.PulseWidth = .2;
                    }
                }
                //detection
                else
                {
                    if (this.VirtualSensor != null)
                    {
                        msg.PulseWidth = this.VirtualSensor.Settings.MinPulseWidth;
                    }
                    else
                    {
                        msg.PulseWidth = .2;
                    }
                }
                return msg.RequestPacket;
            }
            else
            {
                SystemPulseWidthGetMsg getMsg = new SystemPulseWidthGetMsg();
                getMsg.ResponsePacket = request;
                //channel
                if (request.Payload.MsgSubID == 0)
                {
                    if (this.VirtualSensor != null)
                    {
                        this.VirtualSensor.Settings.MinChannelWidth = getMsg.PulseWidth;
                    }
                }
                //detection
                else
                {
                    if (this.VirtualSensor != null)
                    {
                        this.VirtualSensor.Settings.MinPulseWidth = getMsg.PulseWidth;
                    }
                }
                DataSourceSetMsg msg = new DataSourceSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                return msg.RequestPacket;
            }
        }

		/// <summary>
		/// A read reports Metric only for Metric and Standard for anything else; a write stores the
		/// parsed units.
		/// </summary>
		private Packet MeasurementUnits(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				MeasurementUnitsSetMsg msg = new MeasurementUnitsSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[1];
				if (this.VirtualSensor != null)
				{
					if (VirtualSensor.Settings.Units == SSMXProtocol.MeasurementUnits.Metric)
					{
						msg.Units = SSMXProtocol.MeasurementUnits.Metric;
					}
					else
					{
						msg.Units = SSMXProtocol.MeasurementUnits.Standard;
					}
				}
				else
				{
					msg.Units = SSMXProtocol.MeasurementUnits.Standard;
				}
				return msg.RequestPacket;
			}
			else
			{
				MeasurementUnitsGetMsg getMsg = new MeasurementUnitsGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.Units = getMsg.Units;
				}
				MeasurementUnitsSetMsg msg = new MeasurementUnitsSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		/// <summary>
		/// Two-byte washout time; 15 without a virtual sensor.
		/// </summary>
		private Packet WashoutTime(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				WashoutTimeSetMsg msg = new WashoutTimeSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				if (this.VirtualSensor != null)
				{
					msg.WashoutTime = this.VirtualSensor.Settings.WashoutTime;
				}
				else
				{
					msg.WashoutTime = 15;
				}
				return msg.RequestPacket;
			}
			else
			{
				WashoutTimeGetMsg getMsg = new WashoutTimeGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.WashoutTime = getMsg.WashoutTime;
				}
				WashoutTimeSetMsg msg = new WashoutTimeSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		/// <summary>
		/// Snow setting in one byte, false without a virtual sensor; a write stores it.
		/// </summary>
		private Packet SnowAlgorithm(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				SnowAlgorithmSetMsg msg = new SnowAlgorithmSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[1];
				if (this.VirtualSensor != null)
				{
					msg.SnowAlgorithm = this.VirtualSensor.Settings.SnowAlgorithms;
				}
				else
				{
					msg.SnowAlgorithm = false;
				}
				return msg.RequestPacket;
			}
			else
			{
				SnowAlgorithmGetMsg getMsg = new SnowAlgorithmGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.SnowAlgorithms = getMsg.SnowAlgorithm;
				}
				SnowAlgorithmSetMsg msg = new SnowAlgorithmSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		/// <summary>
		/// Sub ID 0x01 selects the possibly-blind check and any other sub ID the stopped-working
		/// flag, on both read and write.
		/// </summary>
		private Packet BlindSensorCheck(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				BlindSensorSetMsg msg = new BlindSensorSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[1];
				if (this.VirtualSensor != null)
				{
					if (request.Payload.MsgSubID == 0x01)//possibly blind check
					{
						msg.BlindSensor = this.VirtualSensor.Settings.PossiblyBlindCheck;
					}
					else//stopped working
					{
						msg.BlindSensor = this.VirtualSensor.Settings.BlindSensor;
					}
				}
				else
				{
					msg.BlindSensor = false;
				}
				return msg.RequestPacket;
			}
			else
			{
				BlindSensorGetMsg getMsg = new BlindSensorGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					if (request.Payload.MsgSubID == 0x01)//possibly blind check
					{
						this.VirtualSensor.Settings.PossiblyBlindCheck = getMsg.BlindSensor;
					}
					else//stopped working
					{
						this.VirtualSensor.Settings.BlindSensor = getMsg.BlindSensor;
					}
				}
				BlindSensorSetMsg msg = new BlindSensorSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}
        /// <summary>
        /// The tracker handlers build OutputStateWithTrackersGetMsg from SSXDriver.CurrentSensor's
        /// copy of this setting.
        /// </summary>
        private Packet UseConstrainedTracks(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
                UseConstrainedTrackersSetMsg msg = new UseConstrainedTrackersSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[1];
                if (this.VirtualSensor != null)
                {
                    msg.UseConstrainedTrackers = this.VirtualSensor.Settings.UseConstrainedTracks;
                }
                else
                {
                    msg.UseConstrainedTrackers = false;
                }
                return msg.RequestPacket;
            }
            else
            {
                UseConstrainedTrackersGetMsg getMsg = new UseConstrainedTrackersGetMsg();
                getMsg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Settings.UseConstrainedTracks = getMsg.UseConstrainedTrackers;
                }
                UseConstrainedTrackersSetMsg msg = new UseConstrainedTrackersSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                return msg.RequestPacket;
            }
        }
        /// <summary>
        /// Read: every slot starts at -1 so lanes past the sensor's list report no phase, and the
        /// first MAX_LANES lanes fill the rest. Write: each lane's pair is copied while both arrays
        /// have an entry for it.
        /// </summary>
        private Packet PhaseMap(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
                PhaseMapSetMsg msg = new PhaseMapSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2 * SensorInfo.MAX_LANES];	// a read request carries no data: room for the ten lanes' phase pairs
                int[] protectedPhases = new int[SensorInfo.MAX_LANES];
                int[] permissivePhases = new int[SensorInfo.MAX_LANES];
                for (int i = 0; i < protectedPhases.Length; i++)
                {
                    protectedPhases[i] = -1;
                    permissivePhases[i] = -1;
                }
                if (this.VirtualSensor != null)
                {
                    for (int i = 0; i < this.VirtualSensor.Lanes.Count; i++)
                    {
                        if (i < protectedPhases.Length)
                        {
                            protectedPhases[i] = this.VirtualSensor.Lanes[i].ProtectedPhase;
                            permissivePhases[i] = this.VirtualSensor.Lanes[i].PermissivePhase;
                        }
                    }
                }
                msg.ProtectedPhases = protectedPhases;
                msg.PermissivePhases = permissivePhases;
                return msg.RequestPacket;
            }
            else
            {
                PhaseMapGetMsg msg = new PhaseMapGetMsg();
                msg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    for (int i = 0; i < this.VirtualSensor.Lanes.Count; i++)
                    {
                        if (i < msg.ProtectedPhases.Length && i < msg.PermissivePhases.Length)
                        {
                            this.VirtualSensor.Lanes[i].ProtectedPhase = msg.ProtectedPhases[i];
                            this.VirtualSensor.Lanes[i].PermissivePhase = msg.PermissivePhases[i];
                        }
                    }
                }
                PhaseMapGetMsg msg2 = new PhaseMapGetMsg();
                msg2.RequestPacket = request;
                msg2.RequestPacket.Payload.Data = new byte[2];
                return msg2.RequestPacket;
            }
        }

        /// <summary>
        /// Queue forming flag in one byte, false without a virtual sensor; a write stores it.
        /// </summary>
        private Packet QueueForming(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
                QueueFormingSetMsg msg = new QueueFormingSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[1];
                if (this.VirtualSensor != null)
                {
                    msg.QueueForming = this.VirtualSensor.Settings.QueueForming;
                }
                else
                {
                    msg.QueueForming = false;
                }
                return msg.RequestPacket;
            }
            else
            {
                QueueFormingGetMsg getMsg = new QueueFormingGetMsg();
                getMsg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Settings.QueueForming = getMsg.QueueForming;
                }
                QueueFormingGetMsg msg = new QueueFormingGetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                return msg.RequestPacket;
            }
        }

		/// <summary>
		/// One byte, 100 without a virtual sensor; SensorConfig sends the same setting divided by
		/// 4.
		/// </summary>
		private Packet PresenceUpdateTime(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				PresenceUpdateTimeSetMsg msg = new PresenceUpdateTimeSetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[1];
				if (this.VirtualSensor != null)
				{
					msg.PresenceUpdateTime = this.VirtualSensor.Settings.PresenceUpdateTime;
				}
				else
				{
					msg.PresenceUpdateTime = 100;
				}
				return msg.RequestPacket;
			}
			else
			{
				PresenceUpdateTimeGetMsg getMsg = new PresenceUpdateTimeGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					this.VirtualSensor.Settings.PresenceUpdateTime = getMsg.PresenceUpdateTime;
				}
				PresenceUpdateTimeGetMsg msg = new PresenceUpdateTimeGetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}


        /// <summary>
        /// Adaptive filter flag in one byte, false without a virtual sensor; a write stores it.
        /// </summary>
        private Packet AdaptiveFilter(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
                AdaptiveFilterSetMsg msg = new AdaptiveFilterSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[1];
                if (this.VirtualSensor != null)
                {
                    msg.AdaptiveFilter = this.VirtualSensor.Settings.AdaptiveFilter;
                }
                else
                {
                    msg.AdaptiveFilter = false;
                }
                return msg.RequestPacket;
            }
            else
            {
                AdaptiveFilterGetMsg getMsg = new AdaptiveFilterGetMsg();
                getMsg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Settings.AdaptiveFilter = getMsg.AdaptiveFilter;
                }
                AdaptiveFilterGetMsg msg = new AdaptiveFilterGetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                return msg.RequestPacket;
            }
        }

        /// <summary>
        /// Two-byte track hold time, with a fixed value without a virtual sensor; a write stores
        /// it.
        /// </summary>
        private Packet TrackHoldTime(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
                TrackHoldTimeSetMsg msg = new TrackHoldTimeSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                if (this.VirtualSensor != null)
                {
                    msg.TrackHoldTime = this.VirtualSensor.Settings.TrackHoldTime;
                }
                else
                {
                    msg.TrackHoldTime = 357;
                }
                return msg.RequestPacket;
            }
            else
            {
                TrackHoldTimeGetMsg getMsg = new TrackHoldTimeGetMsg();
                getMsg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Settings.TrackHoldTime = getMsg.TrackHoldTime;
                }
                TrackHoldTimeGetMsg msg = new TrackHoldTimeGetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                return msg.RequestPacket;
            }
        }

        /// <summary>
        /// New-track stopbar flag in one byte, false without a virtual sensor; a write stores it.
        /// </summary>
        private Packet NewTracksStopBar(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
                NewTrackStopBarSetMsg msg = new NewTrackStopBarSetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[1];
                if (this.VirtualSensor != null)
                {
                    msg.NewTrackStopBar = this.VirtualSensor.Settings.NewTrackStopBar;
                }
                else
                {
                    msg.NewTrackStopBar = false;
                }
                return msg.RequestPacket;
            }
            else
            {
                NewTrackStopBarGetMsg getMsg = new NewTrackStopBarGetMsg();
                getMsg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Settings.NewTrackStopBar = getMsg.NewTrackStopBar;
                }
                NewTrackStopBarGetMsg msg = new NewTrackStopBarGetMsg();
                msg.RequestPacket = request;
                msg.RequestPacket.Payload.Data = new byte[2];
                return msg.RequestPacket;
            }
        }

		/// <summary>
		/// Sub ID 0x00 is the on/off flag in one byte; any other sub ID carries the inactive time
		/// and minimum detection time in five bytes, 120 and 1.0 without a virtual sensor.
		/// </summary>
		private Packet ChannelInactiveFailsafe(Packet request)
		{
			if (request.Payload.Access == 0x00)
			{
				ChannelInactiveSetMsg msg = new ChannelInactiveSetMsg();
				msg.RequestPacket = request;
				if (request.Payload.MsgSubID == 0x00)
				{
					msg.RequestPacket.Payload.Data = new byte[1];
					if (this.VirtualSensor != null)
					{
						msg.ChannelInactive = this.VirtualSensor.Settings.ChannelInactiveFailsafe;
					}
					else
					{
						msg.ChannelInactive = false;
					}
				}
				else
				{
					msg.RequestPacket.Payload.Data = new byte[5];
					ChannelInactiveSettings ciSettings = new ChannelInactiveSettings();
					if (this.VirtualSensor != null)
					{
						ciSettings.InactiveTime = this.VirtualSensor.Settings.ChannelInactiveTime;
						ciSettings.MinDetectionTime = this.VirtualSensor.Settings.MinDetectionInactiveTime;
					}
					else
					{
						ciSettings.InactiveTime = 120;
						ciSettings.MinDetectionTime = 1.0;
					}
					msg.Settings = ciSettings;
				}
				return msg.RequestPacket;
			}
			else
			{
				ChannelInactiveGetMsg getMsg = new ChannelInactiveGetMsg();
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					if (request.Payload.MsgSubID == 0x00)
					{
						this.VirtualSensor.Settings.ChannelInactiveFailsafe = getMsg.ChannelInactive;
					}
					else
					{
						ChannelInactiveSettings ciSettings = getMsg.Settings;
						this.VirtualSensor.Settings.ChannelInactiveTime = ciSettings.InactiveTime;
						this.VirtualSensor.Settings.MinDetectionInactiveTime = ciSettings.MinDetectionTime;
					}
				}
				ChannelInactiveGetMsg msg = new ChannelInactiveGetMsg();
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		private Packet ChannelSpeed(Packet request)
		{
			// The sub ID is the channel index; an index past the channel list leaves the speeds as
			// the message holds them on read and changes nothing on write.
			int x = request.Payload.MsgSubID;
			if (request.Payload.Access == 0x00)
			{
				ChannelSpeedSetMsg msg = new ChannelSpeedSetMsg(x);
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[4];
				if (this.VirtualSensor != null)
				{
					if (x < this.VirtualSensor.Channels.Count)
					{
						msg.MinSpeed = this.VirtualSensor.Channels[x].MinSpeed;
						msg.MaxSpeed = this.VirtualSensor.Channels[x].MaxSpeed;
					}
				}
				return msg.RequestPacket;
			}
			else
			{
				ChannelSpeedGetMsg getMsg = new ChannelSpeedGetMsg(x);
				getMsg.ResponsePacket = request;
				if (this.VirtualSensor != null)
				{
					if (x < this.VirtualSensor.Channels.Count)
					{
						this.VirtualSensor.Channels[x].MinSpeed = getMsg.MinSpeed;
						this.VirtualSensor.Channels[x].MaxSpeed = getMsg.MaxSpeed;
					}
				}
				ChannelSpeedGetMsg msg = new ChannelSpeedGetMsg(x);
				msg.RequestPacket = request;
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
			}
		}

		/// <summary>
		/// Acknowledged with two zero bytes; nothing is stored.
		/// </summary>
		private Packet UserChannelMode(Packet request)
		{
			UserChannelModeSetMsg msg = new UserChannelModeSetMsg();
			msg.RequestPacket = request;
			msg.RequestPacket.Payload.Data = new byte[2];
			return msg.RequestPacket;
		}

		/// <summary>
		/// One data byte of 0xFF.
		/// </summary>
		private Packet GetThisUARTID(Packet request)
		{
			UARTIDGetMsg msg = new UARTIDGetMsg();
			msg.RequestPacket = request;
			msg.RequestPacket.Payload.Data = new byte[]{0xFF};
			return msg.RequestPacket;
		}

        /// <summary>
        /// RF channel setting: a read reports it, 0 without a virtual sensor; a write stores it.
        /// </summary>
        private Packet RadarChannel(Packet request)
        {
            if (request.Payload.Access == 0x00)
            {
                RadarChannelSetMsg msg = new RadarChannelSetMsg();
                msg.RequestPacket = request;
                if (this.VirtualSensor != null)
                {
                    msg.Channel = this.VirtualSensor.Settings.RFChannel;
                }
                else
                {
                    msg.Channel = 0x00;
                }
                return msg.RequestPacket;
            }
            else
            {
				RadarChannelGetMsg getMsg = new RadarChannelGetMsg();
				getMsg.ResponsePacket = request;
                if (this.VirtualSensor != null)
                {
                    this.VirtualSensor.Settings.RFChannel = getMsg.Channel;
                }
				RadarChannelSetMsg msg = new RadarChannelSetMsg();
				msg.RequestPacket.Payload.Data = new byte[2];
				return msg.RequestPacket;
            }
        }

        /// <summary>
        /// One zero data byte.
        /// </summary>
        private Packet ReplayHWInstalled(Packet request)
        {
            ReplayHWInstalledGetMsg msg = new ReplayHWInstalledGetMsg();
            msg.RequestPacket = request;
            msg.RequestPacket.Payload.Data = new byte[1];
            return msg.RequestPacket;
        }

        /// <summary>
        /// Returns a new message's packet; the request is not used.
        /// </summary>
        private Packet ExpansionModuleID(Packet request)
        {
            ExpansionModuleIDGetMsg msg = new ExpansionModuleIDGetMsg();
            return msg.RequestPacket;
        }

        private Packet GetUnconstrainedTrackers(Packet request)
        {
            UnconstrainedTrackersGetMsg trackerMsg = null;
            // Formats trackers for CurrentSensor's DSP firmware date. The list is copied into an
            // array under the mutex so the replay thread can refill _trackers while the message is
            // built; before replay starts the message carries no trackers.
            trackerMsg = new UnconstrainedTrackersGetMsg(SSXDriver.CurrentSensor.DspVersion);

            trackerMsg.ResponsePacket = request;
            if (_trackers != null)
            {
                _trackersMutex.WaitOne();
                FileTracker[] t1 = new FileTracker[_trackers.Count];
                _trackers.CopyTo(t1, 0);
                _trackersMutex.ReleaseMutex();
                trackerMsg.Trackers = t1;
            }
            return trackerMsg.ResponsePacket;
        }

        private Packet GetConstrainedTrackers(Packet request)
        {
            // Read: constrained trackers are copied into _requestedTrackers; SetTrackers returns
            // how many fit in this message, and that many are removed from the front. Other access
            // values send the leftovers in an OutputStateWithTrackersGetMsg.
            if (request.Payload.Access == 0x00)
            {
                TrackersGetMsg trackerMsg = null;
                trackerMsg = new TrackersGetMsg();
                trackerMsg.ResponsePacket = request;
                _requestedTrackers = new ArrayList();

                if (_trackers != null)
                {
                    _trackersMutex.WaitOne();
                    FileTracker[] t1 = new FileTracker[_trackers.Count];
                    _trackers.CopyTo(t1, 0);
                    for (int i = 0; i < t1.Length; i++)
                    {
                        if (t1[i]._constrained)
                        {
                            _requestedTrackers.Add(t1[i]);
                        }
                    }
                    _trackersMutex.ReleaseMutex();

                    int setTrackerValue = trackerMsg.SetTrackers(_requestedTrackers);
                    for (int j = 0; j < setTrackerValue; j++)
                    {
                        _requestedTrackers.RemoveAt(0);
                    }
                }
                trackerMsg.RequestPacket.Payload.MsgSubID = 0x01;
                return trackerMsg.ResponsePacket;
            }
            else
            {
                OutputStateWithTrackersGetMsg msg = null;
                msg = new OutputStateWithTrackersGetMsg(SSXDriver.CurrentSensor.Settings.UseConstrainedTracks);

                if (_requestedTrackers != null && _requestedTrackers.Count > 0)
                {
                    int setTrackerValue = msg.SetTrackers(_requestedTrackers);
                    for (int j = 0; j < setTrackerValue; j++)
                    {
                        _requestedTrackers.RemoveAt(0);
                    }
                }
                msg.ResponsePacket.Payload.MsgSubID = 0x01;
                return msg.ResponsePacket;
            }
        }

        private Packet GetOutputStatePlusTrackers(Packet request, bool multipart)
		{
			// A first read takes the constrained trackers and the outputs in one mutex hold, so
			// both come from the same frame, and marks the reply with sub ID 0. Multipart calls
			// send trackers still in _requestedTrackers with sub ID 1, removing as many as
			// SetTrackers reports; a non-multipart write gets no reply.
			if (request.Payload.Access == 0x00 && !multipart)
			{
				OutputStateWithTrackersGetMsg msg = null;
                msg = new OutputStateWithTrackersGetMsg(SSXDriver.CurrentSensor.Settings.UseConstrainedTracks);
				msg.ResponsePacket = request;
				_requestedTrackers = new ArrayList();

				if (_trackers != null)
				{
					_trackersMutex.WaitOne();
					FileTracker[] t1 = new FileTracker[_trackers.Count];
					_trackers.CopyTo(t1, 0);
					for (int i = 0; i < t1.Length; i++)
					{
						if (t1[i]._constrained)
						{
							_requestedTrackers.Add(t1[i]);
						}
					}
					bool[] outputs = new bool[_channelZoneOutput.Length];
					_channelZoneOutput.CopyTo(outputs, 0);
					_trackersMutex.ReleaseMutex();
					msg.SetOutput(outputs, _requestedTrackers);
				}
				msg.ResponsePacket.Payload.MsgSubID = 0x00;
				return msg.ResponsePacket;
			}
			else if (multipart)
			{
				OutputStateWithTrackersGetMsg msg = null;
                msg = new OutputStateWithTrackersGetMsg(SSXDriver.CurrentSensor.Settings.UseConstrainedTracks);
                if (this._requestedTrackers != null && this._requestedTrackers.Count > 0)
                {
                    int setTrackerValue = msg.SetTrackers(this._requestedTrackers);
                    for (int j = 0; j < setTrackerValue; j++)
                    {
                        this._requestedTrackers.RemoveAt(0);
                    }
                }
                msg.ResponsePacket.Payload.MsgSubID = 0x01;
				return msg.ResponsePacket;
			}
			return null;
		}

		private Packet GetOutputState(Packet request)
		{
            // 34 bytes: a count of 16, the 16 channel outputs as 0 or 1, another count of 16, then
            // the 16 zone outputs. It reads _channelZoneOutput as it stands, so Start must have
            // run.
            OutputStateGetMsg msg = null;
            msg = new OutputStateGetMsg();
            msg.ResponsePacket = request;
            msg.RequestPacket.Payload.Data = new byte[34];
            int index = 0;
            int zoneOffset = 0;


            msg.RequestPacket.Payload.Data[index] = 16;
            index++;
            for (int i = 0; i < 16; i++)
            {
                if (_channelZoneOutput[i + zoneOffset])
                {
                    msg.RequestPacket.Payload.Data[index] = 0x01;
                }
                else
                {
                    msg.RequestPacket.Payload.Data[index] = 0x00;
                }
                index++;
            }

            zoneOffset = 16;
            msg.RequestPacket.Payload.Data[index] = 16;
            index++;
            for (int i = 0; i < 16; i++)
            {
                if (_channelZoneOutput[i + zoneOffset])
                {
                    msg.RequestPacket.Payload.Data[index] = 0x01;
                }
                else
                {
                    msg.RequestPacket.Payload.Data[index] = 0x00;
                }
                index++;
            }
            
            return msg.RequestPacket;
		}

        private Packet GetHistMode(Packet request)
        {
            // 80 big-endian 16-bit values, each 40.0 in 10.6 form: 40 × 64 = 2560 = 0x0A00, so
            // every pair is 0x0A, 0x00.
            EngHistModeGetMsg msg = new EngHistModeGetMsg();
            msg.ResponsePacket = request;
            float fTemp = 40.0f;
            msg.RequestPacket.Payload.Data = new byte[160];
            for (int i = 0; i < 160; i+=2)
            {
                int iTemp = (int)(fTemp *64.0f);
                msg.RequestPacket.Payload.Data[i] = (byte)(iTemp >> 8);
                msg.RequestPacket.Payload.Data[i + 1] = (byte)iTemp;
            }
            return msg.RequestPacket;
        }

        private Packet GetSensorThresholds(Packet request)
        {
            // Same layout with 49.0: 49 × 64 = 3136 = 0x0C40, so every pair is 0x0C, 0x40.
            EngThresholdsGetMsg msg = new EngThresholdsGetMsg();
            msg.ResponsePacket = request;
            float fTemp = 49.0f;
            msg.RequestPacket.Payload.Data = new byte[160];
            for (int i = 0; i < 160; i += 2)
            {
                int iTemp = (int)(fTemp * 64.0f);
                msg.RequestPacket.Payload.Data[i] = (byte)(iTemp >> 8);
                msg.RequestPacket.Payload.Data[i + 1] = (byte)iTemp;
            }
            return msg.RequestPacket;
        }

        /// <summary>
        /// DSP or RF board information: built when the firmware was, the sensor's serial number, no expansion strings.
        /// </summary>
        private Packet HardwareInformation(Packet request)
        {
            Packet response = new Packet(request.Proto, request.Buffer);
            response.Payload.Data = new byte[94];
            // The date bytes are the BCD fields VersionInformation last set; the serial starts at
            // byte 4, one byte per character and at most 30, and the remaining bytes stay zero.
            response.Payload.Data[0] = Convert.ToByte(_versionYear.Substring(0, 2), 16);
            response.Payload.Data[1] = Convert.ToByte(_versionYear.Substring(2), 16);
            response.Payload.Data[2] = Convert.ToByte(_versionMonth, 16);
            response.Payload.Data[3] = Convert.ToByte(_versionDay, 16);
            string serial = (this.VirtualSensor != null && this.VirtualSensor.SerialNumber != null) ? this.VirtualSensor.SerialNumber : "";
            for (int i = 0; i < serial.Length && i < 30; i++)
            {
                response.Payload.Data[4 + i] = (byte)serial[i];
            }
            return response;
        }

        /// <summary>
        /// An engineering count the simulator never has anything in: zero.
        /// </summary>
        private Packet EngineeringCount(Packet request)
        {
            // Two zero data bytes on a packet built from the request's buffer.
            Packet response = new Packet(request.Proto, request.Buffer);
            response.Payload.Data = new byte[2];
            return response;
        }

        /// <summary>
        /// Raw radar samples (EngRawDataGetMsg): the number set is kept and read back; the samples are all zero.
        /// </summary>
        private Packet RawData(Packet request)
        {
            Packet response = new Packet(request.Proto, request.Buffer);
            // Write: the count is the first three data bytes, big-endian, so 0x00, 0x01, 0x2C
            // gives 300. A read with sub ID 0 returns it in the same form; other reads return
            // Data[0] × 2 zero bytes, e.g. 100 for a request byte of 50.
            if (request.Payload.Access == AccessType.write)
            {
                _rawDataSamples = (request.Payload.Data[0] << 16) + (request.Payload.Data[1] << 8) + request.Payload.Data[2];
                response.Payload.Data = new byte[2];
            }
            else if (request.Payload.MsgSubID == 0x00)
            {
                response.Payload.Data = new byte[] { (byte)(_rawDataSamples >> 16), (byte)(_rawDataSamples >> 8), (byte)_rawDataSamples };
            }
            else
            {
                response.Payload.Data = new byte[request.Payload.Data[0] * 2];
            }
            return response;
        }

        private Packet GetAntennaCoefficients(Packet request)
        {
            AntennaCoefficientsGetMsg msg = new AntennaCoefficientsGetMsg();
            msg.ResponsePacket = request;
            // Four bytes per float, taken from BitConverter and reversed; on a little-endian host
            // that sends each most significant byte first. Without a virtual sensor, 16 zero
            // floats give 64 zero bytes.
            float[] coefficients = (this.VirtualSensor != null) ? this.VirtualSensor.AntennaCoefficients : new float[16];
            msg.ResponsePacket.Payload.Data = new byte[coefficients.Length * 4];
            for (int i = 0; i < coefficients.Length; i++)
            {
                byte[] bytes = BitConverter.GetBytes(coefficients[i]);
                for (int j = 0; j < 4; j++)
                {
                    msg.ResponsePacket.Payload.Data[i * 4 + j] = bytes[3 - j]; // most significant byte first
                }
            }
            return msg.ResponsePacket;
        }

        private Packet GetPga(Packet request)
        {
            EngPgaGetMsg msg = new EngPgaGetMsg();
            msg.ResponsePacket = request;
            // Sends the bit pattern of 1.0f most significant byte first: Buffer.BlockCopy moves
            // the float's four bytes into an int, and the mask moves one byte right per step. IEEE
            // 754 gives 1.0f as 0x3F800000, so the bytes are 0x3F, 0x80, 0x00, 0x00.
            float[] ftemp = new float[1];
            ftemp[0] = 1.0f;//stub
            int[] itemp = new int[1];
            uint mask = 0xFF000000;


            msg.RequestPacket.Payload.Data = new byte[4];
            Buffer.BlockCopy(ftemp, 0, itemp, 0, 4);
            for (int i = 0; i < 4; i++)
            {
                msg.RequestPacket.Payload.Data[i] = (byte)((itemp[0] & mask) >> ((3 - i) * 8));
                mask = mask >> 8;
            }
            return msg.RequestPacket;
        }

        /// <summary>
        /// 80 range bins of a beam, as EngClutterMapGetMsg, EngDominantActiveBinGetMsg and EngRadarImageGetMsg read them:
        /// the simulator has no radar returns, so all are zero. EngSingleRadarImageGetMsg (sub ID 0x10) asks for the
        /// whole frame, its reply's sub ID counting the packets: one, empty.
        /// </summary>
        private Packet RangeBins(Packet request)
        {
            Packet response = new Packet(request.Proto, request.Buffer);
            // NumRangeBins two-byte bins plus three more bytes, all zero.
            response.Payload.Data = new byte[SensorInfo.NumRangeBins * 2 + 3];
            if (request.Payload.MsgID == 0xE9 && request.Payload.MsgSubID == 0x10)
            {
                response.Payload.MsgSubID = 1;
            }
            return response;
        }

        /// <summary>
        /// Trackers, zones and channels in one message (TrackZonesChannelsGetMsg): the channel and zone outputs,
        /// the constrained trackers by their center and length along their lane, the others by location, no ghost tracks.
        /// It is sent in parts: the first part's sub ID counts the parts (SSXPacket receives the rest).
        /// </summary>
        private Packet TrackZonesChannels(Packet request, bool multipart)
        {
            // Built on a first call, then served a part per call as in SensorConfig.
            if (!multipart)
            {
                List<byte> data = new List<byte>(new byte[4]);	// bytes 0-3 are not read
                ArrayList constrained = new ArrayList();
                ArrayList unconstrained = new ArrayList();
                int channels = 0;
                int zones = 0;
                if (_trackers != null)
                {
                    _trackersMutex.WaitOne();
                    // Channel i goes to bit i of the first mask and zone i to bit i of the second,
                    // from the two halves of _channelZoneOutput; channels 0 and 3 on give 0x0009.
                    // The trackers are split by _constrained in the same mutex hold, so all of it
                    // matches one frame.
                    for (int i = 0; i < SensorInfo.MAX_CHANNELS; i++)
                    {
                        channels |= _channelZoneOutput[i] ? (1 << i) : 0;
                        zones |= _channelZoneOutput[i + SensorInfo.MAX_CHANNELS] ? (1 << i) : 0;
                    }
                    foreach (FileTracker tracker in _trackers)
                    {
                        if (tracker._constrained)
                        {
                            constrained.Add(tracker);
                        }
                        else
                        {
                            unconstrained.Add(tracker);
                        }
                    }
                    _trackersMutex.ReleaseMutex();
                }
                AddConfigInt(data, channels, 2);
                AddConfigInt(data, zones, 2);

                // Counts are single bytes and wrap past 255.
                data.Add((byte)constrained.Count);
                foreach (FileTracker tracker in constrained)
                {
                    // Each constrained entry is 18 bytes. The length is the sum of the tracker's
                    // segment lengths, and the center is half of it beyond the first point's
                    // distance along the lane. Example: first point 14 along, path length 6:
                    // center 17, length 6.
                    FPoint[] points = tracker.Points;
                    double length = 0;
                    for (int p = 1; p < points.Length; p++)
                    {
                        length += points[p - 1].Distance(points[p]);
                    }
                    AddConfig10Dot6(data, DistAlongLane(tracker.Lane, points[0]) + length / 2);
                    AddConfig10Dot6(data, length);
                    data.Add((byte)tracker.Lane);
                    AddConfigInt(data, tracker.ID, 2);
                    data.AddRange(new byte[11]);	// not read
                }

                data.Add((byte)unconstrained.Count);
                // Each unconstrained entry is 13 bytes: raw location in 10.6 form, ID, lane and
                // padding.
                foreach (FileTracker tracker in unconstrained)
                {
                    AddConfig10Dot6(data, tracker.Location.X);
                    AddConfig10Dot6(data, tracker.Location.Y);
                    AddConfigInt(data, tracker.ID, 2);
                    data.Add((byte)tracker.Lane);
                    data.AddRange(new byte[6]);	// not read
                }
                data.Add(0);	// ghost tracks

                _trackZonesChannelsParts = InParts(data);
            }
            return NextPart(request, _trackZonesChannelsParts);
        }

        /// <summary>
        /// How far along the lane with this ID a point on it lies, from the lane's first node.
        /// </summary>
        private static double DistAlongLane(int laneId, FPoint point)
        {
            // For each segment, detour = distance to its start node + distance to its end node −
            // SegmentLength[i], zero when the point lies on it; the least detour picks the
            // segment, and the result is the lengths before it plus the distance from its start
            // node. Example: nodes (0,0), (10,0), (10,10), point (10,4): segment 0 gives 10.77 + 4
            // − 10 = 4.77, segment 1 gives 4 + 6 − 10 = 0, so 10 + 4 = 14. An unknown lane ID or
            // one node gives 0.
            foreach (Lane lane in SSXDriver.CurrentSensor.Lanes)
            {
                if (lane.ID == laneId)
                {
                    Node[] nodes = lane.Nodes;
                    double covered = 0;
                    double along = 0;
                    double leastDetour = double.MaxValue;
                    for (int i = 0; i < nodes.Length - 1; i++)
                    {
                        double fromNode = nodes[i].Location.Distance(point);
                        double detour = fromNode + point.Distance(nodes[i + 1].Location) - lane.SegmentLength[i];	// none on the segment it lies on
                        if (detour < leastDetour)
                        {
                            leastDetour = detour;
                            along = covered + fromNode;
                        }
                        covered += lane.SegmentLength[i];
                    }
                    return along;
                }
            }
            return 0;
        }

		/// <summary>
		/// States of the channel machines in ChannelZoneOutput: off through min_duration serve
		/// normal channels, off, delay and the pulse states pulsed and counting ones; off is 0, so
		/// a new array starts every channel at off.
		/// </summary>
		private enum ChannelState
		{
			off = 0,
			on = 1,
			delay = 2,
			extend = 3,
			min_duration = 4,
			pulseInit = 5,
			pulse = 6,
			pulseDelayed = 7,
			pulseResetAssert = 8,
			pulseResetDeassert = 9,
			pulseResetDelayed = 10,
			pulseWait = 11
		}

		/// <summary>
		/// Zone presence machine states; off is 0, the default of a new array.
		/// </summary>
		private enum ZoneState
		{
			off = 0,
			on = 1,
			delay = 2,
			extend = 3
		}
	}
}
