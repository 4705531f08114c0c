using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

// The coach: orientation, questionnaire, education pages, results, server-directed coaching, single-level
// mode, the left buttons and pacer, the clinician's panel and screenshots behind the licence check, status alerts.
[Collection("server")]
public class CoachTests
{
	/// <summary>
	/// A stored questionnaire result in the same form C2 expects the program to write: A answers
	/// score 4 down to D at 1, and COG 18 and SOM 12 equal the sums of the odd- and even-numbered
	/// answers (4+2+4+2+4+2 and 3+1+3+1+3+1).
	/// </summary>
	const string Questionnaire = "<Test TestName='Stress and Performance: Self-Assessment' T='1/1/2026' Age='35' Sex='F' Q1='4' Q2='3' " +
		"Q3='2' Q4='1' Q5='4' Q6='3' Q7='2' Q8='1' Q9='4' Q10='3' Q11='2' Q12='1' COG='18' SOM='12' />";

	// A user of the server in a coach section, with a baseline recorded and the questionnaire taken if asked.
	static SVServer.User User(App app, string name, string section, bool baseline, bool tested, bool current = true)
	{
		// With current false the user is stored but not opened at start; C8 uses this so Dee opens
		// first and Eve is reached through change user.
		SVServer.User user = app.AddUser(name, current);
		if (section != null)
			user.Set("CoachSection", section);
		if (tested)
			user.Tests.Add(XElement.Parse(Questionnaire));
		if (baseline)
		{
			// A new user's sessions folder may not exist yet, and the baseline file is written
			// straight into it.
			Directory.CreateDirectory(user.SessionsFolder);
			// The baseline's smoothness measurement WDHRVLFP holds 0.3 at both points, so results
			// pages that compare against the baseline have a fixed starting value.
			File.WriteAllText(Path.Combine(user.SessionsFolder, "baseline.xml"), "<E SessionType='BaseLine' FileName='baseline.xml' UserName='" + name +
				"' Feedback='HRV' Date='2026-01-01 10:00:00' Level='1' Display='Limbus' ValueList='0;0.5'><L Type='Measurement' Text='WDHRVLFP' IsPercent='1' ValueList='0.3;0.3'/></E>");
		}
		user.Save();
		return user;
	}

	/// <summary>
	/// Next(3) yields three clicks on Next, each followed by a 0.3 s wait so the page can change
	/// before the next click.
	/// </summary>
	static string Next(int times)
	{
		return string.Concat(Enumerable.Repeat("click Next\nwait 0.3\n", times));
	}

	/// <summary>
	/// Polls every 100 ms until the condition holds or the time runs out, then checks once more so
	/// a condition that turns true at the deadline still counts. It returns false instead of
	/// throwing, so callers wrap it in Assert.True.
	/// </summary>
	static bool Until(Func<bool> condition, int seconds = 30)
	{
		Stopwatch watch = Stopwatch.StartNew();
		while (!condition() && watch.Elapsed.TotalSeconds < seconds)
			Thread.Sleep(100);
		return condition();
	}

	/// <summary>
	/// Matches the attribute as it appears with double quotes, e.g. SessionType="BaseLine", in any
	/// of the user's session files.
	/// </summary>
	static bool Recorded(App app, string name, string sessionType)
	{
		return app.Server.SessionFiles(name).Any(f => File.ReadAllText(f).Contains("SessionType=\"" + sessionType + "\""));
	}

	[Fact]
	public void C1_OrientationPagesGoOnWithNextAndBackWithPrevWhileTheBaselineRecords()
	{
		using (App app = new App())
		{
			// the README's start: a new user added and chosen
			App.Output run = App.Run("until new user 20\nclick 700 352\ntype Ann\nclick ok\nuntil Ann 10\nclick Ann\nuntil Welcome to Limbus 20\n" + Next(2) + "click Prev\nwait 0.3\n" + Next(5) + "screen\nquit\n");
			// (.|\n)* lets each match run across log lines. The pattern requires only this order
			// of pages, so other lines between them still pass.
			Assert.Matches("Open Level1IntroVideo(.|\n)*Open Level1Start(.|\n)*Open WhatIsStress(.|\n)*Open Level1Start(.|\n)*Open AmIStressed", run.Log);
			Assert.Contains("Label 432 0 827 107 How do you know when you're stressed?", run.Screen);
			Assert.Contains("Sent: <G Display='Limbus' SessionType='BaseLine' />", run.Log);
			Assert.Equal("AmIStressed", app.Server.UserSetting("Ann", "CoachSection"));
			Assert.Equal("6", app.Server.UserSetting("Ann", "CoachPageNum"));
			// The baseline session starts with the orientation and its file is written later, so
			// the test waits up to 10 s for it.
			Assert.True(Until(() => Recorded(app, "Ann", "BaseLine"), 10));
		}
	}

