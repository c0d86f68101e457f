/*
 * Plays at the Rookie Table against the NPCs to check the social features there: the chat log and
 * messages, gifts to a seated player, invites sent to a friend, the table's leaderboard and
 * screenshots. Befriend is also used by SocialTests to set up friendships through the screens
 * themselves. Some tests mark the server log's length first and then look only at the lines that
 * follow.
 */
using System.IO;
using System.Linq;
using Xunit;

/// <summary>At the table: chat, table gifts, room invites, the table's leaderboard, screenshots.</summary>
public class TableSocialTests
{
	[Fact]
	public void ChatShowsTheTablesActivityAndSendsMessagesAndPhrases()
	{
		ServerRun server = TableTests.Fast;
		GameRun game = TableTests.AtTheTable("chat-player");
		TableTests.Answer(game, "BtnCheck", "BtnCall");
		game.WaitFor("TableCard3");
		// The log length is noted before the chat opens, so that only the requests made after it
		// are checked.
		int mark = server.Log.Count;
		game.Do("click BtnChat");
		game.WaitFor("\"Starting new hand\"");
		string screen = game.WaitFor("Cards  \"");
		// The chat log shows the flop as three rank-and-suit codes.
		Assert.Matches("Cards  \"[2-9TJQKA][shdc] [2-9TJQKA][shdc] [2-9TJQKA][shdc]\"", screen);
		game.Do("click BtnSendMessage");
		// Sending with an empty field makes no send request.
		Assert.DoesNotContain("POST /api/rooms/send_message", server.Log.Skip(mark));
		game.Do("type TxtMessage hello table");
		game.Do("click BtnSendMessage");
		game.WaitFor("Message  \"hello table\"");
		game.WaitGone("PlayerChatPanel(Clone)");
		// The wait ends only when exactly two stats updates have followed the mark.
		game.Until(() => Assert.Equal(2, server.Log.Skip(mark).Count(l => l == "POST /api/stats/update_appstats")));
		game.Do("click BtnChat");
		Assert.Contains("Name  \"chat-player\"\n            Message  \"hello table\"", game.WaitFor("Name  \"chat-player\""));
		game.Do("click ChatPack");
		game.Do("click " + game.Named("\"Good luck!\""));
		game.WaitFor("Message  \"Good luck!\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AGiftIsSentToAnotherPlayerWhenTheChipsCoverIt()
	{
		// With 1,300 chips and the 1,000 minimum buy-in, 300 chips are left outside the table.
		// That covers the $100 gift but not the $400 one.
		using (ServerRun server = new ServerRun("NPC_DELAY=50", "START_CHIPS=1300"))
		{
			// The giftee sits down first; seat names are cut to six letters, so "giftee-b" shows
			// as "giftee".
			TableTests.AtTheTable("giftee-b", server, true);
			GameRun game = TableTests.AtTheTable("giver-a", server, true);
			game.WaitFor("Name  \"giftee\"");
			string seat = game.Holder("Name  \"giftee\"");
			game.Do("click " + seat + "/UserAvatar");
			game.Do("click " + seat + "/PopUp/BtnGift");
			string screen = game.WaitFor("GiftWindow(Clone)");
			Assert.Contains("Value  \"$100\"", screen);
			Assert.Contains("Value  \"$400\"", screen);
			game.Do("click BtnSend");
			game.WaitFor("\"Select Gift\"");
			game.Do("click MessageWindow(Clone)/BtnClose");
			// $400 is more than the 300 chips left, so the send button stays disabled.
			game.Do("click " + game.Holder("Value  \"$400\""));
			Assert.Contains("BtnSend  [button, disabled]", game.Screen);
			game.Do("click " + game.Holder("Value  \"$100\""));
			Assert.Contains("BtnSend  [button]", game.Screen);
			game.Do("click BtnSend");
			// The sent gift shows on the giftee's seat as a drink.
			Assert.Contains("Thumb  [image gift_drink]", game.WaitFor("GiftBox(Clone)"));
			game.WaitGone("GiftWindow(Clone)");
			Assert.Empty(game.Errors);
		}
	}

	/// <summary>Makes two new players friends: the first sends a request from the second's profile, found by a search; the second accepts it.</summary>
	public static void Befriend(string asker, string asked, ServerRun server)
	{
		// The asked player is created first, so that the search can find it.
		GameRun other = BootTests.NewPlayerInTheCity(asked, server.Address);
		GameRun game = BootTests.NewPlayerInTheCity(asker, server.Address);
		game.Do("click Friends");
		game.WaitFor("\"SEARCH\"");
		game.Do("click " + game.Holder("\"SEARCH\"") + "/Tab");
		game.Do("type InputName " + asked);
		game.Do("click BtnSearch");
		game.WaitFor("Name  \"" + asked + "\"");
		game.Do("click VisitProfile");
		game.WaitFor("BtnAddFriend  [button]");
		game.Do("click BtnAddFriend");
		game.WaitFor("\"You have invited " + asked + " to be your friend\"");
		// The asked player's game restarts so that it loads the request that is now waiting.
		other.Restart();
		other.WaitFor("Name  \"" + asked + "\"");
		other.Do("click Friends");
		other.WaitFor("InviteItem(Clone)");
		other.Do("click BtnAccept");
		other.WaitFor("\"You are now friends with " + asker + "\"");
	}

	[Fact]
	public void AFriendIsInvitedToTheRoom()
	{
		ServerRun server = TableTests.Fast;
		Befriend("inviter-a", "invitee-b", server);
		GameRun game = BootTests.ReturningPlayerInTheCity("inviter-a", server.Address);
		TableTests.SitAtTheRookieTable(game, "inviter-a");
		game.Do("click PokerRoomPanel(Clone)/BtnInvite");
		Assert.Contains("TitleLabel  \"INVITE TO ROOM\"", game.WaitFor("Name  \"invitee-b\""));
		game.Do("click RoomInviteItem(Clone)/BtnInvite");
		game.WaitFor("\"You have invited invitee-b to join the room!\"");
		Assert.Empty(game.Errors);
		GameRun invited = BootTests.ReturningPlayerInTheCity("invitee-b", server.Address);
		invited.Until(() => Assert.Contains("NotificationCount  \"", invited.Screen));
		invited.Do("click Notifications");
		invited.WaitFor("\"inviter-a has invited you to play with him in Rookie Table\"");
		invited.Do("click " + invited.Holder("\"inviter-a has invited you to play with him in Rookie Table\"") + "/BtnActionLabel/BtnAction");
		// "invite" is the six-letter seat name of invitee-b, so the invited player is now seated
		// at the table.
		string screen = invited.WaitFor("Name  \"invite\"");
		Assert.Contains("DealerMessage  \"Welcome to / Rookie Table\"", screen);
		// The rejoin button shows, because the invited player has not bought in.
		Assert.Contains("BtnRejoin  [button]", screen);
		Assert.Empty(invited.Errors);
	}

	[Fact]
	public void TheTablesLeaderboardRanksTheDaysWinners()
	{
		GameRun game = TableTests.AtTheTable("board-player");
		TableTests.PlayToTheWinner(game);
		game.Do("click Leaderboard");
		string screen = game.WaitFor("SlNo  \"Rank 1\"");
		Assert.Contains("TitleLabel  \"Rookie Table\"", screen);
		// The day is shown as two digits, a month word and a four-digit year.
		Assert.Matches("Day  \"\\d\\d \\w+ \\d{4}\"", screen);
		game.Do("click " + game.Holder("\"BEST WINS\"") + "/Tab");
		// On the best-wins tab, rank 1 shows a positive amount.
		Assert.Matches("Value  \"[1-9][0-9,]*\"", game.WaitFor("SlNo  \"Rank 1\""));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AScreenshotIsSavedToTheGallery()
	{
		GameRun game = TableTests.AtTheTable("shot-player");
		// The gallery folder may not exist before the first screenshot.
		string[] before = Directory.Exists("/sdcard/QuaneTix/Screenshots") ? Directory.GetFiles("/sdcard/QuaneTix/Screenshots") : new string[0];
		game.Do("click BtnScreenshot");
		game.WaitFor("\"Screenshot is saved to Gallery\"");
		game.WaitFor("UICamera  [sound playing]");
		game.Wait(2);
		string[] saved = Directory.GetFiles("/sdcard/QuaneTix/Screenshots").Except(before).ToArray();
		Assert.Single(saved);
		// No copy of the screenshot is left in the game's data path.
		Assert.Empty(Directory.GetFiles(game.DataPath, "QuaneTix*.png"));
		File.Delete(saved[0]);
		Assert.Empty(game.Errors);
	}
}
