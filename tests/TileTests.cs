/*
 * Builds a lone Tile on a plain GameObject and sets Number to see how special cell codes survive a
 * tile passing over them. The cell's tag stays while a tile sits on it, and setting 0 gives the
 * cell's code back unless the tag was changed. The assembly attribute runs all test classes one at
 * a time, since they share static state such as PublicInfo and Level.level.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TileTests
{
    static Tile Cell(int code)
    {
        GameObject go = new GameObject("Cell");
        go.tag = "0";
        Tile tile = go.AddComponent<Tile>();
        tile.TileImage = go.AddComponent<Image>();
        tile.MarkedCellImage = go.AddComponent<Image>();
        tile.StateMark = go.AddComponent<Image>();
        tile.Number = code;
        return tile;
    }

    [Theory]
    [InlineData(-5, "▲")]
    [InlineData(-8, "►")]
    [InlineData(-9, "Static Tile")]
    [InlineData(-13, "Stop Point")]
    public void SpecialCellKeepsItsTagUnderATileAndGetsItsCodeBack(int code, string cellTag)
    {
        Tile tile = Cell(code);
        Assert.Equal(cellTag, tile.tag);

        tile.Number = 1;
        Assert.Equal(1, tile.Number);
        Assert.Equal(cellTag, tile.tag);
        Assert.Equal("1", tile.TileImage.sprite.name);
        Assert.NotNull(tile.StateMark.sprite);

        tile.Number = 0;
        Assert.Equal(code, tile.Number);
        Assert.Equal(cellTag, tile.tag);
        Assert.Null(tile.StateMark.sprite);
    }

    [Fact]
    public void ReleasedStopPointIsAStopPointAgainOnceLeft()
    {
        Tile tile = Cell(-13);
        tile.Number = 2;
        // A released stop point, tagged "end of stop", still returns to -13 and "Stop Point" when
        // emptied.
        tile.tag = "end of stop";

        tile.Number = 0;
        Assert.Equal(-13, tile.Number);
        Assert.Equal("Stop Point", tile.tag);
    }

    [Fact]
    public void ResetCellStaysEmpty()
    {
        Tile tile = Cell(-6);
        // Tag "0" marks a cell reset to plain, so emptying it gives 0 with no tile or mark sprite.
        tile.tag = "0";
        tile.Number = 0;
        Assert.Equal(0, tile.Number);
        Assert.Null(tile.TileImage.sprite);
        Assert.Null(tile.MarkedCellImage.sprite);
    }
}
