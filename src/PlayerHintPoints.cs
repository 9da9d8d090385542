/// <summary>
/// The player's hint points for this run; the saved copy is the "PlayerHintPoints" pref.
/// </summary>
public static class PlayerHintPoints
{
    public static int PlayerHintPointsNumber;
}
