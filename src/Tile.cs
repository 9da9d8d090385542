using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One cell of the board. The move code only reads and writes Number and tag, so the special
/// cells live here: setting a cell code (-5..-8 one-way, -9 sticky, -13 stop point) tags the cell,
/// a tile's value set on a special cell keeps the tag, and 0 set on a special cell brings its code
/// back. Tags stay with the cell, not the value; a cell tagged "0" stays 0.
/// </summary>
public class Tile : MonoBehaviour
{
    public int indRow;
    public int indCol;
    public Image TileImage;
    public Image MarkedCellImage;
    public Image StateMark;

    static readonly Dictionary<int, string> spriteNames = new Dictionary<int, string>
    {
        { 1, "1" }, { 2, "2" }, { -1, "∧" }, { -2, "∨" }, { -3, "<" }, { -4, ">" }, { -11, "‖" }, { -12, "=" },
        { -5, "▲" }, { -6, "▼" }, { -7, "◄" }, { -8, "►" }, { -9, "*" }, { -10, "#" }, { -13, "o" }
    };

    static readonly Dictionary<string, int> cellCodes = new Dictionary<string, int>
    {
        { "▲", -5 }, { "▼", -6 }, { "◄", -7 }, { "►", -8 }, { "Static Tile", -9 }, { "Stop Point", -13 }, { "end of stop", -13 }
    };

    static readonly Dictionary<int, string> cellTags = new Dictionary<int, string>
    {
        { -5, "▲" }, { -6, "▼" }, { -7, "◄" }, { -8, "►" }, { -9, "Static Tile" }, { -13, "Stop Point" }
    };

    static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();

    int number;

    public int Number
    {
        get { return number; }
        set
        {
            number = value;

            if (value == 0 && cellCodes.ContainsKey(tag))
            {
                number = cellCodes[tag];
            }

            if (cellTags.ContainsKey(number))
            {
                tag = cellTags[number];
            }

            UpdateImages();
        }
    }

    void UpdateImages()
    {
        SetImage(TileImage, number);
        bool isSpecialCell = cellCodes.ContainsKey(tag);
        SetImage(MarkedCellImage, isSpecialCell ? cellCodes[tag] : 0);
        SetImage(StateMark, isSpecialCell && number != cellCodes[tag] ? cellCodes[tag] : 0);
    }

    /// <summary>
    /// Shows the placeholder sprite of a code, or nothing for 0.
    /// </summary>
    static void SetImage(Image image, int code)
    {
        if (code == 0)
        {
            image.sprite = null;
            image.color = new Color32(0, 0, 0, 0);
            return;
        }

        string spriteName = spriteNames[code];
        if (!sprites.ContainsKey(spriteName))
        {
            sprites[spriteName] = new Sprite(spriteName);
        }
        image.sprite = sprites[spriteName];
        image.color = Color.white;
    }
}
