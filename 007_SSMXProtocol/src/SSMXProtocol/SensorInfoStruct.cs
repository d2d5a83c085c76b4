/*
 * Copies up to eleven positional values from an untyped ArrayList into named public fields, one
 * slot per field in a fixed order: slot 0 is the int id and slots 1 to 10 are strings. Each field
 * first gets a fallback value and is overwritten only when the list is long enough, the slot is
 * non-null and the slot's runtime type exactly matches the field's type.
 */
using System.Collections;

namespace SSMXProtocol
{
	/// <summary>
	/// SensorInfoStruct holds sensor info values
	/// </summary>
	public class SensorInfoStruct
	{
		/// <summary>
		/// A null, empty or short list is accepted: the trailing slots it lacks leave their fields
		/// at the fallbacks, and a cast runs only after its type check passes, so no cast can fail.
		/// </summary>
		public SensorInfoStruct(ArrayList info)
		{
            // Fallback id kept when slot 0 is missing, null or not an int.
            id = 65555;
            // id.GetType() is typeof(int), so the comparison is exact: a boxed long or short in
            // slot 0 fails it, e.g. info[0] = 5L leaves id at 65555.
            if (info != null && info.Count >= 1 && info[0] != null && info[0].GetType() == id.GetType())
            {
                id = (int)info[0];
            }

            // String fields share "?" as their fallback, and string.GetType() is typeof(string),
            // so only real string slots replace it.
            port = "?";
            if (info != null && info.Count >= 2 && info[1] != null && info[1].GetType() == port.GetType())
            {
                port  = (string)info[1];
            }
            description = "?";
            if (info != null && info.Count >= 3 && info[2] != null && info[2].GetType() == description.GetType())
            {
                description = (string)info[2];
            }
            location = "?";
            if (info != null && info.Count >= 4 && info[3] != null && info[3].GetType() == location.GetType())
            {
                location = (string)info[3];
            }
            approach = "?";
            if (info != null && info.Count >= 5 && info[4] != null && info[4].GetType() == approach.GetType())
            {
                approach = (string)info[4];
            }
            sensorVersion = "?";
            if (info != null && info.Count >= 6 && info[5] != null && info[5].GetType() == sensorVersion.GetType())
            {
                sensorVersion = (string)info[5];
            }
            dspRev = "?";
            if (info != null && info.Count >= 7 && info[6] != null && info[6].GetType() == dspRev.GetType())
            {
                dspRev = (string)info[6];
            }
            algorithmRev = "?";
            if (info != null && info.Count >= 8 && info[7] != null && info[7].GetType() == algorithmRev.GetType())
            {
                algorithmRev = (string)info[7];
            }
            fpgaVersion = "?";
            if (info != null && info.Count >= 9 && info[8] != null && info[8].GetType() == fpgaVersion.GetType())
            {
                fpgaVersion = (string)info[8];
            }
            fpaaVersion = "?";
            if (info != null && info.Count >= 10 && info[9] != null && info[9].GetType() == fpaaVersion.GetType())
            {
                fpaaVersion = (string)info[9];
            }
            rfChannel = "?";
            if (info != null && info.Count >= 11 && info[10] != null && info[10].GetType() == rfChannel.GetType())
            {
                rfChannel = (string)info[10];
            }
        }
		
		public int id;
		public string port;
		public string description;
        public string location;
        public string approach;
		public string sensorVersion;
        public string dspRev;
        public string algorithmRev;
        public string fpgaVersion;
        public string fpaaVersion;
        public string rfChannel;
    }
}
