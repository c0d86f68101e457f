/*
 * Covers the rest of the city screen and its HUD on top of BootTests' helpers. Each test brings a
 * fresh player to the city under its own device name, works a window through click and type
 * commands, then checks the screen text, the run's Reports (opened links, vibration) and its
 * Errors. Most tests run against TableTests.Fast; those that need a player who joined long ago use
 * Aged. The login tests set process-wide environment variables before the run starts, so a later
 * test that sets the same variable replaces the value.
 */
using System;
using System.Linq;
using Xunit;

/// <summary>The rest of the HUD and the city: chips, bonuses and offers, settings, linked logins, help, feedback, prompts.</summary>
public class HudTests
{
	/// <summary>
	/// The property fills this on first read, and every later test in the process reuses that same
	/// server; it is not disposed here.
	/// </summary>
	private static ServerRun aged;

	private static ServerRun Server
	{
		// This is the same server that TableTests uses as Fast, so its log also holds requests
		// from those tests.
		get { return TableTests.Fast; }
	}

	/// <summary>A server stand-in whose new players joined a month and a day ago.</summary>
	private static ServerRun Aged
	{
		get { return aged ?? (aged = new ServerRun("NPC_DELAY=50", "NEXT_HAND_DELAY=500", "JOINED_AGO=2678400")); }
	}

	/// <summary>Opens the options and adds a login through the login window's button.</summary>
	internal static void AddLogin(GameRun game, string button, string via)
	{
		// The options are opened only when the add-login button is not already shown, so two calls
		// in a row work, the second reusing the open options.
		if (!game.Screen.Contains("BtnAddLogin")) game.Do("click Settings");
		game.WaitFor("BtnAddLogin");
		game.Do("click BtnAddLogin");
		game.WaitFor("LoginWindow(Clone)");
		game.Do("click " + button);
		game.WaitFor("via " + via);
	}

