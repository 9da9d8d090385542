using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The current level's challenge: the fewest moves that clear it, which is also its goal.
/// </summary>
public class ChallengeStepCounter : MonoBehaviour
{
    public static ChallengeStepCounter Instance;

    /// <summary>
    /// [0] the bare number, [1] the "ChallengeSteps" phrase.
    /// </summary>
    public Text[] ChallengeStepCountText;

    void Awake()
    {
        Instance = this;
    }

    public int ChallengeStepCount
    {
        get { return PublicInfo.IsNormalLevel ? Level.level.stepCounts : ExtraLevel.level.stepCounts; }
    }
}
