/*
 * Z3 read request for message 208 that takes the first four bytes of the reply big-endian and
 * reinterprets them as a float.
 */
using Wx.libProtocol;
using System;

namespace SSMXProtocol
{
    public class EngPgaGetMsg : SSXMsg
    {
        public EngPgaGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 208;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
            AddedTimeout = 200;
        }
        public float PgaVal
        {
            get
            {
                float[] outFloat = new float[1];
                UInt32[] inUInt = new UInt32[1];
                inUInt[0] = 0;
                for (int j = 0; j < 4; j++)
                {
                    // Needs at least four data bytes; byte 0 becomes bits 24 to 31.
                    inUInt[0] |= (UInt32)((UInt32)(ResponsePacket.Payload.Data[j]) << ((3 - j) * 8));
                }
                // The block copy keeps the bit pattern, so bytes 3F C0 00 00 read as 1.5.
                Buffer.BlockCopy(inUInt, 0, outFloat, 0, 4);

                return outFloat[0];
            }
        }
    }
}
