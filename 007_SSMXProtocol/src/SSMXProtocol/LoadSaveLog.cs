/*
 * Reads a key=value text file into a lookup table, or queues key=value lines and writes them out,
 * and also writes a timestamped tracker log under a header block. The access string picks the
 * mode. "read" parses the whole file at once and closes it. "write" and "append" open a writer and
 * start an empty line list. The getters look only at the parsed table, so in the writing modes
 * they fall back to their defaults. The setters only queue lines, which reach disk when SaveFile
 * writes them and closes the writer. The two Print methods write straight to the open writer, so
 * they must run before SaveFile.
 */
namespace SSMXProtocol {
	using System;
	using System.IO;
	using System.Collections;
	using System.Windows.Forms;
	using System.Globalization;
	using LorvoRa;
	
	public class LoadSaveLog {
		#region ---------------- PRIVATE VARIABLES ------------------------
		private StreamReader _fileReader;
		private StreamWriter _fileWriter;
		/// <summary>
		/// Key-to-value pairs parsed by ReadFile; only filled in "read" mode.
		/// </summary>
		private Hashtable _fileHash;
		/// <summary>
		/// Lines queued by SetStringData in call order, written out by SaveFile.
		/// </summary>
		private ArrayList _fileList;
		#endregion //---------- PRIVATE VARIABLES ------------------------

		#region ------------- CONSTRUCTOR/DESTRUCTOR ----------------------
		/// <summary>
		/// An empty filename, or an access string other than these three, does nothing and leaves
		/// every field null. Any failure is rethrown as a plain Exception that carries only the
		/// original message.
		/// </summary>
		public LoadSaveLog(string filename, string access) {
			try {
				if (filename != "") {
					if (access == "read") {
						_fileReader = new StreamReader(filename);
						ReadFile();
					}
					else if (access =="write") {
						_fileWriter = new StreamWriter(filename,false);	// overwrite
						_fileList = new ArrayList();
					}
					else if (access =="append") {
						_fileWriter = new StreamWriter(filename,true);	// append
						_fileList = new ArrayList();
					}
				}
			}
				// -- exception --
			catch(Exception e) {
				throw new Exception(e.Message);
			}
		}
		#endregion // ---------- END OF CONSTRUCTOR/DESTRUCTOR ----------------------

		#region------------------- METHODS -----------------------
		/// <summary>
		/// Each line is split on '='; the first piece is the key and the second is the value, so
		/// "a=b=c" stores "b" under "a". A line with no '=' fails on values[1], and a repeated key
		/// fails in Hashtable.Add. Each failure is shown in a dialog, and reading goes on with the
		/// next line.
		/// </summary>
		private void ReadFile() {
			_fileHash = new Hashtable();
			
			while (true) { 
				try {
					string line = _fileReader.ReadLine();
					if (line == null)
						break;
					string [] values = line.Split('=');
					_fileHash.Add(values[0],values[1]);
				}
				catch (Exception e){
					MessageDlg md = new MessageDlg("Error Reading File: "+e.Message,5,true);
					md.ShowDialog();
				}
			}
			_fileReader.Close();
		}	// END ReadFile() ----

		/// <summary>
		/// The category flag is only ever cleared, never set, so a caller can set it true, run a
		/// batch of reads and then see whether any key was missing or empty. Only the exact
		/// lowercase text "true" gives true; "True" gives false.
		/// </summary>
		public bool GetBoolData(string key, ref bool category) {
			string data = GetStringData(key,ref category);

			if (data == "true") return true;
			else if (data == "") category = false;

			return false;
		}

		/// <summary>
		/// Same as above, except that a missing or empty value returns defaultValue instead of
		/// false.
		/// </summary>
		public bool GetBoolData(string key, bool defaultValue, ref bool category) {
			string data = GetStringData(key, ref category);

			if (data == "true") return true;
			else if (data == "") {
				category = false;
				return defaultValue;
			}
			return false;
		}

		/// <summary>
		/// Base lookup behind every other getter. It returns "" both for an absent key and for a
		/// stored empty value, but clears the category flag here only when the key is absent.
		/// </summary>
		public string GetStringData(string key, ref bool category) {
			
			if (_fileHash != null && _fileHash.ContainsKey(key))  return (string)_fileHash[key];
			else  category = false;
		
			return "";
		}	// END GetStringData() ----

		/// <summary>
		/// Text that does not parse, such as "12.5", returns defaultValue and leaves the category
		/// flag unchanged.
		/// </summary>
		public int GetStringData(string key, int defaultValue, ref bool category) {
			string data = GetStringData(key, ref category);

			if (data == "") {
				category = false;
				return defaultValue;
			}
			try {
				return Int32.Parse(data);
			}
			catch {}
			
			return defaultValue;
		}	// END GetStringData() ----

		/// <summary>
		/// Parses with the current culture's number format; unparsable text returns defaultValue
		/// and leaves the category flag as it is.
		/// </summary>
		public float GetStringData(string key, float defaultValue, ref bool category) {
			string data = GetStringData(key, ref category);

			if (data == "") {
				category = false;
				return defaultValue;
			}
			try {
				return Single.Parse(data);
			} 
			catch {}
			
			return defaultValue;
		}	// END GetStringData() ----
		
		/// <summary>
		/// Queuing the same key twice writes it twice; read back, the second copy fails
		/// Hashtable.Add and is reported in a dialog.
		/// </summary>
		public void SetStringData(string key, string data) {
			_fileList.Add(key + "=" + data);
		}	// END SetStringData() ----

