/// <summary>
/// Controls which type of UI is being served at the moment
/// </summary>
public enum PictureSourceType
{
	/// <summary>
	/// None is 0, so an unset source type means no picture source.
	/// </summary>
	None,
	General,
	Cloudinary
}
