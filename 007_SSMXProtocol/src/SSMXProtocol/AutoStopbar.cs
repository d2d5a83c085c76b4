/*
 * Holds records built from tracking-log text. FileTracker turns one line, or already-split values,
 * into a timestamp, an ID, a lane number and points. AutoStopbar pairs a tracker with a hit count,
 * a stopbar location and a distance. FileTracker sets ID, Lane, Location and PointsNoPerimeter,
 * which it inherits from Tracker. For a null or blank line, the string constructor sets only ID to
 * -1 and returns, so it leaves the time, the zone flags and the points unset.
 */
using System;
using System.Collections;
using LorvoRa;
namespace SSMXProtocol
{
	/// <summary>
	/// Summary description for AutoStopbar.
	/// </summary>
	public class AutoStopbar
	{
		public AutoStopbar()
		{
		}

		/// <summary>
		/// The constructor counts the given tracker as the first hit, taking _locationHits from its
		/// default 0 to 1.
		/// </summary>
		public AutoStopbar(FileTracker tracker)
		{
			_lastTracker = tracker;
			_locationHits++;
		}

		public FileTracker _lastTracker;
		public int _locationHits;
		public FPoint _stopbarLocation;
		public float _distance;
	}


	/// <summary>
	/// Summary description for Tracker.
	/// </summary>
	public class FileTracker : Tracker
	{
		/// <summary>
		/// The constructor builds a tracker from values that are already parsed. Here x and y
		/// become the single Location point, and all 16 zone flags start false.
		/// </summary>
		public FileTracker(DateTime time, int id, int x, int y, int lane)
		{
			_time = time;
			ID = id;
			Lane = lane;
			Location = new FPoint(x, y);

			_detectedInZone = new bool[16];
			for (int zone = 0; zone < _detectedInZone.Length; zone++)
			{
				_detectedInZone[zone] = false;
			}
		}

