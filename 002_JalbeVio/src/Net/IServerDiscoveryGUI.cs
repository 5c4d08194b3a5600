/*
 * Extends the base network GUI with hosting, joining, leaving and listing games per region, plus
 * game name, user name and visibility.
 */
namespace JalbeVio.Net
{
  public interface IServerDiscoveryGUI : INetworkBaseGUI
  {
    void CreateServer(ERegion region);
    void SelectGameToJoin(GameData game);

    string GameName { get; set; }
    string UserName { get; set; }
    NetworkController NetworkCtrl { get; }
    GameData CurrentGame { get; }
    
    EGameVisibility GameVisibility { get; set; }

    void LeaveGame();
    void KillServer();

    bool TryRefresh(bool forceRefresh);
    GameData[] ComputeAvailableGames(ERegion region);
  }
}
