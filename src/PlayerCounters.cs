/// <summary>
/// This class holds and manages all the related data to the player,
/// E.G. The number of times a user has played in a game,
/// Or the number of levels reached in a game.
/// </summary>
public class PlayerCounters {

  APIData apiData;
  /// <summary>
  /// Stays null until the first validated call, and then names whose counts are held.
  /// </summary>
  private int? currentPlayerID;
  // The number of games started by the player
  private int gamesStarted; 
  // The number of levels reached by the player
  private int levelUps;
  private bool isOutOfChips = false;

  public int GamesStartedByCurrentPlayer {
    get { return gamesStarted; }
  }

  public int LevelsReachedByCurrentPlayer {
    get { return levelUps; }
  }

  public bool IsOutOfChips {
    get { return isOutOfChips; }
  }

  public PlayerCounters(APIData apiData) {
    this.apiData = apiData;
  }

  public void IncreaseGamePlayed() {
    if (!ValidateData()) return;
    gamesStarted++;
    ULogger.Info().Invoke(
      $"Increased count of gamesStarted to {gamesStarted} for player id #{currentPlayerID.Value}");
  }

  public void IncreaseLevelReached() {
    if (!ValidateData()) return;
    levelUps++;
    ULogger.Info().Invoke(
      $"Increased count of levelUps to {levelUps} for player id #{currentPlayerID.Value}");
  }

  public void PlayerIsOutOfChips() {
    if (!ValidateData()) return;
    isOutOfChips = true;
    ULogger.Info().Invoke("Player is out of chips!");
  }

  void SetPlayerIfNew() {
    if (!currentPlayerID.HasValue || // if never assigned, or is uninitialized
       currentPlayerID.Value != apiData.CurrentPlayer.id) { // or the player ID is different then assigned
      currentPlayerID = apiData.CurrentPlayer.id;
      gamesStarted = 0;
      levelUps = 0;
      isOutOfChips = false;
    }
  }

  /// <summary>
  /// With no current player, it logs and returns false, and the caller leaves every counter
  /// unchanged.
  /// </summary>
  bool ValidateData() {
    if (apiData == null || apiData.CurrentPlayer == null) {
      ULogger.Error().Invoke(
        ($"SetPlayerIfNew can not be used yet. " +
        $"apiData = {apiData}; apiData.CurrentPlayer = {apiData?.CurrentPlayer}").ToString());
      return false;
    }

    // This runs before every counter change, so a switch of player resets all three counters
    // before the new player's first count.
    SetPlayerIfNew();

    return true;
  }

}
