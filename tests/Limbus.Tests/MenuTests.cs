// The main menu's jobs, run from the start against the server stand-in: users (U1-U4), the dashboard
// (M1), the breath pacer (M2), the thumbnail pages (M6), the nav bars (M7) and the server's messages (M8).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

[Collection("server")]
public class MenuTests
{
	// A user who has finished the coach (so the main menu opens) and has seen the welcome window.
	static SVServer.User Ready(App app, string name, bool current = true)
	{
		SVServer.User user = app.AddUser(name, current);
		user.Set("CoachCompleted", 1);
		user.Flags["FirstMainMenu"] = 1;
		// The values are saved before Ready returns, and every caller starts the app only after
		// that, so the server holds them when the menu reads the user.
		user.Save();
		return user;
	}

	static string Events(App app)
	{
		string file = Path.Combine(app.Server.DataDirectory, "Events.log");
		// An empty string when nothing has been logged yet, so Contains checks fail plainly
		// instead of throwing, and the polling loop in M8 can start before the file exists.
		return File.Exists(file) ? File.ReadAllText(file) : string.Empty;
	}

	[Fact]
	public void U1_ChoosingAUserFromTheListOpensTheirDashboard()
	{
		using (App app = new App())
		{
			Ready(app, "Alice", false);
			Ready(app, "Bob", false);
			// The third user is added without Ready, so it has not completed the coach; choosing
			// it must lead to the coach's welcome instead of a dashboard.
			app.AddUser("Cid", false);
			// Waiting for the second name first makes sure the list is filled before the first
			// name is clicked. The single screen dump is taken on that first user's dashboard.
			App.Output run = App.Run("until Bob 30\nclick Alice\nuntil Show suggestion 30\nscreen\n" +
				"click change user\nuntil Cid 10\nclick Cid\nuntil Welcome to Limbus 20\nwait 2\nquit\n");
			Assert.Contains("Welcome back, Alice!", run.Screen);
			Assert.Contains("Welcome! Your first session is waiting for you.", run.Screen);
			// Cid is new to the coach: the server's section opens it once, and one baseline session is recorded
			Assert.Equal("Cid", app.Server.CurrentUser);
			Assert.Single(app.Server.SessionFiles("Cid"));
		}
	}

	// Started by name with no server, the main menu scene draws its bars and lists test users; one opens the coach
	[Fact]
	public void U1_WithNoServerTheMainMenuSceneListsTestUsersThatOpenTheCoach()
	{
		App.Output run = App.Run("until change user 10\nclick change user\nuntil Test 3 10\nscreen\nclick Test 3\nuntil Welcome to Limbus 20\nquit\n", "--scene", "MainMenu");
		// Each control in the dump is one line: its kind, four numbers and its text. This line
		// pins the quit button exactly.
		Assert.Contains("Button 1112 756 168 44 quit", run.Screen);
		Assert.Contains("Test 3", run.Screen);
		Assert.Contains("Nav: opening Coach", run.Log);
	}

	[Fact]
	public void U2_AddingUsers_AnEmptyNameIsNotAddedAndTheEighthNeedsTheClinicalVersion()
	{
		using (App app = new App())
		{
			foreach (string name in new[] { "Ann", "Ben", "Cid", "Dee", "Eve" })
				Ready(app, name, false);
			// The first dialog is confirmed with nothing typed; waiting for "delete user" shows
			// the menu is back. Two named users follow: 5 + 2 = 7 users, so the last click asks
			// for an eighth.
			App.Output run = App.Run("until new user 30\nclick new user\nuntil type new user 10\nclick ok\nuntil delete user 10\n" +
				"click new user\nuntil type new user 10\ntype Fay\nclick ok\nwait 2\nclick new user\nuntil type new user 10\ntype Gus\nclick ok\nwait 2\n" +
				"click new user\nwait 1\nscreen\n");
			// The list keeps the order of adding and holds no empty name.
			Assert.Equal(new List<string> { "Ann", "Ben", "Cid", "Dee", "Eve", "Fay", "Gus" }, app.Server.Users.Names);
			Assert.Contains("Clinical Version Required", run.Screen);
			Assert.DoesNotContain("type new user", run.Screen);
		}
	}

