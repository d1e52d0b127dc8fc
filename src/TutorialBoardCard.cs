/// <summary>
/// A hand-ranking label the tutorial shows on one card, optionally with a vs icon.
/// </summary>
public class TutorialBoardCard
{
    public string handRankingTerm;
    public bool hasVsIcon;

    public TutorialBoardCard(string handRankingTerm, bool hasVsIcon)
    {
        this.handRankingTerm = handRankingTerm;
        this.hasVsIcon = hasVsIcon;
    }
}
