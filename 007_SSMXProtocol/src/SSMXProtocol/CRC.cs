using System;

namespace SSMXProtocol
{
    /// <summary>
    /// Computes CRC-8 with polynomial 0x07, a zero start value and no final XOR. Each instance
    /// builds its own 256-entry table in the constructor.
    /// </summary>
    public class CRC
    {
        #region CONSTRUCTORS
        /// <summary>
        /// Standard constructor. Takes an array of bytes
        /// as a argument and internally calculates the
        /// CRC of the byte array and sets the internal
        /// _value variable to the calculated CRC.
        /// This class properly calculates the CRC of the
        /// header portion of the packet as well.
        /// </summary>
        public CRC(byte[] data)
        {
            _value = 0x00;
            // The table must exist before CalculateCRC runs, because CRC8 indexes _crcArr. In the
            // reverse order the lookup would throw NullReferenceException.
            GenerateCrc8Table();
            CalculateCRC(data);
        }
        #endregion

        public byte Value
        {
            get { return _value; }
        }

        #region PUBLIC_METHODS
        /// <summary>
        /// This function takes a byte array as an argument and 
        /// internally calculates the CRC8 on that byte array and 
        /// sets the internal _value to that calculated CRC.
        /// This function will run through all elements in
        /// the byte array.
        /// </summary>
        /// <param name="arr">Byte Array</param>
        public void CalculateCRC(byte[] arr)
        {
            byte current_crc_value;
            
            //start with the current crc being 0
            current_crc_value = 0x00;

            // A null array throws NullReferenceException here, before _value is changed.
            for (int count = 0; count < arr.Length; count++)
            {
                current_crc_value = CRC8(arr[count], current_crc_value);
            }
            // This replaces _value instead of continuing from it, so a second call gives the CRC
            // of the new array alone.
            _value = current_crc_value;
        }
        #endregion

        #region PRIVATE_METHODS
        /// <summary>
        /// Function uses the CRC table to calculate the current
        /// byte CRC value.
        /// </summary>
        /// <param name="data">Byte to calculate crc on</param>
        /// <param name="crc">Current CRC Byte</param>
        /// <returns>CRC</returns>
        private byte CRC8(byte data, byte crc)
        {
            // Both operands are bytes, so the index is always 0 to 255 and fits the table.
            int index = data ^ crc;

            crc = _crcArr[index];

            return crc;
        }

        /// <summary>
        /// This function fills an array with the available
        /// CRC checks. 
        /// </summary>
        private void GenerateCrc8Table()
        {
            _crcArr = new byte[256];
            byte byteLoop;
            // The x^8 term is implied by the bit shifted out of position 7.
            byte polynomial = 0x07; //CRC-8 polynomial, without high order bit

            for (int count = 0; count <= 255; count++)
            {
                byteLoop = (byte)count;

                for (int bitLoop = 0; bitLoop < 8; bitLoop++)
                {
                    if ((byteLoop & 0x80) != 0)
                    {
                        // The byte shift drops bit 7, which accounts for the implied x^8 term
                        // before the XOR.
                        byteLoop <<= 1;
                        byteLoop ^= polynomial;
                    }
                    else
                    {
                        byteLoop <<= 1;
                    }
                }
                // Example: count 0x01 reaches 0x80 after seven shifts, and the eighth gives 0x00 ^
                // 0x07 = 0x07.
                _crcArr[count] = byteLoop;
            }
        }
        #endregion

        #region PRIVATE_MEMBERS
        byte[] _crcArr;
        byte _value;
        #endregion
    }
}
