// The example host's start: loads a scene, then reads the player's commands from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class Program
{
    /// <summary>
    /// This is printed by Select for any scene words it can't accept.
    /// </summary>
    const string Usage = "usage: Example [--prefs FILE] cover | game N | game extra N | tutorial N";

    public static int Main(string[] args)
    {
        // The arguments are copied into a list so "--prefs" and its value can be removed, leaving
        // the scene words at index 0 onward for Select.
        List<string> words = new List<string>(args);
        string prefs = "playerprefs.txt";
        int option = words.IndexOf("--prefs");
        // A trailing "--prefs" with no value is left in the list and reaches Select as an ordinary
        // word.
        if (option >= 0 && option + 1 < words.Count)
        {
            prefs = words[option + 1];
            words.RemoveRange(option, 2);
        }
        // This must be set before Select, which reads the extra-pack license from the prefs.
        PlayerPrefs.FilePath = prefs;
        Scenes.LoadPhrases();
        // A refusal exits before any scene is built. For example, "game 101" fails the 1..100
        // range, prints the usage and returns 2.
        int refused = Select(words);
        if (refused != 0)
        {
            return refused;
        }

        Host host = new Host();
        // words[0] is "cover", "game" or "tutorial"; Select has already stored the level or
        // tutorial id.
        Print(host.Load(words[0]));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries collapses repeated spaces, so "click  Foo" yields two words, and
            // a blank line yields none.
            string[] command = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (command.Length == 0)
            {
                continue;
            }
            // Each command is echoed so the printed lines that follow can be matched to it.
            Console.WriteLine("> " + line.Trim());
            float seconds;
            // Any word other than the four directions falls through to the help text.
            if (command[0] == "swipe" && command.Length == 2 && Array.IndexOf(new[] { "left", "right", "up", "down" }, command[1]) >= 0)
            {
                Print(host.Swipe(command[1]));
            }
            else if (command[0] == "click" && command.Length == 2)
            {
                Print(host.Click(command[1]));
            }
            else if (command[0] == "wait" && command.Length == 2 && float.TryParse(command[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                Print(host.Wait(seconds));
            }
            else if (command[0] == "pause")
            {
                Print(host.Pause());
            }
            else if (command[0] == "load")
            {
                // The engine's part when another scene loads this one in the same run.
                if (Select(new List<string>(command[1..])) == 0)
                {
                    // Select accepted the words, so command[1] exists. A bare "load" gives Select
                    // an empty list, which prints the usage and loads nothing.
                    Print(host.Load(command[1]));
                }
            }
            else
            {
                // This also catches near misses, such as a swipe with an unknown direction or a
                // wait whose number doesn't parse.
                Console.WriteLine("commands: swipe left|right|up|down, click NAME, wait S, pause, load SCENE");
            }
        }
        // The end of standard input ends the run with code 0.
        return 0;
    }

    /// <summary>
    /// Sets up the scene that the words (cover | game N | game extra N | tutorial N) name; returns
    /// 0, or 1 when the extra pack is locked, or 2 after printing the usage.
    /// </summary>
    static int Select(List<string> words)
    {
        int id = 1;
        // No words gives an empty scene name, which ends in the usage branch.
        string scene = words.Count > 0 ? words[0] : "";
        if (scene == "game" && words.Count > 1 && words[1] == "extra")
        {
            // The game lets only a licensed player into the extra pack.
            if (PlayerPrefs.GetInt("LicenseOfExtraLevel01", 0) != 1 || words.Count < 3 || !int.TryParse(words[2], out id) || id < 1 || id > 50)
            {
                // A missing license, a missing number and a number outside 1..50 all return code 1
                // rather than the usage. For example, "game extra 51" with a license returns 1.
                Console.WriteLine("The extra levels are locked: buy them, restore them, or clear all 100 levels with all their goals.");
                return 1;
            }
            // ChallengeStepCounter reads this flag to choose between ExtraLevel.level and
            // Level.level.
            PublicInfo.IsNormalLevel = false;
            ExtraLevel.level.Id = id;
        }
        else if (scene == "game" && words.Count > 1 && int.TryParse(words[1], out id) && id >= 1 && id <= 100)
        {
            PublicInfo.IsNormalLevel = true;
            Level.level.Id = id;
        }
        else if (scene == "tutorial" && words.Count > 1 && int.TryParse(words[1], out id) && id >= 1 && id <= 11)
        {
            Tutorial.tutorial.Id = id;
        }
        else if (scene != "cover")
        {
            // This covers out-of-range ids such as "game 0" or "tutorial 12", as well as unknown
            // scene names.
            Console.WriteLine(Usage);
            return 2;
        }
        // "cover" takes no id, so it reaches this point unchanged.
        return 0;
    }

    static void Print(List<string> lines)
    {
        foreach (string line in lines)
        {
            Console.WriteLine(line);
        }
    }
}