		/// <summary>
		/// 
		///   Parses a log line of the form:
		///   date time id lane followed by up to six x y point pairs,
		///   where "-" marks a missing coordinate.
		/// 
		/// </summary>
		/// <param name="line"></param>
		public FileTracker(string line)
		{
			// Trims the line first so that a line of only whitespace counts as empty and gets ID
			// -1.
			if (line != null)
			{
				line = line.Trim();
			}

			if (line == null || line == "")
			{
				ID = -1;
				return;
			}
			_detectedInZone = new bool[16];
			for (int zone = 0; zone < _detectedInZone.Length; zone++)
			{
				_detectedInZone[zone] = false;
			}

			// Turns ", " into "; " so that a comma followed by a space acts as a separator. A
			// comma with no space after it, as in 3,5, stays part of the number for the culture
			// handling below.
			line = line.Replace(", ", "; ");
			// Splitting on both space and semicolon leaves empty strings between neighbouring
			// separators, and the state loop skips them.
			string[] parts = line.Split(new char[] { ' ', ';' });

			int dateIndex=-1;
			int timeIndex = -1;
			int idIndex = -1;
			int laneIndex = -1;
			int pointsIndex1 = -1;
			int pointsYIndex1 = -1;
			int pointsIndex2 = -1;
			int pointsYIndex2 = -1;
			int pointsIndex3 = -1;
			int pointsYIndex3 = -1;
			int pointsIndex4 = -1;
			int pointsYIndex4 = -1;
			int pointsIndex5 = -1;
			int pointsYIndex5 = -1;
			int pointsIndex6 = -1;
			int pointsYIndex6 = -1;

			// The state counts the non-empty tokens seen so far. Tokens 0–3 are the date, time, ID
			// and lane, and pairs 4/5 through 14/15 are points one to six. Tokens after the
			// sixteenth are ignored. Example: tokens D T 7 2 10 20 - 5 give ID 7, lane 2 and the
			// point (10,20). The second pair is dropped because its X is "-".
			int state = 0;

			ArrayList tempList=new ArrayList();

			for (int valueIndex=0;valueIndex<parts.Length;valueIndex++)
			{
				if (parts[valueIndex] != "")
				{
					switch (state)
					{
						// date
						case 0:
							dateIndex = valueIndex;
							state++;
							break;
							// time
						case 1:
							timeIndex = valueIndex;
							state++;
							break;
							// ID number
						case 2:
							idIndex = valueIndex;
							state++;
							break;
							// Lane ID number
						case 3:
							laneIndex = valueIndex;
							state++;
							break;
							// first point
						case 4:
							pointsIndex1 = valueIndex;
							state++;
							break;
						case 5:
							pointsYIndex1 = valueIndex;
							state++;
							break;
							// second point
						case 6:
							pointsIndex2 = valueIndex;
							state++;
							break;
						case 7:
							pointsYIndex2 = valueIndex;
							state++;
							break;
							// third point
						case 8:
							pointsIndex3 = valueIndex;
							state++;
							break;
						case 9:
							pointsYIndex3 = valueIndex;
							state++;
							break;
							// fourth point
						case 10:
							pointsIndex4 = valueIndex;
							state++;
							break;
						case 11:
							pointsYIndex4 = valueIndex;
							state++;
							break;
							// fifth point
						case 12:
							pointsIndex5 = valueIndex;
							state++;
							break;
						case 13:
							pointsYIndex5 = valueIndex;
							state++;
							break;
							// sixth point
						case 14:
							pointsIndex6 = valueIndex;
							state++;
							break;
						case 15:
							pointsYIndex6 = valueIndex;
							state++;
							break;
						}					
				}
			}

			// Reads a four-digit year and two-digit month and day at offsets 5 and 8 of the date
			// token. The time token gives the hour, minute and second at offsets 0, 3 and 6, and
			// three millisecond digits at offset 9. The separator characters are never checked,
			// and a token that is too short makes Substring throw.
			if( dateIndex>-1 && timeIndex>-1 )
			{
				_time=new DateTime(Convert.ToInt32(parts[dateIndex].Substring(0, 4)),
					Convert.ToInt32(parts[dateIndex].Substring(5, 2)),
					Convert.ToInt32(parts[dateIndex].Substring(8, 2)), 
					Convert.ToInt32(parts[timeIndex].Substring(0, 2)),
					Convert.ToInt32(parts[timeIndex].Substring(3, 2)),
					Convert.ToInt32(parts[timeIndex].Substring(6, 2)),
					Convert.ToInt32(parts[timeIndex].Substring(9, 3)));
			}


			// Convert.ToInt32 throws FormatException on a non-numeric token, so a bad ID or lane
			// aborts the constructor.
			if (idIndex > -1)
			{
				ID = Convert.ToInt32(parts[idIndex]);
			}
			if (laneIndex > -1)
			{
				Lane = Convert.ToInt32(parts[laneIndex]);
			}
			// A pair is kept only when both coordinates exist and neither is "-". Skipped pairs
			// leave no gap, so the array holds only the valid points, in line order.
			if (pointsIndex1 > -1 && pointsYIndex1 > -1)
			{
				if (parts[pointsIndex1] != "-" && parts[pointsYIndex1] != "-")
				{
					float x = CreateCorrectCultureFloat(parts[pointsIndex1]);
					float y = CreateCorrectCultureFloat(parts[pointsYIndex1]);
					tempList.Add(new FPoint(x, y));
				}
			}
			if (pointsIndex2 > -1 && pointsYIndex2 > -1)
			{
				if (parts[pointsIndex2] != "-" && parts[pointsYIndex2] != "-")
				{
					float x = CreateCorrectCultureFloat(parts[pointsIndex2]);
					float y = CreateCorrectCultureFloat(parts[pointsYIndex2]);
					tempList.Add(new FPoint(x, y));
				}
			}
			if (pointsIndex3 > -1 && pointsYIndex3 > -1)
			{
				if (parts[pointsIndex3] != "-" && parts[pointsYIndex3] != "-")
				{
					float x = CreateCorrectCultureFloat(parts[pointsIndex3]);
					float y = CreateCorrectCultureFloat(parts[pointsYIndex3]);
					tempList.Add(new FPoint(x, y));
				}
			}
			if (pointsIndex4 > -1 && pointsYIndex4 > -1)
			{
				if (parts[pointsIndex4] != "-" && parts[pointsYIndex4] != "-")
				{
					float x = CreateCorrectCultureFloat(parts[pointsIndex4]);
					float y = CreateCorrectCultureFloat(parts[pointsYIndex4]);
					tempList.Add(new FPoint(x, y));
				}
			}
			if (pointsIndex5 > -1 && pointsYIndex5 > -1)
			{
				if (parts[pointsIndex5] != "-" && parts[pointsYIndex5] != "-")
				{
					float x = CreateCorrectCultureFloat(parts[pointsIndex5]);
					float y = CreateCorrectCultureFloat(parts[pointsYIndex5]);
					tempList.Add(new FPoint(x, y));
				}
			}
			if (pointsIndex6 > -1 && pointsYIndex6 > -1)
			{
				if (parts[pointsIndex6] != "-" && parts[pointsYIndex6] != "-")
				{
					float x = CreateCorrectCultureFloat(parts[pointsIndex6]);
					float y = CreateCorrectCultureFloat(parts[pointsYIndex6]);
					tempList.Add(new FPoint(x, y));
				}
			}
			// put the points in the array
			FPoint[] points = new FPoint[tempList.Count];
			for (int i = 0; i < points.Length; i++)
			{
				points[i] = (FPoint)tempList[i];
			}
			// The parsed points go to PointsNoPerimeter; this constructor never sets Location.
			PointsNoPerimeter = points;
		}

		public DateTime Time
		{
			get
			{
				return _time;
			}
			set
			{
				_time = value;
			}
		}

		/// <summary>
		/// Makes the decimal separator in data match the current culture. It formats 2.5 to learn
		/// whether the culture uses '.' or ',' and swaps the other character in data before calling
		/// float.Parse. Example: under a ',' culture, "12.75" becomes "12,75" and parses to 12.75.
		/// </summary>
		private float CreateCorrectCultureFloat(string data)
		{
			float testFloat = 2.5f;
			string testString = "" + testFloat;
			if (testString.IndexOf('.') >= 0 && data.IndexOf(',') >= 0)
				data = data.Replace(',', '.');
			if (testString.IndexOf(',') >= 0 && data.IndexOf('.') >= 0)
				data = data.Replace('.', ',');
			float dataFloat = float.Parse(data);
			return dataFloat;
		}

		DateTime _time;
		public bool _constrained;
		/// <summary>
		/// Holds sixteen flags for indexes 0–15, all false after either constructor fills them. A
		/// blank line leaves this array null.
		/// </summary>
		public bool[] _detectedInZone;
	}
}
