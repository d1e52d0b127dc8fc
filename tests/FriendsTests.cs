using System.Linq;
using Facebook.Unity;
using UnityEngine;
using Xunit;
using static GameSession;

[Collection("game")]
public class FriendsTests
{
	/// <summary>To the lobby as a guest, then signed in with Facebook, whose friends are the given names.</summary>
	static void ToLobbyOnFacebook(params string[] friends)
	{
		// Cleared first so that friends seeded by an earlier test are not listed too. The friend
		// ids run fbf0, fbf1 and so on, in the order of the names.
		FacebookStandIn.Friends.Clear();
		for (int i = 0; i < friends.Length; i++)
			FacebookStandIn.Friends.Add(("fbf" + i, friends[i]));
		LaunchToLobby();
		// The count is taken after the guest login, so the wait below passes only on the new
		// Facebook login request and not on the guest one.
		int logins = Requests("session/login").Length;
		SocialConnection.LoginToFacebook();
		Assert.True(Run(() => Requests("session/login").Length > logins && NetworkManager.GetInstance().IsLoggedIn
			&& APIData.GetInstance().CurrentPlayer?.facebook_uid != null && Find<GameStateLobby>() != null), "the Facebook player is in the lobby");
	}

	static Popup_Gifts OpenGifts()
	{
		StateProcessor.ShowPanel("Popup_Gifts", typeof(PopupPainter));
		Assert.True(Run(() => Find<Popup_Gifts>() != null), "Popup_Gifts runs");
		return Find<Popup_Gifts>();
	}

	static UIListItem[] Rows(UIListItemManager list) { return list.itemsHolder.GetComponentsInChildren<UIListItem>(); }

	/// <summary>
	/// The name is the first text of each row. A row with no name gives "", which E3 filters out.
	/// </summary>
	static string[] Names(UIListItemManager list) { return Rows(list).Select(r => r.textsWithData[0].textObject.text).ToArray(); }

	[Fact]
	public void E1_GiftsTabListsGiftsAndCollectsOne()
	{
		try
		{
			ToLobbyOnFacebook();
			// Friends searched before their lists have loaded: none found.
			Assert.Null(SocialConnection.GetFriends("Ann"));
			Assert.Null(SocialConnection.GetPlayingFriends("Ann"));
			// Both counts are taken before the popup opens, so the wait passes only on fetches
			// that the popup itself starts.
			int gets = Requests("gifts").Length, friends = Requests("friends").Length;
			var popup = OpenGifts();
			Assert.True(Run(() => Requests("gifts").Length > gets && Requests("friends").Length > friends && APIData.GetInstance().CurrentGifts != null), "friends and gifts are fetched");
			// A search typed on the friends tab of a player with no friends to invite lists nothing.
			var invite = Find<FacebookFriends>();
			invite.GetComponentInChildren<UnityEngine.UI.InputField>().text = "Ann";
			invite.UpdateListUsingSearchTerm();
			Assert.Empty(Names(invite));
			// Tab 1 is the gifts tab. CollectableGifts is only looked up after the switch.
			popup.TabClicked(1);
			var gifts = Find<CollectableGifts>();
			Assert.NotNull(gifts);
			Assert.True(Run(() => Rows(gifts).Length == 2), "the welcome gift and a friend's gift are listed");
			// Row 0 is the admin (welcome) gift. Its second text is the amount, 500.
			Assert.Equal("500", Rows(gifts)[0].textsWithData[1].textObject.text);
			Assert.Equal("2", gifts.countText.text);
			// The id is read before the click. The request field is a string, so the id is
			// compared through ToString.
			int bonusId = APIData.GetInstance().CurrentGifts.admin_gifts[0].bonus_id;
			Rows(gifts)[0].ButtonClicked(0);
			Assert.True(Run(() => Requests("game/collect_bonus").Any(r => r.Fields["bonus_id"] == bonusId.ToString())), "the gift is collected");
			// The counter drops from 2 to 1 once the one gift is collected.
			Assert.Equal("1", gifts.countText.text);
		}
		finally { FB.LogOut(); }
	}

	[Fact]
	public void E1_GiftBackSendsTheFriendAGift()
	{
		try
		{
			ToLobbyOnFacebook();
			int gets = Requests("gifts").Length;
			var popup = OpenGifts();
			Assert.True(Run(() => Requests("gifts").Length > gets && APIData.GetInstance().CurrentGifts != null), "the gifts are fetched");
			popup.TabClicked(1);
			var gifts = Find<CollectableGifts>();
			Assert.True(Run(() => Rows(gifts).Length == 2), "the friend's gift is listed");
			// Row 0 holds the admin gift, so the friend's gift from gifts[0] is drawn at row 1.
			var friend = APIData.GetInstance().CurrentGifts.gifts[0].from;
			Assert.Equal(friend.name, Rows(gifts)[1].textsWithData[0].textObject.text);
			Rows(gifts)[1].ButtonClicked(gifts.giftBackButtonIndex);
			// The gift must go out as a POST whose "to" field is the friend's Facebook uid.
			Assert.True(Run(() => Requests("gifts/sent").Any(r => r.Method == "POST" && r.Fields["to"] == friend.facebook_uid)), "the gift goes to the friend");
		}
		finally { FB.LogOut(); }
	}

