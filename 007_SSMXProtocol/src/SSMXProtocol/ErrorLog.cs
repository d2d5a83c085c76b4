using System;
using LorvoRa.Time;

namespace SSMXProtocol
{
    /// <summary>
    /// Struct containing an error log entry for a single error.
    /// the error log entry contains the error enum value, the
    /// id of the message the error occurred, and a
    /// timestamp.
    /// </summary>
    public struct ErrorLogEntry
    {
        /// <summary>
        /// This function will return a string representation
        /// of the error entry. It includes the error code timestamp,
        /// message Id, 
        /// </summary>
        /// <returns></returns>
        public string EntryAsString()
        {
            // A CommErrors instance is created on each call, only to turn the code into text.
            CommErrors ce = new CommErrors();

            // Columns are the timestamp, the code right-aligned in 5, the message ID right-aligned
            // in 3, and the error text.
            return String.Format("   {0}      {1, 5}     {2, 3}     {3}",
                 _timestamp.TimestampString(), _code.ToString(), _id.ToString(), ce.ErrorToString(_code));
        }

        public ErrorLogEntry(int code, byte id, Timestamp stamp)
        {
            _code = code;
            _id = id;

            // A null stamp is replaced by a new Timestamp, so EntryAsString never dereferences
            // null.
            if (stamp == null)
            {
                _timestamp = new Timestamp();
            }
            else
            {
                _timestamp = stamp;
            }
        }
                
        public byte _id;
        public int _code;
        public Timestamp _timestamp;
    };

    /// <summary>
    /// Error log container. This class is a container 
    /// for the error log entry struct. The error log
    /// can be populated with ErrorLogEntries or ints.
    /// The class allows a user to retrieve specfic strings
    /// corresponding to the log entries. A max log size can
    /// be originally set in the constructor. If left blank the
    /// default size will be set to 255.
    /// </summary>
    public class ErrorLog
    {
        public ErrorLog(int maxEntries)
        {
            // Requests outside 1..999 fall back to 255 entries; for example, ErrorLog(0) and
            // ErrorLog(1000) both hold 255.
            _maxSz = 255;

            if (maxEntries > 0 && maxEntries < 1000)
            {
                _maxSz = maxEntries;
            }

            _numEntries = 0;
            _entryArr = new ErrorLogEntry[_maxSz];
        }
        
        public int MaxLogSz
        {
            get { return _maxSz; }
            set
            {
                int start;

                if (_numEntries > 0)//there is info in the log, we need to erase some
                {
                    start = 0;

                    ErrorLogEntry[] tempArr;

                    // Shrinking below the current count keeps the newest entries. With 10 entries
                    // and a value of 4, entries 6..9 move to 0..3 and the count becomes 4.
                    if (value < _numEntries)
                    {
                        tempArr = new ErrorLogEntry[value];
                        int count = 0;
                        start = _numEntries - value;

                        for (; start < _numEntries; start++)
                        {
                            tempArr[count] = _entryArr[start];
                            count++;
                        }
                        _numEntries = value;
                    }
                    else
                    {
                        // Otherwise every entry keeps its index, and the new array simply has more
                        // or equal room.
                        tempArr = new ErrorLogEntry[_numEntries];
                        start = 0;

                        for (; start < _numEntries; start++)
                        {
                            tempArr[start] = _entryArr[start];
                        }
                    }

                    _entryArr = new ErrorLogEntry[value];
                    _maxSz = value;
                    start = 0;

                    for (; start < tempArr.Length; start++)
                    {
                        _entryArr[start] = tempArr[start];
                    }
                }
                else
                {
                    _entryArr = new ErrorLogEntry[value];
                    _maxSz = value;
                }
            }
        }

        /// <summary>
        /// Returns the current number of entries
        /// in the log.
        /// </summary>
        public int NumEntries
        {
            get { return _numEntries; }
        }

        /// <summary>
        /// This function will delete all of the 
        /// error log entries currently in the log
        /// and reset counter back to zero.
        /// </summary>
        public void ClearErrorLog()
        {
            // Only the count is reset. Old structs stay in the array but cannot be reached,
            // because every getter checks _numEntries.
            _numEntries = 0;
        }

        /// <summary>
        /// This overload function takes an ErrorLogEntry struct as input and adds that
        /// error to the Error Log.
        /// </summary>
        /// <param name="entry">ErrorLogEntry struct containing a code, id, and timestamp</param>
        public void AddEntry(ErrorLogEntry entry)
        {
            // A full log behaves as a sliding window: index 0, the oldest, is dropped, the rest
            // shift down one, and the new entry goes last. Each add costs O(n) once the log is
            // full.
            if (_numEntries >= _maxSz)
            {
                _numEntries = _maxSz;

                for (int count = 0; count < _numEntries-1; count++)
                {
                    _entryArr[count] = _entryArr[count + 1];
                }
                _entryArr[_numEntries - 1] = entry;
            }
            else
            {
                _entryArr[_numEntries] = entry;
                _numEntries++;
            }
        }

        /// <summary>
        /// This overloaded method allows user to enter an error into
        /// the log without having to make an ErrorLogEntry object prior.
        /// </summary>
        /// <param name="code">Error code</param>
        /// <param name="id">Message ID</param>
        /// <param name="stamp">Timestamp</param>
        public void AddEntry(int code, byte id, Timestamp stamp)
        {
            ErrorLogEntry test = new ErrorLogEntry(code, id, stamp);
            AddEntry(test);
        }

        /// <summary>
        /// This function return a specific entry in the error
        /// log as a string.
        /// </summary>
        /// <param name="index">Requested index (0-numEntries).</param>
        /// <returns>Error String.</returns>
        public String GetEntry(int index)
        {
            // Index 0 is the oldest entry. An index outside 0.._numEntries-1 returns an empty
            // string instead of throwing.
            if (index >= 0 && index < _numEntries)
            {
                return _entryArr[index].EntryAsString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// This method returns a requested range of entries
        /// as strings returned in an array format.
        /// </summary>
        /// <param name="first">Requesed First entry</param>
        /// <param name="last">Requested Last entry</param>
        /// <returns></returns>
        public String[] GetRangeOfEntries(int first, int last)
        {
            // Both bounds must be existing indices, and a reversed pair is swapped. For example,
            // (5,2) returns the four entries 2..5. Invalid bounds return null.
            if (first >= 0 && last >= 0 && first < _numEntries && last < _numEntries)
            {
                if (first > last)
                {
                    int temp = first;
                    first = last;
                    last = temp;
                }

                int numStrings = last - first + 1;
                String[] stringArr = new String[numStrings];

                for (int count = 0; count < numStrings; count++)
                {
                    stringArr[count] = _entryArr[first + count].EntryAsString();
                }
                return stringArr;
            }
            else
            {
                return null;
            }
        }

        public String[] GetAllEntries()
        {
            // An empty log returns null, not an empty array.
            if (_numEntries > 0)
            {
                String[] stringArr = new String[_numEntries];

                for (int count = 0; count < _numEntries; count++)
                {
                    stringArr[count] = _entryArr[count].EntryAsString();
                }
                return stringArr;
            }
            else
                return null;
        }

        #region PRIVATE_MEMBERS

        int _maxSz;
        int _numEntries;
        ErrorLogEntry[] _entryArr;
        #endregion
    }
}
