/*
 * Builds and holds the fixed 10-byte SSX frame header. The layout is a 0x5A start byte, a version
 * byte chosen from the Protocol value, destination network and ID, source network and ID, a
 * sequence number and a payload length. The three constructors each allocate a fresh buffer and
 * differ only in where bytes 2–9 come from: zeros, the given fields, or a raw array. Properties
 * then read and write those bytes in place. Two-byte IDs are stored big-endian, high byte first.
 */
using System;

namespace SSMXProtocol
{
    public class Header
    {
        /// <summary>
        ///   Initialize the thing with the default values.
        /// </summary>
        /// <param name = "proto">protocol to use for this header.</param>
        public Header(Protocol proto)
        {
            _proto = proto;
            // Z3's version byte is the fallback for any Protocol value the switch does not list.
            byte ver = SSXProtocolHeaderZ3;

            switch (_proto)
            {
                case Protocol.Z1: ver = SSXProtocolHeaderZ1; break;
                case Protocol.Z2: ver = SSXProtocolHeaderZ2; break;
                case Protocol.Z3: ver = SSXProtocolHeaderZ3; break;
                case Protocol.Z4: ver = SSXProtocolHeaderZ4; break;
            }

            _buffer = new byte[SSXHeaderSize];
            _buffer[0] = SSXStartOfMessage;
            _buffer[1] = ver;
            _buffer[2] = 0; // .. destination network
            _buffer[3] = 0; // .. destination ID
            _buffer[4] = 0;
            _buffer[5] = 0; // .. source network
            _buffer[6] = 0; // .. source ID
            _buffer[7] = 0;
            _buffer[8] = 0; // .. sequence number
            _buffer[9] = 0; // .. payload length
        }

        /// <summary>
        ///   Initialize the thing with the given values.
        /// </summary>
        /// <param name = "proto">Protocol to use.</param>
        /// <param name = "destNet">Destination network</param>
        /// <param name = "destID">Destination ID</param>
        /// <param name = "sourceNet">Source network</param>
        /// <param name = "sourceID">Source ID</param>
        /// <param name = "seqNum">Sequence number</param>
        /// <param name = "payloadSz">Payload length (bytes)</param>
        public Header(Protocol proto, byte destNet, ushort destID, byte sourceNet, ushort sourceID, byte seqNum,
                      byte payloadSz)
        {
            _proto = proto;
            byte ver = SSXProtocolHeaderZ3;

            switch (_proto)
            {
                case Protocol.Z1: ver = SSXProtocolHeaderZ1; break;
                case Protocol.Z2: ver = SSXProtocolHeaderZ2; break;
                case Protocol.Z3: ver = SSXProtocolHeaderZ3; break;
                case Protocol.Z4: ver = SSXProtocolHeaderZ4; break;
            }

            _buffer = new byte[SSXHeaderSize];
            _buffer[0] = SSXStartOfMessage;
            _buffer[1] = ver;
            _buffer[2] = destNet;
            // IDs are split big-endian, so destID 0x1234 gives byte 3 = 0x12 and byte 4 = 0x34;
            // the source ID below uses the same split.
            _buffer[3] = (byte)(destID >> 8);
            _buffer[4] = (byte)(destID & 0xFF);
            _buffer[5] = sourceNet;
            _buffer[6] = (byte)(sourceID >> 8);
            _buffer[7] = (byte)(sourceID & 0xFF);
            _buffer[8] = seqNum;
            _buffer[9] = payloadSz;
        }

