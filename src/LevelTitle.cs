using UnityEngine;
using UnityEngine.UI;

public class LevelTitle : MonoBehaviour
{
    public static LevelTitle Instance;

    /// <summary>
    /// [0] the bare level number, [1] the "LevelTitleText" phrase.
    /// </summary>
    public Text[] LevelTitleText;

    void Awake()
    {
        Instance = this;
    }
}
