// Stand-in for the measurement server: the answers to the client's requests and commands, computed from the
// server's state (users, sessions, the simulated device).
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
		#region Requests

		void Request(XElement e)
		{
			string req = At(e, SVXml.ATT_REQ);
			User user = CurrentUser;
			switch (req)
			{
				case "GetProperty": GetProperty(e); break;
				// the EmotionDetection edition starts at the choice of user, which opens emotion detection
				case "GetUser": Send(Cmd("SetUser", A(SVXml.ATT_USERNAME, user != null && server.Edition != "EmotionDetection" ? user.Name : string.Empty))); break;
				case SVXml.VAL_USERLIST: SendUserList(); break;
				case SVXml.VAL_USERIMPORTLIST: SendUserList(server.Users.ImportNames(), true); break;
				case "GetUserData": SendUserData(At(e, SVXml.ATT_USERNAME) != string.Empty ? server.Users.Find(At(e, SVXml.ATT_USERNAME)) : user); break;
				case SVXml.VAL_MEASUREMENTS: Subscribe(At(e, SVXml.ATT_VALUE), true); break;
				case SVXml.VAL_MEASUREMENTSSTOP: Subscribe(At(e, SVXml.ATT_VALUE), false); break;
				case "GetSecondsPerBreath": Send(Cmd("SetSecondsPerBreath", A(SVXml.ATT_VALUE, Protocol.F(device.BreathTime, 2)))); break;
				case SVXml.VAL_PACED_BREATHING_SERIES: PacedBreathingSeries(user, At(e, SVXml.ATT_SEMICOLON_SEPARATED_VALUELIST)); break;
				case SVXml.VAL_SESSIONLIST: SendSessionList(user, At(e, SVXml.ATT_FEEDBACK)); break;
				case SVXml.VAL_SUMMARYLIST: SendSummaryList(user, At(e, SVXml.ATT_FEEDBACK)); break;
				case SVXml.VAL_SUMMARY: SendSummary(user, e); break;
				case "GetSessionReviewData": ReviewData(user, e); break;
				case SVXml.ATT_USERNAME: LastSession(user, e); break;
				case SVXml.VAL_SUBSESSION_REVIEW_DATA: SubSessionReview(user, e); break;
				case SVXml.VAL_COACH_PAGE: Send(Protocol.X(SVXml.TYPE_COACH_PAGE, A(SVXml.ATT_VALUE, user != null ? Catalog.CoachPages[Math.Max(0, Math.Min(Catalog.CoachPages.Length - 1, user.GetInt("CoachPageNum", 0)))] : "Unknown"))); break;
				case SVXml.VAL_COACH_END: Send(Protocol.X(SVXml.TYPE_COACH_END, A(SVXml.ATT_VALUE, user != null ? user.GetInt("CoachCompleted", 0) : 0))); break;
				case SVXml.VAL_COACH_SECTION: SendNextSection(user); break;
				case SVXml.VAL_TESTLIST: SendTestList(server.Users.Find(At(e, SVXml.ATT_USERNAME)) ?? user, At(e, SVXml.ATT_TESTNAME)); break;
				case SVXml.VAL_TEST_RESULTS: SendTest(server.Users.Find(At(e, SVXml.ATT_USERNAME)) ?? user, e, false); break;
				case SVXml.VAL_TEST_TOTALS: SendTest(server.Users.Find(At(e, SVXml.ATT_USERNAME)) ?? user, e, true); break;
				case "GetFeatureInfo": FeatureInfo(e); break;
				default: server.Log("   unknown request " + req); break;
			}
		}

		void GetProperty(XElement e)
		{
			string name = At(e, SVXml.ATT_VALUE);
			if (name == "CompletedVideos")
			{
				XElement data = Protocol.X(SVXml.TYPE_CUSTOM_DATA, A(SVXml.ATT_TYPE, "CompletedVideos"));
				User user = CurrentUser;
				if (user != null)
				{
					HashSet<string> seen = new HashSet<string>();
					IEnumerable<string[]> videos = user.Videos.Select(v => new[] { At(v, SVXml.ATT_SESSION_TYPE), At(v, SVXml.ATT_SESSION_SUBTYPE) })
						.Concat(server.Sessions.Of(user).Select(s => new[] { s.SessionType, s.SessionSubType }));
					foreach (string[] v in videos)
					{
						if (v[1] != string.Empty && seen.Add(v[0] + "/" + v[1]))
						{
							data.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_SESSION_TYPE, v[0]), A(SVXml.ATT_SESSION_SUBTYPE, v[1])));
						}
					}
				}
				Send(data);
				return;
			}
			if (name == "AudioFileList")
			{
				XElement list = Protocol.X(SVXml.TYPE_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_PROPERTY), A(SVXml.ATT_TEXT, "AudioFileList"));
				foreach (string file in AudioFiles())
				{
					list.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_VALUE, Path.GetFileName(file)), A(SVXml.ATT_TEXT, Path.GetFileNameWithoutExtension(file))));
				}
				Send(list);
				return;
			}
			Send(Cmd("SetProperty", A(SVXml.ATT_TYPE, name), A(SVXml.ATT_VALUE, PropertyValue(name))));
		}

		string PropertyValue(string name)
		{
			switch (name)
			{
				case "WorkingDirectory": return server.DataDirectory;
				case "RunMode": return server.RunMode.ToString(Inv);
				case "BVPAvailable": return "1";
				case "SCLAvailable": return "1";
				case "CurrentAudioFile": lock (server.Audio) { string v; return server.Audio.TryGetValue("CurrentAudioFile", out v) ? v : string.Empty; }
				case "SecondsPerBreath": return Protocol.F(device.BreathTime, 2);
			}
			return string.Empty;
		}

		List<string> AudioFiles()
		{
			string folder = Path.Combine(server.DataDirectory, "Audio");
			return Directory.Exists(folder) ? Directory.GetFiles(folder).Where(f => new[] { ".wav", ".mp3", ".ogg" }.Contains(Path.GetExtension(f).ToLowerInvariant())).OrderBy(f => f).ToList() : new List<string>();
		}

		void Subscribe(string measurement, bool on)
		{
			if (measurement == string.Empty)
			{
				streamMeasurements = on;
				if (on)
				{
					Send(Catalog.MeasurementList());
				}
			}
			else if (on)
			{
				urgent.Add(measurement);
			}
			else
			{
				urgent.Remove(measurement);
			}
		}

		// The feature (licence) check: this server has no licences, so every feature is "not registered"; it
		// sends no verification answer that could register one.
		void FeatureInfo(XElement e)
		{
			server.Log("   feature " + At(e, SVXml.ATT_DISPLAY) + ": not registered");
			Send(Protocol.X(SVXml.TYPE_FEATURE_VERIF_RESPONSE, A(SVXml.ATT_DISPLAY, At(e, SVXml.ATT_DISPLAY))));
		}

		#endregion

		#region Users

		void SendUserList()
		{
			SendUserList(server.Users.Names, false);
		}

		void SendUserList(List<string> names, bool import)
		{
			XElement list = Protocol.X(SVXml.TYPE_USER_LIST);
			if (import)
			{
				list.Add(A(SVXml.ATT_VALUE, SVXml.VAL_USERIMPORTLIST));
			}
			foreach (string name in names)
			{
				list.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_USERNAME, name)));
			}
			Send(list);
		}

		void SendUserData(User user)
		{
			if (user == null)
			{
				return;
			}
			List<SessionData> sessions = server.Sessions.Of(user);
			XElement test = user.Tests.LastOrDefault();
			string flags = string.Join("|", user.Flags.Select(kv => kv.Key + "=" + kv.Value.ToString(Inv)));
			Send(Protocol.X(SVXml.TYPE_USERDATA, A(SVXml.ATT_USERNAME, user.Name),
				A("CoachCompleted", user.GetInt("CoachCompleted", 0)),
				A("CoachPageNum", user.GetInt("CoachPageNum", 0)),
				A("OptimalSecondsPerBreath", Protocol.F(user.GetFloat("OptimalSecondsPerBreath", 0), 2)),
				A("Sex", test != null ? At(test, SVXml.ATT_SEX) : string.Empty),	// none before the questionnaire: the client
				A("Age", test != null ? At(test, SVXml.ATT_AGE) : string.Empty),	// takes an age or a sex as the test taken
				A("BaseLine", sessions.Any(s => s.SessionType == "BaseLine") ? "True" : "False"),
				A("Level", user.GetInt("Level", 1)),
				A("Points", user.GetInt("Points", 0)),
				A("GraphingScreen", user.Get("GraphingScreen")),
				A("UserFlags", flags),
				A("DifficultyLevel", user.GetInt("DifficultyLevel", Catalog.DefaultDifficultyLevel)),
				A("FeedbackType", user.Get("FeedbackType", "HRV"))));
		}

		// The device follows the current user's settings.
		void ApplyUser(User user)
		{
			if (user == null)
			{
				return;
			}
			float optimal = user.GetFloat("OptimalSecondsPerBreath", 0);
			device.BreathTime = user.GetFloat("SecondsPerBreath", optimal > 0 ? optimal : 7.5f);
			device.HoldIn = user.GetFloat("HoldInPercent", 0.1f);
			device.HoldOut = user.GetFloat("HoldOutPercent", 0.1f);
			device.Difficulty = user.GetInt("DifficultyLevel", Catalog.DefaultDifficultyLevel);
			device.IncludeWeakEmotions = user.Get("EmoOption", "0") == "1";
			// every person breathes best at a rate of their own (here 8 to 11 seconds a breath)
			int hash = user.Name.Aggregate(17, (h, c) => h * 31 + c);
			device.ResonanceBreathTime = 8.0 + (hash & 0x7fffffff) % 31 / 10.0;
			feedback = user.Get("FeedbackType", "HRV");
		}

		void UserCommand(string cmd, XElement e)
		{
			string name = At(e, SVXml.ATT_USERNAME);
			User user = server.Users.Find(name);
			switch (cmd)
			{
				case "Add":
					if (server.Users.Add(name, At(e, SVXml.ATT_ICON)) != null)
					{
						server.Log("   user " + name + " added");
					}
					SendUserList();
					break;
				case "Set":
					StopRecording(null);
					server.Users.CurrentName = user != null ? user.Name : string.Empty;
					ApplyUser(user);
					Send(Cmd("SetUser", A(SVXml.ATT_USERNAME, user != null ? user.Name : string.Empty)));
					if (user != null)
					{
						Send(Protocol.X(SVXml.TYPE_SESSION_DIRECTORY, A(SVXml.ATT_DIRECTORY, user.SessionsFolder)));
						Send(Cmd("DisplayEncouragementMessage", A(SVXml.ATT_TEXT, Encouragement(user))));
					}
					break;
				case "Remove":
					if (user != null)
					{
						if (server.Users.CurrentName == user.Name)
						{
							StopRecording(null);
							server.Users.CurrentName = string.Empty;
						}
						server.Sessions.Forget(user.Folder);
						server.Users.Remove(user.Name);
					}
					SendUserList();
					break;
				case "ResetSessions":
					if (user != null)
					{
						string[] keep = At(e, SVXml.ATT_VALUE).Split(new[] { '|', ';', ',' }, StringSplitOptions.RemoveEmptyEntries);
						foreach (SessionData s in server.Sessions.Of(user).Where(s => !keep.Contains(s.SessionType) && !keep.Contains(s.SessionSubType)))
						{
							server.Sessions.Delete(s);
						}
					}
					break;
				case "SetFlag":
					if (user != null)
					{
						int value;
						int.TryParse(At(e, SVXml.ATT_VALUE), NumberStyles.Integer, Inv, out value);
						user.Flags[At(e, SVXml.ATT_TEXT)] = value;
						user.Save();
					}
					break;
				case "Export":
					if (user != null)
					{
						string path = server.Users.Export(user);
						Send(Protocol.X(SVXml.TYPE_STATUS, A(SVXml.ATT_STATUS, 10), A(SVXml.ATT_DEVICE, "Export"), A(SVXml.ATT_DESCRIPTION, "The user " + user.Name + " has been exported to " + path + ".")));
					}
					break;
				case "Import":
					User imported = server.Users.Import(name);
					if (imported != null)
					{
						server.Sessions.Forget(imported.Folder);
					}
					Send(Protocol.X(SVXml.TYPE_STATUS, A(SVXml.ATT_STATUS, 10), A(SVXml.ATT_DEVICE, "Import"),
						A(SVXml.ATT_DESCRIPTION, imported != null ? "The user " + name + " has been imported." : "There is no exported user named " + name + ".")));
					SendUserList();
					break;
			}
		}

		string Encouragement(User user)
		{
			List<SessionData> sessions = server.Sessions.Of(user);
			if (sessions.Count == 0)
			{
				return "Welcome! Your first session is waiting for you.";
			}
			SessionData last = sessions[sessions.Count - 1];
			int days = (DateTime.Now.Date - last.Date.Date).Days;
			int average = (int)Math.Round(100 * sessions.Skip(Math.Max(0, sessions.Count - 3)).Average(s => s.Statistic("WDHRVLFP", "Average")));
			return string.Format(Inv, "You have recorded {0} session{1}; the last one {2}. Your recent average smoothness is {3}%.",
				sessions.Count, sessions.Count == 1 ? string.Empty : "s", days == 0 ? "today" : days == 1 ? "yesterday" : days + " days ago", average);
		}

		#endregion

		#region Coach

		void SendNextSection(User user)
		{
			// the EmotionDetection edition has no coach: the client stays in emotion detection
			if (server.Edition == "EmotionDetection")
			{
				return;
			}
			string section = "Level1IntroVideo";
			if (user != null)
			{
				int spoonTries = server.Sessions.Of(user).Count(s => s.SessionType == "SpoonBending");
				section = Catalog.NextSection(user.GetInt("CoachCompleted", 0) == 1 || server.RunMode == 3, user.Get("CoachSection"),
					user.Flags.ContainsKey("OptimalRateFound") || server.Sessions.Of(user).Any(s => s.SessionSubType == "OptimalBreathing"), spoonTries);
			}
			// a custom SCL session: the category and item the client launches once the SCL is set
			if (section == "GraphTrainingSCL" && user.Get("SessionCategory") != string.Empty)
			{
				Send(Cmd(SVXml.VAL_COACH_SECTION, A(SVXml.ATT_VALUE, section), A(SVXml.ATT_SESSION_CATEGORY, user.Get("SessionCategory")),
					A(SVXml.ATT_SESSION_SUBCATEGORY, user.Get("SessionSubCategory"))));
				return;
			}
			Send(Cmd(SVXml.VAL_COACH_SECTION, A(SVXml.ATT_VALUE, section)));
		}

		void ClientStatus(XElement e)
		{
			User user = CurrentUser;
			string status = At(e, SVXml.ATT_STATUS);
			string value = At(e, SVXml.ATT_VALUE);
			if (status == SVXml.VAL_COACH_SECTION)
			{
				int page = Catalog.PageIndex(value);
				if (user != null && page > 0 && value != "MainMenu" && value != "AskServer" && value != "MultiSessionReview")
				{
					user.Set("CoachSection", value);
					user.Set("CoachPageNum", page);
					user.Save();
				}
			}
			else if (status == SVXml.VAL_COMPLETE_LEVEL)
			{
				if (user != null)
				{
					user.Set("CompletedLevel", value);
					user.Save();
				}
				server.Record("single level completed: " + value);
			}
		}

		void SetCoachPage(XElement e)
		{
			User user = CurrentUser;
			int page;
			if (user != null && int.TryParse(At(e, SVXml.ATT_VALUE), NumberStyles.Integer, Inv, out page))
			{
				user.Set("CoachPageNum", page);
				user.Save();
			}
		}

		void SetCoachCompleted()
		{
			User user = CurrentUser;
			if (user != null)
			{
				user.Set("CoachCompleted", 1);
				user.Save();
			}
		}

		void AwardBonus(XElement e)
		{
			User user = CurrentUser;
			int points;
			if (user == null || !int.TryParse(At(e, SVXml.ATT_POINTS), NumberStyles.Integer, Inv, out points))
			{
				return;
			}
			user.Bonuses.Add(new XElement("Bonus", A("Stage", At(e, SVXml.ATT_STAGE)), A("Points", points), A("Time", DateTime.Now.ToString(SessionData.DateFormat, Inv))));
			int oldLevel = user.GetInt("Level", 1);
			int total = user.GetInt("Points", 0) + points;
			int level = 1 + total / 300;
			user.Set("Points", total);
			user.Set("Level", level);
			user.Save();
			if (level > oldLevel)
			{
				Send(Cmd("NotifyOfUserProgress", A(SVXml.ATT_LEVEL, level), A(SVXml.ATT_POINTS, total)));
			}
			else
			{
				Send(Cmd("NotifyOfUserProgress", A(SVXml.ATT_POINTS, total)));
			}
		}

		// A suggestion from the user's recent sessions; "yes" is followed by a choice of workshops. Asked for by the
		// client, or pushed by the clinician at the server's console ("suggest").
		public void Suggestion()
		{
			User user = CurrentUser;
			List<SessionData> sessions = user != null ? server.Sessions.Of(user) : new List<SessionData>();
			if (sessions.Count == 0)
			{
				lastSuggestion = "FirstSession";
				Send(Cmd("DisplayText", A(SVXml.ATT_TEXT, "You have no sessions yet. Start with a breathing workshop to learn to smooth your heart rate."),
					A(SVXml.ATT_TIME, 10), A(SVXml.ATT_VALUE, "FYI")));
				return;
			}
			float recent = sessions.Skip(Math.Max(0, sessions.Count - 3)).Average(s => s.Statistic("WDHRVLFP", "Average"));
			float before = sessions.Count > 3 ? sessions.Take(sessions.Count - 3).Average(s => s.Statistic("WDHRVLFP", "Average")) : recent;
			string trend = recent > before + 0.02f ? "rising" : recent < before - 0.02f ? "falling" : "steady";
			lastSuggestion = "Workshop";
			Send(Cmd("DisplayText", A(SVXml.ATT_TEXT, string.Format(Inv, "Your smoothness over your last sessions is {0}% and {1}. Would you like to practise a relaxation workshop now?", (int)Math.Round(recent * 100), trend)),
				A(SVXml.ATT_TIME, 10), A(SVXml.ATT_VALUE, "YesNo")));
		}

		void SuggestionResponse(string answer)
		{
			server.Log("   suggestion " + lastSuggestion + " answered " + answer);
			if (lastSuggestion == "Workshop" && answer == "1")
			{
				XElement prompt = Protocol.X(SVXml.TYPE_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_PROMPT_USER), A(SVXml.ATT_TEXT, "Which workshop would you like to do?"));
				foreach (string[] w in new[] { new[] { "Breathing", "Three-Step Breathing" }, new[] { "MuscleRelaxation", "Muscle Relaxation" }, new[] { "BodyScan", "Body Scan" }, new[] { "SafePlace", "Safe Place" }, new[] { "ExtendedMindfulness", "Extended Mindfulness" } })
				{
					prompt.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_VALUE, w[0]), A(SVXml.ATT_TEXT, w[1])));
				}
				Send(prompt);
			}
			lastSuggestion = string.Empty;
		}

		void UserChoice(string choice)
		{
			server.Log("   user chose " + choice);
			if (Catalog.PageIndex(choice) > 0)
			{
				Send(Cmd(SVXml.VAL_COACH_SECTION, A(SVXml.ATT_VALUE, choice)));
			}
		}

		#endregion

		#region Commands

		void Command(XElement e)
		{
			string cmd = At(e, SVXml.ATT_CMD);
			string type = At(e, SVXml.ATT_TYPE);
			User user = CurrentUser;
			if (type == "User")
			{
				UserCommand(cmd, e);
				return;
			}
			if (type == "BreathPacer")
			{
				BreathPacer(cmd, e);
				return;
			}
			if (type == "Program")
			{
				SwitchDisplay(At(e, SVXml.ATT_DISPLAY), At(e, SVXml.ATT_SUB_DISPLAY));
				return;
			}
			if (type == "SCL")
			{
				SclCommand(cmd, e);
				return;
			}
			if (type == "Session" && cmd == "SetRecordInterval")
			{
				recordInterval = Math.Max(0.05f, AtFloat(e, SVXml.ATT_VALUE, 0.5f));
				return;
			}
			if (type == "Session" && cmd == "Delete")
			{
				User owner = server.Users.Find(At(e, SVXml.ATT_USERNAME)) ?? user;
				SessionData s = server.Sessions.Find(owner, At(e, SVXml.ATT_FILENAME));
				if (s != null)
				{
					server.Sessions.Delete(s);
				}
				SendSessionList(owner, string.Empty);
				return;
			}
			if (type == "SRTS" && cmd == "PlayVideo")
			{
				server.Record("play video " + At(e, SVXml.ATT_SESSION_TYPE) + " / " + At(e, SVXml.ATT_SESSION_SUBTYPE));
				if (user != null)
				{
					user.Videos.Add(new XElement("Video", A(SVXml.ATT_SESSION_TYPE, At(e, SVXml.ATT_SESSION_TYPE)), A(SVXml.ATT_SESSION_SUBTYPE, At(e, SVXml.ATT_SESSION_SUBTYPE))));
					user.Save();
				}
				return;
			}
			if (type == "Emotion" && cmd == "SetEmoOption")
			{
				server.Record("emotion option " + At(e, SVXml.ATT_VALUE));
				device.IncludeWeakEmotions = At(e, SVXml.ATT_VALUE) == "1";
				if (user != null)
				{
					user.Set("EmoOption", At(e, SVXml.ATT_VALUE));
					user.Save();
				}
				return;
			}
			switch (cmd)
			{
				case "SetProperty": SetDisplayProperty(At(e, SVXml.ATT_DISPLAY), type, At(e, SVXml.ATT_VALUE)); break;
				case "CloseAll":
					server.Record("close all displays and the server, asked by " + At(e, SVXml.ATT_DISPLAY));
					lock (server.Displays)
					{
						server.Displays.Clear();
						server.Displays.Add("Limbus");
					}
					StopRecording(null);
					Send(Cmd("Exit"));
					break;
				case "ExportMultisession": ExportMultisession(user); break;
				case "GetSuggestion": Suggestion(); break;
				case "SuggestionTextResponse": SuggestionResponse(At(e, SVXml.ATT_VALUE)); break;
				case "UserChoice": UserChoice(At(e, SVXml.ATT_VALUE)); break;
				case "AwardBonus": AwardBonus(e); break;
				case "OpenHelp": server.Record("open the help of " + At(e, SVXml.ATT_DISPLAY)); break;
				case "OpenUrl": server.Record("open the link " + At(e, SVXml.ATT_VALUE)); break;
				case "SaveScreenshot": SaveScreenshot(user, At(e, SVXml.ATT_VALUE), At(e, SVXml.ATT_VALUE_2)); break;
				case "SetCoachSuggestionsEnabled": server.CoachSuggestionsEnabled = At(e, SVXml.ATT_VALUE) == "1"; break;
				case "SetAlwaysUnlockMainMenu": server.AlwaysUnlockMainMenu = At(e, SVXml.ATT_VALUE) == "1"; break;
				default: server.Log("   unknown command " + cmd); break;
			}
		}

		void BreathPacer(string cmd, XElement e)
		{
			User user = CurrentUser;
			float value = AtFloat(e, SVXml.ATT_VALUE, 0);
			switch (cmd)
			{
				case "SetBreathTime":
					if (value > 0)
					{
						device.BreathTime = value;
						if (user != null)
						{
							user.Set("SecondsPerBreath", Protocol.F(value, 2));
							if (At(e, SVXml.ATT_VALUE_2) == "1")
							{
								user.Set("OptimalSecondsPerBreath", Protocol.F(value, 2));
							}
						}
					}
					break;
				case "DecBreathTime": device.BreathTime = Math.Max(2.0, device.BreathTime - 0.5); if (user != null) user.Set("SecondsPerBreath", Protocol.F(device.BreathTime, 2)); break;
				case "IncBreathTime": device.BreathTime = Math.Min(30.0, device.BreathTime + 0.5); if (user != null) user.Set("SecondsPerBreath", Protocol.F(device.BreathTime, 2)); break;
				case "SetHoldInPercent": device.HoldIn = Math.Max(0, Math.Min(0.4, value)); if (user != null) user.Set("HoldInPercent", value); break;
				case "SetHoldOutPercent": device.HoldOut = Math.Max(0, Math.Min(0.4, value)); if (user != null) user.Set("HoldOutPercent", value); break;
				case "SetUseTotalBreathTimeForPercentBreathTimes": if (user != null) user.Set("UseTotalBreathTime", At(e, SVXml.ATT_VALUE)); break;
				case "SetBreathPercent": if (user != null) user.Set("BreathPercent", value); break;
			}
			if (user != null)
			{
				user.Save();
			}
			if (cmd == "DecBreathTime" || cmd == "IncBreathTime")
			{
				Send(Cmd("SetSecondsPerBreath", A(SVXml.ATT_VALUE, Protocol.F(device.BreathTime, 2))));
			}
		}

		void SetDifficulty(XElement e)
		{
			User user = server.Users.Find(At(e, SVXml.ATT_USERNAME)) ?? CurrentUser;
			int level;
			if (int.TryParse(At(e, SVXml.ATT_VALUE), NumberStyles.Integer, Inv, out level) && level >= 0 && level < Catalog.DifficultyLevels.Length)
			{
				device.Difficulty = level;
				if (recording != null && !recording.Data.Levels.Contains(level))
				{
					recording.Data.Levels.Add(level);
				}
				if (user != null)
				{
					user.Set("DifficultyLevel", level);
					user.Save();
				}
			}
		}

		void SetFeedback(XElement e)
		{
			User user = server.Users.Find(At(e, SVXml.ATT_USERNAME)) ?? CurrentUser;
			string type = At(e, SVXml.ATT_VALUE_2) != string.Empty ? At(e, SVXml.ATT_VALUE_2) : At(e, SVXml.ATT_VALUE);
			if (Catalog.FeedbackTypes.Any(f => f[0] == type))
			{
				feedback = type;
				if (user != null)
				{
					user.Set("FeedbackType", type);
					user.Save();
				}
			}
		}

		void SwitchDisplay(string display, string subDisplay)
		{
			server.Record("switch to the display " + display + (subDisplay != string.Empty ? " (" + subDisplay + ")" : string.Empty));
			lock (server.Displays)
			{
				server.Displays.RemoveWhere(d => d != "Limbus" && d != "AdvancedGraphing");
				server.Displays.Add(display);
			}
			SendDisplayList();
		}

		void SetDisplayProperty(string display, string property, string value)
		{
			if (display == "Audio")
			{
				lock (server.Audio)
				{
					server.Audio[property] = value;
				}
				server.Record("audio " + property + " = " + value);
				if (property == "CurrentAudioFile")
				{
					Send(Cmd("SetProperty", A(SVXml.ATT_TYPE, "CurrentAudioFile"), A(SVXml.ATT_VALUE, value)));
				}
				return;
			}
			server.Record("display " + display + ": " + property + " = " + value);
		}

		void SclCommand(string cmd, XElement e)
		{
			float value = AtFloat(e, SVXml.ATT_VALUE, 0);
			switch (cmd)
			{
				case "SetHigh": device.SclHigh = value; break;
				case "SetLow": device.SclLow = value; break;
				case "Recalibrate": device.SclHigh = device.Scl; device.SclLow = device.Scl * 0.8; break;
				case "RecalibrateHigh": device.SclHigh = device.Scl; break;
				case "RecalibrateLow": device.SclLow = device.Scl; break;
				case "SetAutoCalibrate": device.AutoCalibrate = At(e, SVXml.ATT_VALUE) == "1"; return;
			}
			Send(Protocol.X(SVXml.TYPE_LIST, A(SVXml.ATT_TYPE, SVXml.VAL_PROPERTY),
				Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TYPE, "SCLHigh"), A(SVXml.ATT_VALUE, Protocol.F(device.SclHigh, 3))),
				Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TYPE, "SCLLow"), A(SVXml.ATT_VALUE, Protocol.F(device.SclLow, 3)))));
		}

		void SaveScreenshot(User user, string base64, string extension)
		{
			byte[] image;
			try
			{
				image = Convert.FromBase64String(base64);
			}
			catch (FormatException)
			{
				server.Log("   screenshot is not base64");
				return;
			}
			string folder = Path.Combine(user != null ? user.Folder : server.DataDirectory, "Screenshots");
			Directory.CreateDirectory(folder);
			string path = Path.Combine(folder, "Screenshot " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss-fff", Inv) + "." + (extension == string.Empty ? "png" : extension));
			File.WriteAllBytes(path, image);
			server.Record("screenshot saved to " + path);
			Send(Protocol.X(SVXml.TYPE_NOTIFICATION, A(SVXml.ATT_TYPE, "Screenshot"), A(SVXml.ATT_FILENAME, path), A(SVXml.ATT_TEXT, "Image Saved")));
		}

		#endregion

		#region Questionnaires

		void StoreTest(XElement e)
		{
			User user = server.Users.Find(At(e, SVXml.ATT_USERNAME)) ?? CurrentUser;
			if (user == null)
			{
				return;
			}
			XElement test = new XElement("Test");
			foreach (XAttribute a in e.Attributes())
			{
				string name = a.Name.LocalName == "Cognitive" ? "COG" : a.Name.LocalName == "Somatic" ? "SOM" : a.Name.LocalName;
				test.Add(new XAttribute(name, a.Value));
			}
			user.Tests.Add(test);
			user.Save();
		}

		void SendTestList(User user, string testName)
		{
			XElement list = Protocol.X(SVXml.TYPE_TEST_LIST, A(SVXml.ATT_USERNAME, user != null ? user.Name : string.Empty));
			if (user != null)
			{
				foreach (IGrouping<string, XElement> g in user.Tests.GroupBy(t => At(t, SVXml.ATT_TESTNAME)))
				{
					if (testName != string.Empty && g.Key != testName)
					{
						continue;
					}
					XElement test = Protocol.X(SVXml.TYPE_TEST, A(SVXml.ATT_TESTNAME, g.Key));
					foreach (XElement t in g)
					{
						test.Add(Protocol.X(SVXml.TYPE_DATA, A(SVXml.ATT_TIME, At(t, SVXml.ATT_TIME)), A("COG", At(t, "COG")), A("SOM", At(t, "SOM"))));
					}
					list.Add(test);
				}
			}
			Send(list);
		}

		void SendTest(User user, XElement e, bool totals)
		{
			XElement t = user == null ? null : user.Tests.LastOrDefault(x => At(x, SVXml.ATT_TESTNAME) == At(e, SVXml.ATT_TESTNAME) && (At(e, SVXml.ATT_TIME) == string.Empty || At(x, SVXml.ATT_TIME) == At(e, SVXml.ATT_TIME)));
			if (t == null)
			{
				server.Log("   no such questionnaire");
				return;
			}
			XElement reply = Protocol.X(SVXml.TYPE_TEST, A(SVXml.ATT_USERNAME, user.Name), A(SVXml.ATT_TESTNAME, At(t, SVXml.ATT_TESTNAME)), A(SVXml.ATT_TIME, At(t, SVXml.ATT_TIME)),
				A(SVXml.ATT_SEX, At(t, SVXml.ATT_SEX)), A(SVXml.ATT_AGE, At(t, SVXml.ATT_AGE) == string.Empty ? "0" : At(t, SVXml.ATT_AGE)), A("COG", At(t, "COG")), A("SOM", At(t, "SOM")));
			if (totals)
			{
				reply.Add(A(SVXml.ATT_TYPE, "Totals"));
			}
			else
			{
				for (int i = 1; i <= 12; i++)
				{
					reply.Add(A("Q" + i, At(t, "Q" + i) == string.Empty ? "0" : At(t, "Q" + i)));
				}
			}
			Send(reply);
		}

		#endregion
	}
}
