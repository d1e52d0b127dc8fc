/*
 * Game state flags are powers of two from 2 to 128, so zero matches no state.
 */
using System;

[Flags]
public enum GameStateType
{
	Loading = 2,
	Lobby = 4,
	GameOn = 8,
	GameFinished = 16,
	Wait = 32,
	WaitCancelled = 64,
	TutorialState = 128
}
