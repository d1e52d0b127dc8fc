/// <summary>
/// Info kinds numbered from zero, so ads is the default and disconnect is one.
/// </summary>
public enum InfoType
{
	ads,
	disconnect
}
