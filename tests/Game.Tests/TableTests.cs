/*
 * Gives the table helpers shared by the other test classes, then tests play at the Rookie Table.
 * AtTheTable and SitAtTheRookieTable seat a player, Answer plays one turn, and PlayToTheWinner
 * plays a hand to its end. Fast is one shared server that is created on first use; tests that need
 * other settings start their own server in a using block. Several tests wait for a list of texts
 * and then branch on which one appeared.
 */
using System.Linq;
using Xunit;

/// <summary>The poker table: buying in, the hands the server stand-in deals, the moves, leaving.</summary>
public class TableTests
{
	/// <summary>
	/// Created once on first use and never disposed here, unlike the servers that tests start in
	/// using blocks.
	/// </summary>
	private static ServerRun fast;

	/// <summary>A server stand-in whose NPCs move quickly.</summary>
	public static ServerRun Fast
	{
		// The short NPC and next-hand delays keep the hands quick.
		get { return fast ?? (fast = new ServerRun("NPC_DELAY=50", "NEXT_HAND_DELAY=500")); }
	}

	/// <summary>A new player who has bought in at the Rookie Table with the window's amount, or its minimum.</summary>
	public static GameRun AtTheTable(string device, ServerRun server = null, bool minimum = false)
	{
		GameRun game = BootTests.NewPlayerInTheCity(device, (server ?? Fast).Address);
		SitAtTheRookieTable(game, device, minimum);
		return game;
	}

	/// <summary>Buys in at the Rookie Table, from the city, with the window's amount, or its minimum.</summary>
	public static void SitAtTheRookieTable(GameRun game, string device, bool minimum = false)
	{
		game.Do("click " + game.Holder("\"Rookie Table\"") + "/Thumb");
		game.WaitFor("BuyInWindow(Clone)");
		if (minimum)
			game.Do("slide BuyInSlider 0");
		game.Do("click BtnBuyIn");
		// Seat names show the first six letters, so device names must have at least six
		// characters, or Substring throws.
		game.WaitFor("Name  \"" + device.Substring(0, 6) + "\"");
	}

	/// <summary>Waits for the player's turn and answers it with the first of the buttons offered.</summary>
	public static string Answer(GameRun game, params string[] buttons)
	{
		string screen = game.WaitFor("ButtonList");
		// The buttons are tried in the order given, so check is used before call; First throws if
		// none of them is offered.
		string button = buttons.First(b => screen.Contains(b + "(Clone)"));
		game.Do("click " + button + "(Clone)");
		return button;
	}

	/// <summary>Checks or calls at each turn until the hand's winner is told.</summary>
	public static void PlayToTheWinner(GameRun game)
	{
		while (!game.WaitFor("ButtonList", " won $").Contains(" won $")) Answer(game, "BtnCheck", "BtnCall");
	}

