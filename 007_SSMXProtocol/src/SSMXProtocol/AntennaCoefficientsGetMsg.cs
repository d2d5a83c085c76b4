/*
 * Builds a Z3 read request for message 213, sub-ID 255, and decodes the reply into sixteen
 * single-precision values. The constructor fixes the request header. Once a response packet is
 * present, reading AntennaCoefficients unpacks its payload four bytes at a time.
 */
using Wx.libProtocol;
using System;

namespace SSMXProtocol
{
    // Message Class (Get) - Antenna Coefficients

    public class AntennaCoefficientsGetMsg : SSXMsg
    {
        public AntennaCoefficientsGetMsg()
            : base(Protocol.Z3)
        {
            // Assign Request Packet Specific Parameters
            this.RequestPacket.Payload.MsgID = 213;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
        public float[] AntennaCoefficients
        {
            get
            {
                // Sixteen values of four bytes each, so the payload must hold at least 64 bytes;
                // with less data or none, the array comes back all zeros.
                float[] coefficients = new float[16];
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= (coefficients.Length * 4))
                {
                    int pos = 0;
                    float[] outFloat = new float[1];
                    UInt32[] inUInt = new UInt32[1];
                    for (int i = 0; i < coefficients.Length; i++)
                    {
                        inUInt[0] = 0;
                        for (int j = 0; j < 4; j++)
                        {
                            // Assembles each value big-endian: the first byte of a group lands in
                            // bits 24 to 31, so bytes 3F 80 00 00 give 0x3F800000.
                            inUInt[0] |= (UInt32)((UInt32)(ResponsePacket.Payload.Data[pos + j]) << ((3 - j) * 8));
                        }
                        // Copies the raw 32 bits into the float with no numeric conversion, so
                        // 0x3F800000 reads as 1.0 under IEEE-754.
                        Buffer.BlockCopy(inUInt, 0, outFloat, 0, 4);
                        coefficients[i] = outFloat[0];
                        pos += 4;
                    }
                }
                return coefficients;
            }
        }
        private static char[] hexDigits = { '0', '1', '2', '3', '4', '5', '6', '7', '8','9', 'A', 'B', 'C', 'D', 'E', 'F' };
    }
}
