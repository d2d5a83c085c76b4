// Reads the SSMX packets that SSM Matrix Rail sends over a TCP link; shared by the stand-ins
// of stubs/ (the rack-card stand-in and the tests link this file) that answer them.
using System.Net.Sockets;

namespace SensorStandIn
{
	internal static class PacketReader
	{
		private const int HEADER_LENGTH = 10;	// 'Z', version, dest ID (3), source ID (3), sequence, payload size

		/// <summary>
		/// Reads one packet; bytes before a 'Z' and a protocol digit (such as "B2\r") are skipped.
		/// Returns null when the connection closes.
		/// </summary>
		internal static byte[] ReadPacket(NetworkStream stream)
		{
			int b = stream.ReadByte();
			while (b >= 0)
			{
				if (b == 'Z')
				{
					b = stream.ReadByte();
					if (b >= '1' && b <= '4')
					{
						byte[] header = new byte[HEADER_LENGTH + 1];
						header[0] = (byte)'Z';
						header[1] = (byte)b;
						if (!ReadAll(stream, header, 2, header.Length - 2))
						{
							return null;
						}
						int payloadSz = header[HEADER_LENGTH - 1];
						byte[] packet = new byte[header.Length + payloadSz + 1];
						header.CopyTo(packet, 0);
						if (!ReadAll(stream, packet, header.Length, payloadSz + 1))
						{
							return null;
						}
						return packet;
					}
					continue;
				}
				b = stream.ReadByte();
			}
			return null;
		}

		private static bool ReadAll(NetworkStream stream, byte[] buffer, int offset, int count)
		{
			while (count > 0)
			{
				int n = stream.Read(buffer, offset, count);
				if (n <= 0)
				{
					return false;
				}
				offset += n;
				count -= n;
			}
			return true;
		}
	}
}
