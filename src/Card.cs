/*
 * Card UI that deals cards along waypoint lists, flips them with a render-texture animation, and
 * supports drag-and-drop and tap selection. DrawCard hands a card its DrawingKey list. KeyedEasing
 * reparents the card at each key and eases it there, and notifyOnCardDoneUpdating fires once
 * neither easing nor flipping is running. Animated flips show a CardRenderTextureFlipper's texture
 * through a RawImage and then restore the front sprite. Dragging works only while the card has a
 * selection EventTrigger; a drop is offered to player cards under the mouse, and on refusal the
 * card eases back. CardTableRow and DeckPanelLayout look up cards and panel rects by index.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// One waypoint of a deal: the parent to move under, the target anchored position, the wait before
/// the step, the base ease duration, and the sound played as easing starts.
/// </summary>
public class DrawingKey
{
    public RectTransform parent;
    public float delay;
    public Vector3 position;
    public float stepDuration;
    public CardSounds soundOnStart;

    private DrawingKey()
    {
    }

    public DrawingKey(RectTransform parent, Vector3 position, float delay, CardSounds soundOnStart = CardSounds.None, float stepDuration = 0.3f)
    {
        this.parent = parent;
        this.position = position;
        this.delay = delay;
        this.stepDuration = stepDuration;
        this.soundOnStart = soundOnStart;
    }

    public void Print()
    {
        ULogger.Info()("p= " + parent.name + "; pos= " + position + "; delay = " + delay);
    }
}

/// <summary>
/// propertyType and the path strings address RectTransform and colour fields for
/// AnimationClip.SetCurve, as Setup does for the hide clip's y position.
/// </summary>
public class AnimateMoveData
{
    public Vector2 sourcePoint = Vector2.zero;
    public AnimationCurve xCurve;
    public AnimationCurve yCurve;
    public float speedFactor = 1.0f;
    public int columnToDealTo;

    public static Type propertyType = typeof(RectTransform);
    public const string xProperty = "m_AnchoredPosition.x";
    public const string yProperty = "m_AnchoredPosition.y";
    public const string xScaleProperty = "m_LocalScale.x";
    public const string yScaleProperty = "m_LocalScale.y";
    public const string alphaProperty = "m_Color.a";
}
public class CardHandler : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
                             IPointerDownHandler, IPointerUpHandler
{
    public const string HIDE_ANIM_CLIP = "HideCard";
    /// <summary>
    /// Reference width in pixels: ease durations scale by distance over this value, and
    /// screenWidthAspect is screen width divided by it.
    /// </summary>
    private const float DurationDistanceReference = 1920f;
    private const float DurationEffectLimiter = 2f;
    /// <summary>
    /// Matches the wait in FlipWithPerspective before the real sprite is restored, and is added to
    /// the flip delay so the win icon shows after the flip ends.
    /// </summary>
    private const float FlippingAnimationWaitTime = 1f;

    /// <summary>
    /// Called on the target card with the dragged or selected card first; returning true accepts
    /// the drop and stops the search in TryDropAtValidLocation.
    /// </summary>
    public delegate bool DropAtValidLocation(CardHandler droppedCard, CardHandler cardDroppedUpon);
    public delegate void NotifyOnCardSelected(CardHandler card);
    public delegate void NotifyOnCardDoneUpdating(CardHandler card);
    public delegate void NotifyOnDragStarted(CardHandler card);
    public DropAtValidLocation dropAtValidLocation;
    public NotifyOnCardSelected notifyOnCardSelected;
    public NotifyOnCardDoneUpdating notifyOnCardDoneUpdating;
    public NotifyOnDragStarted notifyOnDragStarted;

	/// <summary>
	/// Static flag shared by every card; the IsSelectable setter sets it true whenever a card
	/// becomes selectable and never sets it false.
	/// </summary>
	public static bool isSelectingACardAllowed = false;
    /// <summary>
    /// A card counts as selectable when it has an EventTrigger. Setting true reuses or adds one and
    /// gives it a single PointerClick entry that calls HandleCardSelected; setting false destroys
    /// it. The drag and pointer-down handlers check the same field, so this also gates dragging.
    /// </summary>
    public bool IsSelectable
    {
        get
        {
			if (null == selectionTrigger)
            {
                selectionTrigger = GetComponent<EventTrigger>();
            }
				
            return selectionTrigger != null;
        }

        set
        {
            if (null == selectionTrigger)
            {
                selectionTrigger = GetComponent<EventTrigger>();
            }

            if (value)
            {
                if (selectionTrigger == null)
                {
                    selectionTrigger = gameObject.AddComponent<EventTrigger>();
                }
                else 
                {
                    // Clearing the entries keeps repeated calls from stacking click listeners; the
                    // triggers getter makes a new list when it is next read.
                    selectionTrigger.triggers = null;
                }

                selectionTrigger.enabled = true;

                EventTrigger.Entry beginEntry = new EventTrigger.Entry();
                beginEntry.eventID = EventTriggerType.PointerClick;
                beginEntry.callback.AddListener((eventData) => { HandleCardSelected(); });
                selectionTrigger.triggers.Add(beginEntry);
				isSelectingACardAllowed = true;
            }
            else if (null != selectionTrigger)
            {
                Destroy(selectionTrigger);
                // Nulling the field at once makes the drag handlers ignore input from now on.
                selectionTrigger = null;
            }
        }
    }

    public Sprite backImage;
    public Sprite backImageWithAlpha;
    public Image backWithAlphaImage;
    public GameObject rawImageObject;
    public CardRenderTextureFlipper cardToFlipPrefab;
    public GameObject winIcon;
    public string[] cardDealSounds;
    public string[] cardFlipSounds;

    /// <summary>
    /// Front sprite, set through SpriteImage; shown by FlipUp and, for player cards, also while
    /// face down under the translucent back overlay.
    /// </summary>
    private Sprite cardImage;
    private bool isPlayerCard;

    private string cardType;
    private int? deck;
    private int? column;
    private int? row;

    // Where does this card belong?
    private RectTransform rTransformParent;
    private RectTransform savedRTransformParent;
    private RectTransform rTransform;

    EventTrigger selectionTrigger;
    /// <summary>
    /// Anchored position under the drag parent when the drag began; EaseToInitPosition returns the
    /// card here.
    /// </summary>
    Vector3 initialPositionAtAlternativeParent;
    /// <summary>
    /// Pointer position inside the card from OnPointerDown; OnDrag subtracts it so the card stays
    /// held at the point where it was grabbed.
    /// </summary>
    Vector2 pointerOffset;
    private Image spriteImage;
    private bool isFacingUp = false;
    private Image componentImage;
    public Sprite SpriteImage { 
		set{
                cardImage = value;
		   }
	}

	public bool IsPlayerCard {
		get {
			return isPlayerCard;
		}
		set {
			isPlayerCard = value;
		}
	}

	public string CardType {
		get {
			return cardType;
		}
		set {
			cardType = value;
		}
	}

	public int? Deck {
		get {
			return deck;
		}
		set {
			deck = value;
		}
	}

	public int? Column {
		get {
			return column;
		}
		set {
			column = value;
		}
	}

	public int? Row {
		get {
			return row;
		}
		set {
			row = value;
		}
	}

    protected Image ComponentImage
    {
        get
        {
            if (componentImage == null)
            {
                componentImage = GetComponent<Image>();
            }
            return componentImage;
        }

        set
        {
            if (componentImage == null)
            {
                componentImage = GetComponent<Image>();
            }
            componentImage = value;
        }
    }
    public float Width { get { return rTransform.sizeDelta.x; } }
    public float Height { get { return rTransform.sizeDelta.y; } }

    public bool IsFacingUp
    {
        get { return isFacingUp; }
    }

    /// <summary>
    /// Base duration for the snap back after a failed drop, scaled by distance in EaseToPosition.
    /// </summary>
    private float easeDuration = 0.15f;

    /// <summary>
    /// Routine started by StartDealAnimation, kept so the next call can stop it first.
    /// </summary>
    IEnumerator dealRoutinePlaying;

    Animation cardAnimation;

    AnimateMoveData moveToTableData;

    static Vector2 maxScreenSize;
    static float screenWidthAspect;
    /// <summary>
    /// Per-card set so the hide clip is built and added only once, even if Setup runs again.
    /// </summary>
    HashSet<string> clipsAdded = new HashSet<string>();
    List<DrawingKey> currentDrawKeys;
    /// <summary>
    /// One selection shared by all cards; OnPointerUp passes it to dropAtValidLocation.
    /// </summary>
    static CardHandler currentSelectedCard;


    /// <summary>
    /// CardDoneUpdating waits until both isEasing and isFlipping are false.
    /// </summary>
    private bool isEasing = false;
    private bool isFlipping = false;
    /// <summary>
    /// Wait before the win icon shows; BelatedFlip sets it to its delay plus
    /// FlippingAnimationWaitTime.
    /// </summary>
    private float currentFlipDelay = 0;
    Vector2 localPointerPosition;
    Vector3 position {
        get { return rTransform.anchoredPosition; }
        set { rTransform.anchoredPosition = value; }
    }

    void Awake()
    {
        Setup();
    }

    /// <summary>
    /// Called from Awake and usable again later: shows the back sprite, refreshes the shared screen
    /// data, builds the hide clip once, and parks the card at x -1000, z 1.
    /// </summary>
    public void Setup()
    {
		ComponentImage.sprite = backImage;

        maxScreenSize = new Vector2(Screen.width, Screen.height);
        // On a 1920-wide screen this is 1; at 3840 it is 2, doubling ease durations.
        screenWidthAspect = maxScreenSize.x / DurationDistanceReference;

        // rTransform must be set before Height is read for the hide position below.
        InitTransform();
        rTransform = transform as RectTransform;

        if (!clipsAdded.Contains(HIDE_ANIM_CLIP))
        {
            clipsAdded.Add(HIDE_ANIM_CLIP);

            cardAnimation = GetComponent<Animation>();

            AnimationClip hideClip = new AnimationClip();
			// A full screen height plus four card heights below the origin: a 1080 screen and
			// 200-high card give -1880.
			float yHidingPosition = - Screen.height - Height * 4f;
			// One keyframe, so the clip just holds the card at that y.
			AnimationCurve yCurve = new AnimationCurve(new Keyframe(0, yHidingPosition));

            // Clips played by the legacy Animation component must be marked legacy.
            hideClip.legacy = true;
            hideClip.SetCurve(string.Empty, AnimateMoveData.propertyType, AnimateMoveData.yProperty, yCurve);
            cardAnimation.AddClip(hideClip, HIDE_ANIM_CLIP);

            Hide();
        }

        Vector3 tPos = position;
        tPos.z = 1;
		tPos.x = -1000; // Min limit launches offset
        position = tPos;
    }

    /// <summary>
    /// The hand index is stored as column and the card index as row.
    /// </summary>
    public void SetNewSpot(int deck, int hand, int card)
    {
        this.deck = deck;
        this.column = hand;
        this.row = card;
    }

    private void InitTransform()
    {
        if (rTransform == null)
        {
            rTransform = GetComponent<RectTransform>();
        }
    }

    public void SetAsSelectedCard()
    {
        currentSelectedCard = this;
    }

    public void Hide()
    {
        // Rewinding to zero lets the clip replay on each call.
        cardAnimation[HIDE_ANIM_CLIP].time = 0;
        cardAnimation.Play(HIDE_ANIM_CLIP);

    }
    /// <summary>
    /// Opponent cards show the plain back. Player cards keep their face sprite with the translucent
    /// back overlay on top, so the owner still sees the card while it counts as face down.
    /// </summary>
    public void FlipDown()
    {
        isFacingUp = false;
        if (!isPlayerCard)
        {
            ComponentImage.sprite = backImage;
            HideBackWithAlpha();
        }
        else
        {
            ComponentImage.sprite = cardImage;
            backWithAlphaImage.sprite = backImageWithAlpha;
            backWithAlphaImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// isFacingUp turns true at once. With no delay and no forced animation the sprite swaps
    /// immediately; otherwise BelatedFlip runs the animated flip.
    /// </summary>
    public void FlipUp(float delay = 0, bool forceAnimatedFlip = false)
    {
        isFacingUp = true;
        if (delay == 0 && !forceAnimatedFlip)
        {
            ComponentImage.sprite = cardImage;
        }
        else
        {
            StartCoroutine(BelatedFlip(delay));
        }
    }

    private void HideBackWithAlpha()
    {
        backWithAlphaImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// A given flipDelay overrides currentFlipDelay; without one the win icon waits for whatever
    /// the last BelatedFlip left, or 0.
    /// </summary>
    public void MarkWin(float? flipDelay = null)
    {
        if (flipDelay != null)
        {
            currentFlipDelay = flipDelay.Value;
            
        }
        StartCoroutine(ShowWinIconAfterADelay());
    }

    /// <summary>
    /// For example, FlipUp(0.5f) then MarkWin() waits 0.5 + 1 = 1.5 seconds, just after the flip
    /// ends.
    /// </summary>
    IEnumerator ShowWinIconAfterADelay() {
        yield return new WaitForSeconds(currentFlipDelay);
        AudioPlayer.MainAudio.PlayClip("WinHand", true);
        winIcon.SetActive(true);
    }

    /// <summary>
    /// Called at the end of both flips and easing; whichever of the two finishes last is the one
    /// that notifies.
    /// </summary>
    void CardDoneUpdating()
    {
        if (isEasing || isFlipping )
        {
            return;
        }

        if (notifyOnCardDoneUpdating != null)
        {
            notifyOnCardDoneUpdating(this);
        }
    }

    IEnumerator BelatedFlip(float delay)
    {
        isFlipping = true;
        currentFlipDelay = delay + FlippingAnimationWaitTime;
        yield return StartCoroutine(FlipWithPerspective(delay));
        isFlipping = false;
        CardDoneUpdating();
    }

    public void StepByStepDealing(List<DrawingKey> drawingKeys)
    {
        if (drawingKeys == null)
            return;
        
        StartCoroutine(KeyedEasing(drawingKeys));
    }

    /// <summary>
    /// Creates a flipper and shows its render texture through a RawImage added to rawImageObject.
    /// After the delay it plays the flip sound and starts the animation, hiding the card's own
    /// Image one frame later. After FlippingAnimationWaitTime it restores the front sprite and
    /// removes the RawImage and the flipper.
    /// </summary>
    IEnumerator FlipWithPerspective(float delay)
    {
        CardRenderTextureFlipper flipper = Instantiate(cardToFlipPrefab);
        GameObject rawImageGO = rawImageObject;
        RawImage rendererToDisplayFlipper = rawImageGO.AddComponent<RawImage>();
        rendererToDisplayFlipper.texture = flipper.GetUsedRenderTexture();

        yield return new WaitForSeconds(delay);
        rawImageGO.SetActive(true);
        PlayCardSound(CardSounds.Flip);

        // A non-null alpha back makes the flipper put the front on both faces and add the overlay,
        // matching how FlipDown shows player cards.
        Sprite backWithAlpha = isPlayerCard? backImageWithAlpha : null;
        flipper.StartCardAnimation(cardImage, backImage, backWithAlpha);

        yield return null;

        ComponentImage.enabled = false;
        HideBackWithAlpha();
        yield return new WaitForSeconds(FlippingAnimationWaitTime);
        ComponentImage.sprite = cardImage;
        ComponentImage.enabled = true;
        rawImageGO.SetActive(false);
        Destroy(rendererToDisplayFlipper);
        // The flipper may already be gone, since it destroys itself after 5 seconds and
        // KillAllRenderTextures can destroy it too.
        if (flipper != null)
        {
            Destroy(flipper.gameObject);
        }
    }

    /// <summary>
    /// Keys run in order: each waits its delay, or one frame when the delay is not positive, then
    /// reparents the card and eases it to the key's position. isEasing covers the whole sequence.
    /// </summary>
    IEnumerator KeyedEasing(List<DrawingKey> drawingKeys)
    {
        isEasing = true;
        foreach (var key in drawingKeys)
        {
            if (key.delay > 0)
            {
                yield return new WaitForSeconds(key.delay);
            }
            else
            {
                yield return null;
            }
              
            // SetParent keeps the world position, so the ease below starts from where the card
            // currently appears.
            rTransform.SetParent(key.parent);
            rTransformParent = key.parent;
            yield return StartCoroutine(EaseToPosition(key.position, key.stepDuration, key.soundOnStart));
        }
        isEasing = false;
        CardDoneUpdating();
    }
    public void HandleCardSelected()
    {
        ULogger.Info()("HandleCardSelected!");
        if (notifyOnCardSelected != null)
        {
            notifyOnCardSelected(this);
        }
    }

    // Nonmobile control methods -----------------------------------------------------------------------------

    public void OnBeginDrag(PointerEventData eventData)
    {
        ULogger.Info()("OnBeginDrag!");
        // Drag start is reported even for cards that are not selectable; only selectable cards
        // move.
        if (notifyOnDragStarted != null)
        {
            notifyOnDragStarted(this);        
        }

        if (selectionTrigger == null)
            return;

        // Save off original parent of card, and reset card to the topmost card parent.
        savedRTransformParent = rTransformParent;
        // The card moves under TopMostCardUIRef.rectTransform for the drag, keeping its world
        // position.
        rTransformParent = TopMostCardUIRef.rectTransform;
        rTransform.SetParent(rTransformParent);

        initialPositionAtAlternativeParent = position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (selectionTrigger == null)
            return;

        // The pointer is converted into the drag parent's space; no move happens if the point
        // cannot be mapped.
        if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rTransformParent, eventData.position, eventData.pressEventCamera, out localPointerPosition))
        {
            rTransform.localPosition = localPointerPosition - pointerOffset;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        ULogger.Info()("OnEndDrag");

        if (selectionTrigger == null)
            return;

        // A refused drop eases back to the start point; StartDealAnimation stops any earlier
        // routine it started.
        if (!TryDropAtValidLocation(eventData))
        {
            StartDealAnimation(EaseToInitPosition());
        }
    }

    IEnumerator EaseToInitPosition()
    {
        // No centre-pivot shift here, because the target is the card's own earlier position.
        yield return StartCoroutine(EaseToPosition(initialPositionAtAlternativeParent, easeDuration, CardSounds.FailedDrop, false));
        rTransformParent = savedRTransformParent;
        rTransform.SetParent(rTransformParent);
    }

    public void OnPointerDown(PointerEventData data)
    {
        ULogger.Info()("OnPointerDown");

        if (selectionTrigger == null)
            return;

        // Becoming the last sibling draws the card above its siblings.
        rTransform.SetAsLastSibling();
        RectTransformUtility.ScreenPointToLocalPointInRectangle(rTransform, data.position, data.pressEventCamera, out pointerOffset);
    }

    public void OnPointerUp(PointerEventData data)
    {
        ULogger.Info()("OnPointerUp");
        // Tap placement: when a card is marked selected, this card's callback is asked to take it,
        // whether or not this card is selectable.
        if (null != currentSelectedCard && dropAtValidLocation != null)
        {
            dropAtValidLocation(currentSelectedCard, this);
        }
    }

     // END Nonmobile control methods ------------------------------------------------------------------------

    private void StartDealAnimation(IEnumerator dealRoutine)
    {
        // Only one routine started through here runs at a time.
        if (dealRoutinePlaying != null)
        {
            StopCoroutine(dealRoutinePlaying);
        }
        dealRoutinePlaying = dealRoutine;

        StartCoroutine(dealRoutinePlaying);
    }

    /// <summary>
    /// Raycasts at Input.mousePosition and offers the card to each hit player card in order; the
    /// first callback that returns true ends the search. With no hits, or no player card that
    /// accepts, the result is false.
    /// </summary>
    private bool TryDropAtValidLocation(PointerEventData eventData)
    {
        bool droppedAtValidLocation = false;

        PointerEventData pointerData = new PointerEventData(EventSystem.current);
        pointerData.position = Input.mousePosition;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(pointerData, results);

        if (results.Count > 0)
        {
            foreach (RaycastResult result in results)
            {
                CardHandler card = result.gameObject.GetComponent<CardHandler>();

                if (card != null && card.IsPlayerCard)
                {
                    if(card.dropAtValidLocation != null)
                    {
                        droppedAtValidLocation = card.dropAtValidLocation(this, card);
                    }

                    if(droppedAtValidLocation == true)
                    {
                        break;
                    }
                }
            }
        }

        return droppedAtValidLocation;
    }

    /// <summary>
    /// With useCenterPivot the target shifts half a width right and half a height down: target
    /// (100, -50) for a 200 by 300 card becomes (200, -200).
    /// </summary>
    IEnumerator EaseToPosition(Vector3 easeTarget, float duration, CardSounds soundsOnStart, bool useCenterPivot = true)
    {
        // I need to move the position so that the center of the card is where the pivot is instead of costing the upper left corner
        if (useCenterPivot)
        {
            easeTarget -= new Vector3(-Width * 0.5f, Height * 0.5f, 0);
        }

        // A zero duration jumps straight to the target and plays no sound.
        if (duration == 0)
        {
            position = easeTarget;
            position = easeTarget;

            yield break;
        }

        float deltaT = 0;
        Vector3 startPosition = position;
        Vector3 temp = startPosition;

        PlayCardSound(soundsOnStart);

        // The time I have to complete animations depends on the screen resolution
        duration = duration * ( (easeTarget - startPosition).magnitude / DurationDistanceReference) * screenWidthAspect * DurationEffectLimiter;

        while (deltaT < duration)
        {
            yield return null;
            deltaT += Time.deltaTime;
            temp.x = Mathfx.Hermite(startPosition.x, easeTarget.x, deltaT / duration);
            temp.y = Mathfx.Hermite(startPosition.y, easeTarget.y, deltaT / duration);
            position = temp;
        }

        // Setting the target exactly after the loop makes the card land on it whatever the last
        // frame's step was.
        position = easeTarget;
    }

    void PlayCardSound(CardSounds soundType)
    {
        AudioPlayer.MainAudio.PlayClip(ChooseSound(soundType), true);
    }

    /// <summary>
    /// Picks a random clip (Random.Range with int bounds excludes the maximum). Returns an empty
    /// string for other sound types or when the array is null or empty.
    /// </summary>
    private string ChooseSound(CardSounds soundType)
    {
        string chosenSound = string.Empty;

        switch (soundType)
        {
            case CardSounds.Deal:
                if (cardDealSounds != null && cardDealSounds.Length > 0) {
                    chosenSound = cardDealSounds [UnityEngine.Random.Range (0, cardDealSounds.Length)];
                }
                break;
            case CardSounds.Flip:
                if (cardFlipSounds != null && cardFlipSounds.Length > 0) {
                    chosenSound = cardFlipSounds [UnityEngine.Random.Range (0, cardFlipSounds.Length)];
                }
                break;
            default:
                break;
        }
        return chosenSound;
    }
}
/// <summary>
/// Each instance takes the next texture from renderTextures in turn through the static counter;
/// with 3 textures the fourth instance reuses the first. Instances register in a static list that
/// KillAllRenderTextures destroys.
/// </summary>
public class CardRenderTextureFlipper : MonoBehaviour {

    public RenderTexture[] renderTextures;
    public FlippingCard cardToFlip;
    public Camera myCamera;
    static List<GameObject> livingRenderTextures;

    RenderTexture myRenderTexture;

    static object syncLock = new object();

    static int nextAvailable = 0;

    void Awake() {
        
        // Wrapping before indexing keeps the counter in range: with 3 textures it goes 0, 1, 2, 0.
        nextAvailable = nextAvailable % renderTextures.Length;
        myRenderTexture = renderTextures[nextAvailable++];

        lock(syncLock) {
            if (livingRenderTextures == null) {
                livingRenderTextures = new List<GameObject>();
            }
            livingRenderTextures.Add(gameObject);
        }
    }

    public RenderTexture GetUsedRenderTexture() {
        return myRenderTexture;
    }

    public static void KillAllRenderTextures() {
        lock(syncLock) {
            if (livingRenderTextures != null && livingRenderTextures.Count > 0) {
                foreach(var r in livingRenderTextures) {
                    Destroy(r);
                }
            }
            // Dropping the list lets the next Awake start a fresh one.
            livingRenderTextures = null;
        }
    }

	/// <summary>
	/// Points the camera at this instance's texture, sets the faces, shows the card, and schedules
	/// self-destruction.
	/// </summary>
	public void StartCardAnimation(Sprite frontImage, Sprite backImage, Sprite backWithAlpha, bool isOnBack = true) {
		cardToFlip.front = frontImage;
        if(backWithAlpha == null)
        {
		  cardToFlip.back = backImage;
        }
        else
        {
            cardToFlip.back = frontImage;
            cardToFlip.backWithAlpha = backWithAlpha;
        }
		cardToFlip.ChangeImage(isOnBack);
        myCamera.targetTexture = myRenderTexture;
		cardToFlip.gameObject.SetActive(true);

		StartCoroutine(ForceKillAfterAWhile());
	}

	IEnumerator ForceKillAfterAWhile()
	{
		// Fallback lifetime; FlipWithPerspective normally destroys the flipper after one second.
		yield return new WaitForSeconds(5f);
		Destroy(gameObject);
	}
}
[Serializable]
public class CardTableRow : System.Object {
	public string row;
	[SerializeField]
	private CardHandler[] topCards;
	[SerializeField]
	private CardHandler[] bottomCards;

	/// <summary>
	/// Returns null when the array is missing or the column is past its end; TopCard behaves the
	/// same way.
	/// </summary>
	public CardHandler BottomCard(int column)
	{
		if (bottomCards == null || column > bottomCards.Length - 1)
		{
			return null;
		}
		return bottomCards[column];
	}

	public CardHandler TopCard(int column)
	{
		if (topCards == null || column > topCards.Length - 1)
		{
			return null;
		}
		return topCards[column];
	}
}
public class DrawCard
{
    public CardHandler card;
    public List<DrawingKey> drawingKeys;

    public DrawCard(CardHandler card, List<DrawingKey> drawingKeys)
    {
        this.card = card;
        this.drawingKeys = drawingKeys;
    }

    public void Draw()
    {
        // A null card makes Draw do nothing.
        if(card != null)
            card.StepByStepDealing(drawingKeys);
    }
}
public class DeckPanelLayout : System.Object {
	private RectTransform[] panels;

	private DeckPanelLayout()
	{
	}
	
	public DeckPanelLayout(RectTransform[] panels)
	{
		this.panels = panels;
	}

    /// <summary>
    /// Only the card index picks the panel; for example panelRect(2, 5, 1) returns panels[1].
    /// </summary>
    public RectTransform panelRect(int deck, int hand, int card)
    {
        int rectIndex = card;
        return panels[rectIndex];
    }
}
