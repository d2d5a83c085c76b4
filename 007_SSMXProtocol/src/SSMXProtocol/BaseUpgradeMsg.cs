/*
 * Loads a firmware image from a stream, checks its length and trailing CRC, and sends it to a
 * device as a series of upload-message packets. The constructor builds the CRC table and copies
 * the image with StoreData. It sets IsDataReady only when the checks pass, and compressed images
 * skip the checks. Upload may first send a flash-unlock message, then slices the image into
 * MAX_BYTES_PER_MSG chunks; before the last chunk it stops pushbuttons and, over serial, waits for
 * a failsafe reply. Setting CancelUpload makes ThrowIfCancelRequest throw, and Upload turns that
 * into a false result.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using System.Diagnostics;

namespace SSMXProtocol
{
    public class BaseUpgradeMsg : SSXMsg
    {
        /// <summary>
        /// Bounds for MessagePacingMs; the IP, serial and slow values are offered to callers, while
        /// the constructor starts pacing at the 5 ms minimum.
        /// </summary>
        public const int BROADCAST_UPLOAD_MIN_MESSAGE_PACING_MS = 5;
        public const int BROADCAST_UPLOAD_MAX_MESSAGE_PACING_MS = 512;
        public const int BROADCAST_UPLOAD_DEFAULT_MESSAGE_PACING_MS_IP = 325;
        public const int BROADCAST_UPLOAD_DEFAULT_MESSAGE_PACING_MS_SERIAL = 5;
        public const int BROADCAST_UPLOAD_SLOW_MESSAGE_PACING_MS = 512;
        /// <summary>
        /// Seed value for CalculateCRC32; the result is returned without a final inversion.
        /// </summary>
        public static uint CRC_32_INITIAL_CRC_VAL = 0xFFFFFFFF;
        public static int MAX_BYTES_PER_MSG = 240;   // must be a multiple of 4

        // Revision for building unlock file string.
        System.DateTime _newFlashBuilds = new System.DateTime(2018, 3, 20);

        // Upload Sub Ids
        public enum UploadSubIds
        {
            /// <summary>
            /// Each value is sent as the payload MsgSubID: a multi-packet upload sends one start
            /// value, then continueUpload, then lastPacket, while a one-packet upload sends a
            /// single startAndOnly value.
            /// </summary>
            startUncompressedUpload = 0,
            continueUpload = 1,
            lastPacket = 2,
            startAndOnlyUncompressedPacket = 3,
            startCompressedUpload = 4,
            startAndOnlyCompressedPacket = 5,
            unlockNewFlash = 6,
            numUploadSubIds
        };

        // Delegate for upload progress
        public delegate void UploadEvent(int progress);

        // Upload Progress Event.
        public event UploadEvent UploadProgress;

        // Set reset delay on upload
        public event ResetEvent SensorReset;
        public delegate void ResetEvent(int delay);

        Stopwatch lastMsgSw = new Stopwatch();

        // The message pacing time. If ACKs are expected, this is the minimum amount
        // of time to wait after receiving an ACK before sending an upload message.
        // (If ACK is not received within the expected time, it could take longer to
        // send the next upload message.) If ACKs are not expected, ie. if
        // useBroadcastAddress is true, this is the fixed delay between message sends.
        private int _messagePacingMs;
        public int MessagePacingMs
        {
            get { return _messagePacingMs; }
            // Values outside 5..512 are not clamped to the nearest bound but replaced by 512, so
            // both 3 and 600 give 512.
            set
            {
                if (value >= BROADCAST_UPLOAD_MIN_MESSAGE_PACING_MS && value <= BROADCAST_UPLOAD_MAX_MESSAGE_PACING_MS)
                    _messagePacingMs = value;
                else
                    _messagePacingMs = BROADCAST_UPLOAD_MAX_MESSAGE_PACING_MS;
            }
        }

        // Data in Binary format.
        protected byte[] _dataArr;
        /// <summary>
        /// True when the last four bytes, read big-endian, equal the CRC that CalculateCRC32
        /// computes over the bytes before them.
        /// </summary>
        public bool IsDataArrCRCValid
        {
            get
            {
                uint valFromFile = 0;
                uint calcedVal = 0;
                // With four bytes or fewer the stored value stays 0 while CalculateCRC32 returns
                // its 0xFFFFFFFF seed, so such data never validates.
                if (_dataArr.Length > 4)
                {
                    valFromFile = (((uint)_dataArr[_dataArr.Length - 4]) << 24);
                    valFromFile += (((uint)_dataArr[_dataArr.Length - 3]) << 16);
                    valFromFile += (((uint)_dataArr[_dataArr.Length - 2]) << 8);
                    valFromFile += (((uint)_dataArr[_dataArr.Length - 1]));
                }

                calcedVal = CalculateCRC32();

                if (valFromFile == calcedVal)
                    return true;
                else
                    return false;
            }
        }

        // Variable for determining if the data in the upgrade file is ready to send.
        protected bool _dataReady;
        public bool IsDataReady
        {
            get { return _dataReady; }
        }

        // Lock.
        private readonly object _cancelLocker = new object();

        // Cancel Upload.
        private bool _cancelUpload;
        public bool CancelUpload
        {
            get { lock (_cancelLocker) { return _cancelUpload; } }
            set { lock (_cancelLocker) { _cancelUpload = value; } }
        }

        // Build date of upgrade file.
        private DateTime _buildDate;

        // Generic upgrade message constructor
        public BaseUpgradeMsg(Stream stream, long codeImageOffset, bool useCompressedFile, UploadType uploadType, DateTime buildDate) : base(Protocol.Z3)
        {
            // The upload type's numeric value is used as the message ID.
            RequestPacket.Payload.MsgID = (byte)(int)uploadType;
            int maxSize;
            // Limits are counted in 4-byte words, since IsDataArrValidLength compares Length / 4;
            // e.g. a 400,000-byte DSP image is 100,000 words, under the 131,072 limit.
            if (uploadType == UploadType.dsp)
                maxSize = (128 * 1024);
            else if (uploadType == UploadType.fpga)
                maxSize = 59 * 1024;
            else
                maxSize = 1 * 1024;

            RequestPacket.Payload.MsgSubID = 0xFF;
            RequestPacket.Payload.Access = AccessType.write;
            AddedTimeout = 300;

            _dataReady = false;
            RequestPacket.Payload.MsgSubID = 0;
            CancelUpload = false;
            _messagePacingMs = BROADCAST_UPLOAD_MIN_MESSAGE_PACING_MS;
            // The table must be built before StoreData's result is checked, because
            // IsDataArrCRCValid uses it through CalculateCRC32.
            _crcTable = new uint[256];
            GenerateCrc32Table();
            _buildDate = buildDate;

            // Compressed images are marked ready without the CRC or length check; uncompressed
            // ones need both to pass.
            if (StoreData(stream, codeImageOffset))
            {
                if (!useCompressedFile)
                {                    
                    if (IsDataArrCRCValid && IsDataArrValidLength(maxSize))
                    {
                        _dataReady = true;
                    }
                }
                else
                    _dataReady = true;
            }
        }

        /// <summary>
        /// This function will store the data in a binary array.
        /// </summary>
        /// 
        /// <param name="stream"></param>
        /// <param name="codeImageOffset">codeImageOffset // Required in case the code image file is actually a combination DSP/FPGA .ssm upgrade </param>
        /// <returns>Returns false if an error occurs.</returns>
        public bool StoreData(Stream stream, long codeImageOffset)
        {
            // A null stream or one shorter than four bytes returns false and leaves _dataArr
            // unchanged.
            if (stream == null || stream.Length < 4)
                return false;

            // The array covers everything from codeImageOffset to the end of the stream, so for a
            // combined file only the part after the offset is kept.
            _dataArr = new byte[stream.Length - codeImageOffset];
            int temp = 0;
            stream.Seek(codeImageOffset, SeekOrigin.Begin);
            for (int i = 0; i < _dataArr.Length; i++)
            {
                temp = stream.ReadByte();
                // ReadByte returns -1 at end of stream; such positions keep their zero default and
                // the loop keeps going.
                if (temp != -1)
                {
                    _dataArr[i] = (byte)temp;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines if the size of the array is a multiple of execution bytes.
        /// </summary>
        public bool IsDataArrValidLength(int maxSize)
        {
            // Both checks must pass: length a multiple of four and word count within maxSize; e.g.
            // 1,026 bytes fails the first check.
            bool sizeIsValid = false;
            bool validMaxSize = false;

            // Check to see if the array is a multiple of four bytes.
            if (_dataArr.Length % 4 == 0)
                sizeIsValid = true;

            // Check to make sure the size isn't larger than allowed.
            if ((_dataArr.Length / 4) <= maxSize)
                validMaxSize = true;

            if (sizeIsValid && validMaxSize)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns true only if the last packet sent succeeded; any packet that still fails ends
        /// the loop with false. Broadcast sends are spaced by MessagePacingMs, and unicast sends
        /// are retried up to ten times.
        /// </summary>
        public bool Upload(Boolean useBroadcastAddress, bool useCompressedFile)
        {
            // Saved so the destination can be restored after broadcast sends, the unlock message
            // and cancellation.
            int originalDestID = RequestPacket.Header.DestID;
            bool retVal = false;

            try
            {
                // Compressed uploads skip the null and CRC checks here, so they rely on the
                // constructor having stored data.
                if (!useCompressedFile)
                {
                    if (_dataArr == null)
                        return false;

                    if (IsDataArrCRCValid == false)
                        return false;
                }

                int maxRetries = 0;
                // The chunk count is length / 240 + 1; e.g. a 500-byte image gives 3 packets of
                // 240, 240 and 20 bytes.
                int numPackets = _dataArr.Length / MAX_BYTES_PER_MSG + 1;
                int messageReadIndex = 0;
                int lastProgress = 0;

                // 0x00FFFFFF is the address used for every broadcast send in this class.
                if (useBroadcastAddress)
                    RequestPacket.Header.DestID = 0x00FFFFFF;

                // Images built on or after _newFlashBuilds first get an unlockNewFlash message
                // sent to the broadcast address in send mode with errors ignored. Its result is
                // overwritten before the first packet, so it does not stop the upload.
                if (_buildDate >= _newFlashBuilds)
                {
                    RequestPacket.Payload.MsgSubID = (int)UploadSubIds.unlockNewFlash;
                    RequestPacket.Header.DestID = 0x00FFFFFF;
                    Mode = SSXMsg.MsgMode.send;
                    IgnoreError = true;
                    retVal = Communicate();
                    // When broadcasting, the send mode and ignored errors stay in place for the
                    // packets that follow.
                    if (!useBroadcastAddress)
                    {
                        RequestPacket.Header.DestID = originalDestID;
                        Mode = SSXMsg.MsgMode.normal;
                        IgnoreError = false;
                    }
                }

                if (!useCompressedFile)
                {
                    RequestPacket.Payload.MsgSubID = (int)UploadSubIds.startUncompressedUpload;
                }
                else
                {
                    RequestPacket.Payload.MsgSubID = (int)UploadSubIds.startCompressedUpload;
                }

                for (int i = 0; i < numPackets; i++)
                {
                    ThrowIfCancelRequest();
                    // The sequence number is the packet index cast to a byte, so it wraps after
                    // 255.
                    RequestPacket.Header.Sequence = (byte)i;

                    // If this is the last packet, send a power reset
                    if (i == (numPackets - 1))
                    {
                        // The final chunk goes out as lastPacket, but before it is sent the
                        // pushbuttons are stopped and, on serial links, the failsafe exchange
                        // below runs.
                        RequestPacket.Payload.MsgSubID = (int)UploadSubIds.lastPacket;

                        // Stop Pushbuttons.
                        StopPushMsg stopMsg = new StopPushMsg();
                        // The stop message is broadcast in send mode with errors ignored, so its
                        // result does not affect the upload.
                        stopMsg.IgnoreError = true;
                        stopMsg.ChangeCommID = 0x00FFFFFF;
                        stopMsg.Duration = 150;
                        stopMsg.Mode = MsgMode.send;
                        stopMsg.Communicate();

                        SSXDriver.DecrementSSXSequence();

                        if (TelreRio.CommunicationType == WxCommunication.CommType.SERIAL)
                        {
                            // Power Reset
                            // Serial Upgrade causes a power cycle of the Campus
                            FailsafeStatusMsg failsafeSetMsg = new FailsafeStatusMsg();
                            FailsafeStatusMsg failsafeGetMsg = new FailsafeStatusMsg();
                            failsafeSetMsg.ChangeCommID = originalDestID;
                            failsafeSetMsg.Mode = MsgMode.send;
                            failsafeGetMsg.Mode = MsgMode.recv;
                            failsafeGetMsg.ChangeCommID = originalDestID;
                            failsafeGetMsg.IgnoreError = true;
                            failsafeGetMsg.AddedTimeout = 200;
                            Stopwatch timer = new Stopwatch();
                            bool commSuccess = false;

                            // Held for the set message and the whole poll that follows, which can
                            // last up to 300 seconds.
                            lock (SSXDriver._commLock)
                            {
                                failsafeSetMsg.Communicate();

                                timer.Start();
                                Thread.Sleep(100);

                                // Polls the failsafe status every 200 ms, after a 100 ms start
                                // delay, until one reply succeeds, 300 seconds pass, or a cancel
                                // throws; SSXDriver.LastError is reset after each try.
                                while ((timer.Elapsed < TimeSpan.FromSeconds(300)) && !commSuccess)  //5 minute maximum length
                                {
                                    ThrowIfCancelRequest();

                                    commSuccess = failsafeGetMsg.Communicate();
                                    SSXDriver.LastError = 0;
                                    Thread.Sleep(200);
                                }

                                SSXDriver.DecrementSSXSequence();
                            }
                        }
                        
                        // Report back back how long to wait for the sensor to reset
                        if (SensorReset != null)
                            SensorReset.Invoke(25000);
                        // The 25,000 ms reset wait is both reported through SensorReset and added
                        // to this message's timeout for the last packet.
                        AddedTimeout = 25000;
                    }
                    else if (i > 0)
                    {
                        RequestPacket.Payload.MsgSubID = (int)UploadSubIds.continueUpload;
                    }

                    byte[] msgBytes = null;

                    // With one packet the last-packet branch above has already run, stop message
                    // and failsafe exchange included. Its sub ID is then replaced by a
                    // startAndOnly value, with a 2,000 ms added timeout and the whole image as
                    // data.
                    if (numPackets == 1)
                    {
                        RequestPacket.Payload.MsgSubID = (byte)(useCompressedFile ? UploadSubIds.startAndOnlyCompressedPacket : UploadSubIds.startAndOnlyUncompressedPacket);
                        AddedTimeout = 2000;
                        msgBytes = new byte[_dataArr.Length];
                        _dataArr.CopyTo(msgBytes, 0);
                    }
                    else
                    {
                        // messageReadIndex advances by each chunk's length, so the last chunk
                        // holds only the remainder.
                        msgBytes = new byte[Math.Min(_dataArr.Length - messageReadIndex, MAX_BYTES_PER_MSG)];
                        for (int j = 0; j < msgBytes.Length; j++)
                        {
                            msgBytes[j] = _dataArr[j + messageReadIndex];
                        }
                        messageReadIndex += msgBytes.Length;
                    }
                    RequestPacket.Payload.Data = msgBytes;

                    int retryCount = 0;
                    retVal = false;
                    // Progress is the share of packets already started, so it never reaches 100
                    // here. It is reported only when it exceeds the last report by more than one;
                    // e.g. with 100 packets reports go out at 2, 4, 6 percent.
                    float progress = (((float)i / (float)numPackets) * 100);
                    if (progress > (lastProgress + 1))
                    {
                        lastProgress = (int)progress;

                        if (UploadProgress != null)
                            UploadProgress(lastProgress);
                    }

                    // Broadcast: one send per packet, a fixed MessagePacingMs pause, and an extra
                    // 20-second wait after the last packet; a failed send ends the loop.
                    if (useBroadcastAddress)
                    {
                        retVal = Communicate();
                        Thread.Sleep(_messagePacingMs);
                        if (!retVal)
                        {
                            break;
                        }

                        // Let the device finish programming to the flash.
                        if (RequestPacket.Payload.MsgSubID == (int)UploadSubIds.lastPacket)
                        {
                            Thread.Sleep(20000);
                        }

                        ThrowIfCancelRequest();
                    }
                    else
                    {
                        // Unicast: up to ten attempts per packet, 300 ms apart; before each retry
                        // SSXDriver.SequenceNum is set to one less than this packet's sequence.
                        while (retryCount < 10 && !retVal)
                        {
                            retVal = Communicate();

                            retryCount++;
                            if (!retVal && (retryCount < 10))
                            {
                                if (retryCount > maxRetries)
                                    maxRetries = retryCount;
                                
                                SSXDriver.SequenceNum = (byte)(RequestPacket.Header.Sequence - 1);
                                Thread.Sleep(300);
                            }

                            ThrowIfCancelRequest();
                        }

                        if (!retVal)
                        {
                            break;
                        }
                        ThrowIfCancelRequest();
                    }
                }

            }
            catch (SystemException)
            {
                // ThrowIfCancelRequest throws SystemException; that exception and any other
                // SystemException end the upload with false.
                retVal = false;
            }

            // Reached on every exit except the early returns in the null and CRC checks, which
            // happen before the destination changes.
            RequestPacket.Header.DestID = originalDestID;
            return retVal;
        }

        // Function will calc the CRC32 Value using the same method the DSP will be using.
        public uint CalculateCRC32()
        {
            // The data is read as 4-byte big-endian words, and each word's bytes are fed least
            // significant first into a table-driven CRC, i.e. file bytes i+3, i+2, i+1, i in that
            // order.
            uint crc = CRC_32_INITIAL_CRC_VAL;

            uint data = 0;
            uint temp;
            int xor;

            // The last four bytes, which hold the stored CRC, are left out.
            for (int i = 0; i < (_dataArr.Length - 4); i += 4)
            {
                //byte order fix
                data = (((uint)_dataArr[i]) << 24);
                temp = (data & 0xFF000000);

                data = (((uint)_dataArr[i + 1]) << 16);
                temp = temp + (data & 0x00FF0000);

                data = (((uint)_dataArr[i + 2]) << 8);
                temp = temp + (data & 0x0000FF00);

                data = _dataArr[i + 3];
                temp = temp + (data & 0x000000FF);

                // Each of the four steps takes the low byte of crc XOR the remaining word, shifts
                // crc right by eight and XORs in that table entry; e.g. word 0x01020304 feeds 0x04
                // first, then 0x03, 0x02, 0x01.
                xor = (int)(crc ^ temp);
                xor = xor & 0xff;

                crc = (crc >> 8) & 0xFFFFFF;
                crc = crc ^ _crcTable[xor];

                temp = (temp >> 8) & 0xFFFFFF;

                xor = (int)(crc ^ temp);
                xor = xor & 0xff;

                crc = (crc >> 8) & 0xFFFFFF;
                crc = crc ^ _crcTable[xor];

                temp = (temp >> 8) & 0xFFFFFF;

                xor = (int)(crc ^ temp);
                xor = xor & 0xff;

                crc = (crc >> 8) & 0xFFFFFF;
                crc = crc ^ _crcTable[xor];

                temp = (temp >> 8) & 0xFFFFFF;

                xor = (int)(crc ^ temp);
                xor = xor & 0xff;

                crc = (crc >> 8) & 0xFFFFFF;
                crc = crc ^ _crcTable[xor];
            }

            return crc;
        }

        private uint[] _crcTable;
        /// <summary>
        /// Builds the 256-entry lookup for the reflected polynomial 0xEDB88320: each index is
        /// shifted right eight times, XORing the polynomial whenever the bit shifted out is 1.
        /// </summary>
        private void GenerateCrc32Table()
        {
            uint crc;
            uint poly = 0xEDB88320;
            
            for (int i = 0; i < 256; i++)
            {
                crc = (uint)i;
                int j;
                for (j = 8; j > 0; j--)
                {
                    if ((crc & 1) != (byte)(0))
                    {
                        crc >>= 1;
                        crc &= 0x7FFFFFFF;
                        crc ^= poly;
                    }
                    else
                    {
                        crc >>= 1;
                        crc &= 0x7FFFFFFF;
                    }
                }
                _crcTable[i] = crc;
            }
        }

        /// <summary>
        /// Upload calls this between steps and catches the SystemException, so setting CancelUpload
        /// stops the upload at the next check.
        /// </summary>
        public void ThrowIfCancelRequest()
        {
            if (CancelUpload)
            {
                throw (new SystemException());
            }
        }

        /// <summary>
        /// Sends serial-number requests every 500 ms until one succeeds or 100 retries have failed,
        /// decrementing the driver sequence after each failure.
        /// </summary>
        private void WaitForCurrentMessage()
        {
            int retries = 0;

            SerialNumberGetMsg serNumReq = new SerialNumberGetMsg();
            while (!serNumReq.Communicate() && retries < 100)
            {
                SSXDriver.DecrementSSXSequence();
                Thread.Sleep(500);
                retries++;
            }

            // The final decrement runs only when the loop ended before the retry limit was
            // reached.
            if (retries < 100)
            {
                SSXDriver.DecrementSSXSequence();
            }
        }
    }
}
