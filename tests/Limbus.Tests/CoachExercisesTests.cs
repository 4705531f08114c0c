using System;
using System.Linq;
using System.Xml;
using Xunit;

// The coach's exercise pages (C4 breathing, C5 slow and paced breathing, C6 optimal breathing rate, C7 spoon
// bending, C9 workshops) run from the start, and the breath-rate and pass-mark rules they rest on.
[Collection("server")]
public class CoachExercisesTests
{
	// Clicking the right half of the "Limbus Workshops" button opens its list of workshops (the list lies under
	// the left half, where a click would also pick the workshop under the mouse).
	const string Start = "until Limbus Workshops 30\n", Workshops = "click 550 427\nwait 0.5\n";

	// A user who has finished the coach (the main menu opens), or whose coach section the server stores.
	static SVServer.User User(App app, string section = null)
	{
		SVServer.User user = app.AddUser("Ann");
		user.Flags["FirstMainMenu"] = 1;
		if (section == null)
			user.Set("CoachCompleted", 1);
		else
		{
			user.Set("CoachSection", section);
			SVServer.SessionData baseline = new SVServer.SessionData { SessionType = "BaseLine", Date = DateTime.Now.AddDays(-1) };
			baseline.Path = System.IO.Path.Combine(user.SessionsFolder, "baseline.xml");
			app.Server.Sessions.Saved(baseline);
		}
		user.Save();
		return user;
	}

	static SVServer.SessionData[] Sessions(App app, SVServer.User user, string subType)
	{
		return app.Server.Sessions.Of(user).Where(s => s.SessionSubType == subType).ToArray();
	}

	// Every click found its control and every "until" its text.
	static void Ran(App.Output run)
	{
		Assert.False(run.TimedOut);
		Assert.DoesNotContain("until: timed out", run.Screen);
		Assert.DoesNotContain("click: no control", run.Screen);
	}

	[Fact]
	public void C4_GuidedBreathingWalksThroughTheTechniquesAndTheChecks()
	{
		using (App app = new App())
		{
			SVServer.User user = User(app);
			App.Output run = App.Run(Start + Workshops + "click Three-Step Breathing\nuntil Breathing is an automatic process 20\n" +
				"click Next\nwait 0.5\nscreen\nclick Next\nwait 0.5\nclick Next\nwait 0.5\nclick Next\nwait 0.5\nclick Next\nwait 1\nscreen\n" +
				"click Next\nwait 0.5\nscreen\nclick Yes\nwait 0.5\nclick Yes\nwait 0.5\nclick No\nwait 0.5\nscreen\nclick Yes\nwait 0.5\nscreen\n" +
				"click No\nuntil Limbus Workshops 10\nquit\n");
			Ran(run);
			Assert.Contains("Pursed lip breathing", run.Screen);
			Assert.Contains("Breathe along with the animation for two minutes", run.Screen);
			Assert.Contains("images/BreathingDemo/breathe", run.Screen);
			Assert.Contains("Are you satisfied with how much your belly is moving out", run.Screen);
			Assert.Contains("Can you breathe this slowly comfortably?", run.Screen);
			Assert.Contains("Would you feel comfortable breathing slower?", run.Screen);
			Assert.Contains("Open breathing section: Paced", run.Log);
			Assert.Contains("Open breathing section: PacedCheckLoopB", run.Log);
			Assert.Single(Sessions(app, user, "Breathing"));
		}
	}

	[Fact]
	public void C5_SlowBreathingLadderAndPacedBreathing()
	{
		using (App app = new App())
		{
			SVServer.User user = User(app);
			string comfortable = "click I am comfortable at this speed\nuntil Did that feel too slow? 5\nclick No\nwait 0.5\nscreen\n";
			App.Output run = App.Run(Start + Workshops + "click Slow Down Your Breathing\nuntil Press Next to begin 20\nclick Next\nwait 0.5\nscreen\n" +
				comfortable + comfortable + comfortable + "click Main Menu\n" + Start + Workshops + "click Paced Breathing\nuntil Notice how slowly 20\nscreen\n" +
				"wait 1\nclick Main Menu\n" + Start + "quit\n");
			Ran(run);
			Assert.Contains("Breathe with the pacer at the speed of 6.0 seconds per breath for two minutes.", run.Screen);
			Assert.Contains("Breathe with the pacer at the speed of 6.5 seconds per breath for two minutes.", run.Screen);
			Assert.Contains("Breathe with the pacer at the speed of 7.5 seconds per breath for two minutes.", run.Screen);
			Assert.Contains("Well done! You are now breathing to smooth your heart rate.", run.Screen);
			Assert.Contains("Cmd='SetBreathTime' Value='6.5' Value2='0'", run.Log);
			Assert.Contains("Label 432 0 827 107 Paced Breathing", run.Screen);
			Assert.Single(Sessions(app, user, "Slow Breathing"));
			Assert.Single(Sessions(app, user, "Paced Breathing"));
		}
	}

