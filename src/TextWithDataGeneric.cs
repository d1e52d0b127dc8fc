/// <summary>
/// On the first SetText the label's own text is saved; later text is either set directly or, when
/// flagged, formatted into that saved text, e.g. "Score: {0}" with "12" gives "Score: 12".
/// </summary>
public abstract class TextWithDataGeneric
{
	public bool setTextAsFormatArgument;

	protected string originalText;

	protected abstract string Text { get; set; }

	public virtual void SetText(string text)
	{
		if (originalText == null)
		{
			originalText = Text;
		}
		if (!setTextAsFormatArgument)
		{
			Text = text;
		}
		else
		{
			Text = string.Format(originalText, text);
		}
	}
}
