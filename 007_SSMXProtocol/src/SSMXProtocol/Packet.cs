/*
 * Models a packet as a header, a header CRC byte, a payload (payload header plus data) and a
 * payload CRC byte, and converts between that model and one flat byte array. The protocol picks
 * the payload header size through PayloadHeaderLenFromProto. The raw-buffer constructor and the
 * Buffer setter split incoming bytes at offsets set by the header length, and the Buffer getter
 * joins the parts back together. The CRC methods compute over the header or payload bytes and
 * compare against the stored bytes. The Header setter stamps PayloadSz from whatever payload is
 * present at that moment.
 */
namespace SSMXProtocol {
	using System;

	/// <summary>
	/// Packet Format: |----Packet Header----|---Payload Header---|--Payload Data--|
	///                | Header | HeaderCRC |
	/// </summary>
	public class Packet {
		#region member vars
		private Protocol		_proto;
		private Header			_header;
		private byte			_headerCRC;
		private Payload			_payload;
		private byte			_payloadCRC;
		/// <summary>
		/// Backs only the PayloadHeaderLen property; no constructor assigns it, and splitting uses
		/// the payload's own HeaderLength.
		/// </summary>
		private int				_payloadHeaderLen;
		#endregion

		#region constructor
		public Packet(Protocol proto) {
			_proto = proto;
			_header = new Header(proto);
			_payload = new Payload(PayloadHeaderLenFromProto(proto));
		}
		/// <summary>
		/// Header is set while _payload is still null, so the setter writes 0 into PayloadSz and
		/// the lines below stamp the real size. The byte cast wraps, so a 300-byte payload is
		/// stored as 44. Both CRC bytes stay 0.
		/// </summary>
		public Packet(Header header, Payload payload) {
			Header = header;
			if (header == null) {
				_header = new Header(Protocol.Z3);
			}
			_header.PayloadSz = 0;
			if (payload != null) {
				_header.PayloadSz = (byte) payload.Length;
			}
			Payload = payload;
		}
		/// <summary>
		/// With header length H, bytes 0..H-1 form the header, byte H is the header CRC, the bytes
		/// up to the second-to-last are the payload, and the last byte is the payload CRC. For H=4
		/// and a 10-byte buffer, the payload is bytes 5..8.
		/// </summary>
		public Packet(Protocol proto, byte[] buffer) {
			_proto = proto;
			_header = new Header(proto);
			_payload = new Payload(PayloadHeaderLenFromProto(proto));
			if (buffer != null) {
				int i = 0;
				while (i < buffer.Length && i < _header.Length) {
					_header.Buffer[i] = buffer[i];
					i++;
				}
				if (buffer.Length > _header.Length) {
					_headerCRC = buffer[i];
				}
				int j = 0;
				if (buffer.Length > _header.Length + 1) {
					byte[] buf = new byte[buffer.Length - (_header.Length + 2)];
					for (i = _header.Length + 1; i < buffer.Length - 1; i++) {
						buf[j++] = buffer[i];
					}
					// grab the payload
					_payload.BufferWrite(buf);
				}
				// The payload CRC is taken only when the buffer runs past the payload header;
				// shorter buffers leave it 0.
				if (buffer.Length > _header.Length + 1 + Payload.HeaderLength) {
					_payloadCRC = buffer[buffer.Length - 1];
				}
			}
		}
		#endregion //constructor

