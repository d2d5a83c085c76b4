using System;
using System.Text;

namespace SSMXProtocol
{
    /// <summary>
    /// This class sets the user channel mode, which gives the user the ability to restrict the information
    /// being reported by sensor. Please see ICD for details.
    /// </summary>
    public class UserChannelModeSetMsg : SSXMsg
    {
        /// <summary>
        /// There are 16 channel flags, packed two bytes wide into Data[2] and Data[3].
        /// </summary>
        private const int NumOfBools = 16;

        /// <summary>
        /// Constructor sets sub type and access type and initializes the data packet variable with a 4 byte array.
        /// </summary>
        public UserChannelModeSetMsg()
            : base(Protocol.Z3)
        {
            RequestPacket.Payload.MsgID = 45;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            // Bytes 0-1 hold the seconds as a signed 16-bit big-endian value. Bytes 2-3 hold the
            // 16 channel flags.
            RequestPacket.Payload.Data = new byte[4];
        }

        /// <summary>
        /// Returns how many seconds sensor should disable targets for.
        /// </summary>
        public int NumberOfSec
        {
            get
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null
                    || RequestPacket.Payload.Data.Length != 4)
                {
                    // -1 means the buffer is missing or is not exactly 4 bytes.
                    return -1;
                }
                byte[] b = new byte[2];
                b[0] = RequestPacket.Payload.Data[0];
                b[1] = RequestPacket.Payload.Data[1];
                // Convert to Big "endian"
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(b);
                }
                // BitConverter reads in machine order, so the reverse above makes bytes 0-1 read
                // as big-endian: 0x00 0x3C gives 60.
                return BitConverter.ToInt16(b, 0);
            }
            set
            {
                byte[] b = new byte[2];
                // Convert.ToInt16 throws OverflowException for values outside -32768..32767.
                b = BitConverter.GetBytes(Convert.ToInt16(value));
                // Convert to Big "endian"
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(b);
                }
                RequestPacket.Payload.Data[0] = b[0];
                RequestPacket.Payload.Data[1] = b[1];
            }
        }

        /// <summary>
        /// Sets the bool array for display of stripcharts 1-16
        /// </summary>
        public bool[] ChannelCalls
        {
            get
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null
                    || RequestPacket.Payload.Data.Length != 4)
                {
                    return null;
                }
                byte[] b = new byte[2];
                b[0] = RequestPacket.Payload.Data[2];
                b[1] = RequestPacket.Payload.Data[3];
                // Convert to Big "endian"
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(b);
                }
                return bytesToBool(b);
            }
            set
            {
                // The array must hold at least 16 entries. Entries past index 15 are ignored.
                byte[] b = boolToByte(value);
                // Convert to Big "endian"
                if (BitConverter.IsLittleEndian)
                {
                    Array.Reverse(b);
                }
                RequestPacket.Payload.Data[2] = b[0];
                RequestPacket.Payload.Data[3] = b[1];
            }
        }

        /// <summary>
        /// Packs flags 15..8 into b[1] and flags 7..0 into b[0], so flag i lands in bit (i mod 8)
        /// of b[i / 8]. For example, only flag 0 set gives {0x01, 0x00}.
        /// </summary>
        private byte[] boolToByte(bool[] bools)
        {
            byte[] b = new byte[2];
            int counter = 1;
            for (int i = 15; i >= 0; i--)
            {
                // Switch to second value in array after 8 bits have been shifted.
                if (i == 7)
                {
                    counter = 0;
                }
                // Each byte receives exactly eight shifts starting from zero, so newResult never
                // exceeds 255.
                int newResult = (int)(b[counter] << 1);
                if (bools[i])
                {
                    newResult++;
                }
                b[counter] = BitConverter.GetBytes(newResult)[0];
            }
            return b;
        }

        /// <summary>
        /// This is the inverse of boolToByte: bit j of bytes[0] becomes flag j, and bit j of
        /// bytes[1] becomes flag 8 + j. Together with the reverse in the getter, a value written by
        /// the setter reads back unchanged.
        /// </summary>
        private bool[] bytesToBool(byte[] bytes)
        {
            bool[] bools = new bool[NumOfBools];
            byte b = (byte)1;
            int counter = 0;

            for (int i = 0; i < NumOfBools; i++)
            {
                if (i == 8)
                {
                    counter = 1;
                    // The mask restarts at bit 0 for the second byte.
                    b = (byte)1;
                }
                if ((b & bytes[counter]) != 0)
                {
                    bools[i] = true;
                }
                else
                {
                    bools[i] = false;
                }

                // The mask walks 1, 2, 4 ... 128 within each byte.
                b = (byte)BitConverter.GetBytes(b << 1)[0];
            }
            return bools;
        }
    }
}
