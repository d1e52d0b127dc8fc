/*
 * Serializable group of the dealer chat, betting dialog and raise scrollbar references, shown
 * together in the Inspector.
 */
using UnityEngine;

[System.Serializable]
public class BettingObjects
{
    public DealerChat dealerChat;
    public BettingDialog bettingDialog;
    public ScrollbarWithFill raiseScrollBar;
}