	// The rate series at five breathing speeds; the smoothest one is saved as the user's optimal rate (a tie goes
	// to the slower speed); only when the slowest so far is the smoothest the user is asked whether to go on.
	[Fact]
	public void C6_OptimalBreathingRateIsTheSmoothestOfTheSeries()
	{
		using (App app = new App())
		{
			SVServer.User user = User(app, "SlowBreathing");
			string rate = "until OK 15\nclick OK\n";
			App.Output run = App.Run("until Let's work together 30\n" + rate + rate + rate + rate + "until We are determining 15\nwait 1\nclick No\n" +
				"until see the results 5\nclick OK\nuntil Your personal optimal breath rate 10\nscreen\nclick Next\nuntil Spoon bending test 10\nquit\n");
			SVServer.SessionData[] series = Sessions(app, user, "OptimalBreathing").OrderBy(s => s.Statistic("WDZ00SECONDSPERBREATH", "Average")).ToArray();
			Assert.Equal(new[] { 7.5, 8.5, 10, 11, 12 }, series.Select(s => Math.Round(s.Statistic("WDZ00SECONDSPERBREATH", "Average"), 1)));
			double best = series.Max(s => Math.Round(s.Statistic("WDHRVLFP", "Average"), 3));
			double optimal = Math.Round(series.Last(s => Math.Round(s.Statistic("WDHRVLFP", "Average"), 3) == best).Statistic("WDZ00SECONDSPERBREATH", "Average"), 1);
			// asked (and answered No) only when the slowest speed so far is the smoothest; else "click No" finds
			// a label that holds "No" ("Novice") and does nothing
			Assert.Equal(optimal == 12, run.Log.Contains("Would you like to continue and check even slower breathing?"));
			Ran(run);
			Assert.Equal(optimal, double.Parse(app.Server.UserSetting("Ann", "OptimalSecondsPerBreath"), System.Globalization.CultureInfo.InvariantCulture));
			Assert.Equal(1, app.Server.UserFlag("Ann", "OptimalRateFound"));
			Assert.Contains(string.Format(System.Globalization.CultureInfo.InvariantCulture, "most smooth, is {0:0.0} seconds per breath.", optimal), run.Screen);
			Assert.Contains("Your heart rate smoothness at different breathing speeds.", run.Screen);
			Assert.Contains("Label 1101 407 158 15 12 seconds", run.Screen);
		}
	}

	// The test runs at once on a second try; a smoothness average of 50 % or more in the session's summary
	// passes it (the results page), less asks the server for the next section (a relaxation workshop).
	[Fact]
	public void C7_SpoonBendingPassMarkFromTheSummary()
	{
		using (App app = new App())
		{
			SVServer.User user = User(app, "OptimalBreathRate");
			App.Output run = App.Run("until Spoon bending test 30\nwait 10\nscreen\nquit\n");
			Ran(run);
			Assert.Contains("Showing and Playing Spoon Animation", run.Log);
			SVServer.SessionData spoon = app.Server.Sessions.Of(user).Single(s => s.SessionType == "SpoonBending");
			bool passed = Math.Round(spoon.Statistic("WDHRVLFP", "Average"), 3) >= 0.5;
			Assert.Equal(passed, run.Log.Contains("Open BaselineAndPostMiniGame"));
			Assert.Contains(passed ? "Label 432 0 827 107 Results" : "Label 432 0 827 107 Short Progressive Muscle Relaxation", run.Screen);
		}
	}

