using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

// A recorded session as the server sends it back for review: its type, date, duration, feedback
// and difficulty, the sample times, each measurement's samples and trends, and the comments.
//
// The session XML (the server's reply to a session request; names from SVXml):
// <E SessionType='Techniques' SessionSubType='Breathing' FileName='...' Feedback='HRV'
//    Date='2015-06-18 12:22:04' Duration='312.5' Level='0;1' ValueList='0;1;2;...'>   sample times, seconds
//   <L Type='Measurement' Text='WDHRVLFP' IsPercent='1' ValueList='0.41;0.45;...'>     one value a sample time
//     <D Text='Avg' Value='0.52'/><D Text='Min' Value='0.2'/><D Text='Max' Value='0.9'/>
//   </L>
//   <J T='95.5' Text='a comment made 95.5 s into the session'/>
// </E>
// A reply without measurement lists is the older short form, which SVClient.ParseSession reads.
public class SVSession
{
	public static SVSession currentSession = null;

	public struct DataSample
	{
		public float value;
		public Color color;		// Color.clear: the graph's own colour

		public DataSample(float _value)
		{
			value = _value;
			color = Color.clear;
		}
	}

	public struct SessionTrend
	{
		public string ID;
		public float Value;
	}

	public struct SessionMarker
	{
		public string Name;
		public float TimeStamp;
	}

	public struct SessionMeasurement
	{
		public string ID;
		public bool IsPercent;
		public List<DataSample> RawData;
		public List<SessionTrend> Trends;
	}

	private string sessionType = string.Empty;
	private string sessionSubType = string.Empty;
	private string feedbackType = string.Empty;
	private string date = string.Empty;
	private string duration = string.Empty;
	private string difficultyLevels = string.Empty;
	private ArrayList timeStamps = new ArrayList();
	private ArrayList measurements = new ArrayList();
	private ArrayList markers = new ArrayList();

	public bool ParseXML(string xml)
	{
		XmlElement root;
		try
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml.TrimEnd('\0'));
			root = doc.DocumentElement;
		}
		catch (XmlException e)
		{
			Debug.Log("Session XML: " + e.Message);
			return false;
		}
		if (root == null || root.Name[0] != SVXml.TYPE_SESSION)
		{
			return false;
		}

		sessionType = root.GetAttribute(SVXml.ATT_SESSION_TYPE.ToString());
		sessionSubType = root.GetAttribute(SVXml.ATT_SESSION_SUBTYPE.ToString());
		feedbackType = root.GetAttribute(SVXml.ATT_FEEDBACK.ToString());
		date = root.GetAttribute("Date");
		duration = root.GetAttribute("Duration");
		difficultyLevels = root.GetAttribute(SVXml.ATT_LEVEL.ToString());
		timeStamps = new ArrayList();
		foreach (float t in ParseList(root.GetAttribute(SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST.ToString())))
		{
			timeStamps.Add(t);
		}
		measurements = new ArrayList();
		markers = new ArrayList();

		foreach (XmlNode node in root.ChildNodes)
		{
			XmlElement child = node as XmlElement;
			if (child == null || child.Name.Length == 0)
			{
				continue;
			}
			if (child.Name[0] == SVXml.TYPE_LIST && child.GetAttribute(SVXml.ATT_TYPE.ToString()) == SVXml.VAL_MEASUREMENT.ToString())
			{
				SessionMeasurement measurement = new SessionMeasurement();
				measurement.ID = child.GetAttribute(SVXml.ATT_TEXT.ToString());
				measurement.IsPercent = child.GetAttribute("IsPercent") == "1";
				measurement.RawData = new List<DataSample>();
				foreach (float v in ParseList(child.GetAttribute(SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST.ToString())))
				{
					measurement.RawData.Add(new DataSample(v));
				}
				measurement.Trends = new List<SessionTrend>();
				foreach (XmlNode trendNode in child.ChildNodes)
				{
					XmlElement trendElement = trendNode as XmlElement;
					if (trendElement != null && trendElement.Name[0] == SVXml.TYPE_DATA)
					{
						SessionTrend trend = new SessionTrend();
						trend.ID = trendElement.GetAttribute(SVXml.ATT_TEXT.ToString());
						trend.Value = ParseFloat(trendElement.GetAttribute(SVXml.ATT_VALUE.ToString()));
						measurement.Trends.Add(trend);
					}
				}
				measurements.Add(measurement);
			}
			else if (child.Name[0] == SVXml.TYPE_SESSION_COMMENT)
			{
				SessionMarker marker = new SessionMarker();
				marker.Name = child.GetAttribute(SVXml.ATT_TEXT.ToString());
				marker.TimeStamp = ParseFloat(child.GetAttribute(SVXml.ATT_TIME.ToString()));
				markers.Add(marker);
			}
		}
		return measurements.Count > 0;
	}

	public string GetSessionType()
	{
		return sessionType;
	}

	public string GetSessionSubType()
	{
		return sessionSubType;
	}

	public string GetDate()
	{
		return date;
	}

	// Seconds, as text; the last sample time when the recording does not say.
	public string GetDuration()
	{
		if (duration == string.Empty && timeStamps.Count > 0)
		{
			return ((float)timeStamps[timeStamps.Count - 1]).ToString(CultureInfo.InvariantCulture);
		}
		return duration;
	}

	// The feedback the session trained, by its user-friendly name when the server listed it.
	public string GetFeedbackString()
	{
		if (feedbackType != string.Empty && SVClient.instance != null)
		{
			string name = SVClient.instance.GetFeedbackTypes().Get(feedbackType).UserFriendlyName;
			if (name != string.Empty)
			{
				return name;
			}
		}
		return feedbackType;
	}

	// The difficulty levels used during the session, by name.
	public string GetDifficultyLevelsString()
	{
		List<string> names = new List<string>();
		foreach (string level in difficultyLevels.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			int n;
			if (int.TryParse(level, out n) && n >= 0 && n < (int)ActiveUser.DifficultyLevel.Count)
			{
				names.Add(ActiveUser.GetDifficultyLevelString((ActiveUser.DifficultyLevel)n));
			}
		}
		return string.Join(", ", names.ToArray());
	}

	public ArrayList GetTimeStamps()
	{
		return timeStamps;
	}

	public ArrayList GetMeasurements()
	{
		return measurements;
	}

	public ArrayList GetMarkers()
	{
		return markers;
	}

	public float GetTrendValue(string measurementID, string trendID)
	{
		foreach (SessionMeasurement measurement in measurements)
		{
			if (measurement.ID == measurementID)
			{
				foreach (SessionTrend trend in measurement.Trends)
				{
					if (trend.ID == trendID)
					{
						return trend.Value;
					}
				}
			}
		}
		return 0f;
	}

	private static List<float> ParseList(string list)
	{
		List<float> values = new List<float>();
		foreach (string item in list.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
		{
			values.Add(ParseFloat(item));
		}
		return values;
	}

	private static float ParseFloat(string text)
	{
		float value;
		return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
	}
}
