/*
 * One holder instance routes static calls that find, create, show, hide or destroy the scene's
 * LobbyUI. The lobby reference is cached and looked up again with FindObjectOfType whenever it is
 * missing. The prefab is loaded under the name LobbyCanvas only when none is assigned.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;
using TMPro;

public class LobbyHolder : MonoBehaviour {

	public LobbyUI lobbyPrefab;
	private LobbyUI existingLobby;
	private static LobbyHolder instance = null;
	public static LobbyUI LobbyUIprefab{
		get{
			if (instance.lobbyPrefab == null) {
				var prefabObj = AssetsLoader.GetPrefabAsset("LobbyCanvas");
				if (prefabObj != null) {
					instance.lobbyPrefab = prefabObj.GetComponent<LobbyUI>();
				}
			}
			return instance.lobbyPrefab;
		}
	}

	void Awake(){
		// A later holder destroys only its own component, leaving the first as the instance.
		if (instance != null) {
			Destroy (this);
		} else {
			instance = this;
		}
	}

	public static LobbyUI ExistingLobby(){
		if (instance.existingLobby == null) {
			instance.existingLobby = FindObjectOfType<LobbyUI> ();
		}
		return instance.existingLobby;
	}

	public static void ShowLobbyCanvas(bool show){
		// These static calls do nothing before a holder has woken.
		if (instance == null)
			return;

		instance.SetExistingLobby ();

		if (instance.existingLobby == null)
			return;

		instance.existingLobby.ShowLobby (show);
	}

	public static void ShowLobby(){
		if (instance == null)
			return;

		instance.DisplayLobby ();
	}

	public static void InformLobbyOnPopupDone(){
		if (instance == null)
			return;

		instance.SetExistingLobby ();

		if (instance.existingLobby != null) {
			instance.existingLobby.HandlePopUpDone ();
		}
	}

	public static void KillCurrentLobby()
	{
		if (instance == null)
			return;

		instance.SetExistingLobby ();

		if (instance.existingLobby == null)
			return;

		Destroy (instance.existingLobby.gameObject);
	}

	public void DisplayLobby()
	{
		ULogger.Info()("DisplayLobby called");

		// Any running game is finished before the lobby is reused or created, then activated.
		InGameState igs = FindObjectOfType<InGameState> ();
		if(igs!=null)
			igs.FinishGame ();

		SetExistingLobby ();

		if (existingLobby == null) {
			existingLobby = Instantiate (LobbyUIprefab);
		}
		
		if (!existingLobby.gameObject.activeInHierarchy)
			existingLobby.gameObject.SetActive (true);
	}

	public void HideExistingLobby()
	{
		instance.SetExistingLobby ();

		if (existingLobby == null)
			return;

		// Hiding only deactivates the lobby, so a later DisplayLobby finds and reactivates it.
		if (existingLobby.gameObject.activeInHierarchy)
			existingLobby.gameObject.SetActive (false);
	}

	private void SetExistingLobby()
	{
		if (existingLobby == null) {
			existingLobby = FindObjectOfType<LobbyUI> ();		
		}
	}
}
