/*
 * Holds a payload as a fixed-length header followed by variable data, kept in three arrays:
 * _header, _data and a combined _buffer. The Header getter, Length and the index properties read
 * _buffer. The Buffer getter rebuilds _buffer from _header and _data. So _buffer reflects edits
 * only after the Buffer getter, the Data setter or BufferWrite has run. The index setters all go
 * through BufferWrite(int, byte), which grows _buffer as needed and writes the byte into both
 * _buffer and the matching header or data array.
 */
using System;

namespace SSMXProtocol {
	public class Payload {

		private int _headerLen;
		private byte[] _buffer;
		private byte[] _header;
		private byte[] _data;
		
		/// <summary>
		/// Header and buffer start zero-filled at the header length with no data, so Length equals
		/// headerLen.
		/// </summary>
		public Payload(int headerLen) {
			_headerLen = headerLen;
			_buffer = new byte[_headerLen];
			_header = new byte[_headerLen];
		}
		/// <summary>
		/// A buffer shorter than headerLen is copied into a zero-padded _buffer, while _header and
		/// _data stay null: with headerLen 3, {7} becomes {7,0,0}. A null buffer leaves every array
		/// null and Length 0.
		/// </summary>
		public Payload(int headerLen, byte[] buffer) {
			_headerLen = headerLen;
			if (buffer != null) {
				if (buffer.Length >= _headerLen) {
					_buffer = new byte[buffer.Length];
					buffer.CopyTo(_buffer, 0);
					_header = new byte[_headerLen];
					for (int i = 0; i < _headerLen; i++)
						_header[i] = buffer[i];	// get new header
					if (buffer.Length > _headerLen) {
						_data = new byte[buffer.Length - _headerLen];
						for (int i = 0; i < _data.Length; i++)
							_data[i] = buffer[i + _headerLen];
					}
				}
				else {
					_buffer = new byte[headerLen];
					for (int i=0; i < buffer.Length; i++) {
						_buffer [ i ] = buffer[i];
					}
				}
			}
		}
		/// <summary>
		/// Payload Header Length
		/// </summary>
		public int HeaderLength {
			get { return _headerLen; }
			// Zero or negative values are ignored.
			set {
				// ******** NOTE: WE DO NOT CHANGE THE BUFFER/HEADER ARRAYS ABOVE THE MAX LENGTH
				if (value > 0) {
					_headerLen = value;
				}
			}
		}
		/// <summary>
		/// return header as byte array
		/// </summary>
		public byte[] Header {
			// Reads _buffer rather than _header, so the result reflects the last time _buffer was
			// built.
			get {
				byte[] header = new byte[_headerLen];
				for (int i = 0; i < _headerLen; i++) {
					header[i] = _buffer[i];
				}
				return header;
			}
			// _header keeps the whole given array, even past headerLen, and the Buffer getter then
			// uses all of it. _buffer gets the first headerLen bytes only when enough are given:
			// with headerLen 3, a 2-byte value changes _header but not _buffer.
			set {
				if (value != null) {
					_header = new byte[value.Length];
					value.CopyTo(_header, 0);
				}
				if (value != null && value.Length >= _headerLen) {
					for (int i=0; i < _headerLen; i++) 
						_buffer[i] = value[i];
				}
			}
		}
		public byte[] Data {
			// Returns the stored array itself, so writing its elements changes _data without
			// rebuilding _buffer.
			get { return _data; }
			// A null value keeps the previous _data but still rebuilds _buffer; if header and data
			// are both empty, _buffer becomes null.
			set {
				if (value != null) {
					_data = new byte[value.Length];
					value.CopyTo(_data, 0);
				}
				int headerLen = 0, dataLen = 0;
				if (_header != null) {
					headerLen = _header.Length;
				}
				if (_data != null) {
					dataLen = _data.Length;
				}
				if ((headerLen + dataLen) > 0) {
					byte[] buf = new byte[headerLen + dataLen];
					for (int i = 0; i < headerLen; i++) {
						buf[i] = _header[i];
					}
					int j = headerLen;
					for (int i = 0; i < dataLen; i++) {
						buf[j++] = _data[i];
					}
					_buffer = new byte[buf.Length];
					buf.CopyTo(_buffer, 0);
				}
				else {
					_buffer = null;
				}
			}
		}
		/// <summary>
		/// return buffer as byte array
		/// </summary>
		public byte[] Buffer {
			// When header and data are both empty, the existing _buffer is returned as is,
			// possibly null.
			get {
				int headerLen = 0, dataLen = 0;
				if (_header != null) {
					headerLen = _header.Length;
				}
				if (_data != null) {
					dataLen = _data.Length;
				}
				if ((headerLen + dataLen) > 0) {
					byte[] buf = new byte[headerLen + dataLen];
					for (int i = 0; i < headerLen; i++) {
						buf[i] = _header[i];
					}
					int j = headerLen;
					for (int i = 0; i < dataLen; i++) {
						buf[j++] = _data[i];
					}
					_buffer = new byte[buf.Length];
					buf.CopyTo(_buffer, 0);
				}
				// return the buffer arr
				return _buffer;
			}
		}
		/// <summary>
		/// Counts _buffer as last built. Packet.Length and PayloadSz depend on this value.
		/// </summary>
		public int Length {
			get {
				int bufSz = 0;
				if (_buffer != null) {
					bufSz = _buffer.Length;
				}
				return bufSz;
			}
		}
		/// <summary>
		/// MsgID and CommandIndex both map to byte 0, and MsgSubID and SubCommandIndex to byte 1.
		/// Only the MsgID setter writes even when the buffer is null or short, since BufferWrite
		/// grows it.
		/// </summary>
		public byte MsgID {
			get {
				if (_buffer != null) {
					return _buffer[0];
				}
				return 0;
			}
			set { BufferWrite(0, value); }
		}
		public byte MsgSubID {
			get {
				if (_buffer != null && _buffer.Length >= 2) {
					return _buffer[1];
				}
				return 0;
			}
			set {
				if (_buffer != null && _buffer.Length >= 2) {
					BufferWrite(1, value);
				}
			}
		}
		public byte CommandIndex {
			get {
				if (_buffer != null && _buffer.Length >= 1) {
					return _buffer[0];
				}
				return 0;
			}
			set {
				if (_buffer != null && _buffer.Length >= 1) {
					BufferWrite(0, value);
				}
			}
		}
		public byte SubCommandIndex {
			get {
				if (_buffer != null && _buffer.Length >= 2) {
					return _buffer[1];
				}
				return 0;
			}
			set {
				if (_buffer != null && _buffer.Length >= 2) {
					BufferWrite(1, value);
				}
			}
		}
		/// <summary>
		/// Get/Set access, sets command to either read or write
		/// </summary>
		public AccessType Access {
			// Byte 2 equal to 1 means write; any other value, or a header shorter than 3, reads as
			// read.
			get {
				if (_headerLen >= 3 && _buffer != null && _buffer.Length >= 3) {
					if (_buffer[2] == 1) return AccessType.write;
				}
				return AccessType.read;
			}
			set {
				if (_buffer != null && _buffer.Length >= 3) {
					BufferWrite(2, (byte) 0);
					if (value == AccessType.write) {
						BufferWrite(2, (byte) 1);
					}
				}
			}
		}
		/// <summary>
		/// Write a single byte of data at a given index
		/// </summary>
		/// <param name="index">byte index</param>
		/// <param name="value">byte value</param>
		public void BufferWrite(int index, byte value) {
			// Example: with headerLen 3, 2 data bytes and index 7, the total size of 5 becomes 8.
			// The buffer is reallocated, and _data is resized to 5 with its byte 4 set, leaving
			// the gap zero. A longer existing _buffer is kept, not shrunk.
			int totalSz = _headerLen;
			if (_data != null) {
				totalSz += _data.Length;
			}
			if (index >= totalSz) {
				totalSz = index + 1;
			}
			if (_buffer == null || _buffer.Length < totalSz) {
				_buffer = new byte[totalSz];
			}
			if (_header != null) {
				for (int i = 0; i < _header.Length && i < _headerLen; i++) {
					_buffer[i] = _header[i];
				}
			}
			int j;
			if (_data != null) {
				j = _headerLen;
				for (int i = 0; i < _data.Length; i++) {
					_buffer[j++] = _data[i];
				}
			}
			_buffer[index] = value;
			if (index < _headerLen) {
				if (_header == null || _header.Length < _headerLen) {
					_header = new byte[_headerLen];
				}
				_header[index] = value;
			}
			else {
				j = index - _headerLen;
				if (_data == null || _data.Length <= j) {
					Array.Resize(ref _data, j + 1);
				}
				_data[j] = value;
			}
		}
		/// <summary>
		/// Write a buffer array of data
		/// </summary>
		/// <param name="buf">bytes to write</param>
		public void BufferWrite(byte[] buf) {
			// Replaces all state from buf; when buf is shorter than headerLen, only _buffer
			// changes and _header and _data keep their old contents.
			if (buf == null) return;
			_buffer = new byte[buf.Length];
			buf.CopyTo(_buffer, 0);
			if (_buffer != null) {
				int bufSz = _buffer.Length;
				if (bufSz >= _headerLen) {
					if (_header == null || _header.Length < _headerLen)
						_header = new byte[_headerLen];
					for (int i=0; i < _headerLen; i++)
						_header[i] = _buffer[i];
					_data = null;
					if (bufSz > _headerLen) {
						_data = new byte[bufSz - _headerLen];
						for (int i=0; i < _data.Length; i++)
							_data[i] = _buffer[i + _headerLen];
					}
				}
			}
		}
	}
}
