using System;
using LorvoRa.Time;



namespace SSMXProtocol
{
    public abstract class SSXMsg
    {
        #region enums
        public enum MsgMode
        {
            normal = 0,
            send,
            recv,
            NORMAL_MODE = normal,
            RESPONSE_EXPECTED = normal,
            ReturnResponseMode = recv,
            NO_RESPONSE = send,
            Quiet = send,
            SendOverPush = send,
            customCommID = send
        }

        public enum SystemPulseWidthSubIds
        {
            MIN_PULSE_WIDTH = 0,
            PULSED_CHANNEL_PULSE_WIDTH,
            MinPulse = PULSED_CHANNEL_PULSE_WIDTH
        }

        public enum PacketAddress
        {
            AnySensor = 0xFFFFFF    // broadcast: every sensor receives it (BroadcastAddress)
        }
        #endregion
        #region member variables
        private Protocol _proto;
        private Packet _requestPacket;
        private Packet _responsePacket;
        private int _addedTimeout;
        private MsgMode _mode;
        private bool _ignoreError;            // ignores the error code in the response packet
        private bool _isMetric;               // system of units for current message
        private bool _useMutex;               // use mutex
        #endregion
        #region constructor
        public SSXMsg(Protocol proto) 
        {
            _mode = MsgMode.normal;
            _proto = proto;
            _addedTimeout = 0;
            _ignoreError = false;
            _requestPacket = new Packet(proto);
            _requestPacket.Header.DestID = SSXDriver.DestID;
            _requestPacket.Header.SourceID = SSXDriver.SourceID;
            _responsePacket = new Packet(proto);
            _useMutex = true;
            _isMetric = false;
        }
        #endregion

        #region properties

        public int AddedTimeout
        {
            get { return _addedTimeout; }
            set { _addedTimeout = value; }
        }

        public bool IgnoreError
        {
            get { return _ignoreError; }
            set { _ignoreError = value; }
        }

        public MsgMode Mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public int LastError
        {
            get { return SSXDriver.Errors.LastError; }
        }

        public string LastErrorString
        {
            get { return SSXDriver.Errors.LastErrorString; }
        }

