/*
 * Drives the game screen by screen against the shared fast server, to check profiles and walls,
 * friend requests, friends' gifts, player search, referral codes, notifications and the daily
 * leaderboard. Most tests first build their players with BootTests or Befriend. They then reopen
 * one of them as a returning player, so that the data written by the other player is loaded. Every
 * test uses its own player names, because all the tests here share one server and its accounts.
 */
using System.Linq;
using Xunit;

/// <summary>Profiles, walls, friends, friends' gifts, search, referrals, notifications and the daily leaderboard.</summary>
public class SocialTests
{
	/// <summary>
	/// Every test here uses this one server, which TableTests also uses, so a player name must
	/// never be used by two tests.
	/// </summary>
	private static ServerRun Server
	{
		get { return TableTests.Fast; }
	}

	/// <summary>Opens a tab of the window shown, by its caption.</summary>
	internal static void Tab(GameRun game, string caption)
	{
		// The wait comes first because Holder finds the object around a label only once that label
		// is on screen; the tab itself is the holder's "/Tab" child.
		game.WaitFor("\"" + caption + "\"");
		game.Do("click " + game.Holder("\"" + caption + "\"") + "/Tab");
	}

	/// <summary>Finds another player by name (Friends, SEARCH) and opens the profile.</summary>
	private static void VisitProfile(GameRun game, string name)
	{
		game.Do("click Friends");
		Tab(game, "SEARCH");
		game.Do("type InputName " + name);
		game.Do("click BtnSearch");
		// Waiting for the exact name makes sure the result row exists before its VisitProfile
		// button is clicked.
		game.WaitFor("Name  \"" + name + "\"");
		game.Do("click VisitProfile");
		game.WaitFor("TitleLabel  \"Profile\"");
	}

