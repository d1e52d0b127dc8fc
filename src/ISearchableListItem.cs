/// <summary>
/// List item contract: sort and text keys plus settable arrays for texts, selection, image URLs,
/// buttons and inactive items.
/// </summary>
public interface ISearchableListItem
{
	string SortKey
	{
		get;
		set;
	}

	string TextKey
	{
		get;
		set;
	}

	string[] Texts
	{
		get;
		set;
	}

	bool[] Selected
	{
		get;
		set;
	}

	string[] imageURLS
	{
		get;
		set;
	}

	bool[] ButtonOn
	{
		get;
		set;
	}

	int[] InactiveItems
	{
		get;
		set;
	}
}
