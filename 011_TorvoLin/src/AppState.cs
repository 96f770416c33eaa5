/*
 * Lists the application's stages, from start through setup and exporting to exit.
 */
namespace TorvoLin
{
    public enum AppState
    {
        Start,
        ConnectSettings,
        SelectServers,
        SetupEnded,
        Exporting,
        Finish,
        Exit
    }
}
