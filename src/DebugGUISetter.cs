/*
 * Each time the component is enabled, it fills a TextMeshPro label with debug text chosen by
 * debugType. ResponseLogs shows the network manager's latest error responses.
 */
using UnityEngine;
using TMPro;


public class DebugGUISetter : MonoBehaviour
{
	[System.Serializable]
	public enum DebugTextSet {ResponseLogs };
	public TextMeshProUGUI text;
	public DebugTextSet debugType;

	private NetworkManager network;

	/// <summary>
	/// Looks up the NetworkManager once and caches it for later enables.
	/// </summary>
	private NetworkManager MyNetwork
	{
		get
		{
			if (network == null)
				network = NetworkManager.GetInstance();
			return network;
		}
	}

	void OnEnable()
	{
		SetTextWith (debugType);
	}

	private void SetTextWith(DebugTextSet textSet)
	{
		switch (textSet)
		{
		case DebugTextSet.ResponseLogs:
			SetResponseLogs (MyNetwork.LatestErrorResponseLogs);
			break;
		default:
			ULogger.Error ()(textSet.ToString () + " is not yet supported.");
			break;
		}
	}

	private void SetResponseLogs(System.Collections.Generic.List<ResponseLog> responsesLog)
	{
		// A null list leaves the label unchanged. An empty list sets it to an empty string.
		if (responsesLog == null)
			return;

		string logs = string.Empty;
		foreach (ResponseLog response in responsesLog)
		{
			// Each entry becomes four labelled lines, preceded by a blank line.
			logs += string.Format ("\nRequested: {0}\ntext={1}\nerror={2}\nheaders={3}\n", 
				response.requestType,
				response.text,
				response.error,
				response.headers
				);
		}

		text.text = logs;
	}
}
