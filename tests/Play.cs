using System.Collections.Generic;
using System.Linq;
using Lean.Localization;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Starts scenes of the example host for a new player, as a fresh install would.
/// </summary>
static class Play
{
    static readonly Dictionary<int, string> tokens = new Dictionary<int, string>
    {
        { 0, "." }, { 1, "1" }, { 2, "2" }, { -1, "∧" }, { -2, "∨" }, { -3, "<" }, { -4, ">" }, { -11, "‖" }, { -12, "=" },
        { -5, "▲" }, { -6, "▼" }, { -7, "◄" }, { -8, "►" }, { -9, "*" }, { -10, "#" }, { -13, "o" }
    };

    public static void NewPlayer()
    {
        PlayerPrefs.FilePath = null;
        PublicInfo.IsNormalLevel = true;
        PublicInfo.FirstLoadCover = true;
        PublicInfo.DisableSwipeTiles = false;
        PublicInfo.previousSceneName = null;
        PlayerHintPoints.PlayerHintPointsNumber = 0;
        StoreStandIn.Reset();
        Level.level.Id = 1;
        ExtraLevel.level.Id = 1;
        Tutorial.tutorial.Id = 1;
        LeanLocalization.CurrentLanguage = "English";
        Screen.width = 1080;
        Screen.height = 1920;
        Scenes.LoadPhrases();
    }

    /// <summary>
    /// The level scene on level id, for the player as the prefs now stand.
    /// </summary>
    public static Host Game(int id)
    {
        Level.level.Id = id;
        return Scene("game");
    }

    /// <summary>
    /// Swipes each move of a path (U, D, L, R); returns what the host reported.
    /// </summary>
    public static List<string> Moves(Host host, string moves)
    {
        List<string> report = new List<string>();
        foreach (char move in moves)
        {
            report.AddRange(host.Swipe(new[] { "up", "down", "left", "right" }["UDLR".IndexOf(move)]));
        }
        return report;
    }

    /// <summary>
    /// The board after the given moves on a fresh load of level id.
    /// </summary>
    public static List<string> BoardAfter(int id, string moves)
    {
        Host host = Game(id);
        Moves(host, moves);
        return host.Board();
    }

    public static string Text(string name)
    {
        return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text;
    }

    public static string State(string name)
    {
        return GameObject.Find(name).GetComponent<Animator>().CurrentStateName;
    }

    public static bool Enabled(string button)
    {
        return GameObject.Find(button).GetComponent<UnityEngine.UI.Button>().enabled;
    }

    public static string Cell(Host host, int row, int col)
    {
        return host.Board()[row].Substring(col * 3, 3).Trim();
    }

    public static Host Scene(string scene)
    {
        Host host = new Host();
        host.Load(scene);
        return host;
    }

    /// <summary>
    /// The board a blueprint shows before any move, in the host's tokens.
    /// </summary>
    public static List<string> Board(int[,] bluePrint)
    {
        return Enumerable.Range(0, 6).Select(row => string.Concat(Enumerable.Range(0, 6).Select(col => tokens[bluePrint[row, col]].PadLeft(3)))).ToList();
    }

    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
    }
}
