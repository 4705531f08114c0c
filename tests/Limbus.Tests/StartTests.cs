/*
 * Runs the program through App.Run scripts to check start-up. With no App set up, the program must
 * log the refused connection and close on its own before the time limit, leaving an empty screen.
 * With a user added, it opens the section the server names and shows that user's name, level and
 * points.
 */
using Xunit;

/// <summary>
/// xUnit does not run tests in parallel when they share a collection, so these tests never overlap
/// other "server" tests.
/// </summary>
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
	public void WithACurrentUserTheProgramOpensTheSectionTheServerNames()
	{
		using (App app = new App())
		{
			app.AddUser("Ann O'Neil");
			App.Output run = App.Run("until Welcome to Limbus 20\nscreen\nquit\n");
			Assert.Contains("Label 432 0 827 107 Welcome to Limbus Section 1: The Limbus Orientation", run.Screen);
			Assert.Contains("Label 1270 10 0 0 Ann O'Neil  -  Level 1 (Novice) - 0 points", run.Screen);
		}
	}
}
