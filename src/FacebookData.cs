/// <summary>
/// Facebook parameters
/// </summary>
public class FacebookData
{
    public string app_id; //! application id
	/// <summary>
	/// No default array, so this may be null as well as empty.
	/// </summary>
	public string[] initial_permissions;
}