        public bool ValidResponse
        {
            get 
            {
                if (LastError == 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /*!@brief returns the result for messages with sub-id = 0 or ack n/ack
         * @param none
         * @return result (0 if good)
         */
        public int MessageResult
        {
            get
            {
                if ((ResponsePacket.Payload == null) ||
                    (ResponsePacket.Payload.Data == null))
                {
                    return 9999;
                }
                else if (ResponsePacket.Payload.Data.Length == 2)
                {
                    return ((int)ResponsePacket.Payload.Data[0] << 8) + (int)ResponsePacket.Payload.Data[1];
                }
                else
                {
                    return -1;   // unknown error
                }
            }
        }


        public Protocol Proto
        {
            get { return _proto; }
        }

        public Packet RequestPacket
        {
            get {return _requestPacket;}
            set 
            {
                if (value != null)
                {
                    _requestPacket = new Packet(value.Proto, value.Buffer);
                }
            }
        }

        public Packet ResponsePacket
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

        // Used to change which comm port is used for messages to
        // a specific transceiver (i.e. SS121 on SS125)
        public int ChangeCommID
        {
            set { RequestPacket.Header.DestID = value; }
        }

        public bool IsMetric
        {
            get { return _isMetric; }
            set { _isMetric = value; }
        }

        public bool UseMutex
        {
            get { return _useMutex; }
            set { _useMutex = value; }
        }
        #endregion

        #region methods


        /*
         * Communicate using the packet.  Does all the processing necessary
         * for setting the payload size, sequence and CRC's
         */
        public virtual bool Communicate()
        {
            bool flag = false;
            int saveUserDelay = SSXDriver.RxUserDelay;

            lock (singleLock)
            {
                SSXDriver.RxUserDelay += _addedTimeout;

                if ((Mode == MsgMode.normal) || (Mode == MsgMode.send))
                {
                    _requestPacket.Header.PayloadSz = (byte)_requestPacket.Payload.Length;
                    SSXDriver.SequenceNum++;
                    _requestPacket.Header.Sequence = SSXDriver.SequenceNum;
                    _requestPacket.HeaderCRC = _requestPacket.GenerateHeaderCRC();
                    _requestPacket.PayloadCRC = _requestPacket.GeneratePayloadCRC();
                    SSXDriver.LastRequest = _requestPacket;
                    SSXDriver.SendRequest(_requestPacket);
                    SSXDriver.Errors.TotalMessages++;
                }

                _responsePacket = new Packet(Proto);
                SSXDriver.Proto = Proto;
                if (SSXDriver.LastError == 0)
                {
                    if (Mode == MsgMode.normal)
                    {
                        ResponsePacket = SSXDriver.ReceiveResponse();
                        // this is a stop gap to ensure responses are related to their requests
                        if (SSXDriver.LastError == 0)
                        {
                            if (ValidatePacket(ResponsePacket))
                                ValidateResponsePerRequest(RequestPacket, ResponsePacket);
                        }
                    }
                    else if (Mode == MsgMode.recv)
                    {
                        ResponsePacket = SSXDriver.ReceiveResponse(_requestPacket);
                        if (SSXDriver.LastError == 0)
                        {
                            ValidatePacket(ResponsePacket);
                            if (IsPacketEcho(SSXDriver.LastRequest, ResponsePacket))
                                SSXDriver.LastError = 401;
                        }
                        SSXDriver.Errors.TotalMessages++;
                    }
                    if ((Mode == MsgMode.normal) || (Mode == MsgMode.recv))
                    {
                        if (SSXDriver.Errors.LastError == 0)
                        {
                            SSXDriver.StatusFlag = true;
                        }
                    }
                }
                SSXDriver.RxUserDelay = saveUserDelay;

                if ((SSXDriver.Errors.LastError == 0) &&
                    (RequestPacket.Payload.Access == AccessType.write) &&
                    (MessageResult != 0) &&
                    !_ignoreError)
                {
                    SSXDriver.Errors.LastError = MessageResult;
                }

                if ((SSXDriver.Errors.LastError != 0) && !_ignoreError)
                {
                    SSXDriver.Errors.ErrorCount++;
                    // log the error
                    LorvoRa.Time.Timestamp timeStamp = new LorvoRa.Time.Timestamp();
                    SSXDriver.DriverErrorLog.AddEntry(SSXDriver.Errors.LastError, RequestPacket.Payload.MsgID, timeStamp);
                }
                if (SSXDriver.Errors.LastError == 0)
                {
                    flag = true;
                }
            }
            return flag;
        }
        #endregion
        #region private methods
        /*!@brief This method detects the echo of a "set" request
         * @param request - the sent request
         * @param response - the detected response
         * @return true - if they are the same
         */
        private bool IsPacketEcho(Packet request, Packet response)
        {
            bool retFlag = true;

            if ((request != null) && (response != null) &&
                (request.Buffer != null) && (response.Buffer != null))
            {
                for (int i = 0; (i < request.Buffer.Length) && (i < response.Buffer.Length); i++)
                {
                    if (request.Buffer[i] != response.Buffer[i])
                    {
                        retFlag = false;
                    }
                }
            }
            return retFlag;
        }
        #endregion
        #region protected methods
        /*!@brief takes bytes from the packet and concatenates then in a Long value
         * 
         * @param buffer - byte buffer containing data.
         * @param bufferOffset - starting position in the buffer for our subset of bytes.
         * @param length - number of bytes to concatenate 
         * @return long value that is a concatenation of the byte buffer specified.
         */
        protected Int64 CreateLong(byte[] buffer, int bufferOffset, int length)   // 8 bytes max into a long
        {
            if (length > 8)
                throw new System.Exception("You cannot shift a long by more than 8 bytes");

            Int64 val = 0;
            int shift = length-1;            

            for (int i = bufferOffset; i < bufferOffset+length; i++)
            {
                val |= ((Int64)buffer[i]) << shift * 8;
                shift--;
            }

            return val;
        }

        /*!@brief takes bytes from the packet and concatenates then in an Int value
         * 
         * @param buffer - byte buffer containing data.
         * @param bufferOffset - starting position in the buffer for our subset of bytes.
         * @param length - number of bytes to concatenate 
         * @return int value that is a concatenation of the byte buffer specified.
         */
        protected int CreateInt(byte[] buffer, int bufferOffset, int length)   // 4 bytes max into an int
        {
            if (bufferOffset + length > buffer.Length)
                return -1;

            if (length > 4)
                throw new System.Exception("You cannot shift an integer by more than 4 bytes");

            int val = 0;
            int shift = length - 1;

            for (int i = bufferOffset; i < bufferOffset + length; i++)
            {
                val |= buffer[i] << shift * 8;
                shift--;
            }

            return val;
        }

        // get an ascii string
        protected string CreateString(byte[] buffer, int bufferOffset, int length)
        {
            if (bufferOffset + length > buffer.Length)
                return "";

            string val = "";

            for (int i = bufferOffset; i < bufferOffset + length; i++)
            {
                char chrBuffer = (char)buffer[i];
                 val += chrBuffer.ToString();
            }
            return val;
        }

        protected float CreateFloat(byte[] buffer, int bufferOffset, int length)
        {
            if (bufferOffset + length > buffer.Length)
                return -1;
            
            float val = 0;

            if (length == 2)
            {
                val = buffer[bufferOffset];
                val += (float)(buffer[bufferOffset + 1]) / 256;
            }
            else if (length == 3)
            {
                int v = buffer[bufferOffset] << 8;
                v += (int)(buffer[bufferOffset + 1]);
                v &= 0x7FFF;    // first bit not used to determine pos/neg
                if ((v & 0x4000) !=0)  //->negative
                {
                    v ^= 0x3FFF;   // two's complement
                    v += 1;        // two's complement
                    v &= 0x3FFF;   // trim off the MSB that should always be 1
                }
                val = (float)(v);
                val += (float)(buffer[bufferOffset + 2]) / 256;
                if ((buffer[bufferOffset] & 0x40) != 0)  //->negative
                    val = -val;
            }
            else
            {
                throw new System.Exception("Unsupported conversion to float for SS125 Driver");
            }

            return val;
        }

        /*!@brief takes bytes from the packet and concatenates then in a Float value
         * 
         * @param buffer - byte buffer containing data.
         * @param bufferOffset - starting position in the buffer for our subset of bytes.
         * @param length - number of bytes to concatenate 
         * @return float value that is a concatenation of the byte buffer specified.
         */
        protected float CreateFloat(byte[] buffer, int bufferOffset, int length, ref bool valid, ref bool negative)
        {
            if (bufferOffset + length > buffer.Length)
                return -1;

            float val = 0;

            if (length == 3)
            {
                int v = buffer[bufferOffset] << 8;
                // handle validity bit
                v += (int)(buffer[bufferOffset + 1]);
                int valMask = 0x8000;
                valid = false;
                if ((v & valMask) != 0)
                {
                    valid = true;
                }
                v &= 0x7FFF;    // first bit not used to determine pos/neg
                int negMask = 0x4000;
                negative = false;
                if ((v & negMask) != 0)  // check to see if the bit is set for negative value
                {
                    // this is negative, we need to get the unsigned positive or two's compliment
                    // of the given bit (inverting all but the MSBit and adding one
                    v ^= 0x3FFF;   // put in the inversion mask
                    v += 1;        // add 1 to complete the convertion
                    v &= 0x3FFF;   // trim off the MSB since we represent the negative under it
                    negative = true;
                }
                val = (float)(v);
                val += (float)(buffer[bufferOffset + 2]) / 256;  

            }
            else
            {
                throw new System.Exception("Unsupported conversion to float for SS125 Driver");
            }

            return val;
        }

        /*!@brief takes a value and puts it into the buffer in order of size
         * length
         * 
         * @param buffer - the buffer to store the value
         * @param bufferOffset - start point within buffer
         * @param length - number of bytes to store
         * @param val - value to store
         * @return buffer - the byte buffer
         */
        protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, Int64 val)       // 8 bytes max into a long
        {
            if (bufferOffset + length > buffer.Length)
                return buffer;

            if (length > 8)
                throw new System.Exception("Cannot shift Long more than 8 bytes");

            int shift = length-1;            

            for (int i = bufferOffset; i < bufferOffset+length; i++)
            {
                buffer[i] = (byte)(val >> shift*8);
                shift--;
            }
            
            return buffer;
        }

        /*!@brief takes a value and puts it into the buffer in order of size
         * length
         * 
         * @param buffer - the buffer to store the value
         * @param bufferOffset - start point within buffer
         * @param length - number of bytes to store
         * @param val - value to store
         * @return buffer - the byte buffer
         */
        protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, int val)       // 4 bytes max into an integer
        {
            if (bufferOffset + length > buffer.Length)
                return buffer;

            if (length > 4)
                throw new System.Exception("Cannot shift Integer more than 4 bytes");

            int shift = length-1;

            for (int i = bufferOffset; i < bufferOffset+length; i++)
            {
                buffer[i] = (byte)(val >> shift * 8);
                shift--;
            }

            return buffer;
        }

        // puts a string into a byte array
        protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, string val)       
        {
            if (length + bufferOffset > buffer.Length)
                length = buffer.Length - bufferOffset;
            for (int i = bufferOffset; i < bufferOffset + length; i++)
            {
                if ((i - bufferOffset) < val.Length)
                    buffer[i] = (byte)val[i - bufferOffset];
                else
                    buffer[i] = 0;
            }

            return buffer;
        }

