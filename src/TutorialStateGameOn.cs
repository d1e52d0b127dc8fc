/*
 * Runs the tutorial as a variant of the game-on state. It finds or builds the audio player,
 * background, UI and a tutorial cards dealer, then starts tutoring and tells the API data that the
 * tutorial is on. Leaving goes through FindAnOpponent or through a Lobby update. FindAnOpponent is
 * wired to the dealer's play-now button and, when allowed, to the UI's leave callback. Either way,
 * EndAndClearStateData ends the state and tears the game objects down.
 */
using UnityEngine;

public class TutorialStateGameOn : GameStateGameOn
{
	TutorialCardsDealer tutorialDealer;

	public void NextStep()
    {
        tutorialDealer.RunTutorialStep();
    }

	protected override void OnStart()
	{
		base.OnStart();
		Utils.ShowMainBackground(true);
	}
	
	protected override void AddActionsToState()
	{
		AddQueuedStateAction(new StateAction(SetupGamePrefabs));
		AddQueuedStateAction(new StateAction(SetupCardsDealerForUpdates));
		AddQueuedStateAction(new StateAction(RunTutorial));
	}
	
	protected override void SetupGamePrefabs()
	{
		// An existing dealer is only cast and cached. Building runs only when neither dealer is
		// set, so re-entering does not duplicate the prefabs.
		if (cardsDealer != null && tutorialDealer == null)
		{
			tutorialDealer = cardsDealer as TutorialCardsDealer;
		}
		else if (cardsDealer == null && tutorialDealer == null)
		{
			// loadingData must hold a boxed bool here; it decides whether leaving the tutorial may
			// continue into a real game.
			bool mayContinueToGame = (bool)loadingData;
			gameAudio = FindObjectOfType<GameAudioPlayer>();
			//not null = use instance in heirarchy
			if (gameAudio == null)
			{
				GameObject gameAudioPlayerGO = GetPrefabByNameAndInstantiateIt (gameAudioPlayerPrefabName);
				if (gameAudioPlayerGO != null)
					gameAudio = gameAudioPlayerGO.GetComponent<GameAudioPlayer>();
			}
				
			gameBG = FindObjectOfType<GameBackground>();
			if (gameBG == null)
			{
				GameObject gameBGGO = GetPrefabByNameAndInstantiateIt (gameBackgroundPrefabName);
				if (gameBGGO != null)
					gameBG = gameBGGO.GetComponent<GameBackground>();
			}
				
			gameUI = FindObjectOfType<GameUI>();
			if (gameUI == null)
			{
				GameObject gameUIGO = GetPrefabByNameAndInstantiateIt (gameUIprefabName);
				if (gameUIGO != null)
				{
					TutorialGameUI tutorialUI = gameUIGO.GetComponent<TutorialGameUI>();
					// Without that permission onLeaveTutorial stays unset, and only the dealer's
					// play-now path reaches FindAnOpponent.
					if (mayContinueToGame)
					{
						tutorialUI.onLeaveTutorial = FindAnOpponent;
					}
					gameUI = tutorialUI;
				}
				
			}
			
			GameObject gameCardsDealerGO = GetPrefabByNameAndInstantiateIt (cardsDealerPrefabName);
			if (gameCardsDealerGO != null)
			{
				cardsDealer = gameCardsDealerGO.GetComponent<TutorialCardsDealer>();
				if (cardsDealer != null)
				{
					tutorialDealer = cardsDealer as TutorialCardsDealer;

					tutorialDealer.onPlayNowClicked = FindAnOpponent;
					tutorialDealer.mayContinueToGame = mayContinueToGame;
				}
			}
		}

		ReadyForNextAction();
	}
	
	protected override void HandleAPIDataWasSet(APIUpdateReceived updateType)
	{
		switch(updateType)
		{
			case APIUpdateReceived.Lobby:
			{
				EndAndClearStateData();
			}
			break;
		}
	}
	
	protected override void HandleCardsDoneDealing()
	{
		// Input opens only after dealing finishes, and then the action queue moves on.
		tutorialDealer.AllowUserInput();
		ReadyForNextAction();
	}
	
	void RunTutorial()
	{
		if (tutorialDealer != null)
		{
			gameAudio.PlayPlaylist("MainGame");

			SetupCardsDealerForUpdates();
			tutorialDealer.StartTutoring();
			apiData.TutorialIsOn();
		}	
		else
		{
			// With no tutorial dealer built there is nothing to run, so the state ends and clears
			// itself.
			EndAndClearStateData();
		}
	}

	void FindAnOpponent()
    {
		StateProcessor.ShowLocalPopup("Popup_FindOpponent");
		RequestOpponent();
		EndAndClearStateData();
    }

	void RequestOpponent()
	{
		networkManager.RequestByAction( new ApiAction(Actions.InviteRandom), null);
	}

	void EndAndClearStateData()
	{
		EndState();
		ResetGame(false);
		
		if (gameAudio != null)
		{
			gameAudio.GameDone();
			// This is cleared after GameDone so that a later teardown does not signal the audio
			// player again.
			gameAudio = null;
		}
		DisposeData();
	}
	void DisposeData()
	{
		CardRenderTextureFlipper[] textureFlippers = FindObjectsOfType<CardRenderTextureFlipper>();
		if (textureFlippers != null)
		{
			foreach (CardRenderTextureFlipper textureFlipper in textureFlippers)
			{
				Destroy(textureFlipper.gameObject);
			}
		}
	}
}