        /// <summary>
        ///   Initialize the thing with the given buffer
        /// </summary>
        /// <param name = "proto">Protocol to use.</param>
        /// <param name = "header">Raw header bytes.</param>
        public Header(Protocol proto, byte[] header)
        {
            _proto = proto;
            byte ver = SSXProtocolHeaderZ3;

            switch (_proto)
            {
                case Protocol.Z1: ver = SSXProtocolHeaderZ1; break;
                case Protocol.Z2: ver = SSXProtocolHeaderZ2; break;
                case Protocol.Z3: ver = SSXProtocolHeaderZ3; break;
                case Protocol.Z4: ver = SSXProtocolHeaderZ4; break;
            }

            _buffer = new byte[SSXHeaderSize];
            // Bytes 0 and 1 of the raw array are never copied, so the start marker and version
            // always come from proto rather than from the input.
            _buffer[0] = SSXStartOfMessage;
            _buffer[1] = ver;

            // Copies positions 2–9 only; a shorter array leaves the rest zero and bytes past
            // position 9 are ignored, e.g. a 6-byte array fills bytes 2–5 and zeroes 6–9.
            for (int i = 2; i < SSXHeaderSize; i++)
            {
                _buffer[i] = 0;

                if (i < header.Length)
                {
                    _buffer[i] = header[i];
                }
            }
        }

        public Protocol Proto
        {
            get { return _proto; }
        }

        /// <summary>
        /// Derived from _proto rather than read from the buffer: the start byte goes in the high
        /// half and the version byte in the low half, e.g. Z4 gives 0x5A34.
        /// </summary>
        public ushort Version
        {
            get
            {
                ushort ver = 0x33;

                switch (_proto)
                {
                    case Protocol.Z1: ver = 0x31; break;
                    case Protocol.Z2: ver = 0x32; break;
                    case Protocol.Z3: ver = 0x33; break;
                    case Protocol.Z4: ver = 0x34; break;
                }

                return (ushort)(SSXStartOfMessage << 8 | ver);
            }
        }

        public int DestID
        {
            // Reads bytes 2–4 as one 24-bit big-endian number, so the destination network byte is
            // the top byte. Because + binds tighter than <<, this is ((b2<<8)+b3)<<8 plus b4, e.g.
            // 0x01, 0x12, 0x34 give 0x011234.
            get { return ((_buffer[2] << 8) + _buffer[3] << 8) + _buffer[4]; }
            set
            {
                // Writes the low 24 bits of value across bytes 2–4, replacing the network byte
                // too; higher bits are dropped.
                _buffer[2] = (byte)(value >> 16);
                _buffer[3] = (byte)(value >> 8);
                _buffer[4] = (byte)(value & 0xFF);
            }
        }

        public int SourceID
        {
            // Same 24-bit big-endian layout as DestID, over bytes 5–7 (source network plus source
            // ID).
            get { return ((_buffer[5] << 8) + _buffer[6] << 8) + _buffer[7]; }
            set
            {
                _buffer[5] = (byte)(value >> 16);
                _buffer[6] = (byte)(value >> 8);
                _buffer[7] = (byte)(value & 0xFF);
            }
        }

        public byte Sequence
        {
            get { return _buffer[8]; }
            set { _buffer[8] = value; }
        }

        public byte PayloadSz
        {
            get { return _buffer[9]; }
            set { _buffer[9] = value; }
        }

        /// <summary>
        /// Always 10, since every constructor and the Buffer setter allocate exactly SSXHeaderSize
        /// bytes.
        /// </summary>
        public int Length
        {
            get { return _buffer.Length; }
        }

        public byte[] Buffer
        {
            // Returns the live array, so writes through it change this header directly.
            get { return _buffer; }
            set
            {
                // Unlike the raw-array constructor, this copies bytes 0 and 1 as well, so start
                // marker and version come from value while Proto keeps its old setting; short
                // input is zero-padded and long input cut to 10 bytes.
                _buffer = new byte[SSXHeaderSize];

                for (int i = 0; i < SSXHeaderSize; i++)
                {
                    _buffer[i] = 0;

                    if (i < value.Length)
                    {
                        _buffer[i] = value[i];
                    }
                }
            }
        }

        private const int SSXHeaderSize = 10;
        private const byte SSXStartOfMessage = 0x5A;
        private const byte SSXProtocolHeaderZ3 = 0x33;
        private const byte SSXProtocolHeaderZ4 = 0x34;
        private const byte SSXProtocolHeaderZ1 = 0x31;
        private const byte SSXProtocolHeaderZ2 = 0x32;
        private byte[] _buffer;
        private Protocol _proto;
    }
}
