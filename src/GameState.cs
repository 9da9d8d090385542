/// <summary>
/// The phases of a board manager; SwipeHandler moves tiles only in Playing.
/// </summary>
public enum GameState
{
    Initializing,
    Generating,
    Playing,
    Moving,
    Eliminating,
    Clear
}
