/*
 * Serializable record of one purchase receipt, holding the player ID, receipt data and signature.
 * FilledReceipt is true only when the player ID is non-negative and both strings are non-empty.
 */
using System;

[Serializable]
public class SavedReceipt
{
    public int playerID = -1;
    public string receiptData;
    public string signature;

    public SavedReceipt(int playerID, string receiptData, string signature = null)
    {
        this.playerID = playerID;
        this.receiptData = receiptData;
        this.signature = signature;
    }

    public bool FilledReceipt()
    {
        if(playerID < 0)
        {
            return false;
        }

        if (String.IsNullOrEmpty(receiptData))
            return false; ;

        if (String.IsNullOrEmpty(signature))
            return false;

        return true;
    }
}
