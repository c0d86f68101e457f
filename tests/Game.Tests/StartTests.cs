/*
 * Starts the game with no server to check what works offline. It tests the splash that keeps
 * waiting to connect, the debug switches whose state survives a restart, and the exit prompt that
 * the back key brings up.
 */
using Xunit;

/// <summary>The start (B01, B02), the debug console (B18) and the exit prompt (A48), with no server running.</summary>
public class StartTests
{
	[Fact]
	public void TheSplashShowsTheBuildAndWaitsForTheServer()
	{
		GameRun game = new GameRun(GameRun.NoServer());
		game.Wait(0.5f);
		string screen = game.WaitFor("\"Build 0.0.19\"");
		Assert.Contains("Text  \"Connecting...\"", screen);
		// With no server, the progress bar stays at width 0, and the splash still says it is
		// connecting five seconds later.
		Assert.Contains("ProgressFiller  [width 0]", screen);
		game.Wait(5);
		Assert.Contains("\"Connecting...\"", game.Screen);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void ADebugSwitchTurnedOffStaysOffAfterARestart()
	{
		GameRun game = new GameRun(GameRun.NoServer());
		game.WaitFor("\"fps\"");
		game.Wait(1);
		Assert.Equal("", game.Do("click " + game.Holder("\"fps\"")));
		Assert.Contains(game.Holder("\"fps\"") + "  [toggle off]", game.Screen);
		// Restart keeps the saved settings, so fps stays off while the console switch stays on.
		game.Restart();
		game.WaitFor("\"fps\"");
		game.Wait(1);
		Assert.Contains(game.Holder("\"fps\"") + "  [toggle off]", game.Screen);
		Assert.Contains(game.Holder("\"console\"") + "  [toggle on]", game.Screen);
	}

	[Fact]
	public void BackOnTheSplashAsksBeforeQuitting()
	{
		GameRun game = new GameRun(GameRun.NoServer());
		game.WaitFor("\"Connecting...\"");
		game.Do("click Mask(Clone)");
		game.Wait(1);
		Assert.Contains("\"Connecting...\"", game.Screen);
		game.Do("back");
		game.WaitFor("\"Are you sure you want to exit the game?\"");
		// The first button closes the prompt; the second one, clicked later, asks the game to
		// quit.
		game.Do("click MessageWindowButton(Clone)#1");
		game.Wait(1);
		Assert.DoesNotContain("exit the game", game.Screen);
		game.Do("back");
		game.WaitFor("\"Are you sure you want to exit the game?\"");
		game.Do("click MessageWindowButton(Clone)#2");
		Assert.True(game.QuitRequested);
		Assert.Empty(game.Errors);
	}
}
