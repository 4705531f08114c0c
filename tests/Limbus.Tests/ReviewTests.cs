/*
 * Checks the review screens and the static session-review state behind them. WithSessions builds
 * an App whose server holds one user with three saved sessions. The UI tests run a script that
 * dismisses the menu's and the review's welcome windows before working on the review. The later
 * tests skip the UI: they take a client from Client(), parse hand-built packets, fill
 * SessionTypeSummary rows and feed SessionReview summaries. SessionReview keeps its state in
 * statics, so each of those tests clears it at its start and end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// The review jobs (M3 progress review, M4 single-session review, M5 clinical views) and the rules they rest on.
[Collection("server")]
public class ReviewTests
{
	// Ann (coach done) with three recorded sessions: a Body Scan, a graph training, a Meadow, smoother each time.
	static App WithSessions()
	{
		App app = new App();
		SVServer.User ann = app.AddUser("Ann");
		ann.Set("CoachCompleted", 1);
		ann.Save();
		// Type and subtype in pairs: the session k uses entries 2k and 2k+1.
		string[] types = { "Techniques", "Body Scan", "GraphTraining", "Graph Training", "Alive", "Meadow" };
		for (int k = 0; k < 3; k++)
		{
			// Each session falls on its own day, the first at k = 0, all at ten o'clock.
			SVServer.SessionData s = new SVServer.SessionData { UserName = "Ann", Date = new DateTime(2024, 5, k + 1, 10, 0, 0), SessionType = types[2 * k], SessionSubType = types[2 * k + 1], Feedback = "HRV" };
			s.FileName = s.Date.ToString(SVServer.SessionData.FileDateFormat) + ".xml";
			s.Path = Path.Combine(ann.SessionsFolder, s.FileName);
			s.Samples["WDHRVLFP"] = new List<float>();
			s.Samples["WDHRS"] = new List<float>();
			for (int i = 0; i < 120; i++)
			{
				// 120 samples half a second apart cover 0 to 59.5 s, the span of the two
				// sub-sessions.
				s.Times.Add(i * 0.5f);
				// Session k reads 0.3 + 0.2k, plus 0.1 from sample 60 (30 s). The second session
				// averages (0.5 + 0.6) / 2 = 55%, going from 50% to 60%. The three averages 35%,
				// 55% and 75% give 55% overall.
				s.Samples["WDHRVLFP"].Add(0.3f + 0.2f * k + (i < 60 ? 0f : 0.1f));
				s.Samples["WDHRS"].Add(70 + i % 5);
			}
			s.Markers.Add(new KeyValuePair<float, string>(20f, "felt calm"));
			s.SubSessions.Add(new float[] { 0f, 30f });
			s.SubSessions.Add(new float[] { 30f, 60f });
			app.Server.Sessions.Saved(s);
		}
		// The App is returned undisposed; callers wrap it in using.
		return app;
	}

	/// <summary>
	/// Dismisses the menu's welcome window; the review page has a window of its own, which the
	/// second script closes.
	/// </summary>
	const string MainMenu = "until Show Next Time 30\nclick Show Next Time\nwait 1\n";
	const string OpenProgressReview = "click progress review\nuntil Progress Review 20\nclick Show Next Time\nwait 2\n";

	[Fact]
	public void M3ProgressReviewShowsABarASessionTheAdviceAndTheHistoryFilter()
	{
		using (WithSessions())
		{
			App.Output run = App.Run(MainMenu + OpenProgressReview + "screen\nclick history\nwait 1\nclick Workshops\nwait 3\nscreen\nclick May 1\nwait 3\nquit\n");
			string[] screens = run.Screen.Split("--\n");
			// The three bars must appear in date order.
			Assert.Matches("Box .* May 1\n(.*\n)*Box .* May 2\n(.*\n)*Box .* May 3", screens[0]);
			Assert.Contains("All - Avg. Smoothness: 55%", screens[0]);
			Assert.Contains("Your average smoothness is 55%, which improved from 55% for the first few sessions to 75%", screens[0]);
			Assert.Contains("Progress Review: Workshops", screens[1]);
			// Only the first session is a workshop, so its 35% is all the filtered view has.
			Assert.Contains("has stayed around 35%", screens[1]);
			Assert.DoesNotContain("May 2", screens[1]);
			Assert.Contains("Open SessionReview", run.Log);
		}
	}

	[Fact]
	public void M4SessionReviewLeavesLoadingWithThePlotOfTheSessionItAskedFor()
	{
		using (WithSessions())
		{
			App.Output run = App.Run(MainMenu + OpenProgressReview + "click May 2\nuntil Session on 20\nscreen\nclick +\nwait 1\nscreen\nclick back\nwait 3\nscreen\nquit\n");
			string[] screens = run.Screen.Split("--\n");
			// Picking the second day's bar must ask the server for exactly that session file.
			Assert.Contains("Sent: <O FileName='2024-05-02 10-00-00.xml' />", run.Log);
			Assert.Matches("Session on \\S*2024 at 10:00", screens[0]);
			Assert.Contains("Graph Training - Avg. Smoothness: 55%", screens[0]);
			Assert.Contains("which improved from 50% in the beginning of the session to 60% at the end", screens[0]);
			Assert.Matches("Label (\\d+) .* felt calm", screens[0]);
			// zoomed in twice as far: the comment moves right
			Func<string, int> commentX = s => int.Parse(System.Text.RegularExpressions.Regex.Match(s, "Label (\\d+) .* felt calm").Groups[1].Value);
			// Zooming in spreads the plot, so the comment's label starts further right.
			Assert.True(commentX(screens[1]) > commentX(screens[0]));
			Assert.Contains("Progress Review", screens[2]);
		}
	}

	[Fact]
	public void M5ClinicalViewsStayBehindTheRegistrationCheckTheServerRefuses()
	{
		using (WithSessions())
		{
			// The registration check is started first; the ordinary session review must still
			// open, with no clinical view.
			App.Output run = App.Run(MainMenu + "click clinical control panel\nwait 3\n" + OpenProgressReview + "screen\nclick May 3\nuntil Session on 20\nscreen\nquit\n");
			Assert.Contains("Checking Registration of Limbus Clinical Version", run.Log);
			Assert.Contains("Req='GetFeatureInfo' Display='AdvancedGraphing'", run.Log);
			Assert.Matches("Session on \\S*2024", run.Screen);
			Assert.DoesNotContain("Clinical View", run.Screen);
			Assert.DoesNotContain("Open Detailed", run.Log);
		}
	}

	static SVClient Client()
	{
		// The component is added but never initialised; these tests only call Parse and read its
		// results.
		if (SVClient.instance == null)
			new GameObject("ServerConnection").AddComponent<SVClient>();
		return SVClient.instance;
	}

	static Dictionary<string, string> Summary(int index, string date, string category, string sub, float hrv)
	{
		// The file name follows the index, and SubSessionCount is fixed at 2, the count that the
		// sub-session test expects.
		return new Dictionary<string, string> { { "Date", date }, { "SessionIndex", index.ToString() }, { "SessionIndexWithinCategory", "0" },
			{ "SessionIndexWithinSubCategory", "0" }, { "Category", category }, { "SubCategory", sub }, { "FileName", "s" + index + ".xml" },
			{ "SubSessionCount", "2" }, { "HRVAverage", hrv.ToString(System.Globalization.CultureInfo.CurrentCulture) } };
	}

	[Fact]
	public void SessionReviewAndSessionTypeSummaryRules()
	{
		// SessionTypeSummary: statistics replace their like; a missing session reads "0", a missing statistic "".
		SessionTypeSummary sts = new SessionTypeSummary();
		int all = sts.AddSessionCategory("", "", "HRV");
		// Adding the same category again returns its existing index.
		Assert.Equal(all, sts.AddSessionCategory("", "", "HRV"));
		int cat = sts.AddSessionCategory(new[] { "Workshops", "Games" }, "", "HRV");
		// The order of the category names does not matter for the lookup; the stored name keeps
		// the order of adding, joined by '|'.
		Assert.Equal(cat, sts.IndexOfSessionByCategory(new[] { "Games", "Workshops" }, "", "HRV"));
		Assert.Equal("Workshops|Games", sts.GetSessionCategory(cat));
		SessionTypeSummary.ReqStatistic avg = new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRVAverage, SessionTypeSummary.Combination.Average);
		avg.value = "0.4";
		sts.AddStatistic(all, avg);
		avg.value = "0.5";
		// The second value replaces the first for the same statistic, so 0.5 is read back.
		sts.AddStatistic(all, avg);
		Assert.Equal("0.5", sts.GetStatisticValue(all, avg));
		Assert.Equal(string.Empty, sts.GetStatisticValue(all, new SessionTypeSummary.ReqStatistic(SessionTypeSummary.Statistic.HRMax, SessionTypeSummary.Combination.Max)));
		Assert.Equal("0", sts.GetStatisticValue(new[] { "Alive" }, "", "HRV", avg));
		Assert.Equal(string.Empty, sts.GetSessionType(7));

		// SessionReview: "All" is ready once the statistics are in, sized by their session count.
		SVClient client = Client();
		client.Parse(SVServer.Protocol.ToText(SVServer.Catalog.CategoryList()));
		SessionReview.Clear();
		// -1 is passed here exactly as in every other call to BeginReview.
		SessionReview.BeginReview("All", -1);
		SessionTypeSummary stats = client.GetSessionTypeStatistic();
		stats.Clear();
		int row = stats.AddSessionCategory("", "", "");
		// Two sessions counted and one average given: the review becomes ready, sized 2, with
		// average 0.5.
		stats.SetSessionCount(row, 2);
		stats.AddStatistic(row, avg);
		Assert.True(SessionReview.IsReadyForUse());
		Assert.Equal(2, SessionReview.GetCurrentSummarySetSize());
		Assert.Equal(0.5f, SessionReview.GetCurrentSummarySetAvgOf(SessionReview.SummaryValue.HRVAvg));

		SessionReview.AddSummary(Summary(0, "2024-05-01 10:00:00", "Workshops", "BodyScan", 0.25f));
		// The same date as the session at index 0, so this one is dropped and its index stays
		// empty.
		SessionReview.AddSummary(Summary(1, "2024-05-01 10:00:00", "Workshops", "BodyScan", 0.9f));	// same date: ignored
		SessionReview.AddSummary(Summary(1, "not a date", "Workshops", "BodyScan", 0.9f));			// skipped
		Assert.Equal(0.25f, SessionReview.GetSummaryFromCurrentSet(0)[SessionReview.SummaryValue.HRVAvg]);
		Assert.Same(SessionReview.Summary.NullSummary, SessionReview.GetSummaryFromCurrentSet(1));
		// An index past the set also gives the shared NullSummary, not an exception.
		Assert.Same(SessionReview.Summary.NullSummary, SessionReview.GetSummaryFromCurrentSet(9));

		// A later session beyond the counted ones grows the "All" view with it.
		SessionReview.AddSummary(Summary(3, "2024-05-04 10:00:00", "Environments", "Meadow", 0.75f));
		// Index 3 is past the counted 2, so the set grows to 3 + 1 = 4.
		Assert.Equal(4, SessionReview.GetCurrentSummarySetSize());
		Assert.Equal("Spring Meadow", SessionReview.GetSummaryFromCurrentSet(3).UserFriendlyName);

		// A bar picked in the view becomes the current summary (the single-session review's).
		SessionReview.SetCurrentSummary(3);
		Assert.Equal("s3.xml", SessionReview.GetCurrentSummary().FileName);

		// A category review keeps the summaries already known in that category, by their index within it.
		SessionReview.EndReview();
		SessionReview.BeginReview("Workshops", -1);
		// answers of the "All" view still on their way: other categories, each first in its own
		SessionReview.AddSummary(Summary(4, "2024-05-05 10:00:00", "Environments", "Meadow", 0.5f));
		SessionReview.AddSummary(Summary(5, "2024-05-06 10:00:00", "Games", "DualDriveManual", 0.5f));
		stats.Clear();
		stats.SetSessionCount(stats.AddSessionCategory("Workshops", "", ""), 1);
		Assert.True(SessionReview.IsReadyForUse());
		Assert.Equal("Workshops", SessionReview.GetCurrentCategoryDisplayName());
		// The workshop summary added during the "All" review is kept, at index 0 within its
		// category.
		Assert.Equal("s0.xml", SessionReview.GetSummaryFromCurrentSet(0).FileName);
		SessionReview.EndReview();
		SessionReview.BeginReview("All", -1);
		stats.Clear();
		stats.SetSessionCount(stats.AddSessionCategory("", "", ""), 6);
		Assert.True(SessionReview.IsReadyForUse());
		// Summaries that arrived during the category review still fill the "All" set once it
		// counts six sessions.
		Assert.Equal("s4.xml", SessionReview.GetSummaryFromCurrentSet(4).FileName);
		SessionReview.EndReview();
		// Cleared so the static review state does not reach later tests.
		SessionReview.Clear();
	}

	[Fact]
	public void SubSessionStatisticsComeInRowsFromTheFirstPart()
	{
		SVClient client = Client();
		SessionReview.Clear();
		SessionReview.BeginReview("All", -1);
		SessionTypeSummary stats = client.GetSessionTypeStatistic();
		stats.Clear();
		stats.SetSessionCount(stats.AddSessionCategory("", "", ""), 1);
		Assert.True(SessionReview.IsReadyForUse());
		SessionReview.AddSummary(Summary(0, "2024-05-01 10:00:00", "Workshops", "BodyScan", 0.5f));
		SessionReview.SetCurrentSummary(0);
		SubSessionReview review = client.GetSubSessionReview(SessionReview.GetCurrentSummary());
		// Two parts, from the summary's SubSessionCount.
		Assert.Equal(2, review.SubSessionCount);

		// The server's answer for both parts (Change missing in the second: End - Start).
		client.Parse("<L Type='SubSessionReviewData' FileName='s0.xml'>" +
			"<L Type='SubSession' Text='Part 1' StartTime='0' EndTime='30' Index='0'><L Type='Measurement' Text='WDHRS'>" +
			"<D Text='Average' Value='70'/><D Text='Max' Value='74'/><D Text='Min' Value='66'/><D Text='Start' Value='68'/><D Text='End' Value='72'/><D Text='Change' Value='4'/></L></L>" +
			"<L Type='SubSession' Text='Part 2' StartTime='30' EndTime='60' Index='1'><L Type='Measurement' Text='WDHRS'>" +
			"<D Text='Average' Value='71'/><D Text='Start' Value='73'/><D Text='End' Value='70'/></L></L></L>");
		// An empty first argument and one measurement select both parts' rows for WDHRS.
		SubSessionReview.ResultSet rows = review.ProcessQuery(string.Empty, "WDHRS");
		Assert.True(rows.Ready);
		Assert.True(review.CanAdvance(rows));
		List<string> cells = new List<string>();
		while (review.Advance(rows))
			cells.Add(rows.SubSessionIndex + " " + rows.SubSessionName + " " + rows.Statistic + " " + rows.StatisticValue);
		// Six statistics per part in a fixed order (Average, Max, Min, Start, End, Change), 2 × 6
		// = 12, whether or not the server sent each one.
		Assert.Equal(12, cells.Count);
		Assert.Equal("0 Part 1 Average 70", cells[0]);
		Assert.Equal("0 Part 1 Change 4", cells[5]);
		// Index 9 is the second part's fourth statistic (6 + 3), Start.
		Assert.Equal("1 Part 2 Start 73", cells[9]);
		// Change is missing in the second part and is derived: End 70 − Start 73 = −3.
		Assert.Equal("1 Part 2 Change -3", cells[11]);
		SessionReview.Clear();
	}
}
