/*
 * Reads message 27 and takes the reply's first byte as the self-test's progress and its second
 * byte as its outcome. TestState maps the progress byte, and AllTestsPassed checks TestState
 * before looking at the outcome byte.
 */
using LorvoRa;

namespace SSMXProtocol
{
    public class SelfTestResultsMsg:SSXMsg
    {
        /// <summary>
        /// The lower-case and capitalized names are aliases with identical values, so either
        /// spelling compares equal.
        /// </summary>
        public enum SelfTestResult
        {
            unknown = 0,
            failed = 1,
            success = 2,
            Unknown = unknown,
            Failed = failed,
            Success = success
        }

        public enum SelfTestState
        {
            notYetRun = 0,
            running = 1,
            finished = 2,
            notApplicable = 3,
            unknown = 4,
            NotYetRun = notYetRun,
            Running = running,
            Finished = finished,
            NotApplicable = notApplicable
        }

        public SelfTestResultsMsg():base(Protocol.Z3)
        {
            this.RequestPacket.Payload.MsgID = 27;  
            this.RequestPacket.Payload.MsgSubID = 0xff;   
            this.RequestPacket.Payload.Access = AccessType.read; 
        }

        public SelfTestState TestState
        {
            get
            {
                // Replies shorter than two bytes give unknown. Bytes 0, 1 and 2 map to notYetRun,
                // running and finished, and any other byte, such as 4, maps to notApplicable, so
                // unknown arises only from a missing or short reply.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length < 2)
                    return SelfTestState.unknown;
                else if(this.ResponsePacket.Payload.Data[0] == 0)
                    return SelfTestState.notYetRun;
                else if(this.ResponsePacket.Payload.Data[0] == 1)
                    return SelfTestState.running;
                else if(this.ResponsePacket.Payload.Data[0] == 2)
                    return SelfTestState.finished;
                else
                    return SelfTestState.notApplicable;
            }
        }

        public bool AllTestsPassed
        {
            get
            {
                // True whenever the second byte is 0 and the state is neither notApplicable nor
                // unknown, which includes the notYetRun and running states.
                if (this.TestState == SelfTestState.notApplicable || this.TestState == SelfTestState.unknown || this.ResponsePacket.Payload.Data.Length < 2)
                    return false;
                if (this.ResponsePacket.Payload.Data[1] == 0)
                    return true;
                return false;
            }
        }        
    }
}
