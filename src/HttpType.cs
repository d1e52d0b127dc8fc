/// <summary>
/// HTTP request methods numbered from zero, so GET is the default value.
/// </summary>
public enum HttpType
{
	GET,
	POST,
	PUT
}