        // puts a string into a byte array
        protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, string val, int stringOffset)
        {
            if (length + bufferOffset > buffer.Length)
                length = buffer.Length - bufferOffset;
            for (int i = bufferOffset; i < bufferOffset + length; i++)
            {
                if ((i - bufferOffset + stringOffset) < val.Length)
                    buffer[i] = (byte)val[i - bufferOffset + stringOffset];
                else
                    buffer[i] = 0;
            }

            return buffer;
        }

        // puts a float into a byte array
        protected byte[] StoreBytesToBuffer(byte[] buffer, int bufferOffset, int length, float val)       
        {
            if (length == 2)
            {
                buffer[bufferOffset] = (byte)val;
                buffer[bufferOffset + 1] = (byte)((val - (float)(buffer[bufferOffset]))*256+.5);
            }
            else if (length != 3)
                throw new System.Exception("Unsupported conversion from float for SS125 Driver");

            return buffer;
        }

        //* SS125 driver require two bytes , 10 bits for integer and 6 bits for the fraction of the float 
        //* It is required up to 3 byte for some message parameters like CENTER_AXIS_POSN_SETTING 
        /*!@brief takes bytes from the packet and creates a float from them
         * 
         * @param buffer - byte buffer containing data.
         * @param bufferOffset - starting position in the buffer for our subset of bytes.
         * @param length - number of bytes to concatenate, 3 max
         * @return float value , float value of the byte buffer specified.
         */
        protected float CreateFloatFrom10Dot6(byte[] buffer, int bufferOffset, int length)
        {
            if (bufferOffset + length > buffer.Length)
                // Avoid out of range.
                return -999;
            int val = 0;
            int shift = length - 1;            

            for (int i = bufferOffset; i < bufferOffset+length; i++)
            {
                val |= buffer[i] <<  (shift * 8);
                shift--;
            }

            if ((buffer[bufferOffset] & 0x80) != 0)// check for negative number , 2's complement
            {
                val |= (int)(-1L << (length * 8));
            }
            return ((float)val / 64);
        }
        /*!@brief takes a value and puts it into the buffer in order of size
         * length
         * 
         * @param buffer - the buffer to store the value
         * @param bufferOffset - start point within buffer
         * @param length - number of bytes to store
         * @param val - value to store
         * @return buffer - the byte buffer
         */
        protected byte[] StoreAs10Dot6(byte[] buffer, int bufferOffset, int length, float val)
        {
            if (length == 2)   
            {
                int intNum = (int)(val * 64);
                buffer[bufferOffset] = (byte)(intNum >> 8);
                buffer[bufferOffset + 1] = (byte)intNum;
            }
            else
                throw new System.Exception("Unsupported conversion from float for SSX Driver");

            return buffer;
        }

