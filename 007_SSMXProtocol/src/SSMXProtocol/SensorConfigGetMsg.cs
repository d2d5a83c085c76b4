/*
 * Decodes the sensor's configuration reply (channels, zones, lanes and general sensor settings)
 * from one response byte array into lists and a SensorSettings object. The constructor builds a
 * read request and uses the DSP version date to decide which optional fields the reply will carry.
 * ParseMessage runs after the response has arrived and walks the buffer with a single running
 * index, so each field's width must match what the sensor sent, or every later field is misread.
 * Callers read the results through Channels, Zones, Lanes and Settings, and MessageParsed shows
 * whether a parse reached the end of the buffer layout.
 */
using System;
using System.Collections.Generic;
using LorvoRa;

namespace SSMXProtocol
{
    public class SensorConfigGetMsg : SSXPacket
    {
        /// <summary>
        /// Becomes true only when ParseMessage reads every field; an early return or an
        /// out-of-range read leaves it false.
        /// </summary>
        private bool _messageParsed;

        private SensorSettings _settings;
        /// <summary>
        /// Rebuilt by each ParseMessage call with 16 entries, so a channel number read from the
        /// reply can be used directly as the list index.
        /// </summary>
        private List<Channel> _channels;
        /// <summary>
        /// Filled by ParseMessage with one entry per possible zone, indexed by zone number.
        /// </summary>
        private List<Zone> _zones;
        /// <summary>
        /// Filled by ParseMessage with one entry per possible lane, indexed by lane number.
        /// </summary>
        private List<Lane> _lanes;

        /// <summary>
        /// Both are set from the DSP version. They decide whether each channel record carries
        /// min/max speed bytes and whether each lane record ends with two phase bytes.
        /// </summary>
        private bool _supportsChannelSpeedFilters, _supportsPhaseMap;

        /// <summary>
        /// When true, the washout time takes two bytes in the reply; otherwise it takes one.
        /// </summary>
        private bool _supports2ByteWashout;

        /// <summary>
        /// When true, each channel's delay and extend take two bytes each; the constructor sets it
        /// false, so one byte each is read.
        /// </summary>
        private bool _supportsLongExtendDelay;
        /// <summary>
        /// This flag and the next add one more bit each to the settings flag byte, in this order.
        /// </summary>
        private bool _supportsPossiblyBlindCheck;
        private bool _supportsAdaptiveFilter;

        private bool _supportsUnconstrainedTracks;
        /// <summary>
        /// Only consulted inside the adaptive-filter branch, so the inactive-settings block is read
        /// only when both flags are true.
        /// </summary>
        private bool _supportsChannelInactiveSettings;

        /// <summary>
        /// Scales raw counts to tenths: a raw delay byte of 25 becomes 2.5.
        /// </summary>
        private const float ConvertExtendDelay = 0.1f;

        /// <summary>
        /// A count above one of these limits, or an ID at or above it, makes ParseMessage return
        /// false; numUarts is how many port entries get a response delay and a baud rate.
        /// </summary>
        private const int maxNumChannels = 16;
        private const int maxNumZones = 16;
        private const int maxNumLanes = 10;
        private const int numUarts = 2;

        /// <summary>
        /// Builds the read request and sets the feature flags from dspVersion. Each threshold is
        /// checked on its own, so a version at or past v200 but before v201b gets speed filters and
        /// phase map but a one-byte washout.
        /// </summary>
        public SensorConfigGetMsg(DateTime dspVersion)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 39;
            RequestPacket.Payload.MsgSubID = 6;
            RequestPacket.Payload.Access = AccessType.read;

            _messageParsed = false;
            AddedTimeout = 1000;

            _settings = new SensorSettings();
            _channels = new List<Channel>();
            _zones = new List<Zone>();
            _lanes = new List<Lane>();

            if (dspVersion >= SensorSupport.v200)
            {
                _supportsChannelSpeedFilters = true;
                _supportsPhaseMap = true;
            }
            else
            {
                _supportsChannelSpeedFilters = false;
                _supportsPhaseMap = false;
            }

            if (dspVersion >= SensorSupport.v201b)
            {
                _supports2ByteWashout = true;
            }
            else
            {
                _supports2ByteWashout = false;
            }

