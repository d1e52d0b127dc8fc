/// <summary>
/// scene and level assets information from asset.cfg
/// </summary>
public class AssetsData {
    /// <summary>
    /// Each string here stays null unless the data sets it.
    /// </summary>
    public string assets_url; //! base url of assets server
    public string configuration;
    public string configuration2;
}
