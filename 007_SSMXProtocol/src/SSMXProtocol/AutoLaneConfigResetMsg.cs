/*
 * Builds a write request with message ID 0x04 whose sub ID is the chosen reset mode, and gives the
 * slower mode extra reply time.
 */
namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for AutoLaneConfigResetMsg.
	/// </summary>
	public class AutoLaneConfigResetMsg : SSXMsg
	{
        public enum ConfigMode 
        {
            /// <summary>
            /// The alias names reuse the values 0 and 1, so any named mode sends sub ID 0 or 1.
            /// </summary>
            config_only=0,
            config_all_radar=1,
            AppRestart = config_only,
            CfgSoftReset = config_only,
            AppRestartAndClearQtms = config_all_radar
        }
        public AutoLaneConfigResetMsg( ConfigMode mode ) : 
            base( Protocol.Z3 )
        {
            RequestPacket.Payload.MsgID = 0x04;
            RequestPacket.Payload.MsgSubID = (byte)mode;
            RequestPacket.Payload.Access = AccessType.write;
            // Only value 1 takes this branch, whether it is named config_all_radar or
            // AppRestartAndClearQtms.
            if( mode == ConfigMode.config_all_radar )
                AddedTimeout = 2*1000;  // add two seconds
        }
	}
}
