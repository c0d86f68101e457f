/*
 * Drives the game through a GameRun connected to a ServerRun. Each test sends text commands with
 * Do, blocks on text in the rendered screen with WaitFor, then checks that screen, the server's
 * request log, the run's Reports and its Errors. Tests on ServerRun.Shared record the log length
 * first and read only later requests; tests that need other server settings start and dispose
 * their own. The public static helpers bring a player to the city and are reused by other test
 * classes.
 */
using System.Linq;
using Xunit;

/// <summary>The start-up chain from the splash to the city, against the server stand-in.</summary>
public class BootTests
{
	/// <summary>Runs a first start of a new player up to the city, answering the first-run windows and closing the offers.</summary>
	public static GameRun NewPlayerInTheCity(string device, string server = null)
	{
		GameRun game = new GameRun(server ?? ServerRun.Shared.Address, device);
		game.WaitFor("AvatarWindow(Clone)");
		game.Do("click AvatarItem(Clone)#1/AvatarItem");
		game.WaitFor("NameWindow(Clone)");
		game.Do("type NameWindow(Clone)/Name " + device);
		game.Do("click BtnSave");
		game.WaitFor("DTCPokerPromoWindow(Clone)");
		game.Do("click BtnLater");
		// A first start opens three offer windows one after another; each is waited for and
		// closed, with Wait(1) so the next can open.
		for (int offer = 0; offer < 3; offer++)
		{
			game.WaitFor("DailyBonusWindow(Clone)");
			game.Do("click DailyBonusWindow(Clone)/BtnClose");
			game.Wait(1);
		}
		game.WaitFor("Name  \"" + device + "\"");
		return game;
	}

	/// <summary>Starts the game of a player who has played before, up to the city, closing the windows that open there.</summary>
	public static GameRun ReturningPlayerInTheCity(string device, string server)
	{
		GameRun game = new GameRun(server, device);
		CloseTheCitysWindows(game);
		return game;
	}

	/// <summary>Waits for the city and closes the promotion and offer windows that open there.</summary>
	public static void CloseTheCitysWindows(GameRun game)
	{
		// The table name marks the city; Wait(2) then lets the arrival windows appear, since the
		// loop below stops at the first screen that shows neither of them.
		game.WaitFor("\"Rookie Table\"");
		game.Wait(2);
		for (string screen = game.Screen; screen.Contains("DTCPokerPromoWindow(Clone)") || screen.Contains("DailyBonusWindow(Clone)"); screen = game.Screen)
		{
			game.Do(screen.Contains("DTCPokerPromoWindow(Clone)") ? "click BtnLater" : "click DailyBonusWindow(Clone)/BtnClose");
			game.Wait(1);
		}
	}

