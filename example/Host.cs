// The example host: it does the engine's part for the stand-in runtime. It loads a scene, feeds
// the mouse for swipes, presses buttons, lets time pass and reports what the player would see.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Host
{
    /// <summary>
    /// How long a command may run before the host stops waiting (some coroutines wait for the
    /// player).
    /// </summary>
    public const float MaxSecondsPerCommand = 30f;

    Dictionary<string, string> shown = new Dictionary<string, string>();
    Tile[] tiles;

    public MonoBehaviour Manager;

    /// <summary>
    /// Builds the scene ("cover", "game" or "tutorial") and runs it until it settles.
    /// </summary>
    public List<string> Load(string scene)
    {
        EngineLoop.Reset();
        Debug.log.Clear();
        shown.Clear();
        if (scene == "cover")
        {
            Manager = Scenes.BuildCoverScene();
        }
        else if (scene == "game")
        {
            Manager = Scenes.BuildLevelScene();
        }
        else
        {
            Manager = Scenes.BuildTutorialScene();
        }
        tiles = UnityEngine.Object.FindObjectsOfType<Tile>();
        EngineLoop.Load();
        return Run();
    }

    /// <summary>
    /// Runs frames until nothing runs any more, or for MaxSecondsPerCommand at most.
    /// </summary>
    public List<string> Run()
    {
        float end = Time.time + MaxSecondsPerCommand;
        while (EngineLoop.Busy && Time.time < end)
        {
            EngineLoop.Frame();
        }
        return Report();
    }

    public List<string> Wait(float seconds)
    {
        float end = Time.time + seconds;
        while (Time.time < end - 0.0001f)
        {
            EngineLoop.Frame();
        }
        return Run();
    }

    /// <summary>
    /// A drag of the mouse across the screen in the given direction.
    /// </summary>
    public List<string> Swipe(string direction)
    {
        Vector3 start = new Vector3(Screen.width / 2f, Screen.height / 2f, 0f);
        Vector3 offset = direction == "left" ? new Vector3(-300f, 0f, 0f) :
                         direction == "right" ? new Vector3(300f, 0f, 0f) :
                         direction == "up" ? new Vector3(0f, 300f, 0f) : new Vector3(0f, -300f, 0f);
        Input.Set(start, true, false);
        EngineLoop.Frame();
        Input.Set(start + offset, false, true);
        EngineLoop.Frame();
        return Run();
    }

    /// <summary>
    /// Presses the named button. Only an active, enabled button on an enabled canvas, on a panel
    /// in view and not under its canvas's raised AirWallPanel, takes it.
    /// </summary>
    public List<string> Click(string name)
    {
        GameObject go = GameObject.Find(name);
        Button button = go == null ? null : go.GetComponent<Button>();
        if (button == null || !button.enabled || !CanvasOf(go).enabled || OutOfReach(go))
        {
            return new List<string> { "click " + name + ": not taken" };
        }
        button.onClick.Invoke();
        return Run();
    }

    /// <summary>
    /// The player leaves the app for a moment.
    /// </summary>
    public List<string> Pause()
    {
        EngineLoop.Broadcast("OnApplicationPause", true);
        return Run();
    }

    /// <summary>
    /// A button on a panel that rests out of view (its animator in OutIdle), or under the raised
    /// AirWallPanel of its canvas, cannot be reached.
    /// </summary>
    static bool OutOfReach(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            Animator animator = t.GetComponent<Animator>();
            Transform wall = t.Find("AirWallPanel");
            if (animator != null && animator.GetCurrentAnimatorStateInfo(0).IsName("OutIdle") || wall != null && wall.gameObject.activeSelf)
            {
                return true;
            }
        }
        return false;
    }

    static Canvas CanvasOf(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            if (t.GetComponent<Canvas>() != null)
            {
                return t.GetComponent<Canvas>();
            }
        }
        return new Canvas();
    }

    /// <summary>
    /// The board as the player sees it, one line a row, from the visible tile objects: a tile's
    /// sprite with the mark of the cell it stands on, else the fixed cell's sprite, else ".".
    /// </summary>
    public List<string> Board()
    {
        int rows = tiles.Length / 6;
        string[,] cells = new string[6, 6];
        foreach (Image image in UnityEngine.Object.FindObjectsOfType<Image>().Where(i => i.name == "TileObject"))
        {
            int col = (int)Math.Round(image.transform.position.x / Scenes.CellSpacing);
            int row = 5 - (int)Math.Round(image.transform.position.y / Scenes.CellSpacing);
            Image mark = image.transform.Find("MarkedCell/StateMark").GetComponent<Image>();
            string token = (image.sprite == null ? "" : image.sprite.name) + (mark.sprite == null ? "" : mark.sprite.name);
            bool movable = image.transform.parent.name == "MovableTileObjects";
            if (cells[row, col] == null || movable)
            {
                cells[row, col] = token;
            }
        }
        List<string> lines = new List<string>();
        for (int row = 0; row < rows; row++)
        {
            lines.Add(string.Concat(Enumerable.Range(0, 6).Select(col => (cells[row, col] ?? ".").PadLeft(3))));
        }
        return lines;
    }

    /// <summary>
    /// The board, then each text, panel state, button state and active flag that changed since the
    /// last report, then what was logged (sounds, addresses opened, analytics events).
    /// </summary>
    public List<string> Report()
    {
        List<string> lines = new List<string>(Board());
        Dictionary<string, string> now = Screenshot();
        foreach (KeyValuePair<string, string> entry in now)
        {
            string before;
            if (!shown.TryGetValue(entry.Key, out before) || before != entry.Value)
            {
                lines.Add(entry.Key + " = " + entry.Value);
            }
        }
        foreach (string key in shown.Keys.Where(k => k.EndsWith(".active") && !now.ContainsKey(k)))
        {
            lines.Add(key + " = False");
        }
        shown = now;
        lines.AddRange(Debug.log);
        Debug.log.Clear();
        return lines;
    }

    static bool IsBoardPart(GameObject go)
    {
        for (Transform t = go.transform; t != null; t = t.parent)
        {
            if (t.name == "TileObject" || t.GetComponent<Tile>() != null)
            {
                return true;
            }
        }
        return false;
    }

    static string Key(Component component)
    {
        string name = component.name;
        return name == "Text" ? component.transform.parent.name + "/" + name : name;
    }

    Dictionary<string, string> Screenshot()
    {
        Dictionary<string, string> values = new Dictionary<string, string>();
        values["state"] = Manager.GetType().GetField("State").GetValue(Manager).ToString();
        foreach (Component component in UnityEngine.Object.FindObjectsOfType<Component>().Where(c => !IsBoardPart(c.gameObject)))
        {
            string key = Key(component);
            if (component is Button || component is Image)
            {
                values[key + ".active"] = "True";
            }
            if (component is Text text && text.text != "")
            {
                values[key + ".text"] = text.text;
            }
            else if (component is Animator animator)
            {
                values[key + ".state"] = animator.CurrentStateName;
            }
            else if (component is Button button)
            {
                values[key + ".enabled"] = button.enabled.ToString();
            }
            else if (component is Canvas canvas)
            {
                values[key + ".enabled"] = canvas.enabled.ToString();
            }
            else if (component is Image image && image.sprite != null)
            {
                values[key + ".sprite"] = image.sprite.name;
            }
        }
        return values;
    }
}
