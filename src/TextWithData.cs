/*
 * Connects the shared text-setting logic to a Unity UI Text; writes skip a missing label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class TextWithData : TextWithDataGeneric
{
	public Text textObject;

	protected override string Text
	{
		get
		{
			return textObject.text;
		}
		set
		{
			if (!(textObject == null))
			{
				textObject.text = value;
			}
		}
	}
}