		#region properties
		/// <summary>
		/// Packet Protocol
		/// </summary>
		public Protocol Proto {
			get { return _proto; }
		}
		/// <summary>
		/// Packet Header
		/// </summary>
		public Header Header
		{
			get { return _header; }
			// Stores a Header built from the given one's Proto and Buffer, or a Z3 header for
			// null. The packet's protocol follows the header.
			set {
				if (value != null) {
					_header = new Header(value.Proto, value.Buffer);
				}
				else {
					_header = new Header(Protocol.Z3);
				}
				_proto = _header.Proto;
				_header.PayloadSz = 0;
				if (_payload != null) {
					_header.PayloadSz = (byte) Payload.Length;
				}
			}
		}
		/// <summary>
		/// Packet Payload
		/// </summary>
		public Payload Payload
		{
			get { return _payload; }
			// Replacing the payload does not update the header's PayloadSz.
			set { _payload = value; }
		}
		/// <summary>
		/// Payload Header Length
		/// </summary>
		public int PayloadHeaderLen
		{
			get { return _payloadHeaderLen; }
			set { _payloadHeaderLen = value; }
		}
		/// <summary>
		/// Packet Header CRC
		/// </summary>
		public byte HeaderCRC
		{
			get { return _headerCRC; }
			set { _headerCRC = value; }
		}
		/// <summary>
		/// Packet Payload CRC
		/// </summary>
		public byte PayloadCRC {
			get { return _payloadCRC; }
			set { _payloadCRC = value; }
		}
		/// <summary>
		/// Packet Buffer
		/// </summary>
		public byte[] Buffer
		{
			// Layout is header, header CRC, payload bytes, then payload CRC, matching the offsets
			// the setter reads.
			get {
				if (Length > 0) {
					byte[] buffer = new byte[Length];
					int i = 0;
					for (; i < _header.Length; i++) {
						buffer[i] = _header.Buffer[i];
					}
					buffer[i++] = _headerCRC;
					for (int j = 0; j < _payload.Length; j++) {
						buffer[i++] = _payload.Buffer[j];
					}
					buffer[i] = _payloadCRC;
					return buffer;
				}
				return null;
			}
			// Unlike the raw-buffer constructor, this splits the payload into its header and data.
			// Data is assigned first, then filled through the Data getter's reference, so
			// _payload's combined buffer catches up only when its Buffer is read again.
			set {
				if (value != null) {
					int i = 0;
					if (_header == null)
						_header = new Header(Proto);
					while (i < value.Length && i < _header.Length) {
						_header.Buffer[i] = value[i];
						i++;
					}
					if (value.Length > _header.Length) {
						_headerCRC = value[i];
					}
					if (_payload == null) {
						_payload = new Payload(PayloadHeaderLenFromProto(Proto));
					}
					int j = 0;
					if (value.Length > _header.Length + 1) {
						byte[] payloadHeader = _payload.Header;
						for (i = _header.Length + 1; i < value.Length && i < _header.Length + 1 + _payload.HeaderLength; i++) {
							payloadHeader[j++] = value[i];
						}
						_payload.Header = payloadHeader;
					}
					if (value.Length > _header.Length + 1 + _payload.HeaderLength + 1) {
						j = 0;
						_payload.Data = new byte[value.Length - (_header.Length + 1 + _payload.HeaderLength + 1)];
						for (i = _header.Length + 1 + _payload.HeaderLength; i < value.Length - 1; i++) {
							_payload.Data[j++] = value[i];
						}
					}

					if (value.Length > _header.Length + 1 + Payload.HeaderLength) {
						_payloadCRC = value[value.Length - 1];
					}
				}
			}
		}
		/// <summary>
		/// The 2 covers the header CRC byte and the payload CRC byte.
		/// </summary>
		public int Length
		{
			get {
				int  len = 0;
				if (_header != null) {
					len += _header.Length;
				}
				if (_payload != null) {
					len += _payload.Length;
				}
				len += 2;
				return len;
			}
		}
		#endregion //PROPS

		#region Public Methods
		/// <summary>
		/// generate CRC for the Header
		/// </summary>
		/// <returns>CRC8</returns>
		public byte GenerateHeaderCRC() {
			// Only returns the value; HeaderCRC must be assigned separately for Buffer to carry
			// it.
			CRC crc = new CRC(Header.Buffer);
			return crc.Value;
		}
		/// <summary>
		/// validates CRC for the Header
		/// </summary>
		/// <returns>bool</returns>
		public bool ValidateHeaderCRC() {
			CRC crc = new CRC(Header.Buffer);
			if (_headerCRC == crc.Value) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// generate CRC for the Payload 
		/// </summary>
		/// <returns>CRC8</returns>
		public byte GeneratePayloadCRC() {
			CRC crc = new CRC(Payload.Buffer);
			return crc.Value;
		}
		/// <summary>
		/// Get the payload header length based on protocol
		/// </summary>
		/// <returns>int</returns>
		public int PayloadHeaderLenFromProto(Protocol proto) {
			int len = 0;

			switch(proto) {
				case Protocol.Z1:
				case Protocol.Z3:
					len = 3;
					break;
				case Protocol.Z2:
				case Protocol.Z4:
					len = 1;
					break;
				default:
					len = 3;
					break;
			}
			return len;
		}
		/// <summary>
		/// validates CRC for the Payload
		/// </summary>
		/// <returns>bool</returns>
		public bool ValidatePayloadCRC() {
			// The CRC covers the whole payload buffer, header and data together.
			CRC crc = new CRC(Payload.Buffer);
			if (_payloadCRC == crc.Value) {
				return true;
			}
			return false;
		}
		#endregion //PUBLIC METHODS
	}
}
