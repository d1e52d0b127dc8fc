/*
 * Friend list used for Facebook invitations. While enabled, it subscribes to the SocialConnection
 * events for a new friends list and for sent invites, and it unsubscribes on disable. Each time it
 * is shown it logs an invite-screen analytics event. Its friends come from
 * SocialConnection.GetFriends(null), and InviteSelectedFriends invites the selected items.
 */
using System.Collections.Generic;
using UnityEngine;

public class FacebookFriends : SocialFriendList
{
    protected override void OnEnableList()
    {
        base.OnEnableList();

        SocialConnection.onNewFacebookFriendsListArrived        += new SocialConnection.OnNewFacebookFriendsListArrived(HandleNewFacebookFriendsList);
        SocialConnection.onFacebookFriendsInvited               += new SocialConnection.OnFacebookFriendsInvited(HandleFacebookFriendsWereSentRequest);

        AnalyticsLogger.AddLog(AnalyticLogMessage.Invite_Show, null);
    }

    protected override void OnDisableList()
    {
        base.OnDisableList();

        // Removing a new delegate works because delegate equality compares target and method, so
        // each subscribe in OnEnableList must have its matching unsubscribe here.
        SocialConnection.onNewFacebookFriendsListArrived        -= new SocialConnection.OnNewFacebookFriendsListArrived(HandleNewFacebookFriendsList);
        SocialConnection.onFacebookFriendsInvited               -= new SocialConnection.OnFacebookFriendsInvited(HandleFacebookFriendsWereSentRequest);
    }

    public void InviteSelectedFriends()
    {
        SocialConnection.InviteFriends(SelectedItems);
    }

    protected override List<ISearchableListItem> GetFriends()
    {
        return (SocialConnection.GetFriends(null));
    }
}