	[Fact]
	public void TheOwnProfileShowsTheStatsAndTheWallTakesPosts()
	{
		// A new player starts with $20,000, level 1 and 0/100 XP, as the list below expects.
		GameRun game = BootTests.NewPlayerInTheCity("wall-owner", Server.Address);
		game.Do("click UserAvatar");
		string screen = game.WaitFor("TitleLabel  \"Profile\"");
		foreach (string shown in new[] { "Name  \"wall-owner\"", "RankName  \"Rookie\"", "Chips  \"$20,000\"", "Level  \"1\"", "XP  \"0/100\"", "Wins  \"0\"", "Winnings  \"$0\"", "\"WALL\"", "\"REPS\"", "EditName  [button]" })
			Assert.Contains(shown, screen);
		// Posting with no text gives a prompt instead of a post.
		game.Do("click BtnPostComment");
		game.WaitFor("\"Please enter the message first!\"");
		// The prompt is closed first, so that the next typing reaches the wall's input field.
		game.Do("click MessageWindowButton(Clone)");
		game.Do("type FeedPostWidget(Clone)/TxtMessage what a badword day");
		game.Do("click BtnPostComment");
		// The post comes back with the flagged word masked, and it is shown under the author's own
		// name.
		Assert.Contains("UserName  \"wall-owner\"", game.WaitFor("Message  \"what a b*****d day\""));
		Tab(game, "REPS");
		// The REPS tab shows progress toward the first achievement, which starts at 0 of 1.
		game.WaitFor("Next  \"Next >> First Win: 0 / 1\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AnotherPlayersProfileOffersAddFriendThenSaysAlreadyFriends()
	{
		// Befriend creates both accounts, so profile-a is then opened as a returning player.
		TableSocialTests.Befriend("profile-a", "profile-b", Server);
		GameRun game = BootTests.ReturningPlayerInTheCity("profile-a", Server.Address);
		VisitProfile(game, "profile-b");
		// The four checks sit in one block handed to Until, so they are judged on the same screen
		// text.
		game.Until(() =>
		{
			string screen = game.Screen;
			Assert.Contains("BtnAddFriendLabel  \"Already Friends\"", screen);
			Assert.Contains("BtnAddFriend  [button, disabled]", screen);
			// The edit-name button appears only on the player's own profile.
			Assert.DoesNotContain("EditName", screen);
			Assert.Contains("PhotoFrame  [button, disabled]", screen);
		});
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void ANameIsChangedWhenNotBlankNorFoul()
	{
		GameRun game = BootTests.NewPlayerInTheCity("name-changer", Server.Address);
		game.Do("click UserAvatar");
		game.WaitFor("EditName  [button]");
		game.Do("click EditName");
		game.WaitFor("NameWindow(Clone)");
		game.Wait(1);
		// After one second, the name window's scale must be 0.9, checked to three decimals.
		Assert.Equal(0.9f, (float) game.Object("NameWindow(Clone)").transform.localScale.x, 3);
		// Clicking the second mask, which lies outside the name window, closes the window and
		// leaves the profile in view.
		game.Do("click Mask(Clone)#2");
		Assert.Contains("TitleLabel  \"Profile\"", game.WaitGone("NameWindow(Clone)"));
		game.Do("click EditName");
		game.WaitFor("NameWindow(Clone)");
		// Typing an empty text clears the name field, so that the save is tried with a blank name.
		game.Do("type NameWindow(Clone)/Name ");
		game.Do("click BtnSave");
		game.WaitFor("\"The name cannot be left blank\"");
		game.Do("click MessageWindowButton(Clone)");
		game.Do("type NameWindow(Clone)/Name foulword guy");
		game.Do("click BtnSave");
		game.WaitFor("Some disallowed words or phrases were detected");
		// A refused name stays in the field, with the flagged word masked.
		Assert.Contains("Name  [input \"f******d guy\"]", game.Screen);
		game.Do("click MessageWindowButton(Clone)");
		game.Do("type NameWindow(Clone)/Name Nice Guy");
		game.Do("click BtnSave");
		// The expected text copies the HUD's indentation, so the new name must show on the HUD
		// next to the unchanged $20,000 and the default avatar.
		game.WaitFor("PlayModeComponents(Clone)\n      CoinsPanel\n        Value  \"$20,000\"\n      Photo  [image avatar_0]\n      Name  \"Nice Guy\"");
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AnAvatarIsChangedToAnEmailPictureAPresetOrTheFacebookPhoto()
	{
		GameRun game = BootTests.NewPlayerInTheCity("avatar-changer", Server.Address);
		game.Do("click UserAvatar");
		game.WaitFor("PhotoFrame  [button]");
		game.Do("click PhotoFrame");
		game.WaitFor("Gravatar  [input \"\"]");
		game.Do("click BtnConfirm");
		// Confirming with no e-mail entered gives a prompt and leaves the avatar unchanged.
		game.WaitFor("\"Enter the E-mail\"");
		game.Do("click MessageWindow(Clone)/BtnClose");
		game.Do("type Gravatar me@example.com");
		game.Do("click BtnConfirm");
		game.WaitFor("Photo  [image 2e0d5407ce8609047b8255c50405d7b1]");
		game.Do("click PhotoFrame");
		game.WaitFor("AvatarWindow(Clone)");
		// The fourth avatar item gives avatar_3, so the preset image names count from zero.
		game.Do("click AvatarItem(Clone)#4/AvatarItem");
		game.WaitFor("Photo  [image avatar_3]");
		game.Do("click ScrollWindow(Clone)/BtnClose");
		// Setting this variable gives the social login the id that the later picture request must
		// contain.
		System.Environment.SetEnvironmentVariable("GAME_FACEBOOK_ID", "fb-of-avatar-changer");
		HudTests.AddLogin(game, "FbLogin", "Facebook");
		game.Do("click ScrollWindowFSWT(Clone)/BtnClose");
		game.Do("click UserAvatar");
		game.Do("click PhotoFrame");
		game.Do("click BtnFacebook");
		game.WaitFor("Photo  [image picture]");
		// The server log must show the picture being fetched for that id.
		game.Until(() => Assert.Contains("GET /media/facebook/fb-of-avatar-changer/picture", Server.Log));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AWallPostIsDeletedItsAuthorBlockedAndUnblocked()
	{
		// The owner's account must exist before the poster can find it by search.
		GameRun owner = BootTests.NewPlayerInTheCity("wall-keeper", Server.Address);
		GameRun poster = BootTests.NewPlayerInTheCity("wall-poster", Server.Address);
		VisitProfile(poster, "wall-keeper");
		poster.Do("type FeedPostWidget(Clone)/TxtMessage hello keeper");
		poster.Do("click BtnPostComment");
		poster.WaitFor("Message  \"hello keeper\"");
		// The owner is opened again, so that the profile loads the post made in the meantime.
		owner = BootTests.ReturningPlayerInTheCity("wall-keeper", Server.Address);
		owner.Do("click UserAvatar");
		owner.WaitFor("Message  \"hello keeper\"");
		// Deleting the post comes before blocking, and the block notice names the author of the
		// post that was deleted.
		owner.Do("click FeedItem(Clone)/BtnDelete");
		owner.WaitFor("Message  \"Message has been deleted!\"");
		owner.Do("click BtnBlockUser");
		owner.WaitFor("\"You have blocked wall-poster from posting on your wall\"");
		owner.Do("type FeedPostWidget(Clone)/TxtMessage hello me");
		owner.Do("click BtnPostComment");
		// The owner's own new post is shown while the deleted post stays gone.
		Assert.DoesNotContain("hello keeper", owner.WaitFor("Message  \"hello me\""));
		owner.Do("click BtnManageBlocks");
		owner.WaitFor("BlockedUserItem(Clone)");
		owner.Until(() => Assert.Contains("Name  \"wall-poster\"", owner.Screen));
		owner.Do("click BtnUnblock");
		owner.WaitGone("BlockedUserItem(Clone)");
		Assert.Empty(owner.Errors);
	}

	[Fact]
	public void FriendRequestsAreAcceptedOrRejectedAndFriendsRemoved()
	{
		// friend-one is already a friend of friend-keeper when the two other players send their
		// requests.
		TableSocialTests.Befriend("friend-keeper", "friend-one", Server);
		foreach (string asking in new[] { "friend-two", "friend-three" })
		{
			GameRun asker = BootTests.NewPlayerInTheCity(asking, Server.Address);
			VisitProfile(asker, "friend-keeper");
			asker.Do("click BtnAddFriend");
			asker.WaitFor("to be your friend");
		}
		GameRun game = BootTests.ReturningPlayerInTheCity("friend-keeper", Server.Address);
		game.Do("click Friends");
		// The second invite row shows that both requests have arrived.
		game.WaitFor("InviteItem(Clone)#2");
		game.WaitFor("Name  \"friend-one\"");
		game.Do("click " + game.Holder("Name  \"friend-two\"") + "/BtnAccept");
		game.WaitFor("\"You are now friends with friend-two\"");
		game.WaitFor("FriendItem(Clone)#2");
		// An accepted request moves from the invite rows into the friend rows.
		Assert.StartsWith("FriendItem(Clone)", game.Holder("Name  \"friend-two\""));
		game.Do("click " + game.Holder("Name  \"friend-three\"") + "/BtnReject");
		// Once the second request is rejected, no invite rows are left.
		game.WaitGone("InviteItem(Clone)");
		game.Do("click " + game.Holder("Name  \"friend-one\"") + "/BtnDelete");
		game.WaitFor("\"You are no more friends with friend-one\"");
		game.Until(() => Assert.DoesNotContain("Name  \"friend-one\"", game.Screen));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void AFriendsGiftIsSentOnceADayAndOpened()
	{
		TableSocialTests.Befriend("gift-sender", "gift-taker", Server);
		GameRun game = BootTests.ReturningPlayerInTheCity("gift-sender", Server.Address);
		game.Do("click Friends");
		game.WaitFor("FriendItem(Clone)");
		game.Do("click FriendItem(Clone)/BtnGift");
		game.WaitFor("\"Gift sent successfully!\"");
		// Right after sending, the gift button turns disabled, which keeps it to one gift a day.
		game.Until(() => Assert.Contains("BtnGift  [button, disabled]", game.Screen));
		GameRun taker = BootTests.ReturningPlayerInTheCity("gift-taker", Server.Address);
		taker.Do("click Friends");
		Tab(taker, "GIFT");
		taker.WaitFor("GiftItem(Clone)");
		taker.Until(() => Assert.Contains("Name  \"gift-sender\"", taker.Screen));
		taker.Do("click GiftItem(Clone)/BtnOpen");
		// Opening the gift shows its $100.
		taker.WaitFor("Cash  \"$100\"");
		Assert.Empty(taker.Errors);
	}

	[Fact]
	public void SendAndAcceptAllGivesEveryFriendAGiftAndOpensTheOnesWaiting()
	{
		TableSocialTests.Befriend("all-sender", "all-taker", Server);
		GameRun game = BootTests.ReturningPlayerInTheCity("all-sender", Server.Address);
		game.Do("click Friends");
		Tab(game, "GIFT");
		game.WaitFor("BtnSendAccept  [button]");
		game.Do("click BtnSendAccept");
		// Send-and-accept is disabled once it has been used.
		game.WaitFor("BtnSendAccept  [button, disabled]");
		GameRun taker = BootTests.ReturningPlayerInTheCity("all-taker", Server.Address);
		taker.Do("click Friends");
		Tab(taker, "GIFT");
		taker.WaitFor("GiftItem(Clone)");
		// The taker's own send-and-accept opens the gift that is waiting, which shows $100.
		taker.Do("click BtnSendAccept");
		taker.WaitFor("Cash  \"$100\"");
		Assert.Empty(taker.Errors);
	}

	[Fact]
	public void PlayersAreFoundByNameAgainAndAgain()
	{
		// Only the three accounts are needed here; their game sessions are not used again.
		foreach (string name in new[] { "seek-one", "seek-two", "seek-three" }) BootTests.NewPlayerInTheCity(name, Server.Address);
		GameRun game = BootTests.ReturningPlayerInTheCity("seek-one", Server.Address);
		game.Do("click Friends");
		Tab(game, "SEARCH");
		game.Do("click BtnSearch");
		game.WaitFor("\"Enter the name!\"");
		game.Do("click MessageWindowButton(Clone)");
		// The partial name "seek-t" matches both seek-two and seek-three, so two result rows are
		// expected.
		game.Do("type InputName seek-t");
		game.Do("click BtnSearch");
		game.WaitFor("FriendSearchItem(Clone)#2");
		game.Do("type InputName seek-three");
		game.Do("click BtnSearch");
		game.WaitFor("Name  \"seek-three\"");
		// Searching for the full name must also remove the seek-two row that was left from the
		// broader search.
		game.WaitGone("seek-two");
		Assert.Empty(game.Errors);
	}

	/// <summary>The player's own referral code, as the RECOMMEND tab shows it, without its spaces.</summary>
	private static string ReferralCode(GameRun game)
	{
		game.Do("click Friends");
		Tab(game, "RECOMMEND");
		// The code is shown with spaces between groups of digits; the pattern takes the digits and
		// spaces, and the spaces are then removed.
		return System.Text.RegularExpressions.Regex.Match(game.WaitFor("PromoCode  \""), "PromoCode  \"([0-9 ]+)\"").Groups[1].Value.Replace(" ", "");
	}

	[Fact]
	public void AFriendsReferralCodeIsTakenOnceAndRewardsTheReferrer()
	{
		string code = ReferralCode(BootTests.NewPlayerInTheCity("referrer", Server.Address));
		GameRun game = BootTests.NewPlayerInTheCity("referred", Server.Address);
		string own = ReferralCode(game);
		game.Do("click BtnSubmitCode");
		game.WaitFor("\"You need to enter a promo code!\"");
		game.Do("click MessageWindowButton(Clone)");
		game.Do("type InputReferralCode " + own);
		game.Do("click BtnSubmitCode");
		game.WaitFor("\"You can't refer yourself\"");
		game.Do("click MessageWindowButton(Clone)");
		game.Do("type InputReferralCode " + code);
		game.Do("click BtnSubmitCode");
		string screen = game.WaitFor("ReferralCode  \"");
		// The lookahead puts a space at every point, other than the start, that is followed by a
		// multiple of three digits. For example, "1234567" becomes "1 234 567", which is how the
		// code is shown back.
		Assert.Contains("ReferralCode  \"" + System.Text.RegularExpressions.Regex.Replace(code, "(?<=.)(?=(...)+$)", " ") + "\"", screen);
		// The submit button disappears, so a code can be entered only once.
		Assert.DoesNotContain("BtnSubmitCode", screen);
		Assert.Empty(game.Errors);
		GameRun referrer = BootTests.ReturningPlayerInTheCity("referrer", Server.Address);
		// $25,000 is the $20,000 starting cash plus the $5K referral reward named in the notice.
		referrer.Until(() => Assert.Contains("Value  \"$25,000\"", referrer.Screen));
		referrer.Do("click Notifications");
		referrer.WaitFor("\"You have recieved $5K for referring referred\"");
	}

	[Fact]
	public void NotificationsTellOfWallPostsGiftsAndRequestsAndGoWhereTheySay()
	{
		TableSocialTests.Befriend("notice-friend", "notice-owner", Server);
		GameRun friend = BootTests.ReturningPlayerInTheCity("notice-friend", Server.Address);
		friend.Do("click Friends");
		friend.WaitFor("FriendItem(Clone)");
		friend.Do("click FriendItem(Clone)/BtnGift");
		friend.WaitFor("\"Gift sent successfully!\"");
		friend.Do("click FriendItem(Clone)/UserAvatar");
		friend.WaitFor("TitleLabel  \"Profile\"");
		friend.Do("type FeedPostWidget(Clone)/TxtMessage hello owner");
		friend.Do("click BtnPostComment");
		friend.WaitFor("Message  \"hello owner\"");
		GameRun game = BootTests.ReturningPlayerInTheCity("notice-owner", Server.Address);
		// The three notifications are the friend request from Befriend, the gift and the wall
		// post.
		game.Until(() => Assert.Contains("NotificationCount  \"3\"", game.Screen));
		game.Do("click Notifications");
		string screen = game.WaitFor("NotificationItem(Clone)#3");
		foreach (string shown in new[] { "notice-friend posted a message on your wall.\"", "notice-friend has sent you a gift.\"", "notice-friend sent you a friend request.\"", "\"Goto Wall\"", "\"Goto Gifts\"", "\"Goto Friends\"" })
			Assert.Contains(shown, screen);
		// The gift notice's action opens the gifts list, where the sender's gift is waiting.
		game.Do("click " + game.Holder("\"notice-friend has sent you a gift.\"") + "/BtnActionLabel/BtnAction");
		Assert.Contains("Name  \"notice-friend\"", game.WaitFor("GiftItem(Clone)"));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void TheDailyLeaderboardStepsBackSixDays()
	{
		// One hand is played to its end, so that today's board has a rank 1.
		GameRun game = TableTests.AtTheTable("daily-leader");
		TableTests.PlayToTheWinner(game);
		game.Do("click BtnBack");
		game.WaitFor("\"Are you sure you want to leave the room?\"");
		game.Do("click MessageWindowButton(Clone)#2");
		BootTests.CloseTheCitysWindows(game);
		game.Do("click Leaderboard");
		string screen = game.WaitFor("SlNo  \"Rank 1\"");
		Assert.Contains("TitleLabel  \"DAILY LEADERBOARD\"", screen);
		Assert.Contains("Day  \"" + System.DateTime.Now.ToString("dd MMM yyyy") + "\"", screen);
		// Today is the latest day shown, so the next-day button is disabled.
		Assert.Contains("BtnNextDay  [button, disabled]", screen);
		// Six steps back reach the earliest day shown, which has no ranks and a disabled
		// previous-day button.
		for (int day = 1; day <= 6; day++) game.Do("click BtnPreviousDay");
		screen = game.WaitFor("Day  \"" + System.DateTime.Now.AddDays(-6).ToString("dd MMM yyyy") + "\"");
		Assert.Contains("BtnPreviousDay  [button, disabled]", screen);
		Assert.DoesNotContain("Rank 1", screen);
		game.Do("click BtnNextDay");
		// One step forward turns the previous-day button back on.
		Assert.Contains("BtnPreviousDay  [button]", game.WaitFor("Day  \"" + System.DateTime.Now.AddDays(-5).ToString("dd MMM yyyy") + "\""));
		Assert.Empty(game.Errors);
	}

	[Fact]
	public void HandsBringTheLevelUpAndTheFirstWinAchievementNotices()
	{
		GameRun game = TableTests.AtTheTable("notice-player");
		bool level = false, achievement = false;
		// The two notices can come in either order, so the loop keeps answering turns until both
		// have been seen.
		while (!level || !achievement)
		{
			// Once the achievement has been seen, its text is left out of the wait, so that a
			// notice still on screen does not end every later wait at once.
			string screen = achievement ? game.WaitFor("ButtonList", "LEVEL-2") : game.WaitFor("ButtonList", "LEVEL-2", "Achievement Unlocked");
			if (screen.Contains("Achievement Unlocked"))
			{
				Assert.Contains("NotificationBar  \"Achievement Unlocked: First Win / Reward: 500 Chips\"", screen);
				achievement = true;
			}
			if (screen.Contains("LEVEL-2"))
			{
				Assert.Contains("Message  \"You reached LEVEL-2. Received 2000 chips FREE as reward!\"", screen);
				level = true;
				// A pause after the level-up message, before the loop waits again.
				game.Wait(1);
			}
			else if (screen.Contains("ButtonList")) TableTests.Answer(game, "BtnCheck", "BtnCall");
		}
		game.WaitFor("Level  \"2\"");
		Assert.Empty(game.Errors);
	}
}
