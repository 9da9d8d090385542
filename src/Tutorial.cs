/// <summary>
/// The tutorial's lesson boards, kept as plain data. Id (1..11) picks the page; pages 1..9 each
/// show one rule on their BluePrint (codes as in Level), pages 10 and 11 are panels with an empty
/// board.
/// </summary>
public class Tutorial
{
    public static Tutorial tutorial = new Tutorial();

    public int Id = 1;

    public int[,] BluePrint
    {
        get { return bluePrints[Id - 1]; }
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
}
