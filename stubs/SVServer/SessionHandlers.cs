// Stand-in for the measurement server: recording sessions and answering what the client asks about them
// (lists, SESSION_OPEN, summaries, statistics, review data, sub-session reviews, exports).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace SVServer
{
	sealed partial class Connection
	{
		#region Recording

		void SessionStart(XElement e)
		{
			if (At(e, SVXml.ATT_TYPE) == "Resume")
			{
				if (recording != null)
				{
					recording.Resume();
				}
				Send(Cmd("SessionResume"));
				return;
			}
			StopRecording(null, false);
			User user = CurrentUser;
			DateTime date = DateTime.Now;
			date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, date.Second);
			if (user != null)
			{
				HashSet<DateTime> taken = new HashSet<DateTime>(server.Sessions.Of(user).Select(s => s.Date));
				while (taken.Contains(date))
				{
					date = date.AddSeconds(1);
				}
			}
			int level = Math.Max(0, Math.Min(Catalog.DifficultyLevels.Length - 1, device.Difficulty));
			SessionData data = new SessionData
			{
				UserName = user != null ? user.Name : string.Empty,
				Date = date,
				SessionType = At(e, SVXml.ATT_SESSION_TYPE),
				SessionSubType = At(e, SVXml.ATT_SESSION_SUBTYPE),
				Display = At(e, SVXml.ATT_DISPLAY),
				Feedback = feedback,
				FeedbackText = Catalog.FeedbackText(feedback),
				Interval = recordInterval,
			};
			data.Levels.Add(level);
			data.FileName = date.ToString(SessionData.FileDateFormat, Inv) + ".xml";
			if (user != null)
			{
				data.Path = Path.Combine(user.SessionsFolder, data.FileName);
			}
			recording = new Recording(data);
			// the recording starts with the device's values at the start
			recording.Advance(0f, device);
			Send(Cmd("SessionStart"));
		}

		void SessionPause()
		{
			if (recording != null)
			{
				recording.Pause();
			}
			Send(Cmd("SessionPause"));
		}

		void StopRecording(string backDataType)
		{
			StopRecording(backDataType, open);
		}

		void StopRecording(string backDataType, bool notify)
		{
			Recording finished = recording;
			recording = null;
			if (finished != null)
			{
				finished.Finish();
				SessionData data = finished.Data;
				if (data.Times.Count == 0 || data.Path == string.Empty)
				{
					server.Log("   nothing recorded" + (data.Path == string.Empty ? " (no user)" : string.Empty));
				}
				else
				{
					server.Sessions.Saved(data);
					server.Log("   session saved: " + data.Path);
					if (backDataType == "Summary" && notify)
					{
						Send(Protocol.X(SVXml.TYPE_SUMMARY_FILENAME, A(SVXml.ATT_FILENAME, data.FileName)));
					}
				}
			}
			if (notify && (finished != null || backDataType != null))
			{
				Send(Cmd("SessionStop"));
			}
		}

		void SessionComment(XElement e)
		{
			if (recording != null)
			{
				recording.Data.Markers.Add(new KeyValuePair<float, string>(recording.ActiveTime, At(e, SVXml.ATT_TEXT)));
			}
		}

		#endregion

		#region Lists and files

		List<SessionData> ByFeedback(User user, string feedbackType)
		{
			return server.Sessions.Of(user).Where(s => feedbackType == string.Empty || s.Feedback == feedbackType).ToList();
		}

		void SendSessionList(User user, string feedbackType)
		{
			XElement list = Protocol.X(SVXml.TYPE_SESSION_LIST);
			foreach (SessionData s in ByFeedback(user, feedbackType))
			{
				list.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_FILENAME, s.FileName)));
			}
			Send(list);
		}

		void SendSummaryList(User user, string feedbackType)
		{
			XElement list = Protocol.X(SVXml.TYPE_SUMMARY_LIST, A(SVXml.ATT_FILENAME, user != null ? user.SessionsFolder : string.Empty));
			foreach (SessionData s in ByFeedback(user, feedbackType))
			{
				list.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_FILENAME, s.FileName)));
			}
			Send(list);
		}

		void SessionOpen(XElement e)
		{
			SessionData s = server.Sessions.Find(CurrentUser, At(e, SVXml.ATT_FILENAME));
			if (s == null)
			{
				server.Log("   no such session");
				return;
			}
			Send(s.ToXml());
		}

		SessionData Latest(User user, string sessionType, string sessionSubType)
		{
			return server.Sessions.Of(user).LastOrDefault(s => s.SessionType == sessionType && (sessionSubType == string.Empty || s.SessionSubType == sessionSubType));
		}

		void LastSession(User user, XElement e)
		{
			SessionData s = Latest(user, At(e, SVXml.ATT_SESSION_TYPE), At(e, SVXml.ATT_SESSION_SUBTYPE));
			Send(Protocol.X(SVXml.TYPE_SESSION, A("Type", "LastSession"), A(SVXml.ATT_SESSION_TYPE, At(e, SVXml.ATT_SESSION_TYPE)),
				A(SVXml.ATT_SESSION_SUBTYPE, At(e, SVXml.ATT_SESSION_SUBTYPE)), A(SVXml.ATT_FILENAME, s != null ? s.FileName : string.Empty)));
		}

		void SendSummary(User user, XElement e)
		{
			SessionData s = At(e, SVXml.ATT_FILENAME) != string.Empty ? server.Sessions.Find(user, At(e, SVXml.ATT_FILENAME))
				: Latest(user, At(e, SVXml.ATT_SESSION_TYPE), At(e, SVXml.ATT_SESSION_SUBTYPE));
			XElement summary = Protocol.X(SVXml.TYPE_SUMMARY);
			if (s != null)
			{
				summary.Add(A(SVXml.ATT_FILENAME, s.FileName), A("HRVAverage", s.Statistic("WDHRVLFP", "Average")), A("HRAverage", s.Statistic("WDHRS", "Average")),
					A("SCLAverage", s.Statistic("WDSCL", "Average")), A("SCLSTAverage", s.Statistic("WDSCLST", "Average")), A("Duration", s.Duration));
			}
			Send(summary);
		}

		void PacedBreathingSeries(User user, string timeList)
		{
			XElement list = Protocol.X(SVXml.TYPE_SUMMARY_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_PACED_BREATHING_SERIES));
			List<SessionData> sessions = server.Sessions.Of(user).Where(s => s.SessionType == "Techniques" && s.SessionSubType == "OptimalBreathing").ToList();
			foreach (string item in timeList.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				float breathTime;
				if (!float.TryParse(item, NumberStyles.Float, Inv, out breathTime))
				{
					continue;
				}
				SessionData s = sessions.LastOrDefault(x => Math.Abs(x.Statistic("WDZ00SECONDSPERBREATH", "Average") - breathTime) < 0.05f);
				if (s == null)
				{
					continue;
				}
				list.Add(Protocol.X(SVXml.TYPE_DATA, A("HRVAverage", s.Statistic("WDHRVLFP", "Average")), A("HRVLFPABSAverage", s.Statistic("WDHRVLFPABS", "Average")),
					A("HRRangeAverage", s.Statistic("WDHRR", "Average")), A("HRLFHighestPeakAverage", s.Statistic("WDZ42", "Average")), A("BreathTime", breathTime)));
			}
			Send(list);
		}

		#endregion

		#region Statistics and review data

		static bool InCategory(SessionData s, string category, string subCategory)
		{
			if (category == string.Empty && subCategory == string.Empty)
			{
				return true;
			}
			string[] c = Catalog.CategoryOf(s.SessionType, s.SessionSubType);
			return (category == string.Empty || category.Split('|').Contains(c[0])) && (subCategory == string.Empty || subCategory == c[1]);
		}

		// REQ_STAT: exactly one SUMMARY_STAT back, with one child per statistic asked for.
		void Statistics(XElement e)
		{
			User user = CurrentUser;
			bool byCategory = e.Attribute(SVXml.ATT_SESSION_CATEGORY) != null;
			string first = At(e, byCategory ? SVXml.ATT_SESSION_CATEGORY : SVXml.ATT_SESSION_TYPE);
			string second = At(e, byCategory ? SVXml.ATT_SESSION_SUBCATEGORY : SVXml.ATT_SESSION_SUBTYPE);
			string feedbackType = At(e, SVXml.ATT_FEEDBACK);
			List<SessionData> sessions = ByFeedback(user, feedbackType)
				.Where(s => byCategory ? InCategory(s, first, second) : s.SessionType == first && (second == string.Empty || s.SessionSubType == second)).ToList();

			XElement reply = Protocol.X(SVXml.TYPE_SUMMARY_STAT, A("SessionsCount", sessions.Count));
			if (byCategory)
			{
				reply.Add(A(SVXml.ATT_SESSION_CATEGORY, first));
				if (second != string.Empty) reply.Add(A(SVXml.ATT_SESSION_SUBCATEGORY, second));
			}
			else
			{
				reply.Add(A(SVXml.ATT_SESSION_TYPE, first));
				if (second != string.Empty) reply.Add(A(SVXml.ATT_SESSION_SUBTYPE, second));
			}
			if (feedbackType != string.Empty)
			{
				reply.Add(A(SVXml.ATT_FEEDBACK, feedbackType));
			}
			foreach (XElement d in e.Elements())
			{
				string measurement = At(d, SVXml.ATT_VALUE);
				string combination = At(d, SVXml.ATT_TYPE);
				string stat = At(d, SVXml.ATT_VALUE_2);
				if (measurement.Length != 1)
				{
					continue;
				}
				XElement child = Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_VALUE, measurement));
				if (stat != string.Empty)
				{
					child.Add(A(SVXml.ATT_VALUE_2, stat));
				}
				// no sessions: 0 (the client reads a value for every statistic it asked for)
				List<float> values = sessions.Select(s => s.StatisticFor(measurement[0], stat)).ToList();
				child.Add(A(SessionStore.CombinationAttribute(combination), SessionStore.Combine(values, combination)));
				reply.Add(child);
			}
			Send(reply);
		}

		void ReviewData(User user, XElement e)
		{
			string feedbackType = At(e, SVXml.ATT_FEEDBACK);
			List<SessionData> all = ByFeedback(user, feedbackType);
			List<SessionData> selected;
			if (At(e, SVXml.ATT_TYPE) != "1")
			{
				string type = At(e, SVXml.ATT_SESSION_TYPE), subType = At(e, SVXml.ATT_SESSION_SUBTYPE);
				selected = all.Where(s => s.SessionType == type && (subType == string.Empty || s.SessionSubType == subType)).ToList();
			}
			else
			{
				string category = string.Empty, subCategory = string.Empty;
				int start = 0, count = int.MaxValue;
				DateTime from = DateTime.MinValue, to = DateTime.MaxValue;
				foreach (XElement d in e.Elements())
				{
					string kind = At(d, SVXml.ATT_TYPE);
					if (kind == "Range")
					{
						int.TryParse(At(d, SVXml.ATT_VALUE), NumberStyles.Integer, Inv, out start);
						if (!int.TryParse(At(d, SVXml.ATT_VALUE_2), NumberStyles.Integer, Inv, out count)) count = int.MaxValue;
					}
					else if (kind == "DateRange")
					{
						DateTime.TryParseExact(At(d, SVXml.ATT_VALUE), SessionData.FileDateFormat, Inv, DateTimeStyles.None, out from);
						if (!DateTime.TryParseExact(At(d, SVXml.ATT_VALUE_2), SessionData.FileDateFormat, Inv, DateTimeStyles.None, out to)) to = DateTime.MaxValue;
					}
					else if (kind == SVXml.VAL_CATEGORY)
					{
						category = At(d, SVXml.ATT_VALUE);
					}
					else if (kind == SVXml.VAL_CATEGORY_ITEM)
					{
						subCategory = At(d, SVXml.ATT_VALUE);
					}
				}
				selected = all.Where(s => InCategory(s, category, subCategory) && s.Date >= from && s.Date <= to).Skip(Math.Max(0, start)).Take(Math.Max(0, count)).ToList();
			}

			XElement reply = Protocol.X(SVXml.TYPE_SREVIEW_DATA);
			foreach (SessionData s in selected)
			{
				string[] c = Catalog.CategoryOf(s.SessionType, s.SessionSubType);
				XElement item = Protocol.X(SVXml.TYPE_DATA, s.ReviewAttributes(),
					A("SessionIndex", all.IndexOf(s)),
					A("SessionIndexWithinCategory", all.Where(x => Catalog.CategoryOf(x.SessionType, x.SessionSubType)[0] == c[0]).ToList().IndexOf(s)),
					A("SessionIndexWithinSubCategory", all.Where(x => Catalog.CategoryOf(x.SessionType, x.SessionSubType)[0] == c[0] && Catalog.CategoryOf(x.SessionType, x.SessionSubType)[1] == c[1]).ToList().IndexOf(s)),
					A("Category", c[0]), A("SubCategory", c[1]));
				reply.Add(item);
			}
			Send(reply);
		}

		static XElement SubSessionElement(SessionData s, int index, float startTime, float endTime, string measurementID)
		{
			XElement sub = Protocol.X(SVXml.TYPE_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_SUBSESSION), A(SVXml.ATT_TEXT, "Part " + (index + 1)),
				A("StartTime", startTime), A("EndTime", endTime), A("Index", index));
			foreach (string id in s.Samples.Keys)
			{
				if (measurementID != string.Empty && id != measurementID)
				{
					continue;
				}
				List<float> v = s.Values(id, startTime, endTime);
				if (v.Count == 0)
				{
					continue;
				}
				float start = SessionData.Avg(v.Take(Math.Max(1, (int)Math.Ceiling(v.Count * 0.15))).ToList());
				float end = SessionData.Avg(v.Skip(v.Count - Math.Max(1, (int)Math.Ceiling(v.Count * 0.15))).ToList());
				sub.Add(Protocol.X(SVXml.TYPE_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_MEASUREMENT), A(SVXml.ATT_TEXT, id),
					Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TEXT, "Average"), A(SVXml.ATT_VALUE, v.Average())),
					Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TEXT, "Max"), A(SVXml.ATT_VALUE, v.Max())),
					Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TEXT, "Min"), A(SVXml.ATT_VALUE, v.Min())),
					Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TEXT, "Start"), A(SVXml.ATT_VALUE, start)),
					Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TEXT, "End"), A(SVXml.ATT_VALUE, end)),
					Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TEXT, "Change"), A(SVXml.ATT_VALUE, end - start))));
			}
			return sub;
		}

		// The statistics of a session's parts (the stretches between pauses), or of the running part of the
		// session being recorded when no file is named.
		void SubSessionReview(User user, XElement e)
		{
			string fileName = At(e, SVXml.ATT_FILENAME);
			string subName = At(e, SVXml.ATT_TEXT);
			string measurementID = At(e, SVXml.ATT_VALUE);
			XElement reply = Protocol.X(SVXml.TYPE_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_SUBSESSION_REVIEW_DATA));
			if (fileName == string.Empty)
			{
				if (recording == null)
				{
					server.Log("   no session is being recorded");
					return;
				}
				List<float[]> parts = recording.Parts();
				if (parts.Count > 0)
				{
					float[] part = parts[parts.Count - 1];
					reply.Add(SubSessionElement(recording.Data, parts.Count - 1, part[0], part[1], measurementID));
				}
				Send(reply);
				return;
			}
			SessionData s = server.Sessions.Find(user, fileName);
			if (s == null)
			{
				server.Log("   no such session");
				return;
			}
			reply.Add(A(SVXml.ATT_FILENAME, fileName));
			int from = 0, count = s.SubSessions.Count;
			XElement range = e.Elements().FirstOrDefault(d => At(d, SVXml.ATT_TYPE) == "Range");
			if (range != null)
			{
				int.TryParse(At(range, SVXml.ATT_VALUE), NumberStyles.Integer, Inv, out from);
				int.TryParse(At(range, SVXml.ATT_VALUE_2), NumberStyles.Integer, Inv, out count);
			}
			for (int i = Math.Max(0, from); i < s.SubSessions.Count && i < from + count; i++)
			{
				if (subName == string.Empty || subName == "Part " + (i + 1))
				{
					reply.Add(SubSessionElement(s, i, s.SubSessions[i][0], s.SubSessions[i][1], measurementID));
				}
			}
			Send(reply);
		}

		// All sessions of the user as comma-separated files: one row a session, and one file a session.
		void ExportMultisession(User user)
		{
			if (user == null)
			{
				return;
			}
			string folder = Path.Combine(user.Folder, "Export");
			Directory.CreateDirectory(folder);
			List<SessionData> sessions = server.Sessions.Of(user);
			StringBuilder csv = new StringBuilder();
			List<XAttribute> header = sessions.Count > 0 ? sessions[0].ReviewAttributes() : new SessionData().ReviewAttributes();
			csv.AppendLine(string.Join(",", header.Select(a => a.Name.LocalName)));
			foreach (SessionData s in sessions)
			{
				csv.AppendLine(string.Join(",", s.ReviewAttributes().Select(a => a.Value.Contains(',') ? "\"" + a.Value + "\"" : a.Value)));
				File.WriteAllText(Path.Combine(folder, Path.GetFileNameWithoutExtension(s.FileName) + ".csv"), s.ToCsv());
			}
			string path = Path.Combine(folder, "Multisession " + DateTime.Now.ToString(SessionData.FileDateFormat, Inv) + ".csv");
			File.WriteAllText(path, csv.ToString());
			server.Record("multisession export written to " + path);
			Send(Protocol.X(SVXml.TYPE_SESSION_FILENAME, A(SVXml.ATT_FILENAME, path), A(SVXml.ATT_TYPE, "Multisession")));
		}

		#endregion
	}
}