	[Fact]
	public void C9_WorkshopsShowTheirTextPlayTheirNarrationAndRecordTheirSession()
	{
		using (App app = new App())
		{
			SVServer.User user = User(app);
			App.Output run = App.Run(Start + Workshops + "click Letting Go\nuntil Pause 20\nwait 1\nscreen\nclick Pause\nwait 0.5\nscreen\nclick Main Menu\n" +
				Start + Workshops + "click Trying Too Hard\nuntil Trying Too Hard to Relax 20\nscreen\nclick Main Menu\n" + Start + "quit\n");
			Ran(run);
			Assert.Contains("LETTING GO IN DAILY LIFE", run.Screen);
			Assert.Contains(" / 10:00", run.Screen);
			Assert.Contains("Button 432 484 80 32 Play", run.Screen);
			Assert.Contains("From the time of our youth", run.Screen);
			Assert.Single(Sessions(app, user, "Letting Go"));
			Assert.Single(Sessions(app, user, "Trying Too Hard"));
			Assert.Contains(user.Bonuses, b => (string)b.Attribute("Stage") == "Trying Too Hard");
		}
	}

	// After a second spoon bending test the server directs the user to the grounding workshop.
	[Fact]
	public void C9_GroundingAfterTheSecondSpoonBendingTest()
	{
		using (App app = new App())
		{
			SVServer.User user = User(app, "SpoonBending");
			for (int i = 0; i < 2; i++)
				app.Server.Sessions.Saved(new SVServer.SessionData { SessionType = "SpoonBending", Date = DateTime.Now.AddHours(i - 5), Path = System.IO.Path.Combine(user.SessionsFolder, "spoon" + i + ".xml") });
			App.Output run = App.Run("until Grounding and Melting 30\nscreen\nquit\n");
			Ran(run);
			Assert.Contains("melt", run.Screen);
		}
	}

	// The rates of the pacer series and the slow-breathing ladder, shown and set in breaths per minute when the
	// user counts that way: a rate is rounded to half breaths per minute and set back in seconds per breath.
	[Fact]
	public void BreathRatesRoundToHalfBreathsPerMinute()
	{
		ActiveUser user = ActiveUser.instance;
		Assert.Equal(new[] { 7.5f, 8.5f, 9f, 10f, 11f, 12f }, new[] { 7.5f, 8.5f, 9.23f, 10f, 11f, 12f }.Select(user.GetBPMRoundedInSPBIfNeeded));
		Assert.Equal("seconds per breath", user.GetSecondsPerBreathLabel());
		user.IsBreathsPerMinute = true;
		try
		{
			Assert.Equal(new[] { 7.5f, 9.23f, 10f, 10.91f, 12f, 13.33f }, new[] { 7.5f, 9.23f, 10f, 10.91f, 12f, 13.33f }.Select(user.GetBPMRoundedInSPBIfNeeded));
			Assert.Equal(new[] { 10.91f, 12f }, new[] { 11f, 12.5f }.Select(user.GetBPMRoundedInSPBIfNeeded));
			Assert.Equal("6.5 breaths per minute", user.GetBPMStringIfNeeded(9.23f) + " " + user.GetSecondsPerBreathLabel());
		}
		finally
		{
			user.IsBreathsPerMinute = false;
		}
	}

	// The spoon's pass mark and the results page read the smoothness average of the last summary; a summary
	// is taken once, so that the page acts on it once.
	[Fact]
	public void PassMarkReadsTheSmoothnessAverageOfTheSummaryOnce()
	{
		SVClient client = new SVClient();
		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<s HRVAverage='0.5' HRAverage='71.5' Duration='60'/>");
		XmlElement summary = doc.DocumentElement;
		client.ParseSummary(ref summary);
		Assert.Equal(0.5f, SessionTypeSummary.sessionSummary[(int)SessionTypeSummary.Statistic.HRVAverage]);
		Assert.Equal(0.5f, SessionTypeSummary.sessionSummary[(int)SummaryType.hrv75Percentage]);
		Assert.Equal(71.5f, SessionTypeSummary.sessionSummary[(int)SessionTypeSummary.Statistic.HRAverage]);
		Assert.True(client.IsSummaryReceived());
		Assert.False(client.IsSummaryReceived());
	}
}
