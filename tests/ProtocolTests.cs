using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SSMXProtocol;
using Xunit;
using static Tests.TestSupport;

namespace Tests
{
	/// <summary>
	/// Messages through SSXDriver to the virtual sensor (the program's SSMXSimulator), to the
	/// TCP sensor stand-in (stubs/sensor) and to a sensor whose replies are spoiled.
	/// SSXDriver is static, so these tests run one after the other (one class).
	/// WinForms (the simulator's timer) needs a display: run them under xvfb-run.
	/// </summary>
	public class ProtocolTests
	{
		/// <summary>
		/// Writes a height, then reads it back through the current sensor. The two values only need
		/// to agree to one decimal place.
		/// </summary>
		private static void SetThenGetHeight(double height)
		{
			SensorHeightSetMsg setMsg = new SensorHeightSetMsg();
			setMsg.SensorHeight = height;
			Assert.True(setMsg.Communicate(), "set: error " + SSXDriver.LastError);

			SensorHeightGetMsg getMsg = new SensorHeightGetMsg();
			Assert.True(getMsg.Communicate(), "get: error " + SSXDriver.LastError);
			Assert.Equal(height, getMsg.SensorHeight, 1);
		}

		[Fact]
		public void VirtualSensor_SetsAndReadsSensorHeight()
		{
			string file = CopyVirtualFile();
			// as the virtual search and connect do: the simulator plays the sensor loaded from the file
			SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.SIMULATOR;
			SensorInfo sensor = PlayVirtualSensor(file);
			// ConnectMenuPanel opens the port before it adds the sensor
			SSXDriver.ClearSensors();
			Assert.Equal(1, SSXDriver.OpenPort());
			SSXDriver.AddSensor(sensor);
			SSXDriver.SensorIndex = 0;
			try
			{
				OutputStateGetMsg outputs = new OutputStateGetMsg();
				Assert.True(outputs.Communicate(), "output state: error " + SSXDriver.LastError);
				// After the first message has gone through, the simulator must be playing the
				// sensor.
				Assert.True(SSXDriver._simulator.IsRunning);

				VersionInformationGetMsg version = new VersionInformationGetMsg();
				Assert.True(version.Communicate());
				// the firmware the virtual sensor was loaded with (the program's own, Matrix_V2.0.2.ssf)
				Assert.Equal("V02.00.02", version.SensorVersion);
				Assert.Equal("2015-12-09", version.DSPCodeRev);

				SetThenGetHeight(25.5);
				Assert.Equal(25.5, sensor.Settings.Height, 1);
			}
			finally
			{
				SSXDriver.ClosePort();
			}
		}

		[Fact]
		public void NetworkStandIn_SetsAndReadsSensorHeight()
		{
			string file = CopyVirtualFile();
			int port = FreePort();
			using (Process standIn = StartStandIn("SensorStandIn.exe", port + " \"" + file + "\""))
			{
				try
				{
					ConnectOverNetwork(port, 4242);	// the SensorID in ProtocolTest.vsf: the stand-in answers the sensor a packet is addressed to
					try
					{
						SetThenGetHeight(31.5);
						SetThenGetHeight(18.0);
					}
					finally
					{
						SSXDriver.ClosePort();
					}
				}
				finally
				{
					standIn.Kill();
				}
			}
		}

		[Fact]
		public void BadCrcOrSequence_IsRejectedAndLogged()
		{
			CheckSpoiledReply(true, 505);	// payload CRC
			CheckSpoiledReply(false, 504);	// sequence number
		}

		private static void CheckSpoiledReply(bool spoilCrc, int error)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			// Plays one sensor that answers one request. It then holds the socket open for 300 ms
			// so the driver can read the reply before the connection closes.
			Thread sensor = new Thread(delegate ()
			{
				using (TcpClient client = listener.AcceptTcpClient())
				using (NetworkStream stream = client.GetStream())
				{
					byte[] request = SensorStandIn.PacketReader.ReadPacket(stream);
					// a well-formed height reply (swapped IDs, sequence + 1, CRCs), then spoiled
					Packet reply = new Packet(Protocol.Z3, request);
					int dest = reply.Header.DestID;
					reply.Header.DestID = reply.Header.SourceID;
					reply.Header.SourceID = dest;
					// A correct reply carries sequence + 1. The CRC case keeps that, so only its
					// CRC is wrong. The sequence case uses + 2, and its CRCs are then generated to
					// match.
					reply.Header.Sequence = (byte)(reply.Header.Sequence + (spoilCrc ? 1 : 2));
					reply.Payload.Data = new byte[] { 0x06, 0x40 };
					reply.Header.PayloadSz = (byte)reply.Payload.Length;
					reply.HeaderCRC = reply.GenerateHeaderCRC();
					reply.PayloadCRC = reply.GeneratePayloadCRC();
					if (spoilCrc)
					{
						// Any nonzero XOR changes the payload CRC. The header CRC stays valid, so
						// the payload check is the one that fails.
						reply.PayloadCRC ^= 0x5A;
					}
					stream.Write(reply.Buffer, 0, reply.Length);
					Thread.Sleep(300);
				}
			});
			// If AcceptTcpClient never returns, this thread still does not keep the test process
			// alive.
			sensor.IsBackground = true;
			sensor.Start();
			try
			{
				ConnectOverNetwork(port, 0x123456);
				int entries = SSXDriver.DriverErrorLog.NumEntries;
				SensorHeightGetMsg getMsg = new SensorHeightGetMsg();
				Assert.False(getMsg.Communicate());
				Assert.Equal(error, SSXDriver.LastError);
				// The log stops growing at MaxLogSz, and the newest entry is expected at index
				// logged - 1. For example, 3 entries with a maximum of 10 gives 4 entries, the
				// newest at index 3.
				int logged = Math.Min(entries + 1, SSXDriver.DriverErrorLog.MaxLogSz);
				Assert.Equal(logged, SSXDriver.DriverErrorLog.NumEntries);
				Assert.Contains(error.ToString(), SSXDriver.DriverErrorLog.GetEntry(logged - 1));
			}
			finally
			{
				SSXDriver.ClosePort();
				sensor.Join(2000);
				listener.Stop();
			}
		}

		internal static void ConnectOverNetwork(int port, int sensorId)
		{
			SSMXProtocol.TelreRio.CommunicationType = WxCommunication.CommType.INTERNET;
			SSMXProtocol.TelreRio.IpAddress = "127.0.0.1";
			SSMXProtocol.TelreRio.IpPort = port;
			// IpTimeout bounds how long a reply that never comes holds a test.
			SSMXProtocol.TelreRio.IpTimeout = 1000;
			SSXDriver.ClearSensors();
			// The list is cleared first, so index 0 is this sensor.
			SSXDriver.AddSensor(new SensorInfo(sensorId));
			SSXDriver.SensorIndex = 0;
			Assert.Equal(1, SSXDriver.OpenPort());
		}
	}
}
