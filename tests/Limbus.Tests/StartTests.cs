using Xunit;

[Collection("server")]
public class StartTests
{
	[Fact]
	public void WithNoServerListeningTheProgramClosesByItself()
	{
		App.Output run = App.Run("wait 20\nscreen\n");
		Assert.False(run.TimedOut);
		Assert.Contains("Connection refused", run.Log);
		Assert.Contains("Closing the application", run.Log);
		Assert.Equal(string.Empty, run.Screen);
	}

	[Fact]
	public void WithNoCurrentUserTheProgramOpensTheChooseUserScreenWithTheServersUsers()
	{
		using (App app = new App())
		{
			app.AddUser("Ann", false);
			app.AddUser("Bob", false);
			App.Output run = App.Run("until Bob 20\nscreen\nquit\n");
			Assert.Contains("Verified", run.Log);
			Assert.Contains("Nav: opening ChooseUser", run.Log);
			Assert.Matches("Button .* Ann", run.Screen);
			Assert.Matches("Button .* Bob", run.Screen);
		}
	}

	[Fact]
	public void WithACurrentUserTheProgramOpensTheSectionTheServerNames()
	{
		using (App app = new App())
		{
			app.AddUser("Ann");
			App.Output run = App.Run("wait 6\nscreen\nquit\n");
			Assert.Contains("Current user found", run.Log);
			Assert.Contains("Nav: opening Coach", run.Log);
		}
	}
}