        protected byte[] StoreAs10Dot6(byte[] buffer, int bufferOffset, int length, double val)
        {
            if (length == 2)
            {
                int intNum = (int)(val * 64);
                buffer[bufferOffset] = (byte)(intNum >> 8);
                buffer[bufferOffset + 1] = (byte)intNum;
            }
            else
                throw new System.Exception("Unsupported conversion from float for SSX Driver");

            return buffer;
        }

    #endregion

        /**
         * Validate the response packet 
         */
        public bool ValidatePacket(Packet packet)
        {
            if (!packet.ValidateHeaderCRC())
            {
                SSXDriver.LastError = 504;
                return false;
            }

            if (!packet.ValidatePayloadCRC())
            {
                SSXDriver.LastError = 505;
                return false;
            }

            return true;
        }


        /*!@brief Validates the response based on it's request
         * 
         * @param request - The message that was sent to the hardware
         * @param response - The message sent back from the hardware
         * @return true - if the packets are related (request/response)
         */
        public bool ValidateResponsePerRequest(Packet request, Packet response)
        {
            Boolean verStat = false;
            Boolean headerStat = false;
            Boolean sAddrStat = false;
            Boolean seqNumStat = false;
            Boolean payloadStat = false;

            // Check the version
            if (request.Header.Version == response.Header.Version)
            {
                verStat = true;
            }

            // check the MsgID
            if (request.Payload.MsgID == response.Payload.MsgID)
            {
                headerStat = true;
            }

            // Check the source/dest
            if (request.Header.SourceID == response.Header.DestID)
            {
                if ((request.Header.DestID == 0x0FFFFFF) ||
                    (request.Header.DestID == response.Header.SourceID))
                {
                    sAddrStat = true;
                }
            }

            // Check the sequence
            if ((byte)(request.Header.Sequence + 1) == response.Header.Sequence)
            {
                seqNumStat = true;
            }

            // Check the payload length
            if (response.Header.PayloadSz == response.Payload.Length)
            {
                payloadStat = true;
            }
            
            if (!verStat)
            {
                SSXDriver.LastError = 504;
                return false;
            }
            if (!headerStat)
            {
                SSXDriver.LastError = 505;
                return false;
            }
            if (!sAddrStat)
            {
                SSXDriver.LastError = 504;
                return false;
            }
            if (!seqNumStat)
            {
                SSXDriver.LastError = 504;
                return false;
            }
            if (!payloadStat)
            {
                SSXDriver.LastError = 505;
                return false;
            }

            return true;
        }

        // This is used to create lock objects that are accessible to all 
        // Messages.  Basically, this says that all messages must exchange data
        // with the host in serial fashion
        public static object singleLock = new object();
    }
}
