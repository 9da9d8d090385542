using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds StepCount for the level scene and shows it in its Text.
/// </summary>
public class StepCounter : MonoBehaviour
{
    public static StepCounter Instance;

    int stepCount;

    void Awake()
    {
        Instance = this;
    }

    public int StepCount
    {
        get { return stepCount; }
        set
        {
            stepCount = value;
            GetComponent<Text>().text = value.ToString();
        }
    }
}