	[Fact]
	public void C2_QuestionnaireRefusesAWrongAnswerThenScoresAndStoresTheAnswers()
	{
		using (App app = new App())
		{
			User(app, "Ann", "PsychTest", true, false);
			// each Next with a line missing or wrong keeps the page and puts the cursor on that line
			string script = "until Next 20\nclick Next\ntype e\nclick Next\nkey Backspace\ntype a\n";
			// With the first a, these give twelve letter answers, then age 35 and sex f, each
			// followed by Next.
			foreach (string answer in new[] { "B", "C", "D", "A", "B", "C", "D", "A", "B", "C", "D", "35", "f" })
				script += "click Next\ntype " + answer + "\n";
			App.Output run = App.Run(script + "click Next\nuntil You have completed 10\nscreen\nquit\n");
			Assert.Contains("You have completed the first Coach section on stress", run.Screen);
			string test = app.Server.Tests("Ann").Single();
			Assert.Contains("Age=\"35\" Sex=\"F\" Q1=\"4\" Q2=\"3\" Q3=\"2\" Q4=\"1\" Q5=\"4\" Q6=\"3\" Q7=\"2\" Q8=\"1\" Q9=\"4\" Q10=\"3\" Q11=\"2\" Q12=\"1\" COG=\"18\" SOM=\"12\"", test);
			Assert.Equal("100", app.Server.UserSetting("Ann", "Points"));
		}
	}

	[Fact]
	public void C3_HeartRateEducationPagesShowTheLiveHeartAndRecordTheSmoothnessGoal()
	{
		using (App app = new App())
		{
			User(app, "Ann", "IntroAverageHR", true, true);
			App.Output run = App.Run("until Your heart beat 20\nwait 1\nscreen\n" + Next(1) + "wait 1\nscreen\n" + Next(7) + "screen\nquit\n");
			string[] screens = run.Screen.Split("--\n");
			// The heart rate sits in a zero-sized label; the pattern takes 40 to 199, e.g. 72.
			Assert.Matches("\nLabel \\d+ \\d+ 0 0 ([4-9]\\d|1\\d\\d)\n", screens[0]);	// the heart rate number
			Assert.Contains("Label 411 107 45 25 Pulse", screens[1]);					// the pulse trace of IntroECG
			Assert.Contains("Sent: <R Req='Measurements' Value='WDBVP' />", run.Log);
			// The trailing \n on IntroHRV and IntroHRV3 makes those names match exactly, so
			// IntroHRV1 cannot stand in for IntroHRV.
			Assert.Matches("Open HRLineGraph(.|\n)*Open WhyHRChanges(.|\n)*Open IntroHRV\n(.|\n)*Open IntroHRV1(.|\n)*Open IntroHRV2(.|\n)*Open IntroHRV3\n(.|\n)*SVSessionStart(.|\n)*Open IntroRelax", run.Log);
			Assert.Contains("Breathing techniques begin with effortlessness", screens[2]);
			// Two files: the seeded baseline and the session started on the pages (SVSessionStart
			// in the log).
			Assert.True(Until(() => app.Server.SessionFiles("Ann").Count == 2, 5));
		}
	}

	[Fact]
	public void C8_ResultsAfterAPassedSpoonTestCompleteTheCoachAndTheMainMenuOpens()
	{
		using (App app = new App())
		{
			// Dee and Eve breathe best at 8.8 seconds a breath: Dee relaxes at that pace before handing over to Eve,
			// whose spoon test the server names next.
			foreach (SVServer.User user in new[] { User(app, "Dee", null, false, false), User(app, "Eve", "OptimalBreathRate", true, true, false) })
			{
				user.Set("OptimalSecondsPerBreath", 8.8f);
				user.Set("SecondsPerBreath", 8.8f);
				user.Set("DifficultyLevel", 0);
				user.Save();
			}
			// The 30 s wait lets Dee's relaxation run at her pace before the user is changed to
			// Eve.
			App.Output run = App.Run("until Next 20\nwait 30\nclick change user\nuntil Eve 10\nclick Eve\nuntil Results 30\nwait 2\nscreen\nclick main menu\nuntil progress review 10\nquit\n");
			// After the Start of Coach label the progress chart shows 30% and then a value from
			// 50% to 100%.
			Assert.Matches("Label \\d+ \\d+ \\d+ \\d+ Start of Coach\n(.|\n)*Label \\d+ \\d+ \\d+ \\d+ 30%\nLabel \\d+ \\d+ \\d+ \\d+ ([5-9]\\d|100)%\n", run.Screen);
			Assert.Contains("Sent: <e />", run.Log);
			Assert.Equal("1", app.Server.UserSetting("Eve", "CoachCompleted"));
			Assert.Contains("Nav: opening MainMenu", run.Log);
		}
	}

