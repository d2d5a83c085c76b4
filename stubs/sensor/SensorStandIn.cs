// Stands in for the SSMX traffic radar sensor (SS225, "Matrix") on its TCP link.
// The real device answers SSM Matrix Rail over the network (default port 10001)
// or over a serial line; this program listens on 127.0.0.1, reads the SSMX packets
// the program sends (header 'Z' + version, IDs, sequence, payload size, CRC8; then
// payload and CRC8) and answers each through the project's own SSMXSimulator,
// which plays the sensor from a virtual sensor (.vsf) file, as the program's
// "virtual sensor" does. The ASCII "B2\r"/"B3\r" that SSXDriver sends when it
// opens and closes the port are read past. Serial can reach it through a pty (socat).
// Several .vsf files make it several sensors on one link (a serial bus, a port server):
// one SSMXSimulator per sensor; a packet goes to the sensor whose ID it is addressed to;
// a broadcast goes to all, and a broadcast ID request (search) is answered by each in turn.
//
// usage: xvfb-run -a mono SensorStandIn.exe [port] [file.vsf ...]
// (the simulator starts a WinForms timer, so it needs a display)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SSMXProtocol;

namespace SensorStandIn
{
	public class Program
	{
		private static List<SSMXSimulator> _sensors = new List<SSMXSimulator>();

		public static int Main(string[] args)
		{
			int port = 10001;
			if (args.Length > 0)
			{
				port = int.Parse(args[0]);
			}
			List<string> virtualFiles = new List<string>();
			for (int i = 1; i < args.Length; i++)
			{
				virtualFiles.Add(Path.GetFullPath(args[i]));
			}
			if (virtualFiles.Count == 0)
			{
				virtualFiles.Add(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SensorStandIn.vsf"));
			}

			// load each virtual sensor the way the program's virtual search does: the
			// settings read from the file reach its simulator through its own messages
			SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.SIMULATOR;
			string sensorNames = "";
			foreach (string virtualFile in virtualFiles)
			{
				SensorInfo sensor = new SensorInfo(virtualFile);
				SSXDriver._simulator = new SSMXSimulator(virtualFile);
				SSXDriver._simulator.VirtualSensor = sensor;
				SSXDriver.AddSensor(sensor);
				SSXDriver.SensorIndex = _sensors.Count;
				bool[] merge = new bool[4] { true, true, true, true };
				sensor.LoadSensorConfig(virtualFile, ref merge, true);
				SSXDriver.OpenPort();
				_sensors.Add(SSXDriver._simulator);
				sensorNames += "sensor " + sensor.SerialNumber + " (ID " + sensor.ID + "), ";
			}

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.Out.WriteLine(sensorNames + "listening on 127.0.0.1:" + port);
			while (true)
			{
				TcpClient client = listener.AcceptTcpClient();
				Thread thread = new Thread(Serve);
				thread.IsBackground = true;
				thread.Start(client);
			}
		}

		private static void Serve(object state)
		{
			TcpClient client = (TcpClient)state;
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					byte[] request;
					while ((request = PacketReader.ReadPacket(stream)) != null)
					{
						foreach (Packet reply in Answer(request))
						{
							stream.Write(reply.Buffer, 0, reply.Length);
						}
					}
				}
				catch (IOException)
				{
				}
			}
			client.Close();
		}

		/// <summary>
		/// The replies of the sensors a packet is addressed to: the one with its ID; for a
		/// broadcast, every sensor takes it and the first answers, but a search's ID request
		/// (dynamic or static time slot) is answered by every sensor, in its time slot.
		/// </summary>
		private static List<Packet> Answer(byte[] request)
		{
			Protocol proto = (Protocol)(request[1] - '0');
			Packet packet = new Packet(proto, request);
			bool broadcast = packet.Header.DestID == (int)SSXMsg.PacketAddress.AnySensor;
			bool idRequest = proto == Protocol.Z3 && (packet.Payload.MsgID == 16 || packet.Payload.MsgID == 17);
			List<Packet> replies = new List<Packet>();
			lock (SSXDriver._commLock)
			{
				for (int i = 0; i < _sensors.Count; i++)
				{
					if (broadcast || packet.Header.DestID == _sensors[i].VirtualSensor.ID)
					{
						SSXDriver.SensorIndex = i;	// the tracker replies read the current sensor
						Packet reply = _sensors[i].ProcessRequest(new Packet(proto, request), false);
						if (reply != null && (replies.Count == 0 || idRequest))
						{
							replies.Add(reply);
							for (int part = reply.Payload.MsgSubID; (packet.Payload.MsgID == 0x27 || packet.Payload.MsgID == 0x66) && part > 1; part--)
							{
								replies.Add(_sensors[i].ProcessRequest(new Packet(proto, request), true));	// SensorConfigGetMsg's and TrackZonesChannelsGetMsg's replies: the first part counts the parts
							}
						}
					}
				}
			}
			return replies;
		}
	}
}
