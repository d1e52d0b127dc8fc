/// <summary>
/// Log levels, combinable
/// </summary>
[System.Flags]
public enum ULogLevel
{
	Off = 0,
	Error = 1,
	Warning = 2,
	Analytics = 4,
	Net = 8,
	Info = 16,
	/// <summary>
	/// ALL is 31, the sum 1+2+4+8+16. Raise it whenever a level is added.
	/// </summary>
	ALL = 31
}
