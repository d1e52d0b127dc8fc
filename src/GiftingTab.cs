/*
 * Serializable gifting tab variants, implicitly numbered zero to eight in declaration order.
 */
using System;

[Serializable]
public enum GiftingTab
{
	GuestSend,
	GuestCollectNone,
	GuestCollectSystemPrize,
	FacebookCollectNone,
	FacebookCollect,
	FacebookSendCollectNone,
	FacebookSendCollect,
	FacebookSend,
	FacebookInvite
}
