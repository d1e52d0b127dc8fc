/*
 * Animates chip piles on a UI canvas. On each enable, every pile spawns chipAmount chips that fall
 * into a stack; a later deal slides each stacked chip to the left or right winner position. Chips
 * are spawned by coroutines after delays sampled from startDropTimeCurve, and each chip gets a
 * legacy AnimationClip built at runtime from curves. Drop and move clips share the start and end
 * times that Awake reads from the first two keys of yPositionDropCurve. Setting leftWins or
 * rightWins starts a deal on the next Update; a deal indexes DealtChipsTransform by chip number,
 * so every chip of the drop must already have been spawned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-pile settings and state: the parent for the chips, the two possible winner targets, a start
/// delay, the chip count and scale, and the chips spawned by the latest drop.
/// </summary>
[System.Serializable]
public class ChipPileDropData
{
    public Animation chipPrefab;
    public RectTransform basePosition;
    public RectTransform leftWinBasePosition;
    public RectTransform rightWinBasePosition;
    public float startTime = 0.0f;
    public int chipAmount = 10;
    public Vector3 localScale = Vector3.one;

    private List<RectTransform> dealtChips;
    /// <summary>
    /// Created on first access because the private list starts as null.
    /// </summary>
    public List<RectTransform> DealtChipsTransform
    {
        get
        {
            if (dealtChips == null)
                dealtChips = new List<RectTransform>();

            return dealtChips;
        }
    }

    private RectTransform winnerBasePosition;
    public RectTransform WinnerBasePosition
    {
        get
        {
            return winnerBasePosition;
        }
    }

    /// <summary>
    /// Write-only switch: true picks leftWinBasePosition and false picks rightWinBasePosition, and
    /// WinnerBasePosition returns the choice.
    /// </summary>
    public bool WinnerIsOnTheLeft
    {
        set
        {
            winnerBasePosition = (value) ? leftWinBasePosition : rightWinBasePosition;
        }
    }
}

public class ChipsAnimator : MonoBehaviour
{
    const string CLIP_DROP_CHIP = "DropChip";
    const string CLIP_MOVE_CHIP = "MoveChip";

    public ChipPileDropData[] piles;

    /// <summary>
    /// Release height baseline. Each chip starts at yStartBottom plus releaseYPositionDropCurve's
    /// value times dropYSpread, so a value of 0.5 gives 593 + 50 = 643.
    /// </summary>
    public float yStartBottom = 593.0f;
    public float dropXSpread = 5.0f;
    public float dropYSpread = 100.0f;
    public float chipHeight = 15.0f;
    public float chanceToSpreadAtX = 0.3f;

    public AnimationCurve startDropTimeCurve;
    public AnimationCurve releaseYPositionDropCurve;
    public AnimationCurve yPositionDropCurve;

    public float delayBetweenChip;

    private float startTime;
    private float endTime;
    /// <summary>
    /// Flags polled in Update; each is cleared before its deal, so one set fires once.
    /// </summary>
    public bool leftWins = false;
    public bool rightWins = false;

    /// <summary>
    /// Awake runs before the first OnEnable, so the times are read before the first drop builds its
    /// clips.
    /// </summary>
    private void Awake()
    {
        SetTimes();
    }

    /// <summary>
    /// Every enable starts a new drop, which replaces the chips in the DealtChipsTransform lists.
    /// </summary>
    private void OnEnable()
    {
        DropChips();
    }

    private void Update()
    {
        if (leftWins)
        {
            leftWins = false;
            DealChipsToWinner(true);
        }

        if (rightWins)
        {
            rightWins = false;
            DealChipsToWinner(false);
        }
    }

    public void DropChips()
    {
        foreach (var pile in piles)
            BeginPileDrop(pile);
    }

    public void DealChipsToWinner(bool isOnTheLeft)
    {
        foreach (var pile in piles)
        {
            pile.WinnerIsOnTheLeft = isOnTheLeft;
            BeginPileDeal(pile);
        }

    }

    private void BeginPileDrop(ChipPileDropData pile)
    {
        // A new drop replaces the chips of an earlier one, so a deal moves the chips just dropped.
        foreach (var chip in pile.DealtChipsTransform)
            Destroy(chip.gameObject);
        pile.DealtChipsTransform.Clear();

        // Spreads chips evenly over the time of startDropTimeCurve's second key. With that key at
        // 1.0 and 10 chips, chip i samples the curves at 0.1 × i. The curve needs at least two
        // keys.
        float offset = (startDropTimeCurve.keys[1].time / (pile.chipAmount));
        for (int i = 0; i < pile.chipAmount; i++)
            CreateAndDropChip(offset * i, i, pile);
    }

    private void BeginPileDeal(ChipPileDropData pile)
    {
        for (int i = 0; i < pile.chipAmount; i++)
            MoveChipToWinner(pile, i);
    }

    private void SetTimes()
    {
        // Without two keys, startTime and endTime stay at their default of zero.
        if (yPositionDropCurve == null || yPositionDropCurve.keys == null || yPositionDropCurve.keys.Length < 2)
            return;

        startTime = yPositionDropCurve.keys[0].time;
        endTime = yPositionDropCurve.keys[1].time;
    }

    private void CreateAndDropChip(float valuationTime, int countOfChipInDrop, ChipPileDropData pile)
    {
        // One sample time gives both the spawn delay and the release height, so the two stay
        // paired for each chip.
        float waitTime = startDropTimeCurve.Evaluate(valuationTime);
        float yPosition = releaseYPositionDropCurve.Evaluate(valuationTime);

        Keyframe Frame1 = new Keyframe(startTime, yStartBottom + (yPosition * dropYSpread));
        // The end height stacks the chips: chip i lands chipHeight × i above the curve's final
        // value, so chip 3 at 15 per chip sits 45 higher. The tangents are copied so the landing
        // keeps the configured easing.
        Keyframe Frame2 = new Keyframe(endTime, yPositionDropCurve.keys[1].value + chipHeight * countOfChipInDrop);
        Frame2.inTangent = yPositionDropCurve.keys[1].inTangent;
        Frame2.outTangent = yPositionDropCurve.keys[1].outTangent;
        AnimationCurve Curve = new AnimationCurve(Frame1, Frame2);

        AnimationClip clip = new AnimationClip();
        clip.legacy = true;
        // The clip animates only anchoredPosition.y; x is set once when the chip is spawned.
        clip.SetCurve(string.Empty, typeof(RectTransform), "m_AnchoredPosition.y", Curve);

        // The pile's own startTime is added to the per-chip delay, which offsets the whole pile.
        StartCoroutine(DropChip(pile.startTime + waitTime, clip, pile, countOfChipInDrop));
    }

    private void MoveChipToWinner(ChipPileDropData pile, int countOfChipInDrop)
    {
        RectTransform chipTransform = pile.DealtChipsTransform[countOfChipInDrop];

        Vector2 oldPosition = chipTransform.anchoredPosition;
        Vector2 newPosition;

        // Maps the winner anchor's position into the local space of basePosition, the chips'
        // parent, treating it as a screen point with no camera.
        RectTransformUtility.ScreenPointToLocalPointInRectangle(pile.basePosition, pile.WinnerBasePosition.position, null, out newPosition);

        Keyframe moveFrameX1 = new Keyframe(startTime, oldPosition.x);
        Keyframe moveFrameY1 = new Keyframe(startTime, oldPosition.y);

        Keyframe moveFrameX2 = new Keyframe(endTime, newPosition.x + GetXSpread(chipTransform));
        // Keeps the stack order at the target: chip i ends chipHeight × i above the winner point,
        // plus a fresh random x offset.
        Keyframe moveFrameY2 = new Keyframe(endTime, newPosition.y + chipHeight * countOfChipInDrop);

        AnimationCurve xCurve = new AnimationCurve(moveFrameX1, moveFrameX2);
        AnimationCurve yCurve = new AnimationCurve(moveFrameY1, moveFrameY2);

        AnimationClip clip = new AnimationClip();
        clip.legacy = true;

        clip.SetCurve(string.Empty, typeof(RectTransform), "m_AnchoredPosition.y", yCurve);
        clip.SetCurve(string.Empty, typeof(RectTransform), "m_AnchoredPosition.x", xCurve);

        // Staggers departures by 0.05 s per chip, so chip 4 leaves 0.2 s after chip 0.
        StartCoroutine(MoveChip(countOfChipInDrop * 0.05f, clip, pile, pile.DealtChipsTransform[countOfChipInDrop]));
    }

    private IEnumerator DropChip(float waitTime, AnimationClip dropClip, ChipPileDropData pile, int placeInDrop)
    {
        yield return new WaitForSeconds(waitTime);

        Animation newChip = Instantiate(pile.chipPrefab);

        RectTransform rectTransform = newChip.gameObject.GetComponent<RectTransform>();
        // Registered at spawn so that deals and the next drop can reach it. The list follows spawn
        // order, and deals index it by chip number.
        pile.DealtChipsTransform.Add(rectTransform);

        newChip.gameObject.transform.SetParent(pile.basePosition);

        rectTransform.localScale = pile.localScale;
        // Starts half the chip's width to the right of the parent's pivot; the random x offset is
        // added below, and the drop clip drives y.
        rectTransform.localPosition = new Vector3(rectTransform.rect.width * 0.5f, 0, 0);

        newChip.AddClip(dropClip, CLIP_DROP_CHIP);

        Vector2 position = rectTransform.anchoredPosition;
        position.x += GetXSpread(rectTransform);
        rectTransform.anchoredPosition = position;

        newChip[CLIP_DROP_CHIP].time = 0.0f;
        newChip.Play(CLIP_DROP_CHIP);
    }

    private IEnumerator MoveChip(float waitTime, AnimationClip moveClip, ChipPileDropData pile, RectTransform chipTransform)
    {
        yield return new WaitForSeconds(waitTime);

        // Reuses the chip's own Animation component, to which the drop clip was added earlier.
        Animation anim = chipTransform.GetComponent<Animation>();

        anim.AddClip(moveClip, CLIP_MOVE_CHIP);

        anim[CLIP_MOVE_CHIP].time = 0.0f;
        anim.Play(CLIP_MOVE_CHIP);
    }

    private float GetXSpread(RectTransform rectTrans)
    {
        float x = 0.0f;
        // Only a draw below chanceToSpreadAtX moves the chip, and smaller draws move it farther.
        // With chance 0.3, spread 5 and a draw of 0.1, the offset is ±5 × 0.2 = ±1; the largest
        // offset is ±dropXSpread × chanceToSpreadAtX.
        float randomVar = Random.Range(0.0f, 1.0f);

        if (randomVar < chanceToSpreadAtX)
            x = ((Random.Range(0, 2) == 0) ? -1 : 1) * (dropXSpread * (chanceToSpreadAtX - randomVar));

        return x;
    }
}
