using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds BestStepCount for the level scene and shows it in its Text.
/// </summary>
public class BestStepCounter : MonoBehaviour
{
    public static BestStepCounter Instance;

    int bestStepCount;

    void Awake()
    {
        Instance = this;
    }

    public int BestStepCount
    {
        get { return bestStepCount; }
        set
        {
            bestStepCount = value;
            GetComponent<Text>().text = value.ToString();
        }
    }
}
