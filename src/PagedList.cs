/*
 * Splits a list of searchable items into fixed-size pages sorted case-insensitively by SortKey,
 * and keeps a cursor on the current page. The constructor builds every page at once. Next and
 * previous calls move the cursor and clamp it to the pages that exist, and removing a page can
 * pull the cursor back. Reading the page list and replacing it on removal both take a shared lock.
 */
using System.Collections;
using System.Collections.Generic;

public class PagedList
{
	private List<List<ISearchableListItem>> pagedList;

	private int pageCount;

	private int currentPage;

	private int itemsPerPage;

	private object syncLock = new object();

	public int TotalPagesCount => pageCount;

	public int CurrentPageIndex => currentPage;

	public int ItemsPerPage => itemsPerPage;

	public int CurrentItemsInPageCount
	{
		get
		{
			int result = 0;
			lock (syncLock)
			{
				// Zero when no pages were built or the cursor is past them.
				if (pagedList != null && currentPage < pagedList.Count)
				{
					result = pagedList[currentPage].Count;
				}
			}
			return result;
		}
	}

	public PagedList(List<ISearchableListItem> list, int itemsPerPage = 50, bool sorted = true)
	{
		// A null list leaves no pages, a page count of zero and ItemsPerPage at zero.
		if (list == null)
		{
			return;
		}
		SortedList sortedList = new SortedList(new CaseInsensitiveComparer(), list.Count);
		pageCount = list.Count / itemsPerPage + 1;
		foreach (ISearchableListItem item in list)
		{
			// The comparer ignores case, so an item whose SortKey repeats an earlier one, or
			// differs from it only in case, is dropped and the first one kept.
			if (!sortedList.ContainsKey(item.SortKey))
			{
				sortedList.Add(item.SortKey, item);
			}
		}
		lock (syncLock)
		{
			pagedList = new List<List<ISearchableListItem>>(pageCount);
			int indexInPage = -1;
			currentPage = 0;
			pagedList.Add(new List<ISearchableListItem>(itemsPerPage));
			IList valueList = sortedList.GetValueList();
			foreach (ISearchableListItem sortedItem in valueList)
			{
				// indexInPage starts at -1 so the first item lands at index 0; e.g. with 50 per page item
				// 51 opens page two.
				if (++indexInPage >= itemsPerPage)
				{
					indexInPage = 0;
					currentPage++;
					pagedList.Add(new List<ISearchableListItem>(itemsPerPage));
				}
				pagedList[currentPage].Add(sortedItem);
			}
			// Replaces the estimate from above: 100 items at 50 per page estimate 3 pages but fill
			// only 2. An empty list still yields one empty page.
			pageCount = pagedList.Count;
		}
		this.itemsPerPage = itemsPerPage;
		currentPage = 0;
	}

	public List<ISearchableListItem> GetCurrentPage()
	{
		List<ISearchableListItem> result = null;
		lock (syncLock)
		{
			if (currentPage >= 0 && pagedList != null && currentPage < pagedList.Count)
			{
				result = pagedList[currentPage];
			}
		}
		return result;
	}

	public List<ISearchableListItem> GetNextPage()
	{
		// With no pages, pageCount is 0 and the cursor becomes -1, so GetCurrentPage returns null.
		if (++currentPage >= pageCount)
		{
			currentPage = pageCount - 1;
		}
		return GetCurrentPage();
	}

	public List<ISearchableListItem> GetPreviousPage()
	{
		if (--currentPage < 0)
		{
			currentPage = 0;
		}
		return GetCurrentPage();
	}

	public void RemoveCurrentPage()
	{
		RemovePageAtIndex(currentPage);
	}

	public void RemovePageAtIndex(int i)
	{
		if (i < 0 || pagedList == null || i >= pagedList.Count)
		{
			ULogger.Error()("Out of bounds!");
			return;
		}
		List<List<ISearchableListItem>> remainingPages = new List<List<ISearchableListItem>>();
		lock (syncLock)
		{
			for (int j = 0; j < pagedList.Count; j++)
			{
				if (i != j)
				{
					remainingPages.Add(pagedList[j]);
				}
			}
			pagedList = remainingPages;
			pageCount = pagedList.Count;
			// C# locks are reentrant, so GetPreviousPage can lock again here. Removing a page
			// before the current one leaves the index unchanged, so it then points at the
			// following page.
			if (currentPage >= pageCount)
			{
				GetPreviousPage();
			}
		}
	}
}
