/*
 * Writes a sensor debug log to one file. It starts with an ASCII text header, then appends
 * big-endian binary sections for the sensor configuration and for timestamped track frames, and
 * finally a block of state frames buffered in memory. Call order matters. PrintHeaderToLog writes
 * the text, reopens the file for appending and reserves a length word. WriteSensorConfigToLog
 * fills that word and reserves the frame counters. WriteByteArray writes frames straight to the
 * file, while WriteStateByteArray and StateFrameFinished collect state frames in memory. SaveFile
 * patches the counters, appends the state block and the end time, and closes the file.
 */
using Wx.libProtocol;
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace SSMXProtocol
{
    public class DebugLog : IDisposable
    {
        /// <summary>
        /// Stays null until PrintHeaderToLog reopens the file; SaveFile, WriteSensorConfigToLog and
        /// WriteByteArray check it and do nothing while it is null.
        /// </summary>
        private BinaryWriter _fileWriter = null;
        private FileStream _fileStream = null;
        private StreamWriter _textWriter = null;
        private DateTime _startTime;
        private SensorInfo _sensorInfo;
        /// <summary>
        /// Holds every state frame in memory until SaveFile copies the whole buffer onto the end of
        /// the file; it starts with room for 80000 bytes and grows as needed.
        /// </summary>
        private MemoryStream _stateStream;
        private string _fileName;
        /// <summary>
        /// File position just after the configuration block, where two UInt32 counters (frame count
        /// and track bytes) are reserved for SaveFile to patch.
        /// </summary>
        private long _configOffset;
        /// <summary>
        /// Position inside _stateStream of the reserved word that SaveFile overwrites with the
        /// number of finished state frames.
        /// </summary>
        private long _stateOffset;
        /// <summary>
        /// Position inside _stateStream of the length word for the state frame currently being
        /// collected.
        /// </summary>
        private long _numBytesStateFrameOffset;

        /// <summary>
        /// Bytes added to the open state frame so far, including its 10-byte timestamp and length
        /// headers.
        /// </summary>
        private int _numBytesStateFrame;
        private int _numFrames;
        private int _numTrackBytes;
        private int _numStateFrames;
        /// <summary>
        /// File position of the 4-byte configuration-length placeholder written right after the
        /// text header.
        /// </summary>
        private long _numBytesConfigOffset;

        /// <summary>
        /// Channel delay and extend values are scaled by 10 into one byte, so 2.5 is stored as 25.
        /// </summary>
        const float convertExtendDelay = 10f;
        const int numBeams = 16;
        const int numRangeBins = 80;
        const int maxNumZones = 16;
        private bool disposed = false;

        /// <summary>
        /// Only a non-empty filename opens the file. Without one, no file output is ever produced,
        /// although state frames are still collected in memory.
        /// </summary>
        public DebugLog(String filename, SensorInfo sensorInfo)
        {
            _sensorInfo = sensorInfo;
            _fileName = filename; 
            try
            {
                if(filename != "")
                {
                   // FileMode.Create truncates any existing file of that name.
                   _fileStream = new FileStream(filename, FileMode.Create);
                   _textWriter = new StreamWriter(_fileStream, Encoding.ASCII);
                }

                _numFrames = 0;
                _numStateFrames = 0;
                _numTrackBytes = 0;
                _numBytesConfigOffset = 0;

                _stateStream = new System.IO.MemoryStream(80000);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Finalises the log and returns false without touching anything if the header was never
        /// written. A second call also returns false, because the writer is cleared at the end.
        /// </summary>
        public bool SaveFile()
        {
            if (_fileWriter == null)
            {
                return false;
            }

 
            // Patches the reserved state-frame count at the start of the state block, then the
            // length of the last open state frame, both as big-endian Int32.
            _stateStream.Seek(_stateOffset, SeekOrigin.Begin);
            Byte[] buffer = System.BitConverter.GetBytes(_numStateFrames);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }
            _stateStream.Write(buffer, 0, 4);

            _stateStream.Seek(_numBytesStateFrameOffset, SeekOrigin.Begin);
            buffer = System.BitConverter.GetBytes(_numBytesStateFrame);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }
            _stateStream.Write(buffer, 0, 4);
	
            // WriteTo copies the whole buffer whatever its position, so the state block lands
            // after the track frames on the shared file stream.
            _stateStream.WriteTo(_fileStream);

            // write end time
            TimeSpan ts = DateTime.Now - _startTime;
            // The end time is the number of seconds elapsed since the header, written as an 8-byte
            // big-endian double.
            Byte[] buf = System.BitConverter.GetBytes(ts.TotalSeconds);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buf);
            }
            _fileWriter.Write(buf, 0, buf.Length);

            // Returns to the two counters reserved after the configuration block. BinaryWriter
            // writes these little-endian, unlike the fields reversed by hand elsewhere.
            _fileWriter.Seek((int)_configOffset, SeekOrigin.Begin);
            _fileWriter.Write((UInt32)_numFrames);
            _fileWriter.Write((UInt32)_numTrackBytes);
			
            // Closing the writer also closes the file stream it wraps.
            _fileWriter.Close();
            _stateStream.Close();
			_fileStream.Close();

            _fileWriter = null;
            _textWriter = null;
			        
			return true;
        }

        /// <summary>
        /// Does nothing unless a file was opened. The start time recorded here is the zero point
        /// for every frame timestamp and for the end time.
        /// </summary>
        public void PrintHeaderToLog()
        {
            if (_textWriter != null)
            {
                _startTime = DateTime.Now;
                // Each line is ASCII text ending in a bare newline.
                _textWriter.Write("FileVersion=2.1\n");
                _textWriter.Write("StartTime=" + _startTime.ToString("yyyy-MM-dd HH:mm:ss.fff") + "\n");

                _textWriter.Write("FirmwareVersion=" + _sensorInfo.Version.ToString() + "\n");
                _textWriter.Write("DspVersion=" + _sensorInfo.DspVersion.ToString("yyyy-MM-dd HH:mm:ss") + "\n");
                _textWriter.Write("AlgorithmVersion=" + _sensorInfo.AlgorithmVersion.ToString() + "\n");
                _textWriter.Write("FpgaVersion=" + _sensorInfo.FpgaVersion.ToString() + "\n");
                _textWriter.Write("FpaaVersion=" + _sensorInfo.FpaaVersion.ToString() + "\n");
                _textWriter.Write("SerialNumber=" + _sensorInfo.SerialNumber + "\n");

                _textWriter.Write("RfBuildDate=" + _sensorInfo.RfHardware.BuildDate.ToString() + "\n");
                // Trims trailing NUL padding from the fixed-width hardware strings.
                _textWriter.Write("RfSerialNumber=" + _sensorInfo.RfHardware.SerialNumber.TrimEnd('\0') + "\n");
                _textWriter.Write("RfExpansion1=" + _sensorInfo.RfHardware.Expansion1.TrimEnd('\0') + "\n");

                _textWriter.Write("DspBuildDate=" + _sensorInfo.DspHardware.BuildDate.ToString() + "\n");
                _textWriter.Write("DspSerialNumber=" + _sensorInfo.DspHardware.SerialNumber.TrimEnd('\0') + "\n");

                _textWriter.Write("DspExpansion1=" + _sensorInfo.DspHardware.Expansion1.TrimEnd('\0') + "\n");

                // Closing flushes the buffered text, so the binary section appended next starts
                // right after the header.
                _textWriter.Close();
                _fileStream.Close();

                _fileStream = new FileStream(_fileName, FileMode.Append);
                _fileWriter = new BinaryWriter(_fileStream);

                // Reserves four bytes for the configuration length; WriteSensorConfigToLog fills
                // them in.
                _numBytesConfigOffset = _fileStream.Position;
                _fileWriter.Write((uint)0);
            }
        }

        /// <summary>
        /// Serialises the sensor configuration after the header and counts every byte in numBytes
        /// so the reserved length word can be patched at the end. It must run after
        /// PrintHeaderToLog and before any frames, because it also reserves the frame counters at
        /// the position where it finishes.
        /// </summary>
        public void WriteSensorConfigToLog()
        {
            if (_fileWriter != null)
            {
                int numBytes = 0;
				
				// Copies the coefficients' raw in-memory bytes, so they keep the machine's own
				// byte order instead of the big-endian order used for the fields built by hand
				// below.
				byte[] buf = new byte[_sensorInfo.AntennaCoefficients.Length * 4];
				Buffer.BlockCopy(_sensorInfo.AntennaCoefficients, 0, buf, 0, buf.Length);

				_fileWriter.Write(buf);
                numBytes += buf.Length;
                _fileWriter.Write((byte)_sensorInfo.Settings.Orientation);
                numBytes += 1;

                // BinaryWriter.Write(string) adds a length prefix. The extra byte counted here
                // matches that prefix only while the encoded string stays under 128 bytes.
                _fileWriter.Write(_sensorInfo.Settings.Approach.TrimEnd('\0'));
                numBytes += _sensorInfo.Settings.Approach.TrimEnd('\0').Length + 1;
                _fileWriter.Write(_sensorInfo.Settings.Location.TrimEnd('\0'));
                numBytes += _sensorInfo.Settings.Location.TrimEnd('\0').Length + 1;
                _fileWriter.Write(_sensorInfo.Settings.Description.TrimEnd('\0'));
                numBytes += _sensorInfo.Settings.Description.TrimEnd('\0').Length + 1;
                _fileWriter.Write(_sensorInfo.Settings.RFChannel);
                numBytes += 4;
                _fileWriter.Write((UInt16)_sensorInfo.Settings.Port[0].ResponseDelay);
                numBytes += 2;
                _fileWriter.Write((UInt16)_sensorInfo.Settings.Port[1].ResponseDelay);
                numBytes += 2;
                _fileWriter.Write((byte)_sensorInfo.Settings.DataPush);
                numBytes += 1;
                _fileWriter.Write((byte)_sensorInfo.Settings.Source);
                numBytes += 1;
                // Height is written as two bytes of 10.6 fixed point.
                byte[] bytes = ConvertTo10Dot6(_sensorInfo.Settings.Height);
                _fileWriter.Write(bytes);
                numBytes += bytes.Length;
                // Widths are stored in tenths in a single byte, so 0.5 becomes 5.
                _fileWriter.Write((byte)(_sensorInfo.Settings.MinChannelWidth * 10));
                numBytes += 1;
                _fileWriter.Write((byte)(_sensorInfo.Settings.MinPulseWidth * 10));
                numBytes += 1;
                _fileWriter.Write((byte)_sensorInfo.Settings.Units);
                numBytes += 1;
                byte[] buffer = new byte[2];
                // WashoutTime is written as two bytes, high byte first.
                buffer[0] = (byte)((_sensorInfo.Settings.WashoutTime & 0xFF00) >> 8);
                buffer[1] = (byte)(_sensorInfo.Settings.WashoutTime & 0x00FF);
                _fileWriter.Write(buffer);
                numBytes += buffer.Length;
                _fileWriter.Write(_sensorInfo.Settings.SnowAlgorithms);
                numBytes++;
                _fileWriter.Write(_sensorInfo.Settings.BlindSensor);
                numBytes++;
                _fileWriter.Write(_sensorInfo.Settings.PossiblyBlindCheck);
                numBytes++;
                _fileWriter.Write(_sensorInfo.Settings.QueueForming);
                numBytes++;
                _fileWriter.Write((byte)_sensorInfo.Settings.PresenceUpdateTime);
                numBytes++;
                _fileWriter.Write(_sensorInfo.Settings.ReplayInstalled);
                numBytes++;
                _fileWriter.Write(_sensorInfo.Settings.AdaptiveFilter);
                numBytes++;
                _fileWriter.Write(_sensorInfo.Settings.ChannelInactiveFailsafe);
                numBytes++;
                // Only the low 24 bits of ChannelInactiveTime are kept, high byte first; for
                // example, 0x012345 becomes 01 23 45.
                byte[] buffer2 = new byte[3];
                buffer2[0] = (byte)((_sensorInfo.Settings.ChannelInactiveTime & 0xFF0000) >> 16);
                buffer2[1] = (byte)((_sensorInfo.Settings.ChannelInactiveTime & 0xFF00) >> 8);
                buffer2[2] = (byte)(_sensorInfo.Settings.ChannelInactiveTime & 0xFF);
                _fileWriter.Write(buffer2);
                numBytes += buffer2.Length;
                bytes = ConvertTo10Dot6(_sensorInfo.Settings.MinDetectionInactiveTime);
                _fileWriter.Write(bytes);
                numBytes += bytes.Length;
                _fileWriter.Write(_sensorInfo.Settings.NewTrackStopBar);
                numBytes++;
                // Reuses the two-byte buffer for TrackHoldTime, again high byte first.
                buffer[0] = (byte)((_sensorInfo.Settings.TrackHoldTime & 0xFF00) >> 8);
                buffer[1] = (byte)(_sensorInfo.Settings.TrackHoldTime & 0x00FF);
                _fileWriter.Write(buffer);
                numBytes += buffer.Length;

                _fileWriter.Write((byte)_sensorInfo.Settings.DiagnosticPush);
                numBytes++;

                // Flattens the thresholds beam by beam: 16 beams × 80 bins = 1280 bytes, each
                // value cast to a byte.
                byte[] thresholds = new byte[numBeams * numRangeBins];
                int idx = 0;
                for (int beam = 0; beam < numBeams; beam++)
				{
                    for (int bin = 0; bin < numRangeBins; bin++)
				    {
                        thresholds[idx] = (byte)_sensorInfo.Settings.Thresholds[beam][bin];
                        idx++;
                    }
                }

                _fileWriter.Write(thresholds);
                numBytes += thresholds.Length;

                // activeIndices is reused for lanes, channels and zones. Each section is a
                // one-byte count followed by only the entries that pass its filter.
                List<int> activeIndices = new List<int>();

                idx = 0;
                for (; idx < _sensorInfo.Lanes.Count; idx++)
                {
                    if (_sensorInfo.Lanes[idx].State != Lane.LaneState.inactive && _sensorInfo.Lanes[idx].State != Lane.LaneState.deleted)
                    {
                        activeIndices.Add(idx);
                    }
                }

                _fileWriter.Write((byte)activeIndices.Count);
                numBytes++;

                idx = 0;
                for (; idx < activeIndices.Count; idx++)
                {
                    int i = activeIndices[idx];
                    _fileWriter.Write((byte)_sensorInfo.Lanes[i].ID);
                    numBytes++;
                    _fileWriter.Write((byte)_sensorInfo.Lanes[i].State);
                    numBytes++;
                    _fileWriter.Write((byte)_sensorInfo.Lanes[i].StopbarStatus);
                    numBytes++;

                    // Stores LaneLengthFt minus StopbarDistance as 10.6 fixed point.
                    bytes = ConvertTo10Dot6(_sensorInfo.Lanes[i].LaneLengthFt - _sensorInfo.Lanes[i].StopbarDistance);
                    _fileWriter.Write((byte)bytes[0]);
                    _fileWriter.Write((byte)bytes[1]);
                    numBytes += bytes.Length;

                    _fileWriter.Write((byte)_sensorInfo.Lanes[i].NodeCount);
                    numBytes++;
                    // Each node adds six bytes: X, Y and width, each in 10.6 form.
                    for (int n = 0; n < _sensorInfo.Lanes[i].NodeCount; n++)
                    {
                        bytes = ConvertTo10Dot6(_sensorInfo.Lanes[i].Nodes[n].Location.X);
                        _fileWriter.Write(bytes);
                        numBytes += bytes.Length;
                        bytes = ConvertTo10Dot6(_sensorInfo.Lanes[i].Nodes[n].Location.Y);
                        _fileWriter.Write(bytes);
                        numBytes += bytes.Length;
                        bytes = ConvertTo10Dot6(_sensorInfo.Lanes[i].Nodes[n].Width);
                        _fileWriter.Write(bytes);
                        numBytes += bytes.Length;
                    }
                }

                activeIndices.Clear();
                idx = 0;
                for (; idx < _sensorInfo.Channels.Count; idx++)
                {
                    if (_sensorInfo.Channels[idx].State != Channel.ChannelState.DISABLED_COUNTING &&
                        _sensorInfo.Channels[idx].State != Channel.ChannelState.DISABLED_UNAVAILABLE &&
                        _sensorInfo.Channels[idx].State != Channel.ChannelState.DISABLED_PULSED)
                    {
                        activeIndices.Add(idx);
                    }
                }

                _fileWriter.Write((byte)activeIndices.Count);
                numBytes++;

                idx = 0;
                for (; idx < activeIndices.Count; idx++)
                {
                    int i = activeIndices[idx];
                    Channel c = _sensorInfo.Channels[i];

                    _fileWriter.Write((byte)c.ID);
                    numBytes++;

                    // Packs 16 MappedZones flags into two bytes, highest zone first: zone 15
                    // becomes bit 7 of the first byte, zone 8 bit 0 of it, and zone 7 bit 7 of the
                    // second. The j >= 0 check keeps the final byte in bounds if the zone count is
                    // not a multiple of eight.
                    int j = maxNumZones - 1;
                    int bitMask = 0x80;
                    byte byteToWrite;
                    while (j >= 0)
                    {
                        byteToWrite = 0;
                        for (int match = 0; match < 8; match++)
                        {
                            if(j >= 0)
                            {
                                if (c.MappedZones[j])
                                {
                                    byteToWrite |= (byte)bitMask;
                                }
                            }

                            j--;
                            bitMask >>= 1;
                        }
                        _fileWriter.Write(byteToWrite);
                        numBytes++;
                        bitMask = 0x80;
                    }
                    _fileWriter.Write((byte)c.Logic);
                    numBytes++;
                    _fileWriter.Write(c.Inverted);
                    numBytes++;
                    _fileWriter.Write((byte)c.DetectorInput);
                    numBytes++;
                    _fileWriter.Write((byte)c.Phase);
                    numBytes++;
                    // Rounds before the cast. A delay of 1.25 scales to 12.5, which Math.Round's
                    // default to-even rule makes 12.
                    _fileWriter.Write((byte)Math.Round(c.Delay * convertExtendDelay));
                    numBytes++;
                    _fileWriter.Write((byte)Math.Round(c.Extend * convertExtendDelay));
                    numBytes++;
                    _fileWriter.Write((byte)c.State);
                    numBytes++;
                    bytes = ConvertTo10Dot6(c.MinSpeed);
                    _fileWriter.Write(bytes);
                    numBytes += bytes.Length;
                    bytes = ConvertTo10Dot6(c.MaxSpeed);
                    _fileWriter.Write(bytes);
                    numBytes += bytes.Length;
                }

                activeIndices.Clear();
                idx = 0;
                for (; idx < _sensorInfo.Zones.Count; idx++)
                {
                    if (_sensorInfo.Zones[idx].State != Zone.ZoneState.UNASSIGNED)
                    {
                        activeIndices.Add(idx);
                    }
                }

                _fileWriter.Write((byte)activeIndices.Count);
                numBytes++;

                idx = 0;
                for (; idx < activeIndices.Count; idx++)
                {
                    Zone z = _sensorInfo.Zones[activeIndices[idx]];

                    _fileWriter.Write((byte)z.ID);
                    numBytes++;

                    // Writes four corner points of two coordinates each (16 bytes), then delay and
                    // extend, so each zone takes 21 bytes including its ID.
                    for (int i = 0; i < 4; i++)
                    {
                        bytes = ConvertTo10Dot6(z.Polygon[i].X);
                        _fileWriter.Write(bytes);
                        numBytes += bytes.Length;
                        bytes = ConvertTo10Dot6(z.Polygon[i].Y);
                        _fileWriter.Write(bytes);
                        numBytes += bytes.Length;
                    }
                    bytes = ConvertTo10Dot6(z.Delay);
                    _fileWriter.Write(bytes);
                    numBytes += bytes.Length;
                    bytes = ConvertTo10Dot6(z.Extend);
                    _fileWriter.Write(bytes);
                    numBytes += bytes.Length;
                }

                // Records where the configuration ends and patches numBytes big-endian into the
                // placeholder from PrintHeaderToLog. It then seeks back to the end and reserves
                // the two UInt32 counters that SaveFile fills.
                _configOffset = _fileStream.Position;
                buf = System.BitConverter.GetBytes(numBytes);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buf);
                }
                _fileStream.Seek(_numBytesConfigOffset, SeekOrigin.Begin);
                _fileWriter.Write(buf, 0, 4);
                _fileStream.Seek(_configOffset, SeekOrigin.Begin);
                _fileWriter.Write((UInt32)0);
                _fileWriter.Write((UInt32)0);

                // Opens the state block with a reserved frame-count word and a length word for the
                // first state frame.
                _stateOffset = _stateStream.Position;
                buffer = new Byte[4];
                _stateStream.Write(buffer, 0, 4);
                _numBytesStateFrameOffset = _stateStream.Position;
                buffer = new Byte[4];
                _stateStream.Write(buffer, 0, 4);
                _numBytesStateFrame = 0;
            }
        }

        /// <summary>
        /// Encodes a value as signed 16-bit fixed point with six fractional bits, high byte first:
        /// 12.5 × 64 = 800 = 0x0320 gives bytes 03 20. The cast truncates toward zero, and only the
        /// low 16 bits are kept, so values outside ±512 wrap around.
        /// </summary>
        private byte[] ConvertTo10Dot6(double val)
        {
            byte[] bytes = new byte[2];
            int v = (int)(val * 64);

            bytes[0] = (byte)(v >> 8);
            bytes[1] = (byte)v;

            return bytes;
        }

        /// <summary>
        /// Appends a track frame straight to the file. The frame holds the elapsed seconds and
        /// microseconds since the header as big-endian Int32 values, then a big-endian Int16
        /// length, then the data. For example, 2.75 s gives sec 2 and usec 750000.
        /// </summary>
        public void WriteByteArray(byte[] array)
        {
            if (_fileWriter != null)
            {
                TimeSpan ts = (DateTime.Now - _startTime);
                int sec = (int)ts.TotalSeconds;
                int usec = (int)((ts.TotalSeconds - sec) * 1e6);

                Byte[] buf = System.BitConverter.GetBytes(sec);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buf);
                }
                _fileWriter.Write(buf, 0, 4);
                buf = System.BitConverter.GetBytes(usec);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buf);
                }
                _fileWriter.Write(buf, 0, 4);

                // The length field is an Int16, so it holds a payload size only up to 32767 bytes.
                Byte[] buffer = System.BitConverter.GetBytes((Int16)array.Length);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buffer);
                }
                _fileWriter.Write(buffer, 0, 2);
                
                _fileWriter.Write(array, 0, array.Length);

                // Each frame adds 10 header bytes plus its data to the track byte total.
                _numTrackBytes += array.Length + 10;
                _numFrames++;
            }
        }

        /// <summary>
        /// Uses the same frame layout as WriteByteArray but writes into the memory buffer and adds
        /// to the open state frame's length. It works even when no file is open.
        /// </summary>
        public void WriteStateByteArray(byte[] array)
        {
            if (_stateStream != null && _stateStream.CanWrite)
            {
                TimeSpan ts = (DateTime.Now - _startTime);
                int sec = (int)ts.TotalSeconds;
                int usec = (int)((ts.TotalSeconds - (double)sec) * 1e6);

                Byte[] buf = System.BitConverter.GetBytes(sec);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buf);
                }
                _stateStream.Write(buf, 0, 4);
                buf = System.BitConverter.GetBytes(usec);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buf);
                }
                _stateStream.Write(buf, 0, 4);
                _numBytesStateFrame += 8;

                Byte[] buffer = System.BitConverter.GetBytes((Int16)array.Length);
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(buffer);
                }
                _stateStream.Write(buffer, 0, 2);
                _numBytesStateFrame += 2;

                _stateStream.Write(array, 0, array.Length);
                _numBytesStateFrame += array.Length;
            }
        }

        /// <summary>
        /// Closes the current state frame by patching its length word, then reserves a length word
        /// for the next frame. The last reserved word is the one SaveFile patches, and it may hold
        /// zero if nothing followed.
        /// </summary>
        public void StateFrameFinished()
        {
            _stateStream.Seek(_numBytesStateFrameOffset, SeekOrigin.Begin);
            Byte[] buffer = System.BitConverter.GetBytes(_numBytesStateFrame);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(buffer);
            }
            _stateStream.Write(buffer, 0, 4);
            _numStateFrames++;

            // The patch left the position inside the block, so it must move back to the end before
            // the next frame is appended.
            _stateStream.Seek(0, SeekOrigin.End);
            _numBytesStateFrameOffset = _stateStream.Position;
            buffer = new Byte[4];
            _stateStream.Write(buffer, 0, 4);
            _numBytesStateFrame = 0;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls harmless. Only the file stream is released;
        /// disposing it after SaveFile has closed it has no further effect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (_fileStream != null)
            {
                _fileStream.Dispose();
            }

            disposed = true;
        }
    }
}
