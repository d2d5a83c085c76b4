/*
 * Builds one response packet from a reply that arrives as several packets. Communicate runs the
 * base exchange under the driver's comm lock, then switches Mode to recv and reads one more packet
 * for each remaining sub-id. The first response's header, header CRC, payload header and data come
 * first, then each later packet's data, then the last packet's payload CRC. On success these are
 * joined into a new Packet, returned by the hiding ResponsePacket property.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SSMXProtocol
{
    public abstract class SSXPacket : SSXMsg
    {
        // master packet holder
        private Packet _responsePacket;

        public SSXPacket(Protocol proto)
            : base(proto)
        {
            _responsePacket = new Packet(proto);
        }

        /// <summary>
        /// Hides the base property, so the joined packet is only seen through an SSXPacket-typed
        /// reference; a null assignment is ignored.
        /// </summary>
        public new Packet ResponsePacket
        {
            get { return _responsePacket; }
            set
            {
                if (value != null)
                {
                    _responsePacket = new Packet(value.Proto, value.Buffer);
                }
            }
        }

        // strings together the overall packet from the request and
        // multiple response packets
        public new virtual bool Communicate()
        {
            List<byte[]> packets = new List<byte[]>();

            bool result = false;

            // Holding this lock across every base call keeps the whole sub-id sequence together
            // for other code that also locks on it.
            lock (SSXDriver._commLock)
            {
                result = base.Communicate();
                if (result)
                {
                    var header = new byte[base.ResponsePacket.Header.Buffer.Length];
                    Array.Copy(base.ResponsePacket.Header.Buffer, header, header.Length);
                    packets.Add(header);

                    var headerCRC = new byte[] { base.ResponsePacket.HeaderCRC };
                    packets.Add(headerCRC);

                    var payloadHeader = new byte[base.ResponsePacket.Payload.Header.Length];
                    Array.Copy(base.ResponsePacket.Payload.Header, payloadHeader, payloadHeader.Length);
                    packets.Add(payloadHeader);

                    // this part is specific to packets witht multiple sub ids
                    var payloadData = new byte[base.ResponsePacket.Payload.Data.Length];
                    Array.Copy(base.ResponsePacket.Payload.Data, payloadData, payloadData.Length);
                    packets.Add(payloadData);

                    // The first response's MsgSubID is the total packet count: 3 means two more
                    // receives.
                    int numOfMessages = base.ResponsePacket.Payload.MsgSubID;
                    byte[][] payloadDataArrays = new byte[numOfMessages][];

                    // In recv mode base.Communicate only receives, sending nothing.
                    Mode = MsgMode.recv;

                    // the first sub-id response has already been received
                    for (int msgCount = 0; msgCount < numOfMessages - 1; msgCount++)
                    {
                        result = base.Communicate();
                        if (result)
                        {
                            payloadDataArrays[msgCount] = new byte[base.ResponsePacket.Payload.Data.Length];
                            Array.Copy(base.ResponsePacket.Payload.Data, payloadDataArrays[msgCount], payloadDataArrays[msgCount].Length);
                            packets.Add(payloadDataArrays[msgCount]);
                        }
                        else
                        {
                            result = false;
                            break;
                        }
                    }

                    var payloadCRC = new byte[] { base.ResponsePacket.PayloadCRC };
                    packets.Add(payloadCRC);
                }
                // Reset even on failure, so the next call sends a new request.
                Mode = MsgMode.normal;

                // On failure the previous joined packet is kept.
                if(result)
                {
                    byte[] package = packets.SelectMany(a => a).ToArray();
                    _responsePacket = new Packet(Proto, package);
                }
            }
            return result;
        }
    }
}
