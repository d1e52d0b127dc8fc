/*
 * Drives three node queues, for states, infos and popups, fed from the API message queues. Each
 * frame it waits until every queue's current node is done, then lets one queue start its next
 * node, with states first, then infos, then popups. A single persistent instance serves the static
 * Show and Reset calls.
 */
using UnityEngine;
using System;

public class StateProcessor : MonoBehaviour 
{
	static StateProcessor instance = null;

	public StateNodeQueue stateNodesQueue;
	public PopupNodeQueue popupNodesQueue;
	public InfoNodeQueue infoNodesQueue;
	APIData apiData = APIData.GetInstance();
	void Awake()
	{
		if (instance != null)
		{
			// The later copy is destroyed, and the surviving instance re-runs Setup, which clears
			// and re-initialises its queues.
			Destroy(gameObject);
			instance.Setup();
			return;
		}

		Setup();
		instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void Update()
	{
		if (StillUpdatingCurrentStatus())
		{
			return;
		}

		// When this reports true, the lower-priority queues wait for a later frame.
		if (stateNodesQueue.RunNextNode())
		{
			return;
		}

		if (infoNodesQueue.RunNextNode())
		{
			return;
		}

		popupNodesQueue.RunNextNode();
	}

	public void Setup()
	{
		ResetStates();
		// Only the state queue pulls through a filter compared against the current state; popups
		// and infos take messages in plain queue order.
		stateNodesQueue.Init(apiData.gameMessages.DequeueIfNewerOrSameStateAsCurrent, true);
		popupNodesQueue.Init(apiData.popupMessages.Dequeue, false);
		infoNodesQueue.Init(apiData.infoMessages.Dequeue, false);
	}

	public static void ShowPanel(string name, Type type, bool clearExistingNodes = true)
	{
		if (instance == null)
		{
			return;
		}

		if (type == typeof(PopupPainter))
		{
			StateProcessor.ShowLocalPopup(name, clearExistingNodes);
		}
		else if (type == typeof(InfoPainter))
		{
			StateProcessor.ShowLocalInfo(name, clearExistingNodes);
		}
	}
	
	public static void ResetStates()
	{
		if (instance == null)
		{
			return;
		}

		if (instance.stateNodesQueue != null)
		{
			instance.stateNodesQueue.ResetNetworkQueue();	
		}

		if (instance.popupNodesQueue != null)
		{
			instance.popupNodesQueue.ResetNetworkQueue();
		}

		if (instance.infoNodesQueue != null)
		{
			instance.infoNodesQueue.ResetNetworkQueue();
		}
	}
	
	public static void ShowLocalState(string stateName, bool clearExistingNodes = true, object data = null)
	{
		// Unlike ShowPanel, these three read the instance directly, so they must be called after
		// an instance has run Awake.
		instance.stateNodesQueue.RunNodeNow(stateName, clearExistingNodes, data);
	}

	public static void ShowLocalPopup(string popupName, bool clearExistingNodes = true, object data = null)
	{
		instance.popupNodesQueue.RunNodeNow(popupName, clearExistingNodes, data);
	}

	public static void ShowLocalInfo(string infoName, bool clearExistingNodes = true, object data = null)
	{
		instance.infoNodesQueue.RunNodeNow(infoName, clearExistingNodes, data);
	}
	
	bool StillUpdatingCurrentStatus()
	{
		return !stateNodesQueue.IsCurrentNodeDone() ||
				!popupNodesQueue.IsCurrentNodeDone() ||
						!infoNodesQueue.IsCurrentNodeDone();
	}
}
