/*
 * Connects the shared text-setting logic to a TextMeshPro UGUI label.
 */
using System;
using TMPro;

[Serializable]
public class TextMeshProWithData : TextWithDataGeneric
{
	public TextMeshProUGUI textObject;

	protected override string Text
	{
		get
		{
			return textObject.text;
		}
		set
		{
			textObject.text = value;
		}
	}
}
