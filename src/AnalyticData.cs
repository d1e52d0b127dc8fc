/*
 * Carries the optional values attached to one analytics event: up to four integer amounts, a
 * free-text comment and an opponent number. Each constructor fills a fixed leading subset of the
 * fields and leaves the rest null, so a caller picks the overload that matches how many values the
 * event has.
 */
using Newtonsoft.Json;
using UnityEngine;

public class AnalyticData
{
    /// <summary>
    /// Key strings that pair with the fields below; nothing in this class reads them.
    /// </summary>
    public const string Amount = "amount";
    public const string Amount2 = "amount2";
    public const string Amount3 = "amount3";
    public const string Amount4 = "amount4";
    public const string Comments = "comments";
    public const string OpponentID = "opponent_id";

    /// <summary>
    /// The fields are nullable so an unset value stays distinct from an explicit zero; each starts
    /// null and is only assigned by the constructors.
    /// </summary>
    public int? amount = null;
    public int? amount2 = null;
    public int? amount3 = null;
    public int? amount4 = null;
    public string comments = null;
    public int? opponentID = null;

    public AnalyticData(int amount)
    {
        this.amount = amount;
        this.comments = null;
    }

    public AnalyticData(string comments)
    {
        this.comments = comments;
        this.amount = null;
    }

    public AnalyticData(int amount, string comments)
    {
        this.amount = amount;
        this.comments = comments;
    }

    public AnalyticData(int amount, int amount2)
    {
        this.amount = amount;
        this.amount2 = amount2;
    }

    public AnalyticData(int amount, int amount2, string comments)
    {
        this.amount = amount;
        this.amount2 = amount2;
        this.comments = comments;
    }

    public AnalyticData(int amount, int amount2, int amount3, string comments)
    {
        this.amount = amount;
        this.amount2 = amount2;
        this.amount3 = amount3;
        this.comments = comments;
    }

    public AnalyticData(int amount, int amount2, int amount3)
    {
        this.amount = amount;
        this.amount2 = amount2;
        this.amount3 = amount3;
    }

    public AnalyticData(int amount, int amount2, int amount3, string comments, int opponentID)
    {
        this.amount = amount;
        this.amount2 = amount2;
        this.amount3 = amount3;
        this.comments = comments;
        this.opponentID = opponentID;
    }


    /// <summary>
    /// This is the only overload that sets amount4; for example new AnalyticData(1, 2, 3, 4, "x",
    /// 7) fills every field.
    /// </summary>
    public AnalyticData(int amount, int amount2, int amount3, int amount4, string comments, int opponentID)
    {
        this.amount = amount;
        this.amount2 = amount2;
        this.amount3 = amount3;
        this.amount4 = amount4;
        this.comments = comments;
        this.opponentID = opponentID;
    }
}
