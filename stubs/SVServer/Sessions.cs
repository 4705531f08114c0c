// Stand-in for the measurement server: the sessions it records into the user's folder and the summaries
// and statistics it computes from them.
//
// A session is one file, <data>/Users/<user>/Sessions/<yyyy-MM-dd HH-mm-ss>.xml, and SESSION_OPEN sends
// that same XML back (root element SVXml.TYPE_SESSION, "E"); the client's SVSession parses it:
//
//   <E SessionType='Techniques' SessionSubType='Body Scan' FileName='2024-05-01 10-00-00.xml' UserName='Ann'
//      Feedback='HRV' Date='2024-05-01 10:00:00' Duration='125.5' Level='1' Display='Limbus'
//      RecordInterval='0.5' ValueList='0;0.5;1;...'>          sample times, seconds of recording (pauses left out)
//     <L Type='Measurement' Text='WDHRS' IsPercent='0' ValueList='68.2;68.9;...'>   one value a sample time
//       <D Text='Avg' Value='67.1'/><D Text='Min' .../><D Text='Max' .../>           also Start, End, Change
//     </L>
//     ...                              WDHRS, WDHRA, WDHRR, WDHRVLFP (fraction 0..1, IsPercent='1'), WDHRVLFPABS,
//                                      WDZ42, BREATHPACER, WDZ00SECONDSPERBREATH, WDZ17, WDSCL, WDSCLST
//     <J T='12.5' Text='a comment made 12.5 s into the session'/>
//     <L Type='SubSession' Index='0' Text='Part 1' StartTime='0' EndTime='60.5'/>   the parts between pauses
//   </E>
//
// Numbers use '.'; Date is "yyyy-MM-dd HH:mm:ss"; Level lists the difficulty levels used (';'-separated).
// The answer to a last-session request (REQ with REQ=ATT_USERNAME) is the root alone, without measurement
// lists: <E Type='LastSession' SessionType='BaseLine' SessionSubType='' FileName='...'/> (FileName empty when
// there is none), which SVSession.ParseXML declines and SVClient.ParseSession reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SVServer
{
	sealed class SessionData
	{
		public const string DateFormat = "yyyy-MM-dd HH:mm:ss";
		public const string FileDateFormat = "yyyy-MM-dd HH-mm-ss";
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		public string FileName = string.Empty, Path = string.Empty, UserName = string.Empty;
		public DateTime Date;
		public string SessionType = string.Empty, SessionSubType = string.Empty, Display = string.Empty;
		public string Feedback = string.Empty, FeedbackText = string.Empty;
		public readonly List<int> Levels = new List<int>();
		public float Interval = 0.5f;
		public readonly List<float> Times = new List<float>();
		public readonly Dictionary<string, List<float>> Samples = new Dictionary<string, List<float>>();
		public readonly List<KeyValuePair<float, string>> Markers = new List<KeyValuePair<float, string>>();
		public readonly List<float[]> SubSessions = new List<float[]>();

		public float Duration
		{
			get { return Times.Count == 0 ? 0 : Times[Times.Count - 1] + Interval; }
		}

		public List<float> Values(string id)
		{
			List<float> values;
			return Samples.TryGetValue(id, out values) ? values : new List<float>();
		}

		// The values of a measurement between two recording times.
		public List<float> Values(string id, float from, float to)
		{
			List<float> all = Values(id);
			List<float> result = new List<float>();
			for (int i = 0; i < all.Count && i < Times.Count; i++)
			{
				if (Times[i] >= from && Times[i] <= to)
				{
					result.Add(all[i]);
				}
			}
			return result;
		}

		public static float Avg(IList<float> v) { return v.Count == 0 ? 0 : v.Average(); }

		// A part of the session by share of its samples (0.85..1 = the last 15 %).
		public List<float> Part(string id, double from, double to)
		{
			List<float> all = Values(id);
			int a = (int)Math.Floor(all.Count * from), b = (int)Math.Ceiling(all.Count * to);
			return all.Skip(a).Take(Math.Max(1, b - a)).ToList();
		}

		// One per-session statistic: stat is Average, Max, Min, Start, End, Change, PercentChange,
		// First15, Last15, First3rd, Middle3rd, Last3rd.
		public float Statistic(string id, string stat)
		{
			List<float> v = Values(id);
			if (v.Count == 0)
			{
				return 0;
			}
			float start = Avg(Part(id, 0, 0.15)), end = Avg(Part(id, 0.85, 1));
			switch (stat)
			{
				case "Max": return v.Max();
				case "Min": return v.Min();
				case "Start": case "First15": return start;
				case "End": case "Last15": return end;
				case "Change": return end - start;
				case "PercentChange": return start != 0 ? 100 * (end - start) / start : 0;
				case "First3rd": return Avg(Part(id, 0, 1 / 3.0));
				case "Middle3rd": return Avg(Part(id, 1 / 3.0, 2 / 3.0));
				case "Last3rd": return Avg(Part(id, 2 / 3.0, 1));
			}
			return Avg(v);
		}

		// The measurement a statistic character of the protocol stands for.
		public static string MeasurementOf(char attribute)
		{
			switch (attribute)
			{
				case SVXml.ATT_HEART_RATE: return "WDHRS";
				case SVXml.ATT_HRAVERAGE: return "WDHRA";
				case SVXml.ATT_HRV: return "WDHRVLFP";
				case SVXml.ATT_HRVAVERAGE: return "WDHRVLFP";
				case SVXml.ATT_SCL: return "WDSCL";
				case SVXml.ATT_SCLST: return "WDSCLST";
				case SVXml.ATT_BVPAMPLITUDE: return "WDZ17";
				case SVXml.ATT_SECONDS_PER_BREATH: return "WDZ00SECONDSPERBREATH";
			}
			return string.Empty;
		}

		public float StatisticFor(char attribute, string stat)
		{
			if (attribute == SVXml.ATT_TIME)
			{
				return Duration;
			}
			string id = MeasurementOf(attribute);
			return id == string.Empty ? 0 : Statistic(id, string.IsNullOrEmpty(stat) ? "Average" : stat);
		}

		// The attributes of a session in SREVIEW_DATA (besides the indices and category, added by the caller).
		public List<XAttribute> ReviewAttributes()
		{
			List<XAttribute> list = new List<XAttribute>
			{
				Protocol.A("Date", Date.ToString(DateFormat, Inv)),
				Protocol.A(SVXml.ATT_SESSION_TYPE, SessionType),
				Protocol.A(SVXml.ATT_SESSION_SUBTYPE, SessionSubType),
				Protocol.A(SVXml.ATT_SESSION_NAME, SessionSubType != string.Empty ? SessionSubType : SessionType),
				Protocol.A(SVXml.ATT_FILENAME, FileName),
				Protocol.A("Label", Date.ToString("MMM d", Inv)),
				Protocol.A("FeedbackType", Feedback),
				Protocol.A("Duration", Duration),
				Protocol.A("SubSessionCount", SubSessions.Count),
				Protocol.A("HRVAverage", Statistic("WDHRVLFP", "Average")),
				Protocol.A("HRVMin", Statistic("WDHRVLFP", "Min")),
				Protocol.A("HRVMax", Statistic("WDHRVLFP", "Max")),
				Protocol.A("HRVAverageFirst15", Statistic("WDHRVLFP", "First15")),
				Protocol.A("HRVAverageLast15", Statistic("WDHRVLFP", "Last15")),
				Protocol.A("HRVChange", Statistic("WDHRVLFP", "Change")),
				Protocol.A("HRVAverageFirstThird", Statistic("WDHRVLFP", "First3rd")),
				Protocol.A("HRVAverageMiddleThird", Statistic("WDHRVLFP", "Middle3rd")),
				Protocol.A("HRVAverageLastThird", Statistic("WDHRVLFP", "Last3rd")),
				Protocol.A("HRAverage", Statistic("WDHRA", "Average")),
				Protocol.A("HRAverageMin", Statistic("WDHRA", "Min")),
				Protocol.A("HRAverageMax", Statistic("WDHRA", "Max")),
				Protocol.A("HRAverageChange", Statistic("WDHRA", "Change")),
				Protocol.A("HRAveragePercentChange", Statistic("WDHRA", "PercentChange")),
				Protocol.A("BreathTime", Statistic("WDZ00SECONDSPERBREATH", "Average")),
				Protocol.A("SCLChange", Statistic("WDSCL", "Change")),
				Protocol.A("SCLPercentChange", Statistic("WDSCL", "PercentChange")),
				Protocol.A("SCLSTAverage", Statistic("WDSCLST", "Average")),
				Protocol.A("BVPAmplitudeChange", Statistic("WDZ17", "Change")),
			};
			return list;
		}

		static string Join(IEnumerable<float> values)
		{
			return string.Join(";", values.Select(v => Protocol.F(v, 4)));
		}

		static List<float> Split(string text)
		{
			return (text ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => float.Parse(s, Inv)).ToList();
		}

		public XElement ToXml()
		{
			XElement root = Protocol.X(SVXml.TYPE_SESSION,
				Protocol.A(SVXml.ATT_SESSION_TYPE, SessionType), Protocol.A(SVXml.ATT_SESSION_SUBTYPE, SessionSubType),
				Protocol.A(SVXml.ATT_FILENAME, FileName), Protocol.A(SVXml.ATT_USERNAME, UserName), Protocol.A(SVXml.ATT_FEEDBACK, Feedback),
				Protocol.A("Date", Date.ToString(DateFormat, Inv)), Protocol.A("Duration", Duration), Protocol.A(SVXml.ATT_LEVEL, string.Join(";", Levels)),
				Protocol.A(SVXml.ATT_DISPLAY, Display), Protocol.A("RecordInterval", Interval), Protocol.A(SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST, Join(Times)));
			foreach (KeyValuePair<string, List<float>> kv in Samples)
			{
				MeasurementInfo info = MeasurementInfo.Find(kv.Key);
				XElement m = Protocol.X(SVXml.TYPE_LIST, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_MEASUREMENT), Protocol.A(SVXml.ATT_TEXT, kv.Key),
					Protocol.A("IsPercent", info != null && info.IsPercent ? 1 : 0), Protocol.A(SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST, Join(kv.Value)));
				foreach (string trend in new[] { "Avg", "Min", "Max", "Start", "End", "Change" })
				{
					m.Add(Protocol.X(SVXml.TYPE_DATA, Protocol.A(SVXml.ATT_TEXT, trend), Protocol.A(SVXml.ATT_VALUE, Statistic(kv.Key, trend == "Avg" ? "Average" : trend))));
				}
				root.Add(m);
			}
			foreach (KeyValuePair<float, string> marker in Markers)
			{
				root.Add(Protocol.X(SVXml.TYPE_SESSION_COMMENT, Protocol.A(SVXml.ATT_TIME, marker.Key), Protocol.A(SVXml.ATT_TEXT, marker.Value)));
			}
			for (int i = 0; i < SubSessions.Count; i++)
			{
				root.Add(Protocol.X(SVXml.TYPE_LIST, Protocol.A(SVXml.ATT_TYPE, SVXml.VAL_SUBSESSION), Protocol.A("Index", i), Protocol.A(SVXml.ATT_TEXT, "Part " + (i + 1)),
					Protocol.A("StartTime", SubSessions[i][0]), Protocol.A("EndTime", SubSessions[i][1])));
			}
			return root;
		}

		public static SessionData FromXml(XElement root, string path)
		{
			Func<XElement, object, string> at = (e, name) => (string)e.Attribute(name.ToString()) ?? string.Empty;
			SessionData s = new SessionData();
			s.Path = path;
			s.FileName = at(root, SVXml.ATT_FILENAME) != string.Empty ? at(root, SVXml.ATT_FILENAME) : System.IO.Path.GetFileName(path);
			s.UserName = at(root, SVXml.ATT_USERNAME);
			s.Date = DateTime.ParseExact(at(root, "Date"), DateFormat, Inv);
			s.SessionType = at(root, SVXml.ATT_SESSION_TYPE);
			s.SessionSubType = at(root, SVXml.ATT_SESSION_SUBTYPE);
			s.Display = at(root, SVXml.ATT_DISPLAY);
			s.Feedback = at(root, SVXml.ATT_FEEDBACK);
			s.FeedbackText = Catalog.FeedbackText(s.Feedback);
			foreach (string level in at(root, SVXml.ATT_LEVEL).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				s.Levels.Add(int.Parse(level, Inv));
			}
			s.Interval = (float?)root.Attribute("RecordInterval") ?? 0.5f;
			s.Times.AddRange(Split(at(root, SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST)));
			foreach (XElement m in root.Elements(SVXml.TYPE_LIST.ToString()))
			{
				if (at(m, SVXml.ATT_TYPE) == SVXml.VAL_MEASUREMENT)
				{
					s.Samples[at(m, SVXml.ATT_TEXT)] = Split(at(m, SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST));
				}
				else if (at(m, SVXml.ATT_TYPE) == SVXml.VAL_SUBSESSION)
				{
					s.SubSessions.Add(new float[] { (float)m.Attribute("StartTime"), (float)m.Attribute("EndTime") });
				}
			}
			foreach (XElement m in root.Elements(SVXml.TYPE_SESSION_COMMENT.ToString()))
			{
				s.Markers.Add(new KeyValuePair<float, string>(float.Parse(at(m, SVXml.ATT_TIME), Inv), at(m, SVXml.ATT_TEXT)));
			}
			return s;
		}

		public void Save()
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
			File.WriteAllText(Path, Protocol.ToText(ToXml()), new UTF8Encoding(false));
		}

		public string ToCsv()
		{
			StringBuilder sb = new StringBuilder();
			List<string> ids = Samples.Keys.ToList();
			sb.AppendLine("Time," + string.Join(",", ids));
			for (int i = 0; i < Times.Count; i++)
			{
				sb.Append(Protocol.F(Times[i], 2));
				foreach (string id in ids)
				{
					List<float> v = Samples[id];
					sb.Append(',').Append(i < v.Count ? Protocol.F(v[i], 4) : string.Empty);
				}
				sb.AppendLine();
			}
			return sb.ToString();
		}
	}

	// The session being recorded on a connection.
	sealed class Recording
	{
		public readonly SessionData Data;
		public bool Paused;
		public float ActiveTime;
		float sampleClock;
		float partStart;

		public Recording(SessionData data)
		{
			Data = data;
			Data.SubSessions.Clear();
		}

		public void Advance(float dt, Device device)
		{
			if (Paused)
			{
				return;
			}
			if (sampleClock <= 0)
			{
				Data.Times.Add(ActiveTime);
				foreach (MeasurementInfo m in MeasurementInfo.All)
				{
					if (m.Recorded)
					{
						List<float> values;
						if (!Data.Samples.TryGetValue(m.ID, out values))
						{
							values = new List<float>();
							Data.Samples[m.ID] = values;
						}
						values.Add((float)device.Value(m.ID));
					}
				}
				sampleClock += Data.Interval;
			}
			sampleClock -= dt;
			ActiveTime += dt;
		}

		public void Pause()
		{
			if (!Paused)
			{
				Paused = true;
				Data.SubSessions.Add(new float[] { partStart, ActiveTime });
			}
		}

		public void Resume()
		{
			if (Paused)
			{
				Paused = false;
				partStart = ActiveTime;
			}
		}

		// The parts so far, the running one included.
		public List<float[]> Parts()
		{
			List<float[]> parts = new List<float[]>(Data.SubSessions);
			if (!Paused)
			{
				parts.Add(new float[] { partStart, ActiveTime });
			}
			return parts;
		}

		public void Finish()
		{
			if (!Paused)
			{
				Data.SubSessions.Add(new float[] { partStart, ActiveTime });
			}
		}
	}

	// The sessions of all users, read from their files (cached).
	sealed class SessionStore
	{
		readonly Dictionary<string, SessionData> cache = new Dictionary<string, SessionData>();
		readonly object gate = new object();

		public List<SessionData> Of(User user)
		{
			List<SessionData> list = new List<SessionData>();
			if (user == null || !Directory.Exists(user.SessionsFolder))
			{
				return list;
			}
			lock (gate)
			{
				foreach (string file in Directory.GetFiles(user.SessionsFolder, "*.xml"))
				{
					SessionData s;
					if (!cache.TryGetValue(file, out s))
					{
						try
						{
							s = SessionData.FromXml(XElement.Load(file), file);
						}
						catch (Exception)
						{
							continue;
						}
						cache[file] = s;
					}
					list.Add(s);
				}
			}
			return list.OrderBy(s => s.Date).ToList();
		}

		public SessionData Find(User user, string fileName)
		{
			fileName = Path.GetFileName(fileName ?? string.Empty);
			return Of(user).FirstOrDefault(s => s.FileName == fileName);
		}

		public void Saved(SessionData s)
		{
			lock (gate)
			{
				s.Save();
				cache[s.Path] = s;
			}
		}

		public bool Delete(SessionData s)
		{
			lock (gate)
			{
				cache.Remove(s.Path);
				if (File.Exists(s.Path))
				{
					File.Delete(s.Path);
					return true;
				}
				return false;
			}
		}

		public void Forget(string folder)
		{
			lock (gate)
			{
				foreach (string key in cache.Keys.Where(k => k.StartsWith(folder, StringComparison.Ordinal)).ToList())
				{
					cache.Remove(key);
				}
			}
		}

		// Combines one statistic over sessions: Total, Max, Min, Average, AverageFirst15 (the first 15 sessions),
		// AverageLast33 (the last third of the sessions), AverageLast3 (the last 3 sessions).
		public static float Combine(IList<float> values, string combination)
		{
			if (values.Count == 0)
			{
				return 0;
			}
			switch (combination)
			{
				case "Total": return values.Sum();
				case "Max": return values.Max();
				case "Min": return values.Min();
				case "AverageFirst15": return values.Take(15).Average();
				case "AverageLast33": return values.Skip(values.Count - Math.Max(1, (int)Math.Ceiling(values.Count / 3.0))).Average();
				case "AverageLast3": return values.Skip(Math.Max(0, values.Count - 3)).Average();
			}
			return values.Average();
		}

		// The attribute name of a combination in SUMMARY_STAT (what ParseSessionTypeSummaryStatistic reads).
		public static string CombinationAttribute(string combination)
		{
			switch (combination)
			{
				case "Total": return "SUM";
				case "Max": return "MAX";
				case "Min": return "MIN";
				case "AverageFirst15": return "AVGFIRST15";
				case "AverageLast33": return "AVGLAST33";
				case "AverageLast3": return "AverageLast3";
			}
			return "AVG";
		}
	}
}
