/*
 * Builds the raw-data requests for the Z3 protocol and works out how many samples and packets a
 * capture needs. One constructor picks a fixed sample count per RF channel under id 0xD2. The
 * other derives the count from chirp geometry under id 0xEF and also carries antenna, down-sample
 * and frequency settings. A capture calls SetNumSampsMsg, GetNumSampsMsg and ReadSampsMsg in that
 * order. NumSampsToRetrieve must be set before each chunk read, because ReadSampsMsg empties the
 * payload.
 */
using System;
using System.Linq;
using System.Text;

namespace SSMXProtocol
{
    public class EngRawDataGetMsg : SSXMsg
    {
        #region Constants

        private const int numUpChirpSamples = 256;
        private const int headerSamples = 3;
        private const byte rawDataMsgId = 0xD2;

        #endregion

        /// <summary>
        /// Public and mutable: _numPackets is computed from it at construction, so changing it
        /// later leaves existing messages with a packet count based on the old value.
        /// </summary>
        public static int maxSamplesPerPacket = 120;

        private int _numSampsToGet;
        private int _numPackets;
        /// <summary>
        /// These defaults are sent only on the nine-byte path of SetNumSampsMsg; a message built
        /// from an RF channel keeps id 0xD2 and never takes that path.
        /// </summary>
        private int _antControl = 16;
        private int _numDownSamples = 23;
        private float _centerFreq = 24f;

        public EngRawDataGetMsg(int rfChannel)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = rawDataMsgId;
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 300;
            // Unknown channels fall back to channel 0's count. For channel 0, 4512 samples at 120
            // per packet gives ceil(37.6) = 38 packets.
            switch (rfChannel)
            {
                case 0: _numSampsToGet = 4512; break;
                case 1: _numSampsToGet = 4544; break;
                case 2: _numSampsToGet = 4496; break;
                case 3: _numSampsToGet = 4480; break;
                case 4: _numSampsToGet = 4576; break;
                case 5: _numSampsToGet = 4448; break;
                case 6: _numSampsToGet = 4640; break;
                case 7: _numSampsToGet = 4384; break;
                default: _numSampsToGet = 4512; break;
            }
            _numPackets = (int)Math.Ceiling((double)_numSampsToGet / (double)maxSamplesPerPacket);
        }

        public EngRawDataGetMsg(int numSamples, int antControl, int numDownSamples, float centerFreq)
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 0xEF;
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.read;
            // Example: 1000 samples with 23 down samples is 279 per chirp, ceil(3.58) = 4 chirps,
            // 1000 + 4 * 3 = 1012 samples and ceil(8.43) = 9 packets. This constructor adds no
            // timeout.
            int samplesPerChirp = numUpChirpSamples + numDownSamples;
            int numChirps = (int)Math.Ceiling((double)numSamples / (double)samplesPerChirp);
            _numSampsToGet = numSamples + numChirps * headerSamples;
            _numDownSamples = numDownSamples;
            _antControl = antControl;
            _centerFreq = centerFreq;
            _numPackets = (int)Math.Ceiling((double)_numSampsToGet / (double)maxSamplesPerPacket);
        }

        public int NumPackets
        {
            get { return _numPackets; }
        }

        public int NumSampsToRetrieve
        {
            set
            {
                // Replaces the payload with one byte, so counts above 255 wrap.
                RequestPacket.Payload.Data = new byte[1];
                RequestPacket.Payload.Data[0] = (byte)value;
            }
        }

        public int NumSampsToGet
        {
            get { return _numSampsToGet; }
        }

        public void SetNumSampsMsg()
        {
            if (RequestPacket.Payload.MsgID == rawDataMsgId)
            {
                RequestPacket.Payload.MsgSubID = 0x00;
                RequestPacket.Payload.Access = AccessType.write;
                RequestPacket.Payload.Data = new byte[3];
                // The count goes out as a 24-bit big-endian value and any bits above 0xFFFFFF are
                // dropped; 4512 (0x0011A0) becomes 00 11 A0.
                RequestPacket.Payload.Data[0] = (byte)((_numSampsToGet & 0xFF0000) >> 16);
                RequestPacket.Payload.Data[1] = (byte)((_numSampsToGet & 0x00FF00) >> 8);
                RequestPacket.Payload.Data[2] = (byte)(_numSampsToGet & 0xFF);
                return;
            }

            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.write;
            // Nine bytes: three for the count, antenna control and down-sample count each
            // truncated to a byte, then the four-byte frequency word at offset 5.
            RequestPacket.Payload.Data = new byte[9];
            RequestPacket.Payload.Data[0] = (byte)((_numSampsToGet & 0xFF0000) >> 16);
            RequestPacket.Payload.Data[1] = (byte)((_numSampsToGet & 0x00FF00) >> 8);
            RequestPacket.Payload.Data[2] = (byte)(_numSampsToGet & 0xFF);
            RequestPacket.Payload.Data[3] = (byte)_antControl;
            RequestPacket.Payload.Data[4] = (byte)_numDownSamples;
            byte[] freqBytes = ConvertFreq();
            int offset = 5;
            for (int n = 0; n < 4; n++)
            {
                RequestPacket.Payload.Data[offset + n] = freqBytes[n];
            }
        }

        private byte[] ConvertFreq()
        {
            // With the default 24: 24 * 1e9 / 32 = 750e6, less 670e6 gives 80e6; 80e6 / 400e6 *
            // 2^32 = 858993459.2, truncated to 858993459 (0x33333333). Reversing on little-endian
            // machines sends the word most significant byte first.
            float offsetFreq = (float)(_centerFreq * 1e9 / 32.0 - 670e6);
            int freqWord = (int)(offsetFreq / 400e6 * Math.Pow(2.0, 32.0));
            byte[] bytes = BitConverter.GetBytes(freqWord);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }

        public void GetNumSampsMsg()
        {
            // Empty read under sub-id 0; FetchMultiData logs the reply and reads three count bytes
            // from it.
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.read;
            RequestPacket.Payload.Data = new byte[0];
        }

        public void ReadSampsMsg()
        {
            // Sub-id 1 fetches samples; the empty payload must be replaced through
            // NumSampsToRetrieve before each chunk is sent.
            RequestPacket.Payload.MsgSubID = 0x01;
            RequestPacket.Payload.Access = AccessType.read;
            RequestPacket.Payload.Data = new byte[0];
        }
    }
}