            // Fixed to false whatever the version, so channel delay and extend are always read as
            // single bytes.
            _supportsLongExtendDelay = false;

            _supportsUnconstrainedTracks = false;
            // Always true, but it only takes effect when the version is at or past v220Alpha,
            // because the parse checks it inside the adaptive-filter branch.
            _supportsChannelInactiveSettings = true;

            _supportsPossiblyBlindCheck = false;
            if (dspVersion >= SensorSupport.v211Alpha)
            {
                _supportsPossiblyBlindCheck = true;
            }

            _supportsAdaptiveFilter = false;
            if (dspVersion >= SensorSupport.v220Alpha)
            {
                _supportsAdaptiveFilter = true;
            }
        }

        public List<Channel> Channels
        {
            get { return _channels; }
        }

        public List<Zone> Zones
        {
            get { return _zones; }
        }

        public List<Lane> Lanes
        {
            get { return _lanes; }
        }

        public SensorSettings Settings
        {
            get { return _settings; }
        }

        public bool MessageParsed
        {
            get { return _messageParsed; }
        }

        /// <summary>
        /// Returns false when the response has no data, when a count or ID is out of range, or when
        /// the buffer runs out before all fields are read. The lists may be partly filled in those
        /// cases.
        /// </summary>
        public bool ParseMessage()
        {
            bool parsedSuccessfully = true;
            int bufferIndex = 0;
            byte[] buffer = null;

            // With no data the method reports failure without touching any list.
            if (ResponsePacket.Payload.Data != null)
            {
                buffer = ResponsePacket.Payload.Data;
            }
            else
            {
                parsedSuccessfully = false;
            }
            if (parsedSuccessfully)
            {
                try
                {
                    #region Channel Config
                    // The first byte of the reply is the number of channel records that follow.
                    int numChannels = buffer[bufferIndex];
                    bufferIndex++;

                    if (numChannels > maxNumChannels)
                    {
                        return false;
                    }

                    // Creates all 16 channels with IDs 0 to 15 up front, so records can arrive in
                    // any order and channels the reply skips keep their defaults.
                    _channels = new List<Channel>();
                    for (int index = 0; index < maxNumChannels; index++)
                    {
                        Channel newChan = new Channel();
                        newChan.ID = index;
                        _channels.Add(newChan);
                    }
                    for (int index = 0; index < numChannels; index++)
                    {
                        // Each channel record begins with its channel number; a number of 16 or
                        // more aborts the parse.
                        byte chanNum = buffer[bufferIndex++];
                        if (chanNum >= maxNumChannels)
                        {
                            return false;
                        }

                        _channels[chanNum].ID = chanNum;

                        //Populate mapped zones
                        int maskVal = 128;
                        int bitCount = 0;
                        // The zone mask spans two bytes and starts at the top bit of the first
                        // byte as zone 15, so bytes 0x80 0x01 map zones 15 and 0. After eight bits
                        // the index moves to the next byte, which leaves it just past the mask.
                        // Bits that are clear leave the zone's existing value untouched.
                        for (int z = 15; z >= 0; z--)
                        {
                            if ((buffer[bufferIndex] & maskVal) > 0)
                            {
                                _channels[chanNum].MappedZones[z] = true;
                            }
                            bitCount++;
                            maskVal >>= 1;
                            if (bitCount >= 8)
                            {
                                bitCount = 0;
                                maskVal = 128;
                                bufferIndex++;
                            }
                        }

                        // Logic, inverted flag, detector input and phase take one byte each, in
                        // this order.
                        _channels[chanNum].Logic = buffer[bufferIndex++];
                        _channels[chanNum].Inverted = Convert.ToBoolean(buffer[bufferIndex++]);
                        _channels[chanNum].DetectorInput = buffer[bufferIndex++];
                        _channels[chanNum].Phase = buffer[bufferIndex++];

                        if (_supportsLongExtendDelay)
                        {
                            // Big-endian pair scaled by a tenth: bytes 0x01 0x2C give 300, which
                            // becomes 30.0.
                            _channels[chanNum].Delay = ((buffer[bufferIndex] << 8) + buffer[bufferIndex + 1]) * ConvertExtendDelay;
                            bufferIndex += 2;
                            _channels[chanNum].Extend = ((buffer[bufferIndex] << 8) + buffer[bufferIndex + 1]) * ConvertExtendDelay;
                            bufferIndex += 2;
                        }
                        else
                        {
                            _channels[chanNum].Delay = buffer[bufferIndex++] * ConvertExtendDelay;
                            _channels[chanNum].Extend = buffer[bufferIndex++] * ConvertExtendDelay;
                        }

                        Channel.ChannelState state;

                        // If reading the state byte throws, the channel falls back to
                        // DISABLED_NORMAL instead of ending the parse; the index has already moved
                        // past the byte.
                        try
                        {
                            state = (Channel.ChannelState)ResponsePacket.Payload.Data[bufferIndex++];
                        }
                        catch
                        {
                            state = Channel.ChannelState.DISABLED_NORMAL;
                        }
                        _channels[chanNum].State = state;

                        // Present only for v200 and later: min and max speed, two bytes each.
                        if (_supportsChannelSpeedFilters)
                        {
                            _channels[chanNum].MinSpeed = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                            bufferIndex += 2;		
                            _channels[chanNum].MaxSpeed = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                            bufferIndex += 2;
                        }
                    }
                    #endregion

                    #region Zone Config
                    // The zone section starts right after the last channel record.
                    int numZones = buffer[bufferIndex++];

                    if (numZones > maxNumZones)
                    {
                        return false;
                    }

                    // Pre-creates all 16 zones so zone numbers index the list directly.
                    for (int index = 0; index < maxNumZones; index++)
                    {
                        Zone newZone = new Zone();
                        newZone.ID = index;
                        _zones.Add(newZone);
                    }
                    for (int index = 0; index < numZones; index++)
                    {
                        int zoneNum = buffer[bufferIndex++];
                        if (zoneNum >= maxNumZones)
                        {
                            return false;
                        }

                        _zones[zoneNum].ID = zoneNum;

                        // Four corners, each an x then a y of two bytes, so the polygon uses 16
                        // bytes.
                        FPoint[] points = new FPoint[4];

                        float x = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        float y = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        points[0] = new FPoint(x, y);

                        x = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        y = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        points[1] = new FPoint(x, y);

                        x = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        y = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        points[2] = new FPoint(x, y);

                        x = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        y = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        points[3] = new FPoint(x, y);

                        _zones[zoneNum].Polygon = points;


                        // One byte each, scaled by a tenth. Every zone named in the reply is
                        // marked ENABLED, and unnamed zones keep their default state.
                        _zones[zoneNum].Delay = buffer[bufferIndex++] * ConvertExtendDelay;
                        _zones[zoneNum].Extend = buffer[bufferIndex++] * ConvertExtendDelay;
                        _zones[zoneNum].State = Zone.ZoneState.ENABLED;
                    }
                    #endregion

                    #region Lane Config

                    // Pre-creates all ten lanes before the count is read, so lane numbers index
                    // the list directly.
                    for (int index = 0; index < maxNumLanes; index++)
                    {
                        Lane newLane = new Lane();
                        newLane.ID = index;
                        _lanes.Add(newLane);
                    }

                    int numLanes = buffer[bufferIndex++];
                    if (numLanes > maxNumLanes)
                    {
                        return false;
                    }

                    #region Number of Lanes
                    FPoint point = new FPoint();
                    for (int index = 0; index < numLanes; index++)
                    {
                        // Each lane record is: number, state, stopbar state, a two-byte stopbar
                        // distance, a node count, and then six bytes per node.
                        byte laneNum = buffer[bufferIndex++];
                        if (laneNum >= maxNumLanes)
                        {
                            return false;
                        }
                        _lanes[laneNum].ID = laneNum;
                        _lanes[laneNum].State = (Lane.LaneState )buffer[bufferIndex++]; //Lane State
                        _lanes[laneNum].StopbarStatus = (Lane.StopbarState)buffer[bufferIndex++]; //Stopbar State
                        double stopbarDistfromBase = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                        int numNodes = buffer[bufferIndex++];

                        // A node count of zero yields an empty node array and reads no node bytes.
                        Node[] nodes = new Node[numNodes];
                        for (int j = 0; j < numNodes; j++)
                        {
                            nodes[j] = new Node();
                            point = new FPoint();
                            point.X = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                            bufferIndex += 2;
                            point.Y = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                            bufferIndex += 2;
                            nodes[j].Location = point;

                            // The decoded value is doubled before it is stored as Width.
                            nodes[j].Width = CreateFloatFrom10Dot6(buffer, bufferIndex, 2) * 2.0F;
                            bufferIndex += 2;
                        }
                        _lanes[laneNum].Nodes = nodes;

                        // Uses LaneLengthFt after Nodes has been assigned; a lane length of 200
                        // with 50 read above gives 150.
                        _lanes[laneNum].StopbarDistance = _lanes[laneNum].LaneLengthFt - stopbarDistfromBase;

                        if (_supportsPhaseMap)
                        {
                            // A phase byte of 255 is stored as -1; any other value is stored as
                            // is.
                            if (buffer[bufferIndex] == 255)
                            {
                                _lanes[laneNum].ProtectedPhase = -1;
                            }
                            else
                            {
                                _lanes[laneNum].ProtectedPhase = buffer[bufferIndex];
                            }
                            bufferIndex++;
                            if (buffer[bufferIndex] == 255)
                            {
                                _lanes[laneNum].PermissivePhase = -1;
                            }
                            else
                            {
                                _lanes[laneNum].PermissivePhase = buffer[bufferIndex];
                            }
                            bufferIndex++;
                        }
                    }
                    #endregion
                    #endregion

                    #region Sensor Configuration

                    #region Sensor Location
                    // Reads a zero-terminated string whose size includes the terminator. For bytes
                    // 'A' 'B' 0 the size is 3, so the string keeps the trailing zero character and
                    // the index lands just past it. Location, Description and Approach are read
                    // this way, one after another.
                    int stringSize = 0;
                    char currentChar = Convert.ToChar(buffer[bufferIndex]);
                    stringSize++;
                    while (currentChar != 0)
                    {
                        currentChar = Convert.ToChar(buffer[bufferIndex + stringSize]);
                        stringSize++;
                    }
                    _settings.Location = System.Text.Encoding.ASCII.GetString(buffer, bufferIndex, stringSize);
                    bufferIndex += stringSize;

                    stringSize = 0;
                    currentChar = Convert.ToChar(buffer[bufferIndex]);
                    stringSize++;
                    while (currentChar != 0)
                    {
                        currentChar = Convert.ToChar(buffer[bufferIndex + stringSize]);
                        stringSize++;
                    }
                    _settings.Description = System.Text.Encoding.ASCII.GetString(buffer, bufferIndex, stringSize);
                    bufferIndex += stringSize;

                    stringSize = 0;
                    currentChar = Convert.ToChar(buffer[bufferIndex]);
                    stringSize++;
                    while (currentChar != 0)
                    {
                        currentChar = Convert.ToChar(buffer[bufferIndex + stringSize]);
                        stringSize++;
                    }
                    _settings.Approach = System.Text.Encoding.ASCII.GetString(buffer, bufferIndex, stringSize);
                    bufferIndex += stringSize;

                    // Orientation is a four-byte integer.
                    _settings.Orientation = CreateInt(buffer, bufferIndex, 4);
                    bufferIndex += 4;

                    #endregion
                    #region Rest Of Settings
                    _settings.RFChannel = buffer[bufferIndex++];

                    if (_supports2ByteWashout)
                    {
                        _settings.WashoutTime = CreateInt(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                    }
                    else
                    {
                        _settings.WashoutTime = buffer[bufferIndex++];
                    }

                    // The two response delays come before the height and the two baud rates come
                    // after it, so the port fields are interleaved with the height rather than
                    // grouped per port.
                    for (int i = 0; i < numUarts; i++)
                    {
                        _settings.Port[i].ResponseDelay = CreateInt(buffer, bufferIndex, 2);
                        bufferIndex += 2;
                    }

                    _settings.Height = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                    bufferIndex += 2;

                    for (int i = 0; i < numUarts; i++)
                    {
                        _settings.Port[i].BaudRate = (BaudNum)buffer[bufferIndex++];
                    }

                    // Both widths are one byte scaled by a tenth.
                    _settings.MinChannelWidth = buffer[bufferIndex++] * ConvertExtendDelay;
                    _settings.MinPulseWidth = buffer[bufferIndex++] * ConvertExtendDelay;

                    // The low nibble is the data source and the high nibble is the push setting:
                    // byte 0x21 gives source 1 and push 2.
                    int bitMask = 0x0F;
                    _settings.Source = (DataSource)(buffer[bufferIndex] & bitMask);
                    bitMask = bitMask << 4;
                    _settings.DataPush = (PushCfg)((buffer[bufferIndex++] & bitMask) >> 4);

                    // Stored as four times the raw byte, so 5 becomes 20.
                    _settings.PresenceUpdateTime = buffer[bufferIndex++] * 4;

                    // Bits 0 to 5 of this byte are snow, blind, units, queue forming, current port
                    // and replay. Any optional bits take the next positions, so the adaptive
                    // filter uses bit 7 when the possibly-blind bit is present and bit 6 when it
                    // is not.
                    bitMask = 0x01;
                    int bitShift = 0;
                    _settings.SnowAlgorithms = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                    bitMask <<= 1;
                    bitShift++;
                    _settings.BlindSensor = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                    bitMask <<= 1;
                    bitShift++;
                    _settings.Units = (MeasurementUnits) ((buffer[bufferIndex] & bitMask ) >> bitShift);
                    bitMask <<= 1;
                    bitShift++;
                    _settings.QueueForming = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                    bitMask <<= 1;
                    bitShift++;
                    _settings.CurrentPort = (buffer[bufferIndex] & bitMask) >> bitShift;
                    bitMask <<= 1;
                    bitShift++;
                    _settings.ReplayInstalled = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                    bitMask <<= 1;
                    bitShift++;

                    if (_supportsPossiblyBlindCheck)
                    {
                        _settings.PossiblyBlindCheck = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                        bitMask <<= 1;
                        bitShift++;
                    }
                    // The adaptive-filter bit is the last one in the flag byte, so the index moves
                    // past the byte only here.
                    if (_supportsAdaptiveFilter)
                    {
                        _settings.AdaptiveFilter = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                        bitMask <<= 1;
                        bufferIndex++;

                        // The next byte holds the failsafe flag in bit 0 and the new-track-stopbar
                        // flag in bit 1. It is followed by a three-byte inactive time, a two-byte
                        // minimum detection time, a two-byte hold time and a one-byte diagnostic
                        // push setting.
                        if (_supportsChannelInactiveSettings)
                        {
                            // Assumes _supportsAdaptiveFilter is true, too.
                            bitMask = 0x01;
                            bitShift = 0;
                            _settings.ChannelInactiveFailsafe = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                            bitMask <<= 1;
                            bitShift++;
                            _settings.NewTrackStopBar = Convert.ToBoolean((buffer[bufferIndex] & bitMask) >> bitShift);
                            bitMask <<= 1;
                            bitShift++;
                            bufferIndex++;
                            _settings.ChannelInactiveTime = CreateInt(buffer, bufferIndex, 3);
                            bufferIndex += 3;
                            _settings.MinDetectionInactiveTime = CreateFloatFrom10Dot6(buffer, bufferIndex, 2);
                            bufferIndex += 2;
                            _settings.TrackHoldTime = CreateInt(buffer, bufferIndex, 2);
                            bufferIndex += 2;
                            _settings.DiagnosticPush = (PushCfg)(buffer[bufferIndex]);
                            bufferIndex++;
                        }
                    }
                    #endregion
                    #endregion

                    // Reached only after every field for the enabled features has been read.
                    _messageParsed = true;
                }
                catch (IndexOutOfRangeException)
                {
                    // A reply shorter than the layout above ends here with false, and the lists
                    // keep whatever was filled before the failing read.
                    parsedSuccessfully = false;
                }
            }
            return parsedSuccessfully;
        }
    }
}
