/// <summary>
/// Flags shared between scenes and the store and ad managers for the whole run.
/// </summary>
public static class PublicInfo
{
    public static int AllFrameRate = 60;
    public static string previousSceneName;
    public static bool IsNormalLevel = true;
    public static bool FirstLoadCover = true;
    public static bool DisableSwipeTiles;
    public static bool WillResetTutorialTiles;
    public static bool AdIsOnPlaying;
    public static bool AdWasFinished;
    public static bool IsOnBuying;
    public static bool SuccessPurchase;
    public static bool IsRestoring;
}
