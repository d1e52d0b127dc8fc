/// <summary>
/// Data categories numbered zero to three in order; State is the default value.
/// </summary>
public enum DataType
{
	State,
	Popup,
	Info,
	Gift
}