		/// <summary>
		/// Writes lowercase "true" or "false", which matches the exact "true" test in GetBoolData.
		/// </summary>
		public void SetStringData(string key,bool data) {
			string line = "false";
			if (data) line = "true";
			_fileList.Add(key + "=" + line);
		}	// END SetStringData() ----

		/// <summary>
		/// Checks only the parsed table, not lines queued for writing.
		/// </summary>
		public bool DoesTagExist(string key) {
			return _fileHash.ContainsKey(key);
		}	// END DoesTagExist() ----

		/// <summary>
		/// Returns false when no writer is open. Closing and nulling the writer makes a second call
		/// return false, and the Print methods stop writing because they test _fileWriter.
		/// </summary>
		public bool SaveFile() {
			if (_fileWriter == null)
				return false;
			
			for (int i = 0; i < _fileList.Count; i++)
				_fileWriter.WriteLine((string)_fileList[i]);

			_fileWriter.Close();
			_fileWriter = null;
			return true;
		}	// END SaveFile() ----
		
		/// <summary>
		/// Writes one line per non-null tracker: the timestamp, then ID and Lane right-aligned 6
		/// wide, then each point as X with one decimal 7 wide, ';', and Y 6 wide. For example, X =
		/// 12.34 becomes "   12.3;". The layout lines up with the columns in PrintHeaderToLog.
		/// </summary>
		public void PrintTrackersToLog(Tracker[] trackers) {
			for (int i=0; i < trackers.Length;i++) {
				if (_fileWriter != null && trackers[i] != null) {
					_fileWriter.Write(DateTime.Now.ToString("  yyyy-MM-dd   HH:mm:ss.fff"));
					_fileWriter.Write(trackers[i].ID.ToString().PadLeft(6,' '));
					_fileWriter.Write(trackers[i].Lane.ToString().PadLeft(6,' '));
					for (int j = 0; j < trackers[i].Points.Length; j++) {
						_fileWriter.Write(trackers[i].Points[j].X.ToString("0.0").PadLeft(7,' ') + ";");
						_fileWriter.Write(trackers[i].Points[j].Y.ToString("0.0").PadLeft(6,' '));
					}
					_fileWriter.WriteLine();
				}
			}
		}	// END PrintTrackersToLog() ----

		/// <summary>
		/// When metric units are on, the foot value is multiplied by about 0.3048 and rounded to
		/// one decimal in en-US format, so the separator is always a dot: "10" gives 3.048, then
		/// "3.0". Otherwise the input string is returned unchanged.
		/// </summary>
		public string FormatLengthUnits(string ft_str) {
			// --- convert from ft to meters ---
			if (SSXDriver.MetricUnits) {
				double meter = Convert.ToDouble(ft_str) * 0.3047999995367040;
				NumberFormatInfo nfi = new CultureInfo("en-US", false).NumberFormat;
				nfi.NumberDecimalDigits = 1;
				return (Math.Round(meter, 1).ToString("F", nfi));
			}

			return ft_str;
		} ///// END FormatLengthUnits() ******** ----

		/// <summary>
		/// Converts to km/h and rounds to a whole number: "60" gives 96.56, then "97". Math.Round
		/// rounds midpoints to even.
		/// </summary>
		public string FormatSpeedUnits(string mph_str) {
			if (SSXDriver.MetricUnits)
				return (Math.Round(Convert.ToDouble(mph_str) * 1.609344, 0).ToString());
			else
				return mph_str;
		} ///// END FormatSpeedUnits() ******** ----

		/// <summary>
		/// The two leading blank lines set each header apart from earlier content when the file was
		/// opened for append. The header then gives version lines, the current sensor's identity,
		/// and column headings for the rows from PrintTrackersToLog.
		/// </summary>
		public void PrintHeaderToLog() {
			if (_fileWriter != null) {
				_fileWriter.WriteLine();
				_fileWriter.WriteLine();
				_fileWriter.WriteLine("FileVersion=SSMXTrackerLogFileV1.0.0, 12");
				_fileWriter.WriteLine("FirmwareVersion=" + SSXDriver.CurrentSensor.Version.ToString() + "," + SSXDriver.CurrentSensor.DspVersion
									+ "," + SSXDriver.CurrentSensor.AlgorithmVersion + "," + SSXDriver.CurrentSensor.FpgaVersion
									+ "," + SSXDriver.CurrentSensor.FpaaVersion);
				_fileWriter.WriteLine("----------------------------------------------------------------------------------------------------------------------------");
				_fileWriter.WriteLine();
				_fileWriter.Write("        Serial Number:       ");
				_fileWriter.WriteLine(SSXDriver.CurrentSensor.SerialNumber);
				_fileWriter.Write("        Location:            ");
				_fileWriter.WriteLine(SSXDriver.CurrentSensor.Settings.Location);
				_fileWriter.Write("        Approach:            ");
				_fileWriter.WriteLine(SSXDriver.CurrentSensor.Settings.Approach);
				_fileWriter.Write("        Description:         ");
				_fileWriter.WriteLine(SSXDriver.CurrentSensor.Settings.Description);
				_fileWriter.WriteLine();
				_fileWriter.WriteLine("----------------------------------------------------------------------------------------------------------------------------");
				_fileWriter.WriteLine("     DATE          TIME       ID    LANE    POINT1        POINT2        POINT3        POINT4        POINT5        POINT6 ");
				_fileWriter.WriteLine(" (yyyy-mm-dd) (hh:mm:ss.ms)   (#)   (#)     (x; y)        (x; y)        (x; y)        (x; y)        (x; y)        (x; y)");
				_fileWriter.WriteLine("----------------------------------------------------------------------------------------------------------------------------");
			}
		}	// END PrintHeaderToLog() ----
		#endregion //////////////// END METHODS ////////////////////////////////
	}
}
