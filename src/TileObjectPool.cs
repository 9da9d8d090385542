using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps hidden tile objects for reuse, so tiles are not created and destroyed on every move.
/// </summary>
public class TileObjectPool : MonoBehaviour
{
    public static TileObjectPool instance;

    /// <summary>
    /// An object with an Image and an Animator, a child "MarkedCell" with an Image and, under it,
    /// "StateMark" with an Image.
    /// </summary>
    public GameObject prefab;

    readonly List<GameObject> pool = new List<GameObject>();

    void Awake()
    {
        instance = this;
    }

    public GameObject TakeFromPool(Transform parent)
    {
        GameObject go = pool.Find(pooled => !pooled.activeSelf);
        if (go == null)
        {
            go = Instantiate(prefab, parent);
            pool.Add(go);
        }

        go.transform.SetParent(parent, false);
        go.SetActive(true);
        return go;
    }

    public void BackToPool(GameObject go)
    {
        go.SetActive(false);
        if (!pool.Contains(go))
        {
            pool.Add(go);
        }
    }
}