	[Fact]
	public void U3_RemovingAUserTakesTwoConfirmations()
	{
		using (App app = new App())
		{
			Ready(app, "Alice", false);
			// The folder path is read before the removal, because the user record is gone
			// afterwards.
			string folder = Ready(app, "Bob", false).Folder;
			// The first Yes answers the question about the user, and the second answers the
			// warning about all of its files. Only after both are the record and its folder gone.
			App.Output run = App.Run("until delete user 30\nclick delete user\nuntil cancel 10\nclick Bob\nuntil remove user Bob? 10\nclick Yes\n" +
				"until ALL USER FILES 10\nclick Yes\nuntil new user 10\nscreen\n");
			Assert.Null(app.Server.Users.Find("Bob"));
			Assert.False(Directory.Exists(folder));
			Assert.Contains("Alice", run.Screen);
			Assert.DoesNotContain("Bob", run.Screen);
		}
	}

	[Fact]
	public void U4_ImportAndExportStayBehindTheClinicalCheck()
	{
		using (App app = new App())
		{
			Ready(app, "Alice");
			App.Output run = App.Run("until Show suggestion 30\nclick clinical control panel\nwait 2\nclick change user\nuntil delete user 10\nscreen\n");
			Assert.Contains("Feature AdvancedGraphing: NotRegistered", run.Log);
			Assert.DoesNotContain("import user", run.Screen);
			Assert.DoesNotContain("export user", run.Screen);
			Assert.False(Directory.Exists(Path.Combine(app.Server.DataDirectory, "Exports")));
		}
	}

	[Fact]
	public void M1_TheDashboardShowsStatisticsAndLabelsAndLaunchesItems()
	{
		using (App app = new App())
		{
			// Unlike Ready, FirstMainMenu is left unset, so the welcome window appears; dismissing
			// it with "Don't Show Next Time" must store the flag as 1.
			SVServer.User alice = app.AddUser("Alice");
			alice.Set("CoachCompleted", 1);
			alice.Save();
			// Answering Yes to the purchase question asks the server to open a link, which shows
			// up in the events log checked below.
			App.Output run = App.Run("until Don't Show Next Time 30\nclick Don't Show Next Time\nwait 1\n" +
				"click Limbus Environments\nwait 0.5\nclick Particle Editor (purchase)\nuntil Would you like to purchase Particle Editor? 10\nclick Yes\nwait 0.5\n" +
				"click Smoothness Difficulty: Standard\nwait 0.5\nclick Challenging\nwait 1\nscreen\n" +
				"click Limbus Games\nwait 0.5\nclick Dual Drive Autopilot\nwait 0.5\nclick 580 427\nwait 0.5\nclick Body Scan\nwait 2\n");
			Assert.Equal(1, app.Server.UserFlag("Alice", "FirstMainMenu"));
			// No session is recorded for this user, so every statistic on the dashboard reads
			// zero.
			Assert.Contains("0% smoothness", run.Screen);
			Assert.Contains("used 0 times for 0 seconds", run.Screen);
			Assert.Contains("Smoothness Difficulty: Challenging", run.Screen);
			// Choosing Challenging must be stored on the server as level "2".
			Assert.Equal("2", app.Server.UserSetting("Alice", "DifficultyLevel"));
			string events = Events(app);
			Assert.Contains("open the link http://www.teldetix.com/", events);
			Assert.Contains("display DualDrive: AutoPilot = 1", events);
			Assert.Contains("switch to the display DualDrive (DualDrive.xml)", events);
			Assert.Contains("Nav: opening Coach", run.Log);
		}
	}

	[Fact]
	public void M2_ThePacerSliderSetsTheBreathTimeOnTheServer()
	{
		using (App app = new App())
		{
			Ready(app, "Alice");
			// The click lands on the slider; the value shown must be 15.0 and both breath settings
			// 15.
			App.Output run = App.Run("until Show suggestion 30\nclick change breath pacer\nuntil seconds per breath 10\nclick 922 195\nwait 1\nscreen\n" +
				"click back\nuntil Show suggestion 10\n");
			Assert.Contains(" 15.0\n", run.Screen);
			Assert.Equal("15", app.Server.UserSetting("Alice", "SecondsPerBreath"));
			Assert.Equal("15", app.Server.UserSetting("Alice", "OptimalSecondsPerBreath"));
			// Not timing out shows that "back" returned to the menu within its wait.
			Assert.False(run.TimedOut);
		}
	}

