/*
 * Phases the game moves between, from splash screen to game over.
 */
namespace TentacleUprising
{
    public enum GamePhase
    {
        SplashScreen,
        TitleScreen,
        Loading,
        Gameplay,
        Paused,
        LevelDone,
        GameOver,
        Tutorial
    }
}
