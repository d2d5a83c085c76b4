// Stands in for the rack cards (Click! 114, 112 and 104 contact-closure rack cards) that the
// Rack Card Tools (006 RackCardForm, the Tools tile when no sensor is connected) reach over a
// serial line or TCP. A rack-card stand-in, written from the messages the form sends and the
// replies that their 007 message classes parse, not from the cards' own documentation. It
// listens on 127.0.0.1 and plays a few cards (and one Click! module that is not a rack card):
//   Z2 32/33 ClickTurnOn/OffBroadcastMsg   the addressed cards (0xFFFFFF: all) go in or out of
//                                          broadcast mode; no reply
//   Z2 34 ClickRequestIDMsg                the form sends it once without reading, then repeats it
//                                          with the same sequence number, reading one answer each
//                                          time until none comes: the cards in broadcast mode
//                                          answer the repeats, one card a repeat, each card once
//                                          per sequence number
//   Z2 82 ClickConfigGetMsg                module type, description, location (bytes 0, 64, 96)
//   Z2 4  ClickVersionGetMsg               a byte the form skips, then the version's characters
//   Z4 4  ClickFailsafeGetMsg              0 (OK) while the card gets output data (a
//                                          ContactClosureOutputMsg in the last 3 s), else 2 (no data)
//   Z4 0  ContactClosureOutputMsg          sets the card's 16 outputs; no reply
//   Z3 100 ContactClosureOutputStateRequestMsg  answered with a Z4 0 packet holding the outputs
//                                          (Z4ContactClosureOutputStateResultMsg)
//   Z4 1  Z4IdentifyRackCardsMsg           the card's signal LEDs blink for Duration seconds; no reply
//   Z4 3/5 stop push, "B2\r"/"B3\r"        read past
// Messages to other IDs, and others, get no reply.
//
// usage: mono RackCardStandIn.exe [port]   (default 10002, beside the sensor stand-in's 10001)
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using SSMXProtocol;
using SensorStandIn;

namespace RackCardStandIn
{
	/// <summary>
	/// One card on the bus
	/// </summary>
	public class Card
	{
		public int _id;
		public string _moduleType;
		public string _description;
		public string _location;
		public string _version;
		public bool _broadcast;
		public byte[] _outputs = new byte[2];	// channels 16-9, channels 8-1
		public DateTime _lastOutput = DateTime.MinValue;

		public Card(int id, string moduleType, string description, string location, string version)
		{
			_id = id;
			_moduleType = moduleType;
			_description = description;
			_location = location;
			_version = version;
			_broadcast = true;
		}

		public byte Failsafe
		{
			get { return (byte)((DateTime.Now - _lastOutput).TotalSeconds < 3 ? 0 : 2); }
		}
	}

	public class Program
	{
		private static Card[] _cards = new Card[]
		{
			new Card(5001, "Click! 114 Rack Card", "4 channel contact closure", "Cabinet slot 1", "V1.04.2"),
			new Card(5002, "Click! 112 Rack Card", "2 channel contact closure", "Cabinet slot 2", "V1.03.0"),
			new Card(5003, "Click! 104 Rack Card", "4 channel contact closure", "Cabinet slot 3", "V1.04.2"),
			new Card(5100, "Click! 200 Module", "not a rack card", "Cabinet shelf", "V2.00.1")
		};

