/*
 * Fills a scrolling lobby list with one RoomSelector per table, keyed by table name.
 * UpdateListOfRooms drops tables without an asset id and starts AddRooms as a coroutine. AddRooms
 * first refreshes the data on selectors it already knows, then waits and walks the tables one by
 * one. For each table it looks up the game assets, creates and parents a selector for a name not
 * yet seen, updates active selectors and sets the table sprite. Pauses between tables spread the
 * work over time, and the image cache is saved once the pass ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class RoomList 
{
    private NetworkManager networkManager;
    [RangeAttribute(1, 20)]
    public int amountOfViewableTable = 5;
    public string roomSelectableSound;
    public string roomDisabledSound;
    public RectTransform roomListRect;
    public RoomSelector roomSelectorPrefab;
    public float widthSizePerTable = -380;
    /// <summary>
    /// Holds the selectors created so far, by table name; nothing here removes an entry, so a name
    /// seen before reuses its selector.
    /// </summary>
    Dictionary<string, RoomSelector> tablesHash = new Dictionary<string, RoomSelector>();
	public ScrollRect scrollView;
	private AssetBundleManager assetBundleManager;
	private AssetBundleList _tablesAssets;
	/// <summary>
	/// Holds the list content's original size, captured on the first AddRooms run.
	/// </summary>
	private Vector2? baseRoomListSizeDelta;

	/// <summary>
	/// Fetched from the AssetBundleManager on first read and reused afterwards.
	/// </summary>
	private AssetBundleList tablesAssets
	{
		get
		{
			if (_tablesAssets == null)
			{
				_tablesAssets = assetBundleManager.AssetsList;
			}

			return _tablesAssets;
			
		}
	}

    public RoomList()
    {
        networkManager = NetworkManager.GetInstance();
	    assetBundleManager = AssetBundleManager.GetInstance();
    }

    public void UpdateListOfRooms(TableNG[] tables,RoomSelector.EventRoomSelected atRoomSelected)
    {
	    // Null or empty input leaves the current list untouched.
	    if (tables == null || tables.Length < 1)
	    {
		    return;
	    }
		

	    List<TableNG> furtherTables = new List<TableNG>();

	    for (int i = 0; i < tables.Length; i++)
	    {
		    if (!string.IsNullOrEmpty(tables[i].asset_id))
		    {
				furtherTables.Add(tables[i]);
		    }
	    }

	    CoroutineManage.StartCoroutine(AddRooms(furtherTables.ToArray(), atRoomSelected));
    }

	private IEnumerator AddRooms(TableNG[] tables, RoomSelector.EventRoomSelected atRoomSelected)
	{
		RoomSelector room;

		RectTransform rt = null;
		
		if(baseRoomListSizeDelta == null)
		{
			baseRoomListSizeDelta = roomListRect.sizeDelta;
		}

		foreach (var table in tables)
		{
			// This first pass only refreshes data on existing selectors that are still alive,
			// before the half-second wait.
			if (tablesHash.TryGetValue(table.name, out room) && room != null)
			{
				room.tableInfo = table;
			}
		}

		yield return new WaitForSeconds(0.5f);

		foreach (var table in tables)
		{
			var gameAssets = AssetBundlesTextureManager.GetGameAssetsByName(table.asset_id);

			// A table without game assets is logged and skipped, and no selector is created for
			// it.
			if (gameAssets == null)
			{
				ULogger.Error()("gameAssets is null for table with asset_id: " + table.asset_id + ". Will not add table!");
				continue;
			}

			ULogger.Info()("gameAssets = " + gameAssets.name);

			if (!tablesHash.TryGetValue(table.name, out room))
			{
				//Create the room selector
				room = GameObject.Instantiate(roomSelectorPrefab);
				room.tableInfo = table;

				ULogger.Info()("table type = " + table.name);

				// The selector is registered before parenting, so if the coroutine stops below,
				// the name still maps to this selector on the next run.
				tablesHash.Add(table.name, room);
				
				if (roomListRect == null)
				{
					//we need to break because we found no object tho put tables into.
					yield break;
				}

				yield return null; // yield a frame so the table object can initialize itself
				
				// Checked again because the container can be destroyed during the frame just
				// yielded.
				if (roomListRect == null)
				{
					//we need to break because we found no object tho put tables into.
					yield break;
				}

				room.transform.SetParent(roomListRect.transform);
				
				rt = room.MyRectTransform;
				
				rt.localScale = Vector3.one;

				Vector3 pos = rt.localPosition;

				pos.z = 0f;
				
				rt.localPosition = pos;
				
				// Each new selector overwrites the per-table width with its own rect width, so the
				// field ends up holding the width of the last one created.
				widthSizePerTable = rt.rect.size.x; 
			}

			// Selectors that are inactive keep their old data but still get the new sprite; a
			// destroyed one gets neither.
			if (room != null && room.isActiveAndEnabled)
			{
				room.UpdateRoom(table, atRoomSelected);
			}

			if (room != null)
			{
				room.mainImage.sprite = gameAssets.tableSprite;
			}

			// Leaves a quarter-second gap between tables; with 8 tables, this loop takes at least
			// 2 seconds after the first half-second wait.
			yield return new WaitForSeconds(0.25f);
		}

		yield return new WaitForSeconds(1f);

		ImageCache.SaveImageList();
		
	}
}
