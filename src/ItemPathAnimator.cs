/*
 * Spawns a stream of UI items that fly along curves, each a copy of itemPrefab under myTransform,
 * driven by a legacy clip built at runtime. A run starts on Start when runOnStart is set, on the
 * next Update after runAnimation is set, or through StartAnimationWithParams. animationRunning
 * allows only one run at a time. Items spawn every iterationDelta and are all destroyed together
 * after the last one's time has passed. killWhenDone then destroys the whole hierarchy root.
 * Offsets from spreads make each item's path differ.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ItemPathAnimator : MonoBehaviour {

	public enum Axis
	{
		x,
		y,
		z,
	}

	private Type rectTransformType = typeof(RectTransform);

	//Public
	public RectTransform myTransform;
	public int itemCount = 1;
	public float iterationDelta = 0.1f; //Time in seconds between each instance of the item is shown
	public float itemAnimationTime = 2; //Time in seconds that each item must be on screen
	public string soundClipToPlay = "ChipsCollected";
	public Animation itemPrefab;

	/// <summary>
	/// Per-keyframe maximum random offsets, indexed by key; keys beyond the array are used
	/// unchanged.
	/// </summary>
	public Vector3[] spreads;
	public AnimationCurve xPosCurve;
	public AnimationCurve yPosCurve;
	public AnimationCurve xScaleCurve;
	public AnimationCurve yScaleCurve;
	public AnimationCurve alphaCurve = null;

	public bool runOnStart = false;
	public bool backwards = false;
	public bool runAnimation = false;
	public bool killWhenDone = false;

	//Private
	private List<GameObject> activeObjects = null;

	private bool animationRunning = false;

	void Start()
	{
		if (runOnStart)
			StartAnimation ();
	}

	void Update()
	{
		if (runAnimation) {
			runAnimation = false;
			StartAnimation ();
		}
	}

	void OnDisable()
	{
		// Disabling stops the running coroutine: its items go now, and a later start runs again.
		if (activeObjects != null) {
			for (int i = 0; i < activeObjects.Count; i++) {
				Destroy (activeObjects[i]);
			}
			activeObjects = null;
		}
		animationRunning = false;
	}

	public float TimeUntilFirstItemEnds {
		get {
			return itemAnimationTime;
		}
	}

	/// <summary>
	/// Last spawn plus its lifetime, e.g. 5 items, 0.1 s apart, 2 s each gives 2.4 s.
	/// </summary>
	public float TimeUntilLastItemEnds {
		get {
			return (itemCount - 1) * iterationDelta + itemAnimationTime;
		}
	}

	public void StartAnimationWithParams(int numberOfInstances, bool playBackwards,
		float? timeBetweenInstances = null, float? animationTimeLength = null)
	{
		// A request for fewer than one item destroys the whole root instead of playing.
		if (numberOfInstances < 1) {
			Kill ();
			return;
		}

		itemCount = numberOfInstances;
		backwards = playBackwards;

		// Null timing arguments keep the current inspector values.
		if (timeBetweenInstances != null) {
			iterationDelta = timeBetweenInstances.Value;
		}

		if (animationTimeLength != null) {
			itemAnimationTime = animationTimeLength.Value;
		}

		StartAnimation ();
	}

	public void StartAnimation()
	{
		// A running animation ignores new starts, including their sound.
		if (animationRunning)
			return;

		if (!string.IsNullOrEmpty (soundClipToPlay)) {
			AudioPlayer.MainAudio.PlayClip (soundClipToPlay);
		}

		animationRunning = true;
		StartCoroutine (AnimateItems ());
	}

	private IEnumerator AnimateItems()
	{
		int itemsLeftToAnimate = itemCount;
		float timeToDie = TimeUntilLastItemEnds;

		activeObjects = new List<GameObject> (itemCount);

		while (itemsLeftToAnimate > 0) {
			yield return null;
			CreateAndAnimateItem ();
			yield return new WaitForSeconds (iterationDelta);

			// Counting down per spawn leaves the wait still needed for the last item, e.g. 2.4 - 5
			// × 0.1 = 1.9 s.
			timeToDie -= iterationDelta;

			itemsLeftToAnimate--;
		}

		yield return new WaitForSeconds (timeToDie);

		for (int i =0; i < activeObjects.Count; i++) {
			Destroy (activeObjects[i]);
		}
		activeObjects = null;

		animationRunning = false;

		if (killWhenDone) {
			Kill ();
		}
	}

	private void Kill()
	{
		Transform root = transform;
		while(root.parent != null){
			root = root.parent;
		}
		Destroy (root.gameObject);
	}

	const string PATH_CLIP_NAME = "CollectMe";
	private void CreateAndAnimateItem()
	{
		AnimationClip clip = new AnimationClip ();
		Animation newItem = Instantiate (itemPrefab);
		activeObjects.Add (newItem.gameObject);

		newItem.gameObject.transform.SetParent (myTransform);
		// SetParent keeps the world transform by default, so the scale is reset to one afterwards.
		newItem.gameObject.transform.localScale = Vector3.one;

		clip.legacy = true;

		clip.SetCurve(string.Empty, rectTransformType, "m_AnchoredPosition.x", CreateCurveFromBaseCurve(xPosCurve, Axis.x));
		clip.SetCurve(string.Empty, rectTransformType, "m_AnchoredPosition.y", CreateCurveFromBaseCurve(yPosCurve, Axis.y));
		clip.SetCurve(string.Empty, rectTransformType, "m_LocalScale.x", xScaleCurve);
		clip.SetCurve(string.Empty, rectTransformType, "m_LocalScale.y", yScaleCurve);

		newItem.AddClip (clip, PATH_CLIP_NAME);

		// Playing backwards starts at the clip's end with speed -1, running the path from its last
		// key to its first.
		if (!backwards) {
			newItem [PATH_CLIP_NAME].time = 0;
			newItem [PATH_CLIP_NAME].speed = 1;
		} else {
			newItem [PATH_CLIP_NAME].time = newItem [PATH_CLIP_NAME].length;
			newItem [PATH_CLIP_NAME].speed = -1;
		}

		newItem.Play (PATH_CLIP_NAME);
	}

	private AnimationCurve CreateCurveFromBaseCurve(AnimationCurve baseCurve, Axis axis)
	{
		if (baseCurve == null || baseCurve.keys == null)
			return null;
		
		Keyframe[] keyframes = new Keyframe[baseCurve.keys.Length];
		for (int i = 0; i < baseCurve.keys.Length; i++) {
			Keyframe key = baseCurve.keys [i];

			float value = key.value;
			// Each offset is drawn from 0 to the spread, e.g. a key of 100 with spread 20 becomes
			// a value from 100 to 120. The z spread is used for any other axis.
			if (spreads != null && i < spreads.Length) {
				if (axis == Axis.x) {
					value += UnityEngine.Random.Range (0, spreads [i].x);
				} else if (axis == Axis.y) {
					value += UnityEngine.Random.Range (0, spreads [i].y);
				} else {
					value += UnityEngine.Random.Range (0, spreads [i].z);
				}
			}

			keyframes [i] = new Keyframe (key.time, value, key.inTangent, key.outTangent);
		}
		
		if (keyframes == null) {
			return null;
		}
		
		AnimationCurve result = new AnimationCurve (keyframes);
		
		return result;
	}
}