	[Fact]
	public void BuyingInSeatsThePlayerWithTheNpcs()
	{
		GameRun game = BootTests.NewPlayerInTheCity("buyer-one", Fast.Address);
		game.Do("click " + game.Holder("\"Rookie Table\"") + "/Thumb");
		string screen = game.WaitFor("BuyInWindow(Clone)");
		// For a new player with $20,000, the window opens at this slider position and amount, and
		// that amount then shows as the seat's cash.
		Assert.Contains("BuyInSlider  [slider 0.445]", screen);
		Assert.Contains("Chips  \"$9,460\"", screen);
		game.Do("click BtnBuyIn");
		game.WaitFor("\"Welcome to / Rookie Table\"");
		screen = game.WaitFor("Name  \"Chip\"");
		foreach (string npc in new[] { "Ace", "Bluff", "Chip" }) Assert.Contains("Name  \"" + npc + "\"", screen);
		// The search starts from the player's seat, so the cash found is the player's, not an
		// NPC's.
		Assert.Contains("UserCash  \"9,460\"", game.WaitFor("Name  \"buyer-\"").Substring(game.Screen.IndexOf("Name  \"buyer-\"")));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AHandIsDealtPlayedAndWon()
	{
		GameRun game = AtTheTable("table-hand");
		string screen = game.WaitFor("ButtonList");
		Assert.Contains("BtnFold(Clone)", screen);
		game.WaitFor("UserCard2\n              CardFront  [image card_");
		while (!(screen = game.WaitFor("ButtonList", " won $")).Contains(" won $"))
		{
			string played = Answer(game, "BtnCheck", "BtnCall");
			// The seat's status is the button name without its "Btn", so "BtnCheck" shows as
			// "Check".
			game.WaitFor("Status  \"" + played.Substring(3) + "\"");
		}
		// The winner is announced after the river, so all five table cards are dealt.
		Assert.Contains("TableCard5", screen);
		// A hand gives 10 or 20 XP.
		Assert.Matches("XP  \"\\+(10|20)\"", game.WaitFor("XPUpdate(Clone)"));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void TheRaiseSliderFoldAndAllInAreSentAndShownOnTheSeat()
	{
		GameRun game = AtTheTable("table-moves");
		string screen = game.WaitFor("Label  \"Raise $");
		string raise = System.Text.RegularExpressions.Regex.Match(screen, "Raise \\$(\\d+)").Groups[1].Value;
		game.Do("click RaisePlus");
		// Each plus step adds 20 to the raise, and minus takes it back.
		Assert.Contains("Label  \"Raise $" + (int.Parse(raise) + 20) + "\"", game.Screen);
		game.Do("click RaiseMinus");
		Assert.Contains("Label  \"Raise $" + raise + "\"", game.Screen);
		game.Do("click BtnRaise(Clone)");
		game.WaitFor("Status  \"Raise\"");
		game.WaitFor("BtnFold(Clone)");
		game.Do("click BtnFold(Clone)");
		game.WaitFor("Status  \"Fold\"");
		game.WaitFor(" won $");
		game.WaitFor("BtnRaise(Clone)");
		// Moving the slider to its end turns the raise into an all-in.
		game.Do("slide RaiseSlider 1");
		Assert.Contains("SliderLabel  \"ALL-IN\"", game.Screen);
		game.Do("click BtnRaise(Clone)");
		game.WaitFor("Status  \"All-In\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void ATickedFoldAnswersTheNextTurnByItself()
	{
		GameRun game = AtTheTable("table-pre");
		string screen;
		// Turns are answered until the fold checkbox shows unticked outside the player's turn.
		while ((screen = game.WaitFor("CbFold  [toggle off]", "ButtonList")).Contains("ButtonList"))
			Answer(game, "BtnCheck", "BtnCall");
		game.Do("click CbFold");
		game.WaitFor("Status  \"Fold\"");
		// The fold is played without the action buttons ever appearing.
		Assert.DoesNotContain("ButtonList", game.Screen);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void ABustedPlayerSeesRejoinAndBuysInAgain()
	{
		// A fixed seed gives a repeatable deal, in which a minimum all-in leaves the player with
		// no chips.
		using (ServerRun server = new ServerRun("NPC_DELAY=50", "NEXT_HAND_DELAY=500", "SEED=7"))
		{
			GameRun game = AtTheTable("table-bust", server, true);
			game.WaitFor("BtnRaise(Clone)");
			game.Do("slide RaiseSlider 1");
			game.Do("click BtnRaise(Clone)");
			game.WaitFor("BtnRejoin  [button]");
			game.Do("click BtnRejoin");
			game.WaitFor("BuyInWindow(Clone)");
			game.Do("slide BuyInSlider 0");
			game.Do("click BtnBuyIn");
			// Buying in again at the minimum gives 1,000.
			game.WaitFor("UserCash  \"1,000\"");
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void BackAsksBeforeLeavingTheRoom()
	{
		GameRun game = AtTheTable("table-leave");
		game.Do("click BtnBack");
		game.WaitFor("\"Are you sure you want to leave the room?\"");
		// The first button stays in the room; the second, clicked later, leaves it.
		game.Do("click MessageWindowButton(Clone)#1");
		game.Wait(1);
		Assert.Contains("PokerRoomPanel(Clone)", game.Screen);
		game.Do("click BtnBack");
		game.WaitFor("\"Are you sure you want to leave the room?\"");
		// The log length is noted before the confirm, so that the leave request is looked for only
		// after it.
		int mark = Fast.Log.Count;
		game.Do("click MessageWindowButton(Clone)#2");
		string screen = game.WaitFor("\"Rookie Table\"");
		Assert.DoesNotContain("PokerRoomPanel", screen);
		game.Until(() => Assert.Contains("POST /api/rooms/leave", Fast.Log.Skip(mark)));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void PlayNowSeatsThePlayerWithTheMinimumBuyIn()
	{
		GameRun game = BootTests.NewPlayerInTheCity("table-now", Fast.Address);
		game.Do("click BtnPlayNow");
		game.WaitFor("\"Welcome to / Rookie Table\"");
		// Play Now seats the player with the 1,000 minimum buy-in.
		Assert.Contains("UserCash  \"1,000\"", game.WaitFor("Name  \"table-\""));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void FewChipsOrALowLevelKeepThePlayerFromTheTables()
	{
		// 500 chips is below the 1,000 minimum, and a new player's level 1 is below High Roller's
		// level 2.
		using (ServerRun server = new ServerRun("START_CHIPS=500"))
		{
			GameRun game = BootTests.NewPlayerInTheCity("table-poor", server.Address);
			game.Do("click " + game.Holder("\"High Roller\"") + "/Thumb");
			game.WaitFor("\"Level 2 required to play in this casino\"");
			game.Do("click " + game.Holder("\"Rookie Table\"") + "/Thumb");
			game.WaitFor("\"You do not have enough chips to play in this casino. You need atleast $1,000 Chips to play in this CASINO\"");
			Assert.Contains("Label  \"Buy Chips\"", game.Screen);
			// The second button closes the prompt without going to Buy Chips.
			game.Do("click MessageWindowButton(Clone)#2");
			game.Wait(1);
			game.Do("click BtnPlayNow");
			game.WaitFor("\"You do not have enough chips to join any of the casinos.\"");
			Assert.DoesNotContain("PokerRoomPanel", game.Screen);
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void ASeatedPlayerIsBroughtBackToTheTableAtTheNextStart()
	{
		GameRun game = AtTheTable("table-back");
		// The restart takes the player straight back to the table.
		game.Restart();
		game.WaitFor("\"Welcome to / Rookie Table\"");
		game.WaitFor("Name  \"table-\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void TheRoomLinkComesBackAfterTheServerClosesIt()
	{
		using (ServerRun server = new ServerRun("NPC_DELAY=50", "SOCKET_CLOSE_AFTER=1"))
		{
			GameRun game = AtTheTable("table-link", server);
			// Waits for up to ten seconds for a second "socket join" in the log, which shows that
			// the game joined the room again after the server closed the link.
			for (System.DateTime end = System.DateTime.Now.AddSeconds(10); server.Log.Count(l => l.StartsWith("socket join")) < 2; game.Wait(0.1f))
				Assert.True(System.DateTime.Now < end, "the game did not link to the room again");
			// Linking again also asks the server for the socket address.
			game.Until(() => Assert.Contains("POST /api/rooms/get_socket_address", server.Log));
			Assert.Empty(game.Errors);
		}
	}

	[Fact]
	public void ARoomSilentForFifteenSecondsIsSyncedAgain()
	{
		using (ServerRun server = new ServerRun("NPC_DELAY=50"))
		{
			GameRun game = AtTheTable("table-quiet", server);
			// Splits the screen into seats and picks the big blind's seat.
			System.Func<string, string> bigBlind = screen => screen.Split("SeatItem(Clone)").First(seat => seat.Contains("\"Big Blind\""));
			// At the first turn, the big blind's seat shows no chips in front of it.
			Assert.DoesNotContain("ChipCash", bigBlind(game.WaitFor("ButtonList")));
			// A second join request shows that the game has synced the room again.
			game.Until(() => Assert.True(server.Log.Count(l => l == "POST /api/rooms/join") >= 2, "the game did not sync the silent room"));
			game.Until(() => Assert.Contains("ChipCash", bigBlind(game.Screen)));
			// After the sync, only one fold button is shown.
			Assert.DoesNotContain("BtnFold(Clone)#2", game.WaitFor("ButtonList"));
			Assert.Empty(game.Errors);
		}
	}
}
