/*
 * Three queues (state, popup and info) each feed one of APIData's message queues into a node. Each
 * counts its pending items from that queue and clears it on reset. A state message is first
 * written into APIData through SetStateMessageData, so the node that loads next reads the new game
 * state, and the loader returns the message's state_no. Popup and info messages are handed to a
 * painter on the loaded instance, and each returns 0 on success. The loaders return -1 when they
 * do not handle the message.
 */
using System;


[Serializable]
/// <summary>
/// Backend state queue.
/// All state should be handled by state controller.
/// State controller can add new state to queue. 
/// Returned is new backend area state.
/// </summary>
public class StateNodeQueue : APINodeQueue
{
	public StateNodeQueue ()
	{
	}

	public override int CountNetworkItems {
		get {
			return apiData.gameMessages.Count;
		}
	}

	public override void ResetNetworkQueue ()
	{
		base.ResetNetworkQueue ();
		apiData.gameMessages.Clear();
	}

	protected override int LoadNetworkedInstance (ServiceClientMessage clientMessage)
	{
		var stateMessage = clientMessage as StateMessage;
		int returnValue = -1;

		// The state is stored before the node loads, so the APIData state has already changed even
		// when LoadNewInstance fails and -1 is returned.
		apiData.SetStateMessageData (stateMessage);
		if (currentNode != null && currentNode.LoadNewInstance (null)) {
			// Unlike the popup and info queues, success here reports the message's state_no rather
			// than 0.
			returnValue = stateMessage.state_no;
		}

		return returnValue;
	}
}

[Serializable]
public class PopupNodeQueue : APINodeQueue
{
	public PopupNodeQueue()
	{
	}

	public override int CountNetworkItems
	{
		get { return apiData.popupMessages.Count; }
	}

	public override void ResetNetworkQueue()
	{
		base.ResetNetworkQueue();
		apiData.popupMessages.ClearQueue();
	}

	protected override int LoadNetworkedInstance(ServiceClientMessage clientMessage)
	{
		if (currentNode != null && currentNode.LoadNewInstance(null))
		{
			var popupMessage = clientMessage as PopupMessage;
			if (popupMessage != null)
			{
				PopupPainter popupPainter = currentNode.LoadedInstance as PopupPainter;
				popupPainter.SetPopupItemsFromMessage(popupMessage);
				return 0;
			}
		}
		return -1;
	}

	protected override void ClearMessageQueue()
	{
		apiData.popupMessages.ClearQueue();
	}
}

[Serializable]
public class InfoNodeQueue : APINodeQueue
{
	public InfoNodeQueue()
	{
	}

	public override int CountNetworkItems
	{
		get { return apiData.infoMessages.Count; }
	}

	public override void ResetNetworkQueue()
	{
		base.ResetNetworkQueue();
		apiData.infoMessages.ClearQueue();
	}

	protected override int LoadNetworkedInstance(ServiceClientMessage clientMessage)
	{
		Info_Disconnect disconnectMessage = clientMessage as Info_Disconnect;
		if (disconnectMessage != null)
		{
			//*** Case : Client is disconnected ***
			if (string.Compare(disconnectMessage.reason, "other_client") == 0)
			{
				ULogger.Error().Invoke("string.IsNullOrEmpty(disconnectMessage.client_id) = " + string.IsNullOrEmpty(disconnectMessage.client_id));
				ULogger.Error().Invoke("apiData.ClientID = " + apiData.ClientID);
				// An "other_client" disconnect only applies when it names no client or names this
				// session's ClientID. A different client_id falls through to -1.
				if (string.IsNullOrEmpty(disconnectMessage.client_id) || string.Compare(disconnectMessage.client_id, apiData.ClientID) == 0)
					return LoadAndInitInstance(disconnectMessage.reason);
			}
			//*** Case : Servers are disconnected because of maintenance operations ***
			else if (string.Compare(disconnectMessage.reason, "maintenance") == 0)
			{
				// A maintenance disconnect switches the painter without any client check.
				return LoadAndInitInstance(disconnectMessage.reason);
			}
		}
		else
		{
			var adsMessage = clientMessage as Info_Ads;
			if (adsMessage != null)
			{
				//*** Delegate the responsibility for loading ads.***
				if (currentNode != null && currentNode.LoadNewInstance(adsMessage))
				{
						return 0;
				}
				
				ULogger.Error().Invoke("Can not load currentNode instance for Info_Ads!");
			}
			else
			{
				ULogger.Warning().Invoke("clientMessage was sent to process as InfoNodeQueue, but it was unhandled. Type = " + clientMessage.GetType());
			}
		}
		return -1;
	}

	protected override void ClearMessageQueue()
	{
		apiData.infoMessages.ClearQueue();
	}

	/// <summary>
	/// Loads the node and switches its InfoPainter to the single item named by the reason, for
	/// example "maintenance". It returns 0 when the node loads and -1 otherwise.
	/// </summary>
	private int LoadAndInitInstance(string itemsToSwitchToName)
	{
			if (currentNode != null && currentNode.LoadNewInstance(null))
			{
				InfoPainter infoPainter = currentNode.LoadedInstance as InfoPainter;
				infoPainter.SwitchToItems(new string[] { itemsToSwitchToName });
				return 0;
			}
		return -1;
	}
}
