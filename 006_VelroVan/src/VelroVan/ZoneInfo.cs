using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using SSMXProtocol;

namespace VelroVan
{
	/// <summary>
	/// One zone of a zone template (.znt): the lane types it is placed on, its distance
	/// back from the stop bar and its length, and whether one zone spans all those lanes.
	/// A zone is kept in the file as
	/// &lt;Zone&gt; &lt;Description&gt;..&lt;\Description&gt; &lt;Type&gt;lane states&lt;\Type&gt;
	/// &lt;Distance&gt;..&lt;\Distance&gt; &lt;Length&gt;..&lt;\Length&gt; [&lt;Merge&gt;..&lt;\Merge&gt;] &lt;\Zone&gt;
	/// </summary>
	public class ZoneInfo
	{
		//the names the lane states are written under
		private static readonly Lane.LaneState[] _laneStates = {
			Lane.LaneState.activeLeft, Lane.LaneState.activeThroughLeft, Lane.LaneState.activeThrough,
			Lane.LaneState.activeThroughRight, Lane.LaneState.activeRight };
		private static readonly string[] _laneStateNames = {
			"activeLeft", "activeThroughLeft", "activeThrough", "activeThroughRight", "activeRight" };

		private string _description;
		private List<Lane.LaneState> _laneTypes;
		private double _distFromStop;
		private double _zoneLength;
		private bool _merge;

		public ZoneInfo()
		{
			_description = "";
			_laneTypes = new List<Lane.LaneState>();
		}

		/// <summary>
		/// Reads one zone of a template file
		/// </summary>
		public ZoneInfo(string template) : this()
		{
			_description = GetTag(template, "Description");
			foreach (string name in GetTag(template, "Type").Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = Array.IndexOf(_laneStateNames, name);
				if (index >= 0)
				{
					_laneTypes.Add(_laneStates[index]);
				}
			}
			Double.TryParse(GetTag(template, "Distance"), NumberStyles.Float, CultureInfo.InvariantCulture, out _distFromStop);
			Double.TryParse(GetTag(template, "Length"), NumberStyles.Float, CultureInfo.InvariantCulture, out _zoneLength);
			Boolean.TryParse(GetTag(template, "Merge"), out _merge);
		}

		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public List<Lane.LaneState> LaneTypes
		{
			get { return _laneTypes; }
		}

		public double DistFromStop
		{
			get { return _distFromStop; }
			set { _distFromStop = value; }
		}

		public double ZoneLength
		{
			get { return _zoneLength; }
			set { _zoneLength = value; }
		}

		public bool Merge
		{
			get { return _merge; }
			set { _merge = value; }
		}

		public ZoneInfo Copy()
		{
			ZoneInfo copy = new ZoneInfo();
			copy._description = _description;
			copy._laneTypes = new List<Lane.LaneState>(_laneTypes);
			copy._distFromStop = _distFromStop;
			copy._zoneLength = _zoneLength;
			copy._merge = _merge;
			return copy;
		}

		/// <summary>
		/// The zone as it is written to a template file
		/// </summary>
		public string WriteInfo
		{
			get
			{
				StringBuilder text = new StringBuilder();
				text.Append("<Zone>\n\t<Description>\n\t\t" + _description + "\n\t<\\Description>\n\t<Type>");
				for (int i = 0; i < _laneStates.Length; i++)
				{
					if (_laneTypes.Contains(_laneStates[i]))
					{
						text.Append("\n\t\t" + _laneStateNames[i]);
					}
				}
				text.Append("\n\t<\\Type>\n\t<Distance>\n\t\t" + _distFromStop.ToString(CultureInfo.InvariantCulture) + "\n\t<\\Distance>");
				text.Append("\n\t<Length>\n\t\t" + _zoneLength.ToString(CultureInfo.InvariantCulture) + "\n\t<\\Length>");
				text.Append("\n\t<Merge>\n\t\t" + _merge.ToString() + "\n\t<\\Merge>\n<\\Zone>\r");
				return text.ToString();
			}
		}

		private static string GetTag(string template, string tag)
		{
			int start = template.IndexOf("<" + tag + ">");
			int end = template.IndexOf("<\\" + tag + ">");
			if (start < 0 || end < start)
			{
				return "";
			}
			start += tag.Length + 2;
			return template.Substring(start, end - start).Trim();
		}
	}
}
