/*
 * Playing card model built from one-character suit and rank codes, holding the sprite to draw,
 * whether the card is face up, and an optional row index.
 */
using System.Collections.Generic;
using UnityEngine;

public class GameCard
{
    private static Dictionary<string, Suit> stringToSuit = new Dictionary<string, Suit>()
    {
        {"h", Suit.Hearts},
        {"d", Suit.Diamonds},
        {"s", Suit.Spades},
        {"c", Suit.Clubs}
    };

    private static Dictionary<string, Rank> stringToRank = new Dictionary<string, Rank>()
    {
        {"2", Rank.two},
        {"3", Rank.three},
        {"4", Rank.four},
        {"5", Rank.five},
        {"6", Rank.six},
        {"7", Rank.seven},
        {"8", Rank.eight},
        {"9", Rank.nine},
        {"T", Rank.ten},
        {"J", Rank.prince},
        {"Q", Rank.queen},
        {"K", Rank.king},
        {"A", Rank.ace}
    };

    public Suit suit;
    public Rank rank;

    public Sprite sprite;

    public bool facedUp;
    public int? rowIndex;

    /// <summary>
    /// Codes are case-sensitive: ("h", "T") gives the ten of hearts, while a code such as "H" or
    /// "10" makes the dictionary lookup throw KeyNotFoundException.
    /// </summary>
    public GameCard(string strSuit, string strRank, Sprite sprite)
    {
        this.suit = stringToSuit[strSuit];
        this.rank = stringToRank[strRank];
        this.sprite = sprite;
    }
}
