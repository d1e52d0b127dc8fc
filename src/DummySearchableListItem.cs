/// <summary>
/// Plain ISearchableListItem whose settable properties carry a row's data; it has no behaviour of
/// its own.
/// </summary>
public class DummySearchableListItem : ISearchableListItem
{
	public string SortKey { get; set; }

	public string TextKey { get; set; }

	public string[] Texts { get; set; }

	public bool[] Selected { get; set; }

	public string[] imageURLS { get; set; }

	public bool[] ButtonOn { get; set; }

	public int[] InactiveItems { get; set; }
}