	[Fact]
	public void AFirstStartDownloadsTheTablesSignsInWithTheDeviceAndShowsTheCity()
	{
		ServerRun server = ServerRun.Shared;
		// Log entries before this mark come from earlier runs on the shared server.
		int mark = server.Log.Count;
		GameRun game = new GameRun(server.Address, "boot-first");
		string screen = game.WaitFor("AvatarWindow(Clone)");
		game.Until(() =>
		{
			string[] asked = server.Log.Skip(mark).ToArray();
			// The first four requests after the mark must be exactly these, in this order; the
			// push registration may come at any later point.
			Assert.Equal(new[] { "GET /boot/bootloader.json", "GET /media/standin/bootstrap.json", "GET /media/standin/items.json", "POST /api/user/get" }, asked.Take(4));
			Assert.Contains("POST /api/push/register", asked);
		});
		game.WaitFor("\"Rookie Table\"");
		game.Until(() => Assert.Contains("POST /api/accounts/update_info", server.Log.Skip(mark)));
		// These checks read the screen captured when the avatar window appeared, so the default
		// name, the 20,000 chips, level 1 and both tables were already shown behind it.
		Assert.Matches("Name  \"Player \\d+\"", screen);
		Assert.Contains("Value  \"$20,000\"", screen);
		Assert.Contains("Level  \"1\"", screen);
		Assert.Contains("Name  \"Rookie Table\"\n          BtnSelectLabel  \"$1,000\"", screen);
		Assert.Contains("Name  \"High Roller\"\n          BtnSelectLabel  \"Level 2\"", screen);
		Assert.Contains("UICamera  [sound playing, looped]", screen);
		Assert.True(System.IO.File.Exists(game.DataPath + "/manifest.json"));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AFailedDownloadAnswersItsCallersAndIsTriedAgain()
	{
		ServerRun server = ServerRun.Shared;
		GameRun game = new GameRun(server.Address, "boot-missing");
		game.WaitFor("AvatarWindow(Clone)");
		int answered = 0;
		for (int call = 0; call < 2; call++)
			game.Static("Assets", "get_texture", server.Address + "/missing.png", game.Callable(args => answered += args[0] == null ? 1 : 100));
		game.Until(() => Assert.Equal(2, answered));
		// A third request after the failure must fetch again, which shows as a second GET of the
		// same path.
		game.Static("Assets", "get_texture", server.Address + "/missing.png", game.Callable(args => null));
		game.Until(() => Assert.Equal(2, server.Log.Count(l => l == "GET /missing.png")));
		game.Until(() =>
		{
			// The sound request sits inside the Until body, so it is sent anew each time that body
			// runs, until two GETs of the missing file are logged.
			game.Static("Assets", "get_audio", server.Address + "/missing.ogg", game.Callable(args => null));
			Assert.True(server.Log.Count(l => l == "GET /missing.ogg") >= 2, "a failed sound was not fetched again");
		});
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void ASecondStartRestoresTheSessionAndDownloadsNothing()
	{
		ServerRun server = ServerRun.Shared;
		GameRun game = NewPlayerInTheCity("boot-again");
		// The mark follows the first start, so the checks below see only the restart's requests:
		// the boot file again, but neither media file.
		int mark = server.Log.Count;
		game.Restart();
		string screen = game.WaitFor("\"Welcome Back / boot-again\"");
		Assert.DoesNotContain("AvatarWindow", screen);
		game.WaitFor("\"Rookie Table\"");
		string[] asked = server.Log.Skip(mark).ToArray();
		Assert.Contains("GET /boot/bootloader.json", asked);
		Assert.DoesNotContain("GET /media/standin/bootstrap.json", asked);
		Assert.DoesNotContain("GET /media/standin/items.json", asked);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AFirstRunChoosesAnAvatarAndAName()
	{
		GameRun game = new GameRun(ServerRun.Shared.Address, "boot-name");
		game.WaitFor("\"Welcome to Downtown Vegas! First, choose your identity in the city!\"");
		game.WaitFor("AvatarWindow(Clone)");
		game.Do("click AvatarItem(Clone)#2/AvatarItem");
		Assert.Matches("Name  \\[input \"Bluff\\d+\"\\]", game.WaitFor("NameWindow(Clone)"));
		game.Do("type NameWindow(Clone)/Name ");
		game.Do("click BtnSave");
		game.WaitFor("\"The name cannot be left blank\"");
		game.Do("click MessageWindowButton(Clone)");
		game.Do("type NameWindow(Clone)/Name Doc Holliday");
		game.Do("click BtnSave");
		game.WaitFor("Name  \"Doc Holliday\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AnOlderVersionIsAskedToUpdate()
	{
		// This private server has its own settings and is disposed at the end of the block,
		// leaving the shared one untouched.
		using (ServerRun server = new ServerRun("MIN_VERSION_CODE=20"))
		{
			GameRun game = new GameRun(server.Address, "boot-old");
			game.WaitFor("\"Update Available! Please update to the latest version of the game from the store.\"");
			game.Do("click MessageWindowButton(Clone)");
			game.WaitFor("\"Please restart after the game update\"");
			Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.games.slots", game.Reports);
			Assert.DoesNotContain("POST /api/user/get", server.Log);
		}
	}

	[Fact]
	public void ASuspendedPlayerSeesTheSuspensionAfterEachButton()
	{
		using (ServerRun server = new ServerRun("BLOCKED_LOGINS=boot-blocked"))
		{
			GameRun game = new GameRun(server.Address, "boot-blocked");
			game.WaitFor("This account has been permanently suspended");
			// The second button opens a mail link and leaves the suspension message up; the first
			// then asks to quit, and the city never appears.
			game.Do("click MessageWindowButton(Clone)#2");
			Assert.Contains("OpenURL mailto:dev@gameserver.example?subject=dtcasino%20%23u", string.Join("\n", game.Reports));
			game.Wait(1);
			Assert.Contains("This account has been permanently suspended", game.Screen);
			game.Do("click MessageWindowButton(Clone)#1");
			Assert.True(game.QuitRequested);
			Assert.DoesNotContain("CityTableSelectPanel", game.Screen);
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void TheGameChecksForUpdatesEveryTwentySeconds()
	{
		ServerRun server = ServerRun.Shared;
		GameRun game = NewPlayerInTheCity("boot-sync");
		int mark = server.Log.Count;
		// Waiting 41 after the mark covers checks near 20 and 40, and Equal demands exactly two,
		// so a missing check or an extra one fails.
		game.Wait(41);
		game.Until(() => Assert.Equal(2, server.Log.Skip(mark).Count(l => l == "POST /api/user/check_sync")));
	}

	[Fact]
	public void LosingTheNetworkShowsTheConnectivityScreenUntilItComesBack()
	{
		GameRun game = NewPlayerInTheCity("boot-offline");
		game.Do("offline");
		game.WaitFor("ConnectivityScreen(Clone)");
		game.Do("online");
		game.Wait(6);
		Assert.DoesNotContain("ConnectivityScreen(Clone)", game.Screen);
		Assert.Contains("\"Rookie Table\"", game.Screen);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void ComingBackBeforeTheStartIsDoneStartsTheGameAgain()
	{
		ServerRun server = ServerRun.Shared;
		int mark = server.Log.Count;
		GameRun game = new GameRun(server.Address, "boot-pause");
		game.WaitFor("\"Connecting...\"");
		// Pausing and resuming while still connecting must start the boot again, which shows as
		// the boot file fetched twice after the mark.
		game.Do("pause");
		game.Do("resume");
		game.WaitFor("Name  \"Player");
		game.Until(() => Assert.Equal(2, server.Log.Skip(mark).Count(l => l == "GET /boot/bootloader.json")));
		Assert.Empty(game.Errors);
	}
}