	[Fact]
	public void C10_ServerNamesTheSectionsAndItsSuggestionIsAnswered()
	{
		using (App app = new App())
		{
			User(app, "Ann", "SpoonBending", true, true);	// after a spoon test the server names a workshop
			// The script runs on a task so the test can wait for the program to reach the server's
			// section and then send the suggestion while the script is still waiting.
			Task<App.Output> running = Task.Run(() => App.Run("until Would you like 30\nclick No\nwait 0.5\nclick Next\nuntil Spoon bending test 15\nscreen\nquit\n"));
			Assert.True(Until(() => app.Server.UserSetting("Ann", "CoachSection") == "TryingTooHard"));
			app.Server.Suggest();
			App.Output run = running.Result;
			// The log must show the session pause, the No answer (Value 2) and then the resume, in
			// that order.
			Assert.Matches("SessionPaused: True(.|\n)*Sent: <C Cmd='SuggestionTextResponse' Display='Limbus' Value='2'/>(.|\n)*SessionPaused: False", run.Log);
			// The CoachSection request is looked for only after the suggestion response, so an
			// earlier request cannot satisfy it.
			Assert.Contains("Sent: <R Req='CoachSection' />", run.Log.Substring(run.Log.IndexOf("SuggestionTextResponse")));
			Assert.Contains("Label 432 0 827 107 Spoon bending test", run.Screen);
			Assert.Equal("SpoonBending", app.Server.UserSetting("Ann", "CoachSection"));
		}
	}

	[Fact]
	public void C11_SingleLevelModeRunsTheStandaloneSpoonAndReportsTheLevelDone()
	{
		using (App app = new App())
		{
			app.Server.RunMode = 4;
			app.Server.SingleLevel = "SpoonBending";
			SVServer.User ann = User(app, "Ann", null, false, false);
			ann.Set("OptimalSecondsPerBreath", 9.7f);
			ann.Set("DifficultyLevel", 0);
			ann.Save();
			// The script only waits and dumps: the level opens by itself, and no quit, Next or
			// Prev button may be shown.
			App.Output run = App.Run("wait 4\nscreen\nwait 20\nquit\n");
			Assert.Contains("Nav: opening SingleLevelCoach", run.Log);
			Assert.DoesNotMatch("Button .* (quit|Next|Prev)\n", run.Screen);
			Assert.Contains("Sent: <G Display='Limbus' SessionType='SpoonBending' />", run.Log);
			Assert.Equal("SpoonBending", app.Server.UserSetting("Ann", "CompletedLevel"));
		}
	}

	[Fact]
	public void C12_LeftButtonsSkipTheOrientationChangeUserAndQuitAndThePacerButtonsStepTheBreath()
	{
		using (App app = new App())
		{
			User(app, "Ann", null, false, false);
			// Main menu on the first coach page asks whether to skip the orientation, and Yes
			// stores CoachCompleted.
			App.Output run = App.Run("until Next 20\nclick main menu\nuntil skip the orientation 5\nclick Yes\nuntil progress review 10\nquit\n");
			Assert.Equal("1", app.Server.UserSetting("Ann", "CoachCompleted"));

			// AddUser makes Bea current, so the next run opens her instead of Ann.
			User(app, "Bea", "SpoonBending", true, true);	// a workshop the server names, with the pacer shown
			run = App.Run("until Trying Too Hard 20\nclick +\nwait 0.5\nclick +\nwait 0.5\nclick -\nwait 0.5\nscreen\nclick change user\nuntil Choose your name 10\n" +
				"click Bea\nuntil Spoon bending test 10\nclick quit\nwait 5\n");
			// Two steps up and one down leave the pacer at 8.0 seconds per breath, which is also
			// stored on the server.
			Assert.Matches("\nLabel \\d+ \\d+ 0 0 8.0\n", run.Screen);
			Assert.Equal(8f, float.Parse(app.Server.UserSetting("Bea", "SecondsPerBreath"), System.Globalization.CultureInfo.InvariantCulture));
			// The script ends with the quit button rather than a quit command, so the program must
			// close on its own; TimedOut false confirms it did.
			Assert.Matches("Nav: opening ChooseUser(.|\n)*Nav: opening Coach(.|\n)*Sent: <C Cmd='CloseAll' Display='Limbus' />(.|\n)*Closing the application", run.Log);
			Assert.False(run.TimedOut);
		}
	}

