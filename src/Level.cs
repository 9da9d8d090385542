/// <summary>
/// The 100 levels, kept as plain data. Id (1..100) picks the level: its 6x6 BluePrint (1 and 2 are
/// tiles; -1/-2 the column "<"/">", -3/-4 the row "<"/">", -11/-12 the column and row "=";
/// -5..-8 one-way cells up, down, left, right; -9 a sticky cell; -10 a wall; -13 a stop point),
/// stepCounts, the fewest moves that clear it, and stepPath, paths of that length (U, D, L, R).
/// </summary>
public class Level
{
    public static Level level = new Level();

    public int Id = 1;

    public int[,] BluePrint
    {
        get { return bluePrints[Id - 1]; }
    }

    public int stepCounts
    {
        get { return allStepCounts[Id - 1]; }
    }

    public string[] stepPath
    {
        get { return stepPaths[Id - 1]; }
    }

    static readonly int[][,] bluePrints =
    {
        new int[,]
        {
            { 0, 0, 0, 0, 0, 0 },
            { 0, 0, 0, 0, 0, 0 },
            { 1, 0, -3, 0, 2, 0 },
            { 0, 0, 0, 0, 0, 0 },
            { 0, 0, 0, 0, 0, 0 },
            { 0, 0, 0, 0, 0, 0 }
        }
    };

    static readonly int[] allStepCounts = { 1 };

    static readonly string[][] stepPaths =
    {
        new string[] { "L" }
    };
}
