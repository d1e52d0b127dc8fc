/*
 * Fills one reusable list row from an ISearchableListItem and reports its toggle and button events
 * through static delegates shared by every row. Images use static state shared by all rows.
 * AddImage binds an image to a URL and queues the URL once. DownloadImages, running on one row,
 * pops URLs newest first and starts a DownloadImage coroutine for each. Finished textures are
 * cached by URL and applied to every image still bound to that URL. Destroying a row clears the
 * requests and bindings but keeps the cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIListItem : MonoBehaviour
{
	public delegate void OnListItemSelectionUpdated(bool isOn);

	public delegate void OnListItemButtonClicked(int buttonIndex, ISearchableListItem itemData);

	public RectTransform myRectTransform;

	public RawImage[] images;

	public TextWithData[] textsWithData;

	public Toggle[] selectors;

	public Button[] buttons;

	public GameObject[] inactivableGameObjects;

	/// <summary>
	/// FillData's image loop reads this array's length, so SetDefaultTexture must run before
	/// FillData receives image URLs.
	/// </summary>
	private Texture2D[] defaultTextures;

	/// <summary>
	/// Static, so one subscriber list serves every row.
	/// </summary>
	public static OnListItemSelectionUpdated onListItemUpdated;

	public static OnListItemButtonClicked onListItemButtonClicked;

	private ISearchableListItem currentItemData;

	private static object imageCollectionLock = new object();

	private static object runningDownloadsLock = new object();

	/// <summary>
	/// A stack, so the URLs pushed last, from the rows shown most recently, download first.
	/// </summary>
	private static Stack<string> imagesToDownload = new Stack<string>();

	/// <summary>
	/// Stops a URL from being queued again while its download is pending.
	/// </summary>
	private static HashSet<string> imageDownloadRequested = new HashSet<string>();

	/// <summary>
	/// Binds each image to the URL it should show now.
	/// </summary>
	private static Dictionary<RawImage, string> imagePlaceHolder = new Dictionary<RawImage, string>();

	/// <summary>
	/// Shared by all rows, so only one DownloadImages loop runs at a time.
	/// </summary>
	private static bool downloading = false;

	/// <summary>
	/// Texture cache by URL; OnDestroy keeps it, unlike the request and binding sets.
	/// </summary>
	private static Dictionary<string, Texture2D> downloadedImages = new Dictionary<string, Texture2D>();

	private static Dictionary<string, RawImage> currentImageInstance = new Dictionary<string, RawImage>();

	private static List<WWW> runningDownloads = new List<WWW>();

	private void Awake()
	{
		// Seeds the cache once with a local asset, so that URL is never downloaded.
		if (downloadedImages.Count == 0)
		{
			downloadedImages.Add("Local://AdminImage", AssetBundlesTextureManager.GetImageAssetByName("Local://AdminImage"));
		}
	}

	private void OnDestroy()
	{
		// This row's coroutines stop here, so downloading is cleared to let another row start the
		// loop again.
		StopAllCoroutines();
		downloading = false;
		lock (runningDownloadsLock)
		{
			if (runningDownloads != null && runningDownloads.Count > 0)
			{
				runningDownloads = new List<WWW>();
			}
		}
		lock (imageCollectionLock)
		{
			if (imageDownloadRequested != null && imageDownloadRequested.Count > 0)
			{
				imageDownloadRequested = new HashSet<string>();
			}
			if (imagePlaceHolder != null && imagePlaceHolder.Count > 0)
			{
				imagePlaceHolder = new Dictionary<RawImage, string>();
			}
		}
	}

	public void SetDefaultTexture(Texture2D[] defaultTextures)
	{
		this.defaultTextures = defaultTextures;
		// Textures are paired with images by index, up to the shorter of the two arrays.
		for (int i = 0; i < images.Length && i < defaultTextures.Length; i++)
		{
			if (images[i] != null)
			{
				images[i].texture = defaultTextures[i];
			}
		}
	}

	public void OnToggleSelectionMade(int toggleIndex)
	{
		// Toggle events are ignored until FillData has bound an item.
		if (currentItemData == null || selectors == null || toggleIndex >= selectors.Length)
		{
			return;
		}
		// Only the toggled selector's state changes; the array grows to the row's selectors if needed.
		bool[] selected = currentItemData.Selected ?? new bool[0];
		if (selected.Length <= toggleIndex)
		{
			Array.Resize(ref selected, selectors.Length);
		}
		selected[toggleIndex] = selectors[toggleIndex].isOn;
		currentItemData.Selected = selected;
		if (onListItemUpdated != null)
		{
			onListItemUpdated(selectors[toggleIndex].isOn);
		}
	}

	public void ButtonClicked(int buttonIndex)
	{
		if (buttons != null && buttonIndex < buttons.Length && onListItemButtonClicked != null)
		{
			onListItemButtonClicked(buttonIndex, currentItemData);
		}
	}

	/// <summary>
	/// Rows are reused across items; a null array on the new item leaves that part of the row as
	/// the last item set it.
	/// </summary>
	public void FillData(ISearchableListItem itemData)
	{
		if (itemData == null)
		{
			return;
		}
		bool[] selected = itemData.Selected;
		string[] texts = itemData.Texts;
		string[] imageURLS = itemData.imageURLS;
		bool[] buttonOn = itemData.ButtonOn;
		int[] inactiveItems = itemData.InactiveItems;
		currentItemData = itemData;
		if (texts != null)
		{
			for (int i = 0; i < texts.Length && i < textsWithData.Length; i++)
			{
				textsWithData[i].SetText(texts[i]);
			}
		}
		if (selected != null)
		{
			for (int j = 0; j < selected.Length && j < selectors.Length; j++)
			{
				selectors[j].isOn = selected[j];
			}
		}
		if (buttonOn != null)
		{
			for (int k = 0; k < buttonOn.Length && k < buttons.Length; k++)
			{
				buttons[k].gameObject.SetActive(buttonOn[k]);
			}
		}
		if (imageURLS != null)
		{
			// The loop stops at the shortest of the three arrays. Resetting to the default first
			// keeps the previous item's picture from showing while the new one downloads.
			for (int l = 0; l < imageURLS.Length && l < images.Length && l < defaultTextures.Length; l++)
			{
				if (images[l] != null)
				{
					images[l].texture = defaultTextures[l];
				}
				// A missing image slot or URL leaves the slot with its default texture.
				if (images[l] != null && imageURLS[l] != null)
				{
					AddImage(imageURLS[l], images[l]);
				}
			}
		}
		// Objects hidden for the row's earlier item are shown again first.
		foreach (GameObject inactivable in inactivableGameObjects)
		{
			inactivable.SetActive(value: true);
		}
		if (inactiveItems == null)
		{
			return;
		}
		int objectIndex = 0;
		int inactiveIndex = 0;
		// Walks both lists together, so InactiveItems must be in ascending order; an out-of-order
		// index stops later ones matching.
		while (objectIndex < inactivableGameObjects.Length && inactiveIndex < inactiveItems.Length)
		{
			// Example: InactiveItems {1, 3} with four objects hides objects 1 and 3.
			if (objectIndex == inactiveItems[inactiveIndex])
			{
				inactiveIndex++;
				inactivableGameObjects[objectIndex].SetActive(value: false);
			}
			objectIndex++;
		}
	}

	/// <summary>
	/// A cached URL is applied at once; an uncached URL is queued only if no request for it is
	/// pending.
	/// </summary>
	private void AddImage(string imageURL, RawImage placeHolder)
	{
		lock (imageCollectionLock)
		{
			// Each image maps to its latest URL, so a recycled row shows only its newest image; the
			// texture goes to every image mapped to the URL.
			if (currentImageInstance.ContainsKey(imageURL))
			{
				currentImageInstance[imageURL] = placeHolder;
				imagePlaceHolder[placeHolder] = imageURL;
			}
			else
			{
				currentImageInstance.Add(imageURL, placeHolder);
				if (!imagePlaceHolder.ContainsKey(placeHolder))
				{
					imagePlaceHolder.Add(placeHolder, imageURL);
				}
				else
				{
					imagePlaceHolder[placeHolder] = imageURL;
				}
			}
			if (!downloadedImages.TryGetValue(imageURL, out var _))
			{
				if (!imageDownloadRequested.Contains(imageURL))
				{
					imageDownloadRequested.Add(imageURL);
					imagesToDownload.Push(imageURL);
				}
			}
			else
			{
				SetSpriteToImage(imageURL, downloadedImages[imageURL]);
			}
		}
		// this != null is false once Unity has destroyed the row. The loop is stopped by name
		// before it is started again.
		if (!downloading && this != null)
		{
			StopCoroutine("DownloadImages");
			StartCoroutine("DownloadImages");
		}
	}

	private IEnumerator DownloadImages()
	{
		downloading = true;
		while (imagesToDownload.Count > 0)
		{
			string imageToDownload = null;
			lock (imageCollectionLock)
			{
				// Only the pop is locked; the Count check runs outside the lock.
				imageToDownload = imagesToDownload.Pop();
			}
			if (!downloadedImages.TryGetValue(imageToDownload, out var _))
			{
				StartCoroutine("DownloadImage", imageToDownload);
				// Spaces download starts 0.25 s apart without waiting for each to finish, so
				// downloads overlap.
				yield return new WaitForSeconds(0.25f);
			}
			else
			{
				SetSpriteToImage(imageToDownload, downloadedImages[imageToDownload]);
			}
		}
		downloading = false;
	}

	private IEnumerator DownloadImage(string url)
	{
		float timeoutRequest = 10f;
		using WWW www = new WWW(url);
		lock (runningDownloadsLock)
		{
			runningDownloads.Add(www);
		}
		yield return www;
		if (www == null)
		{
			yield break;
		}
		if (timeoutRequest > 0f && www.error == null && www.texture != null)
		{
			// If another download of the same URL has already cached a texture, that texture is
			// reused instead of calling Add again, which would throw on the duplicate key.
			if (!downloadedImages.TryGetValue(url, out var texture))
			{
				// The 1×1 size is only a placeholder; LoadImageIntoTexture resizes the texture to
				// the downloaded image.
				texture = new Texture2D(1, 1, TextureFormat.ARGB32, mipChain: false);
				www.LoadImageIntoTexture(texture);
				if (downloadedImages != null)
				{
					downloadedImages.Add(url, texture);
				}
				if (imageDownloadRequested != null && imageDownloadRequested.Contains(url))
				{
					imageDownloadRequested.Remove(url);
				}
			}
			SetSpriteToImage(url, texture);
		}
		else
		{
			ULogger.Error()("Unabled to complete a texture download. timeoutRequest = " + timeoutRequest + "; www.error = " + www.error);
			// A failed URL may be queued again by the next row that shows it.
			imageDownloadRequested.Remove(url);
		}
		lock (runningDownloadsLock)
		{
			runningDownloads.Remove(www);
		}
	}

	private void SetSpriteToImage(string imageUrl, Texture2D texture)
	{
		// Applied to every image still bound to this URL, so rows sharing a URL all get it and late
		// downloads never overwrite a recycled row.
		foreach (KeyValuePair<RawImage, string> binding in imagePlaceHolder)
		{
			RawImage image = binding.Key;
			if (!(image == null) && binding.Value == imageUrl)
			{
				// Resets the UV rectangle so that the whole texture is shown.
				image.uvRect = new Rect(0f, 0f, 1f, 1f);
				image.texture = texture;
			}
		}
	}
}