	[Fact]
	public void C13_ClinicalControlPanelStaysLockedAsTheServerRefusesTheRegistration()
	{
		using (App app = new App())
		{
			User(app, "Ann", null, false, false);
			App.Output run = App.Run("until Welcome to Limbus 20\nkey BackQuote\nscreen\nwait 1\nkey BackQuote\nwait 1\nscreen\nquit\n");
			string[] screens = run.Screen.Split("--\n");
			Assert.Contains("Checking Registration of Limbus Clinical Version", screens[0]);
			Assert.DoesNotContain("Checking Registration", screens[1]);
			Assert.DoesNotContain("Clinical Control Panel", run.Screen);
			// Each BackQuote asks the server about the registration and is refused, giving two
			// NotRegistered lines.
			Assert.Equal(2, Regex.Matches(run.Log, "Feature AdvancedGraphing: NotRegistered").Count);
		}
	}

	[Fact]
	public void C14_ScreenshotKeyDoesNothingWithoutTheClinicalVersion()
	{
		using (App app = new App())
		{
			User(app, "Ann", null, false, false);
			App.Output run = App.Run("until Welcome to Limbus 20\nkey P\nwait 1\nscreen\nquit\n");
			Assert.Contains("Welcome to Limbus", run.Screen);
			Assert.DoesNotContain("SaveScreenshot", run.Log);
			// The search covers the whole data folder, so a Screenshots folder anywhere in it
			// fails the test.
			Assert.Empty(Directory.GetDirectories(app.Server.DataDirectory, "Screenshots", SearchOption.AllDirectories));
		}
	}

	[Fact]
	public void S3_DeviceStatusesShowTheirAlertsAndTheHeartRateErrorPausesTheSession()
	{
		using (App app = new App())
		{
			// This section leads to the spoon test, which records a session at once, so device
			// statuses arrive during a live session.
			User(app, "Ann", "OptimalBreathRate", true, true);	// the spoon test, recording a session at once
			Task<App.Output> running = Task.Run(() => App.Run("until Error measuring 30\nscreen\nclick OK\nwait 1\nscreen\nuntil No signal 20\nscreen\n" +
				"click +\nwait 3\nscreen\nquit\n"));
			Assert.True(Until(() => app.Server.UserSetting("Ann", "CoachSection") == "SpoonBending"));
			app.Server.SetDeviceStatus(-4, "Heart rate error");
			// The program stores this flag when the heart rate error alert is dismissed, which
			// shows that OK was clicked.
			Assert.True(Until(() => app.Server.UserFlag("Ann", "FirstHeartRateErrorAlert") == 1));	// OK clicked
			app.Server.SetDeviceStatus(-1, "No signal");
			// The + click lands while the No signal alert is up; the stored 8 shows that the pacer
			// still stepped.
			Assert.True(Until(() => app.Server.UserSetting("Ann", "SecondsPerBreath") == "8"));	// + clicked under the alert
			// Connected clears the alert, so the last dump has no No signal text.
			app.Server.SetDeviceStatus(1, "Connected");
			App.Output run = running.Result;
			string[] screens = run.Screen.Split("--\n");
			Assert.Contains("Error measuring heart rate.", screens[0]);
			Assert.DoesNotContain("Error measuring heart rate.", screens[1]);
			Assert.Matches("SessionPaused: True(.|\n)*Sent: <G Type='Resume' />(.|\n)*SessionPaused: False", run.Log);
			Assert.Matches("Window .* Simulated Measurements\nLabel .* No signal\n", screens[2]);
			Assert.DoesNotContain("No signal", screens[3]);
		}
	}

	[Fact]
	public void PageNavOpensTheMeaningOfSmoothnessTheServerNamesAfterTheSmoothnessIntroduction()
	{
		using (App app = new App())
		{
			User(app, "Ann", "MeaningHRV", true, true);
			App.Output run = App.Run("until Your Heart Rate Changes 20\nscreen\nclick Prev\nwait 0.5\nscreen\nclick Next\nwait 0.5\nscreen\nquit\n");
			string[] screens = run.Screen.Split("--\n");
			// The Next button must come before Prev in the dump.
			Assert.Matches("Button .* Next\n(.|\n)*Button .* Prev\n", screens[0]);
			Assert.Contains("Smooth heart rate changes are healthy", screens[1]);
			Assert.Contains("Stress causes uneven changes in your heart rate", screens[2]);
		}
	}
}
