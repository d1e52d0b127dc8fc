/// <summary>
/// Kinds of API update received, implicitly numbered from zero in declaration order.
/// </summary>
public enum APIUpdateReceived
{
	Configuration,
	GameOn,
	Session,
	StoreProducts,
	Lobby,
	Login,
	GameFinished,
	Wait,
	WaitCancelled,
	TutorialOn,
	LeaderboardPage,
	Gifts,
	ReceiptClaimed,
	NotificationChange,
	LevelupFlowDone
}