	[Fact]
	public void E2_InvitedFriendsLeaveTheList()
	{
		try
		{
			ToLobbyOnFacebook("Ann", "Ben", "Cid");
			OpenGifts();
			var list = Find<FacebookFriends>();
			Assert.NotNull(list);
			Assert.True(Run(() => Names(list).Length == 3), "the friends are listed");
			Assert.Equal(new[] { "Ann", "Ben", "Cid" }, Names(list));
			var ben = Rows(list)[1];
			// The toggle is set and then its handler is called directly, as a click would do. The
			// row index (1) picks Ben.
			ben.selectors[0].isOn = true;
			ben.OnToggleSelectionMade(0);
			list.InviteSelectedFriends();
			Assert.True(Run(() => Names(list).Length == 2), "the invited friend leaves the list");
			// Order is kept. Only the invited row goes and the rest close up.
			Assert.Equal(new[] { "Ann", "Cid" }, Names(list));
		}
		finally { FB.LogOut(); }
	}

	[Fact]
	public void E2_InvitingEveryoneEmptiesTheList()
	{
		try
		{
			ToLobbyOnFacebook("Ann", "Ben");
			OpenGifts();
			var list = Find<FacebookFriends>();
			Assert.True(Run(() => Names(list).Length == 2), "the friends are listed");
			list.selectAllToggle.isOn = true;
			list.SelectAllUpdated();
			list.InviteSelectedFriends();
			Assert.True(Run(() => Names(list).Length == 0), "every invited friend leaves the list");
			// An empty list shows "0/0", the all-sent message, and no submit button.
			Assert.Equal("0/0", list.pageCount.text);
			Assert.True(list.allSentMessage.gameObject.activeSelf);
			Assert.False(list.submitButton.activeSelf);
		}
		finally { FB.LogOut(); }
	}

	[Fact]
	public void E3_PagesSearchAndSelectAll()
	{
		try
		{
			// 60 friends named "Friend 00" to "Friend 59". Page 2 shows 50 to 59, so a page holds
			// 50, which makes two pages.
			ToLobbyOnFacebook(Enumerable.Range(0, 60).Select(i => "Friend " + i.ToString("00")).ToArray());
			OpenGifts();
			var list = Find<FacebookFriends>();
			Assert.True(Run(() => list.pageCount.text == "1/2"), "two pages of friends");
			list.NextPage();
			// One frame passes after turning the page before the rows are read.
			EngineLoop.Frame();
			Assert.Equal("2/2", list.pageCount.text);
			Assert.Equal(Enumerable.Range(50, 10).Select(i => "Friend " + i), Names(list));

			// The lower-case term still matches the "Friend 5x" rows, so the search ignores case.
			// Rows it hides give "" names, which the assert drops.
			list.GetComponentInChildren<UnityEngine.UI.InputField>().text = "friend 5";
			list.UpdateListUsingSearchTerm();
			Assert.Equal(Enumerable.Range(50, 10).Select(i => "Friend " + i), Names(list).Where(n => n != "").ToArray());
			list.GetComponentInChildren<UnityEngine.UI.InputField>().text = "Friend 57";
			list.UpdateListUsingSearchTerm();
			Assert.Equal("Friend 57", Names(list)[0]);
			list.GetComponentInChildren<UnityEngine.UI.InputField>().text = "";
			// The term is cleared without a new search, then the list goes back to page 1.
			list.PreviousPage();

			list.selectAllToggle.isOn = true;
			list.SelectAllUpdated();
			list.InviteSelectedFriends();
			// Select-all invites only the shown page: 60 minus 50 leaves 10 friends, which is one
			// page.
			Assert.True(Run(() => list.pageCount.text == "1/1"), "the invited page leaves the list");
			EngineLoop.Frame();
			Assert.Equal(Enumerable.Range(50, 10).Select(i => "Friend " + i), Names(list));

			var row = Rows(list)[0];
			row.selectors[0].isOn = true;
			row.OnToggleSelectionMade(0);
			list.InviteSelectedFriends();
			Assert.True(Run(() => Names(list).Length == 9), "only the one invited friend leaves");
			// Friend 50 was row 0. Inviting it leaves 51 to 59, which is nine rows.
			Assert.Equal(Enumerable.Range(51, 9).Select(i => "Friend " + i), Names(list));

			// The page turned with a search term typed hides the unmatched rows; clearing the term shows them again.
			list.GetComponentInChildren<UnityEngine.UI.InputField>().text = "Friend 55";
			list.NextPage();
			EngineLoop.Frame();
			// Only the match of the typed term is shown.
			Assert.Equal(new[] { "Friend 55" }, Names(list));
			list.GetComponentInChildren<UnityEngine.UI.InputField>().text = "";
			list.UpdateListUsingSearchTerm();
			// Searching with an empty term brings the nine rows back.
			Assert.Equal(Enumerable.Range(51, 9).Select(i => "Friend " + i), Names(list));
		}
		finally { FB.LogOut(); }
	}
}