	[Fact]
	public void TheMarketSellsChipPacksOnlyWhenTheStorePays()
	{
		GameRun game = BootTests.NewPlayerInTheCity("market-buyer", Server.Address);
		game.Do("click Market");
		string screen = game.WaitFor("MarketItem(Clone)#2");
		foreach (string shown in new[] { "Name  \"Small Pack\"", "Description  \"10,000 Chips\"", "BtnBuy  \"$0.99\"  [button]", "Name  \"Big Pack\"", "BtnBuy  \"$4.99\"  [button]" })
			Assert.Contains(shown, screen);
		// Without a paid answer the purchase is cancelled and the chips stay at 20,000; after
		// AnswerPaid the same button buys the 10,000-chip pack: 20,000 + 10,000 = 30,000.
		game.Do("click MarketItem(Clone)#1/BtnBuy");
		game.WaitFor("\"Purchase was cancelled\"");
		Assert.Contains("Value  \"$20,000\"", game.Screen);
		game.AnswerPaid();
		game.Do("click MarketItem(Clone)#1/BtnBuy");
		game.WaitFor("\"You have bought Small Pack and have received 10,000 Chips\"");
		game.WaitFor("Value  \"$30,000\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void FreeChipsAreCollectedOnceForEachReward()
	{
		GameRun game = BootTests.NewPlayerInTheCity("free-chips", Server.Address);
		game.Do("click Market");
		SocialTests.Tab(game, "GET CHIPS");
		game.WaitFor("FreeChipsButton(Clone)#2");
		// The click target comes from game.Holder applied to the entry's label text, not from a
		// fixed clone number.
		game.Do("click " + game.Holder("\"Rate the game / $500\""));
		string screen = game.WaitFor("\"You have collected / 500 Chips!\"");
		Assert.Contains("[button, disabled]\n                Label  \"Rate the game / Claimed\"", screen);
		Assert.Contains("OpenURL https://play.google.com/store/apps/details?id=com.example.games.slots", game.Reports);
		game.Do("click MessageWindowButton(Clone)");
		game.WaitFor("Value  \"$20,500\"");
		game.Do("click ScrollWindowFSWT(Clone)/BtnClose");
		game.Do("click Market");
		SocialTests.Tab(game, "GET CHIPS");
		// On reopening, the claimed entry is gone; waiting for the Like entry first makes sure the
		// list is drawn before its absence is checked.
		Assert.DoesNotContain("Rate the game", game.WaitFor("\"Like us / $500\""));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void TheHourlyBonusIsCollectedOnceTheHourHasPassed()
	{
		GameRun game = BootTests.NewPlayerInTheCity("hourly-player", Aged.Address);
		// On the Aged server the hourly bonus is ready at once: 20,000 + 100 = 20,100. The timer
		// then restarts, and the pattern accepts 01:00:00 or up to ten seconds less for the delay
		// before the screen is read.
		Assert.Contains("LbTime  \"$100\"", game.WaitFor("LbTitle  \"Collect / Bonus\""));
		game.Do("click HourBonusPanel/BtnClaim");
		game.WaitFor("Value  \"$20,100\"");
		game.Until(() =>
		{
			Assert.Matches("LbTime  \"(01:00:00|00:59:5\\d)\"", game.Screen);
			Assert.Contains("LbTitle  \"Hourly / Bonus\"\n        BtnClaim  [button, disabled]", game.Screen);
		});
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void OfferWindowsOnEnteringTheCityAreClaimedAndThenStayAway()
	{
		GameRun game = BootTests.NewPlayerInTheCity("offer-taker", Server.Address);
		game.Restart();
		// The restart brings three offer windows in a fixed order: hourly, daily, then welcome.
		// Claiming all three ends at 23,100, that is 3,100 over the 20,000 start: 100 from the
		// hourly bonus and 3,000 from the other two.
		game.WaitFor("Title  \"Hourly Bonus\"");
		game.Do("click DailyBonusWindow(Clone)/BtnClaim");
		game.WaitFor("\"You have collected 100 Chips! / Collect bigger bonuses on higher levels!\"");
		game.WaitFor("Title  \"Daily Bonus\"");
		game.Do("click DailyBonusWindow(Clone)/BtnClaim");
		Assert.Contains("Validity  \"Offer expires in ", game.WaitFor("Title  \"Welcome Offer\""));
		game.Do("click DailyBonusWindow(Clone)/BtnClaim");
		game.WaitFor("Value  \"$23,100\"");
		// A second restart must show none of the three, even after three more seconds in the city.
		game.Restart();
		game.WaitFor("\"Rookie Table\"");
		game.Wait(3);
		Assert.DoesNotContain("DailyBonusWindow(Clone)", game.Screen);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void SettingsSwitchAtOnceAndAreKeptAfterARestart()
	{
		GameRun game = BootTests.NewPlayerInTheCity("settings-player", Server.Address);
		// The mark is taken before the first toggle, so the settings request counts whether it
		// goes out at the clicks or after the restart.
		int mark = Server.Log.Count;
		game.Do("click Settings");
		Assert.Contains("BtnSound  [button]  [sprite BtnRed]\n                Label  \"On\"\n              Icon  [sprite VolumeOn]", game.WaitFor("BtnPushNotify"));
		// One click each turns all four from On to Off; the looping sound must stop and no Vibrate
		// report may follow.
		foreach (string button in new[] { "BtnSound", "BtnMusic", "BtnVibrate", "BtnPushNotify" }) game.Do("click " + button);
		Assert.DoesNotContain("[sound playing, looped]", game.Screen);
		Assert.DoesNotContain("Vibrate", game.Reports);
		game.Restart();
		BootTests.CloseTheCitysWindows(game);
		game.Until(() => Assert.Contains("POST /api/settings/set", Server.Log.Skip(mark)));
		game.Do("click Settings");
		string screen = game.WaitFor("BtnPushNotify");
		foreach (string icon in new[] { "VolumeOff", "MusicOff", "VibrateOff", "notiOff" }) Assert.Contains("Label  \"Off\"\n              Icon  [sprite " + icon + "]", screen);
		Assert.DoesNotContain("[sound playing, looped]", screen);
		game.Do("click BtnVibrate");
		Assert.Contains("Icon  [sprite VibrateOn]", game.Screen);
		Assert.Contains("Vibrate", game.Reports);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AFacebookLoginIsLinkedAndSignsInAfterALogOut()
	{
		Environment.SetEnvironmentVariable("GAME_FACEBOOK_ID", "fb-of-facebook-linker");
		GameRun game = BootTests.NewPlayerInTheCity("facebook-linker", Server.Address);
		AddLogin(game, "FbLogin", "Facebook");
		// Adding a login keeps the device login listed; after a log-out the city's controls are
		// gone, and the added login signs the same player back in.
		Assert.Contains("via Device", game.Screen);
		game.Do("click BtnLogout");
		game.WaitFor("LoginWindow(Clone)");
		game.Wait(2);
		Assert.DoesNotContain("PlayModeComponents", game.Screen);
		game.Do("click FbLogin");
		game.WaitFor("Name  \"facebook-linker\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AGoogleLoginOfAnotherPlayerIsRefusedAndSignsInAsThatPlayer()
	{
		// The Google id is first linked to one player, then offered by a second: the link is
		// refused with the owner's name, and signing in with it after a log-out lands in the
		// owner's account.
		Environment.SetEnvironmentVariable("GAME_GOOGLE_ID", "gg-of-google-owner");
		AddLogin(BootTests.NewPlayerInTheCity("google-owner", Server.Address), "BtnGoogleLogin", "Google");
		GameRun game = BootTests.NewPlayerInTheCity("google-other", Server.Address);
		game.Do("click Settings");
		game.Do("click BtnAddLogin");
		game.WaitFor("LoginWindow(Clone)");
		game.Do("click BtnGoogleLogin");
		Assert.Contains("Title  \"Login Already In Use!\"", game.WaitFor("\"Account is already getting used for 'google-owner'\""));
		game.Do("click MessageWindowButton(Clone)");
		Assert.DoesNotContain("via Google", game.Screen);
		game.Do("click BtnLogout");
		game.WaitFor("LoginWindow(Clone)");
		game.Do("click BtnGoogleLogin");
		game.WaitFor("Name  \"google-owner\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void ALinkedLoginIsRemovedButNotThePrimaryOne()
	{
		Environment.SetEnvironmentVariable("GAME_FACEBOOK_ID", "fb-of-login-remover");
		Environment.SetEnvironmentVariable("GAME_GOOGLE_ID", "gg-of-login-remover");
		GameRun game = BootTests.NewPlayerInTheCity("login-remover", Server.Address);
		AddLogin(game, "FbLogin", "Facebook");
		AddLogin(game, "BtnGoogleLogin", "Google");
		// Removing the device login, the primary one, is refused even after confirming; removing
		// the Facebook login is confirmed with the second button and restarts from the splash,
		// leaving only Google linked.
		game.Do("click " + game.Holder("via Device") + "/BtnRemove");
		game.WaitFor("\"Are you sure you want unlink this account?\"");
		game.Do("click MessageWindowButton(Clone)#2");
		game.WaitFor("\"This is your PRIMARY account access... can't be removed\"");
		game.Do("click MessageWindowButton(Clone)");
		game.Do("click " + game.Holder("via Facebook") + "/BtnRemove");
		game.WaitFor("\"Are you sure you want unlink this account?\"");
		game.Do("click MessageWindowButton(Clone)#2");
		game.WaitFor("SplashScreen(Clone)");
		BootTests.CloseTheCitysWindows(game);
		game.Until(() => Assert.Contains("Name  \"login-remover\"", game.Screen));
		game.Do("click Settings");
		Assert.DoesNotContain("via Facebook", game.WaitFor("via Google"));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void HelpShowsTheHandsTheButtonsAndTheQuestions()
	{
		GameRun game = BootTests.NewPlayerInTheCity("help-reader", Server.Address);
		game.Do("click Help");
		// Waiting for the tenth hand item ensures the whole list is drawn before the first entry
		// is checked.
		game.WaitFor("PokerHandItem(Clone)#10");
		game.WaitFor("Name  \"1. Royal Flush\"\n                Cards\n                  Card1  [image card_As]");
		SocialTests.Tab(game, "BUTTONS");
		Assert.Contains("Description  \"Fold: give up the hand\"", game.WaitFor("ButtonHelpItem(Clone)#2"));
		SocialTests.Tab(game, "FAQ");
		Assert.Contains("Description  \"Collect bonuses.\"", game.WaitFor("Name  \"How do I get chips?\""));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void FeedbackShowsTheReleaseNotesTheLinksAndTheFeedbackWall()
	{
		GameRun game = BootTests.NewPlayerInTheCity("feedback-giver", Server.Address);
		game.Do("click Feedback");
		string screen = game.WaitFor("ReleaseNoteItem(Clone)");
		Assert.Contains("Message  \"Build 0.0.19 plays against the server stand-in.\"", screen);
		Assert.Matches("Info  \"Build 0\\.0\\.19 UserID #u\\d+\"", screen);
		foreach (string link in new[] { "BtnRate", "BtnEmail", "BtnWiki", "BtnLike" }) game.Do("click " + link);
		// Reports must hold exactly these four links in click order; each mail link is cut just
		// after its encoded '#', since the user number after it differs from run to run.
		Assert.Equal(new[] { "OpenURL https://play.google.com/store/apps/details?id=com.example.games.slots", "OpenURL mailto:dev@gameserver.example?subject=dtcasino%20%23", "OpenURL http://helpdesk.gameserver.example/support/discussions", "OpenURL https://www.facebook.com/ExampleGamePage" },
			game.Reports.Select(r => r.StartsWith("OpenURL mailto") ? r.Substring(0, r.IndexOf("%23") + 3) : r));
		SocialTests.Tab(game, "FEEDBACKS");
		game.Do("type FeedPostWidget(Clone)/TxtMessage more tables please");
		game.Do("click BtnPostComment");
		Assert.Contains("UserName  \"feedback-giver\"", game.WaitFor("Message  \"more tables please\""));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void TheRatePromptComesAfterAMonthAndPlayAndAsksForSuggestions()
	{
		// On the Aged server the prompt comes after one played hand and a return to the city. The
		// first button accepts, and the second then opens a suggestion mail. A later start of the
		// same player sends rate_game and shows no prompt.
		GameRun game = TableTests.AtTheTable("rate-player", Aged);
		TableTests.PlayToTheWinner(game);
		game.WaitFor("XPUpdate(Clone)");
		game.Do("click BtnBack");
		game.WaitFor("\"Are you sure you want to leave the room?\"");
		game.Do("click MessageWindowButton(Clone)#2");
		BootTests.CloseTheCitysWindows(game);
		game.WaitFor("\"Like DOWNTOWN CASINO - Holdem Poker?\"");
		game.Do("click MessageWindowButton(Clone)#1");
		game.WaitFor("\"Thanks for rating. Like to share any suggestions to improve the game further?\"");
		game.Do("click MessageWindowButton(Clone)#2");
		Assert.Matches("OpenURL mailto:dev@gameserver\\.example\\?subject=dtcasino%20%23u\\d+%20suggestion", string.Join("\n", game.Reports));
		game = BootTests.ReturningPlayerInTheCity("rate-player", Aged.Address);
		game.Wait(2);
		game.Until(() => Assert.Contains("POST /api/user/rate_game", Aged.Log));
		Assert.DoesNotContain("Like DOWNTOWN CASINO", game.Screen);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void TheSisterAppPromoComesAtMostOnceADay()
	{
		// A restart on the same day must not bring the promo back, checked after three seconds in
		// the city.
		GameRun game = BootTests.NewPlayerInTheCity("promo-player", Server.Address);
		game.Restart();
		game.WaitFor("\"Rookie Table\"");
		game.Wait(3);
		Assert.DoesNotContain("DTCPokerPromoWindow(Clone)", game.Screen);
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void TheCityMapIsNotYetAvailable()
	{
		GameRun game = BootTests.NewPlayerInTheCity("map-reader", Server.Address);
		game.Do("click PlayModeComponents(Clone)/CityMap");
		Assert.Contains("Title  \"City Map\"", game.WaitFor("\"Feature not yet available!\""));
	}
}