		public static int Main(string[] args)
		{
			int port = 10002;
			if (args.Length > 0)
			{
				port = int.Parse(args[0]);
			}

			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.Out.WriteLine("rack cards listening on 127.0.0.1:" + port);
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
			int idSequence = -1;				// the ID request being answered
			ArrayList answered = new ArrayList();	// the cards that answered it
			using (NetworkStream stream = client.GetStream())
			{
				try
				{
					byte[] buffer;
					while ((buffer = PacketReader.ReadPacket(stream)) != null)
					{
						Protocol proto = (Protocol)(buffer[1] - '0');
						Packet request = new Packet(proto, buffer);
						lock (_cards)
						{
							if (proto == Protocol.Z2 && request.Payload.MsgID == 34)
							{
								if (request.Header.Sequence != idSequence)
								{
									idSequence = request.Header.Sequence;
									answered.Clear();
									continue;
								}
								foreach (Card card in _cards)
								{
									if (card._broadcast && !answered.Contains(card))
									{
										answered.Add(card);
										Send(stream, Reply(Protocol.Z2, request, card._id, 34, null));
										break;
									}
								}
								continue;
							}
							foreach (Card card in _cards)
							{
								if (request.Header.DestID == card._id || request.Header.DestID == (int)SSXMsg.PacketAddress.AnySensor)
								{
									Answer(stream, proto, request, card);
								}
							}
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
		/// Does what the card does with a request addressed to it, and answers it if it asks
		/// </summary>
		private static void Answer(NetworkStream stream, Protocol proto, Packet request, Card card)
		{
			byte msgID = request.Payload.MsgID;
			byte[] data = request.Payload.Data;
			if (proto == Protocol.Z2 && msgID == 32)
			{
				card._broadcast = true;
			}
			else if (proto == Protocol.Z2 && msgID == 33)
			{
				card._broadcast = false;
			}
			else if (proto == Protocol.Z2 && msgID == 82)
			{
				byte[] config = new byte[112];
				Store(config, 0, 32, card._moduleType);
				Store(config, 64, 32, card._description);
				Store(config, 96, 16, card._location);
				Send(stream, Reply(Protocol.Z2, request, card._id, 82, config));
			}
			else if (proto == Protocol.Z2 && msgID == 4)
			{
				byte[] version = new byte[1 + card._version.Length];
				Store(version, 1, card._version.Length, card._version);
				Send(stream, Reply(Protocol.Z2, request, card._id, 4, version));
			}
			else if (proto == Protocol.Z4 && msgID == 4)
			{
				Send(stream, Reply(Protocol.Z4, request, card._id, 4, new byte[1] { card.Failsafe }));
			}
			else if (proto == Protocol.Z4 && msgID == 0 && data != null && data.Length >= 3)
			{
				if (card._outputs[0] != data[1] || card._outputs[1] != data[2])
				{
					Console.Out.WriteLine("card " + card._id + ": outputs " + ((data[1] << 8) | data[2]).ToString("X4"));
				}
				card._outputs[0] = data[1];
				card._outputs[1] = data[2];
				card._lastOutput = DateTime.Now;
			}
			else if (proto == Protocol.Z3 && msgID == 100)
			{
				Send(stream, Reply(Protocol.Z4, request, card._id, 0, card._outputs));
			}
			else if (proto == Protocol.Z4 && msgID == 1 && data != null && data.Length >= 1)
			{
				Console.Out.WriteLine("card " + card._id + ": identify " + data[0] + " s");
			}
		}

		private static byte[] Reply(Protocol proto, Packet request, int sourceID, byte msgID, byte[] data)
		{
			Packet reply = new Packet(proto);
			reply.Header.DestID = request.Header.SourceID;
			reply.Header.SourceID = sourceID;
			reply.Header.Sequence = (byte)(request.Header.Sequence + 1);
			reply.Payload.MsgID = msgID;
			if (data != null)
			{
				reply.Payload.Data = data;
			}
			reply.Header.PayloadSz = (byte)reply.Payload.Length;
			reply.HeaderCRC = reply.GenerateHeaderCRC();
			reply.PayloadCRC = reply.GeneratePayloadCRC();
			return reply.Buffer;
		}

		private static void Send(NetworkStream stream, byte[] packet)
		{
			stream.Write(packet, 0, packet.Length);
		}

		private static void Store(byte[] buffer, int offset, int length, string text)
		{
			for (int i = 0; i < length && i < text.Length; i++)
			{
				buffer[offset + i] = (byte)text[i];
			}
		}
	}
}
