/*
 * Checks the sensors of a search for shared RF channels and moves the extra ones to free channels
 * out of eight. RFChannelConflicts compares every pair of sensors. ResolveRFChannelConflicts keeps
 * the first sensor on each valid channel and collects the others. It then reopens the driver port
 * and sends each collected sensor a RadarChannelSetMsg for the lowest unused channel. A new
 * channel is recorded in the sensor's settings only when the message succeeds.
 */
using System;
using System.Collections.Generic;
using SSMXProtocol;

namespace TelreRio
{
	/// <summary>
	/// Finds the sensors of a search that share a radar (RF) channel and moves
	/// them to free channels.
	/// </summary>
	public class RFChannelResolution
	{
		const int _numRFChannels = 8;

		private List<SensorInfo> _sensors;

		public RFChannelResolution(List<SensorInfo> sensors)
		{
			_sensors = sensors;
		}

		public bool RFChannelConflicts
		{
			get
			{
				for (int i = 0; i < _sensors.Count; i++)
				{
					for (int j = i + 1; j < _sensors.Count; j++)
					{
						if (_sensors[i].Settings.RFChannel == _sensors[j].Settings.RFChannel)
						{
							return true;
						}
					}
				}
				return false;
			}
		}

		public bool ResolveRFChannelConflicts()
		{
			bool[] used = new bool[_numRFChannels];
			List<SensorInfo> conflicting = new List<SensorInfo>();
			for (int i = 0; i < _sensors.Count; i++)
			{
				int channel = _sensors[i].Settings.RFChannel;
				// A channel outside 0 to 7 also counts as conflicting. For channels 3, 3 and 9,
				// the second sensor on 3 moves to 0 and the sensor on 9 moves to 1.
				if (channel >= 0 && channel < _numRFChannels && !used[channel])
				{
					used[channel] = true;
				}
				else
				{
					conflicting.Add(_sensors[i]);
				}
			}

			bool success = true;
			SSXDriver.ClosePort();
			// If the port does not reopen, false is returned before any message is sent and no
			// settings change.
			if (SSXDriver.OpenPort() != 1)
			{
				return false;
			}
			for (int i = 0; i < conflicting.Count; i++)
			{
				int channel = Array.IndexOf(used, false);
				// With all eight channels taken, the remaining sensors keep their channels and the
				// result is false.
				if (channel < 0)
				{
					success = false;
					break;
				}

				RadarChannelSetMsg msg = new RadarChannelSetMsg();
				msg.ChangeCommID = conflicting[i].ID;
				msg.Channel = channel;
				if (msg.Communicate())
				{
					conflicting[i].Settings.RFChannel = channel;
					used[channel] = true;
				}
				else
				{
					// After a failed message the sensor keeps its old channel, and the free
					// channel stays available for the next sensor.
					success = false;
				}
			}
			SSXDriver.ClosePort();
			return success;
		}
	}
}
