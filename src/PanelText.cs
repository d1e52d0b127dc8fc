/// <summary>
/// Title and message text of a panel.
/// </summary>
[System.Serializable]
public class PanelText
{
    public string title;
    public string message;
}