	[Fact]
	public void M6_ThumbnailPagesLaunchTheirDisplays()
	{
		using (App app = new App())
		{
			Ready(app, "Alice");
			// Both purchase dialogs are answered No and another thumbnail of the same page is
			// chosen. The display switches are logged by the server, not the app.
			App.Run("until Show suggestion 30\nclick Limbus Environments\nwait 0.5\nclick Particle Editor (purchase)\nuntil No 10\nclick No\n" +
				"until Lotus 10\nclick Lotus\nwait 0.5\nclick main menu\nuntil Show suggestion 10\n" +
				"click Limbus Games\nwait 0.5\nclick Inner Tube (purchase)\nuntil No 10\nclick No\nuntil Alien World 10\nclick Alien World\nwait 0.5\n");
			// A second run against the same server, as the Ease product, whose menu names the
			// pages differently.
			App.Output ease = App.Run("until Show suggestion 30\nclick Games\nwait 0.5\nclick Environments\nuntil Zen Garden 10\nscreen\nclick Zen Garden\nwait 0.5\n" +
				"click main menu\nuntil Show suggestion 10\nclick Games\nwait 0.5\nclick Mini-games\nuntil Coin Collector 10\nclick Coin Collector\nwait 0.5\n", "--product", "Ease");
			Assert.Contains("Environments. Select an Effect or Video Clip", ease.Screen);
			// The events log is shared by both runs, so these checks cover the displays each run
			// launched.
			string events = Events(app);
			Assert.Contains("switch to the display ParticleEditor (", events);
			Assert.Contains("switch to the display InnerTube (", events);
			Assert.Contains("switch to the display Alive (Garden.xml)", events);
			Assert.Contains("switch to the display MiniGames (CoinCollector.xml)", events);
		}
	}

	[Fact]
	public void M7_TheNavBarsOpenPagesAndAskTheServerForHelpLinksAndQuit()
	{
		using (App app = new App())
		{
			Ready(app, "Alice");
			App.Output run = App.Run("until Show suggestion 30\nscreen\nclick progress review\nuntil Progress Review 10\nclick main menu\n" +
				"until Show suggestion 10\nclick user guide\nclick forum\nclick quit\nwait 5\n");
			Assert.False(run.TimedOut);
			Assert.Contains("Button 0 735 266 65 clinical control panel", run.Screen);
			Assert.DoesNotContain("export all sessions", run.Screen);
			Assert.Contains("Open MultiSession", run.Log);
			Assert.Contains("Closing the application", run.Log);
			string events = Events(app);
			// one click, one request
			Assert.Single(Regex.Matches(events, "open the help of Limbus"));
			Assert.Single(Regex.Matches(events, "open the link http://www.vendor.example/aliveforumredirect.php"));
			Assert.Single(Regex.Matches(events, "close all displays and the server, asked by Limbus"));
		}
	}

	[Fact]
	public void M8_ServerMessagesInTheMenu_SystemEventSuggestionAndPrompt()
	{
		using (App app = new App())
		{
			SVServer.User alice = Ready(app, "Alice");
			// A session dated a day back gives the dashboard one recorded session to suggest from.
			SVServer.SessionData session = new SVServer.SessionData { UserName = "Alice", SessionType = "Techniques", SessionSubType = "Breathing",
				Feedback = "HRV", Date = DateTime.Now.AddDays(-1), FileName = "s1.xml", Path = Path.Combine(alice.SessionsFolder, "s1.xml") };
			session.Times.Add(0f);
			session.Samples["WDHRVLFP"] = new List<float> { 0.4f };
			app.Server.Sessions.Saved(session);
			// the message of a user system event is sent once the menu has asked for the user guide
			Task events = Task.Run(() =>
			{
				// Polls every 100 ms, at most 600 times (60 s), until the menu's help request is
				// logged. The status message is sent afterwards even if the request never came.
				for (int i = 0; i < 600 && !Events(app).Contains("open the help"); i++)
					Thread.Sleep(100);
				app.Server.SetDeviceStatus(10, "Your sessions have been backed up.");
			});
			App.Output run = App.Run("until Show suggestion 30\nclick user guide\nuntil backed up 20\nscreen\nclick OK\nclick 1200 300\nwait 0.5\nclick Show suggestion\n" +
				"until practise a relaxation workshop 10\nclick Yes\nuntil Which workshop 10\nscreen\nclick Extended Mindfulness\nwait 3\n");
			// Waiting for the task before asserting also rethrows any exception it raised.
			events.Wait();
			Assert.Contains("Simulated Measurements", run.Screen);
			Assert.Contains("Your sessions have been backed up.", run.Screen);
			Assert.Contains("Which workshop would you like to do?", run.Screen);
			Assert.Contains("Sent: <C Cmd='UserChoice' Value='ExtendedMindfulness' />", run.Log);
			Assert.Contains("Open ExtendedMindfulness", run.Log);
		}
	}
}
