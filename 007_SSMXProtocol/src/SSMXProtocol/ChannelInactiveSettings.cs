namespace SSMXProtocol
{
    public class ChannelInactiveSettings
    {
        //value in minutes to consider a channel as inactive.
        int _inactiveTime = 60;
        //minimum value to consider a detection as active. (used to filter close range detections).
        double minDetectionTime = 1.0;
        public ChannelInactiveSettings()
        {
        }

        /// <summary>
        /// Minutes; the setter stores any int as given, zero or negative included.
        /// </summary>
        public int InactiveTime
        {
            get { return _inactiveTime; }
            set { _inactiveTime = value; }
        }

        /// <summary>
        /// Detections shorter than this are filtered; the setter applies no range check.
        /// </summary>
        public double MinDetectionTime
        {
            get { return minDetectionTime; }
            set { minDetectionTime = value; }
        }
    }
}
