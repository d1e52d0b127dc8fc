/*
 * Board subclass that adds a three-level jagged array of tutorial board cards.
 */
using Gamecore;
using UnityEngine;
using UnityEngine.Events;



public class TutorialBoard : Board
{
    public TutorialBoardCard[][][] tutorialBoardCards;

    public TutorialBoard() : base()
    {
    }

}
