using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds UnlockHintStepCount for the level scene and shows it in its Text.
/// </summary>
public class UnlockHintStep : MonoBehaviour
{
    public static UnlockHintStep Instance;

    int unlockHintStepCount;

    void Awake()
    {
        Instance = this;
    }

    public int UnlockHintStepCount
    {
        get { return unlockHintStepCount; }
        set
        {
            unlockHintStepCount = value;
            GetComponent<Text>().text = value.ToString();
        }
    }
}
