/*
 * Runs the paged tutorial for a 6×6 tile puzzle. Each page's blueprint of tile numbers is written
 * onto the scene's Tile components, and pooled visual objects are built for the non-empty cells.
 * Move, called from outside, runs a move in stages. First the per-line methods rewrite tile
 * numbers and plan where each object travels. Then slide and merge coroutines animate the objects
 * while shared counters tell the parent when they finish, and matched triples are eliminated.
 * State gates the page buttons and the automatic restart, and any merge or elimination sets
 * PublicInfo.WillResetTutorialTiles, which rebuilds the page's movable tiles after
 * waitBeforeReset.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Firebase.Analytics;
using Lean.Localization;
using ExtensionMethods;

public class TutorialManager : MonoBehaviour
{
    /// <summary>
    /// Lifecycle flag set by this class: Initializing in Start, Generating while a page is built,
    /// Playing when the board is idle, Moving during a move and Eliminating while matches clear;
    /// the page buttons and the automatic restart act only in Playing.
    /// </summary>
    public GameState State;

    /// <summary>
    /// Seconds paused after placing a tile during generation; the pause happens only for non-empty
    /// cells met while the remaining-cell count is even, so roughly every other tile.
    /// </summary>
    [Range(0f, 1f)]
    public float waitBetweenGenerateTile;
    /// <summary>
    /// Seconds waited after a move that set PublicInfo.WillResetTutorialTiles before the page's
    /// movable tiles are rebuilt.
    /// </summary>
    [Range(0f, 2f)]
    public float waitBeforeReset;
    /// <summary>
    /// Base per-frame interpolation factor for sliding objects; TileMoveAnimationCoroutine adds
    /// 0.01 more each frame, so the slide speeds up until the factor reaches 1 and the object
    /// lands.
    /// </summary>
    [Range(0f, 1f)]
    public float moveFraction;
    /// <summary>
    /// World-space distance used two ways: a sliding object counts as arrived once closer than this
    /// to its target, and two objects in one line closer than this are treated as merged.
    /// </summary>
    [Range(0f, 5f)]
    public float distBetweenStartAndTarget;
    [Range(0f, 2f)]
    public float waitBeforePopUpClearPanel;
    [Range(0f, 1f)]
    public float intervalTimeInAutoPlay;

    /// <summary>
    /// CanvasGroup of the board, hidden in Start and faded in before the first page is generated.
    /// </summary>
    private CanvasGroup board;
    private GameObject previousPageButton;
    private GameObject nextPageButton;
    private GameObject movableTileObjects;
    private GameObject fixedTileObjects;

    /// <summary>
    /// Visual object for each cell's movable tile, indexed [row, col]. During a move it stays
    /// indexed by the cell each object started on; MoveCoroutine swaps in the cache only after the
    /// slide and merge animations finish.
    /// </summary>
    private GameObject[,] allMovableTileObjects = new GameObject[6, 6];
    /// <summary>
    /// Filled by the line-move methods with the object that will stand on each destination cell
    /// after the move; null where no movable tile ends up.
    /// </summary>
    private GameObject[,] cacheAllMovableTileObjects = new GameObject[6, 6];
    /// <summary>
    /// Objects for fixed tiles, created only when a page is generated with full reset, so restarts
    /// leave them in place.
    /// </summary>
    private GameObject[,] allFixedTileObjects = new GameObject[6, 6];

    /// <summary>
    /// Every Tile found in the scene; InitializeAllTiles expects exactly one per cell of the 6×6
    /// grid, placed by its own indRow and indCol.
    /// </summary>
    private Tile[] allTilesOneDim;
    private Tile[,] allTiles = new Tile[6, 6];
    /// <summary>
    /// columns[c] holds that column's tiles from row 0 to row 5 and rows[r] that row's tiles from
    /// column 0 to 5, so index 0 is the end that Up and Left move toward.
    /// </summary>
    private List<Tile[]> columns = new List<Tile[]>();
    private List<Tile[]> rows = new List<Tile[]>();
    /// <summary>
    /// Tiles of every matched triple, gathered by the relevance checks and emptied again by
    /// Eliminate.
    /// </summary>
    private List<Tile> matchedTiles = new List<Tile>();
    /// <summary>
    /// All 36 tiles in row-major order, index row * 6 + col, the same order as
    /// numberListInBluePrint and the indices in numberList.
    /// </summary>
    private List<Tile> tileListInBoard = new List<Tile>();

    /// <summary>
    /// Cell indices 0 to 35, shuffled to set the random order in which tiles appear.
    /// </summary>
    private List<int> numberList = new List<int>();
    /// <summary>
    /// The page blueprint flattened row-major; the page handlers clear it so the next page's values
    /// start at index 0.
    /// </summary>
    private List<int> numberListInBluePrint = new List<int>();

    /// <summary>
    /// Set by any line-move method that moves or merges a tile; decides whether the move's results
    /// are applied and recorded.
    /// </summary>
    private bool moveMade;
    /// <summary>
    /// Set false at the start of each direction case and true once that case's animations are done.
    /// </summary>
    private bool MoveComplete;
    /// <summary>
    /// Set by the relevance checks when any triple matches; read by Eliminate and reset right after
    /// it.
    /// </summary>
    private bool WereTilesMatch;
    /// <summary>
    /// Cells still to be visited by GenerateTilesAndTileObjectsCoroutine; the parent coroutine
    /// waits for it to reach zero.
    /// </summary>
    private int notGenerateTileCount;

    /// <summary>
    /// Snapshot of all 36 tile numbers, a fresh array each time so history entries stay distinct.
    /// </summary>
    private int[,] tilesNumberRecord;
    /// <summary>
    /// History of snapshots: the first is taken after a page is generated, then one more after each
    /// move that changed the board.
    /// </summary>
    private List<int[,]> TilesNumberRecordList = new List<int[,]>();

    /// <summary>
    /// Counts of running animation coroutines; each is zeroed before its batch starts and raised
    /// inside the coroutine before its first yield, so the parent's wait loop sees the full count
    /// as soon as the batch is launched.
    /// </summary>
    private int tileMoveAnimationCoroutineRunningCount;
    private int tileMergeAnimationCoroutineRunningCount;
    private int eliminateAndDestroyObjectCoroutineCount;

    /// <summary>
    /// Screen size captured once in Awake; ResizeText uses the height-to-width ratio.
    /// </summary>
    private float screenHeight;
    private float screenWidth;

    private LeanLocalizedText tutorialTitleLocalizedText;
    private LeanLocalizedText tutorialDescriptionLocalizedText;
    private Text goalDescriptionText;
    private Text tutorialDescriptionText;
    private Text hintDescriptionText;
    private Text runDescriptionText;
    /// <summary>
    /// Scratch references to a tile object's three images, overwritten by every GenerateTileObject
    /// and UpdateTileObject call.
    /// </summary>
    private Image prefabTileImage;
    private Image prefabMarkedCellImage;
    private Image prefabStateMark;

    /// <summary>
    /// Per-cell transforms for the current move, indexed by the cell where the moving object
    /// started; a null end position means that cell's object does not move. Both arrays are
    /// recreated at the start of every move.
    /// </summary>
    private Transform[,] startPosition;
    private Transform[,] endPosition;

    /// <summary>
    /// Fully transparent colour used to hide a tile's state mark on reset.
    /// </summary>
    private Color32 transparent = new Color32(0, 0, 0, 0);

    private Animator panelAnim;
    private Animator animMainField;
    private Animator animGoalTutorial;
    private Animator animToolsTutorial;

    /// <summary>
    /// Caches screen size, tiles and UI references before Start uses them.
    /// </summary>
    private void Awake()
    {
        Application.targetFrameRate = PublicInfo.AllFrameRate;

        screenHeight = Screen.height;
        screenWidth = Screen.width;

        // Collects the board's Tile components once; the grid arrays built from them in
        // InitializeAllTiles serve every page.
        allTilesOneDim = FindObjectsOfType<Tile>();

        // Scene objects are found by name, so renaming any of them in the scene makes these
        // lookups return null.
        board = GameObject.Find("Board").GetComponent<CanvasGroup>();
        previousPageButton = GameObject.Find("PreviousPageButton");
        nextPageButton = GameObject.Find("NextPageButton");
        fixedTileObjects = GameObject.Find("FixedTileObjects");
        movableTileObjects = GameObject.Find("MovableTileObjects");
        panelAnim = GameObject.Find("Panel").GetComponent<Animator>();
        animMainField = GameObject.Find("MainField").GetComponent<Animator>();
        animGoalTutorial = GameObject.Find("GoalTutorial").GetComponent<Animator>();
        animToolsTutorial = GameObject.Find("ToolsTutorial").GetComponent<Animator>();
        goalDescriptionText = GameObject.Find("GoalDescriptionText").GetComponent<Text>();
        tutorialDescriptionText = GameObject.Find("TutorialDescriptionText").GetComponent<Text>();
        hintDescriptionText = GameObject.Find("HintDescriptionText").GetComponent<Text>();
        runDescriptionText = GameObject.Find("RunDescriptionText").GetComponent<Text>();
        tutorialTitleLocalizedText = GameObject.Find("TutorialTitleText").GetComponent<LeanLocalizedText>();
        // The same scene object supplies both the Text whose size ResizeText sets and the
        // localized component whose phrase name selects the page description.
        tutorialDescriptionLocalizedText = GameObject.Find("TutorialDescriptionText").GetComponent<LeanLocalizedText>();
    }

    /// <summary>
    /// Runs once as a coroutine: sets audio and page UI, builds the grid, waits for the intro panel
    /// animation and the board fade, then generates the current page.
    /// </summary>
    private IEnumerator Start()
    {
        State = GameState.Initializing;

        // A missing key reads as 0, so the tutorial-begin event is logged only on the first load,
        // after which the flag is stored as 1.
        if (PlayerPrefs.GetInt("FirstLoadTutorial") == 0)
        {
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialBegin);
            PlayerPrefs.SetInt("FirstLoadTutorial", 1);
        }

        // Only a stored 1 turns sound on; a missing key reads as 0 and mutes.
        if (PlayerPrefs.GetInt("AudioListenerVolume") == 1)
        {
            AudioListener.volume = 1f;
        }
        else
        {
            AudioListener.volume = 0f;
        }

        // Page ids start at 1, so the first page has no previous button.
        if (Tutorial.tutorial.Id > 1)
        {
            previousPageButton.SetActive(true);
        }
        else
        {
            previousPageButton.SetActive(false);
        }

        animGoalTutorial.Play("OutIdle");
        animToolsTutorial.Play("OutIdle");

        // The board stays invisible until the panel animation reaches Idle and the fade below
        // runs.
        board.alpha = 0f;
        // Phrase names are built from the page id; page 3, for example, uses TutorialTitle_3 and
        // TutorialDescription_3.
        tutorialTitleLocalizedText.PhraseName = "TutorialTitle_" + Tutorial.tutorial.Id;
        tutorialDescriptionLocalizedText.PhraseName = "TutorialDescription_" + Tutorial.tutorial.Id;

        ResizeText();
        // Must run before any generation, since generation and moves read allTiles, rows, columns
        // and tileListInBoard.
        InitializeAllTiles();

        // Polls each frame until the panel animator's base layer is in its Idle state.
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }

        StartCoroutine(FadeBoardFromTo(0f, 1f));
        // The exact comparison works because FadeBoardFromTo ends by setting the curve's value at
        // time 1, which is exactly the target alpha of 1.
        while (board.alpha != 1f)
        {
            yield return null;
        }

        // Full reset, so fixed tiles also get objects on the first page.
        StartCoroutine(GenerateAndRunCoroutineWithDestroy(Tutorial.tutorial, true));
    }


    /// <summary>
    /// Zeroes every tile and files it into allTiles by its own row and column, then builds the line
    /// views and the row-major list over that grid. Meant to run once: a second call would append
    /// another six lines to rows and columns.
    /// </summary>
    private void InitializeAllTiles()
    {
        for (int i = 0; i < allTilesOneDim.Length; i++)
        {
            allTilesOneDim[i].Number = 0;
            allTiles[allTilesOneDim[i].indRow, allTilesOneDim[i].indCol] = allTilesOneDim[i];
        }

        // Each column array runs from row 0 to row 5; Up moves toward index 0 and Down toward
        // index 5.
        columns.Add(new Tile[] { allTiles[0, 0], allTiles[1, 0], allTiles[2, 0], allTiles[3, 0], allTiles[4, 0], allTiles[5, 0] });
        columns.Add(new Tile[] { allTiles[0, 1], allTiles[1, 1], allTiles[2, 1], allTiles[3, 1], allTiles[4, 1], allTiles[5, 1] });
        columns.Add(new Tile[] { allTiles[0, 2], allTiles[1, 2], allTiles[2, 2], allTiles[3, 2], allTiles[4, 2], allTiles[5, 2] });
        columns.Add(new Tile[] { allTiles[0, 3], allTiles[1, 3], allTiles[2, 3], allTiles[3, 3], allTiles[4, 3], allTiles[5, 3] });
        columns.Add(new Tile[] { allTiles[0, 4], allTiles[1, 4], allTiles[2, 4], allTiles[3, 4], allTiles[4, 4], allTiles[5, 4] });
        columns.Add(new Tile[] { allTiles[0, 5], allTiles[1, 5], allTiles[2, 5], allTiles[3, 5], allTiles[4, 5], allTiles[5, 5] });

        // Each row array runs from column 0 to column 5; Left moves toward index 0 and Right
        // toward index 5.
        rows.Add(new Tile[] { allTiles[0, 0], allTiles[0, 1], allTiles[0, 2], allTiles[0, 3], allTiles[0, 4], allTiles[0, 5] });
        rows.Add(new Tile[] { allTiles[1, 0], allTiles[1, 1], allTiles[1, 2], allTiles[1, 3], allTiles[1, 4], allTiles[1, 5] });
        rows.Add(new Tile[] { allTiles[2, 0], allTiles[2, 1], allTiles[2, 2], allTiles[2, 3], allTiles[2, 4], allTiles[2, 5] });
        rows.Add(new Tile[] { allTiles[3, 0], allTiles[3, 1], allTiles[3, 2], allTiles[3, 3], allTiles[3, 4], allTiles[3, 5] });
        rows.Add(new Tile[] { allTiles[4, 0], allTiles[4, 1], allTiles[4, 2], allTiles[4, 3], allTiles[4, 4], allTiles[4, 5] });
        rows.Add(new Tile[] { allTiles[5, 0], allTiles[5, 1], allTiles[5, 2], allTiles[5, 3], allTiles[5, 4], allTiles[5, 5] });

        // Row-major order puts cell (row, col) at row * 6 + col; cell (2, 3), for example, lands
        // at 15, matching the blueprint flattening.
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                tileListInBoard.Add(allTiles[i, j]);
            }
        }
    }

    /// <summary>
    /// Fills numberList with 0 up to length - start - 1. The values always start at 0 and start
    /// only changes how many there are, so (0, 36) gives 0 to 35.
    /// </summary>
    private void GenerateNumberList(int start, int length)
    {
        numberList.Clear();
        for (int i = 0; i < length - start; i++)
        {
            numberList.Add(i);
        }
    }

    /// <summary>
    /// Fixes font sizes for the current language by giving size, minimum and maximum the same
    /// value, which leaves best-fit nothing to change; languages not named here keep the sizes set
    /// in the scene.
    /// </summary>
    private void ResizeText()
    {
        if (LeanLocalization.CurrentLanguage == "English")
        {
            // For English the height-to-width ratio picks the sizes: a 1080×1920 screen gives 1.78
            // and takes the last branch, while 1536×2048 gives 1.33 and takes the smaller 32
            // sizes; the two larger-ratio branches set the same values.
            if ((screenHeight / screenWidth) < 1.51)
            {
                tutorialDescriptionText.fontSize = 32;
                tutorialDescriptionText.resizeTextMinSize = 32;
                tutorialDescriptionText.resizeTextMaxSize = 32;
                goalDescriptionText.fontSize = 32;
                goalDescriptionText.resizeTextMinSize = 32;
                goalDescriptionText.resizeTextMaxSize = 32;
            }
            else if ((screenHeight / screenWidth) > 1.99)
            {
                tutorialDescriptionText.fontSize = 35;
                tutorialDescriptionText.resizeTextMinSize = 35;
                tutorialDescriptionText.resizeTextMaxSize = 35;
                goalDescriptionText.fontSize = 30;
                goalDescriptionText.resizeTextMinSize = 30;
                goalDescriptionText.resizeTextMaxSize = 30;
            }
            else
            {
                tutorialDescriptionText.fontSize = 35;
                tutorialDescriptionText.resizeTextMinSize = 35;
                tutorialDescriptionText.resizeTextMaxSize = 35;
                goalDescriptionText.fontSize = 30;
                goalDescriptionText.resizeTextMinSize = 30;
                goalDescriptionText.resizeTextMaxSize = 30;
            }
            hintDescriptionText.fontSize = 35;
            hintDescriptionText.resizeTextMinSize = 35;
            hintDescriptionText.resizeTextMaxSize = 35;
            runDescriptionText.fontSize = 35;
            runDescriptionText.resizeTextMinSize = 35;
            runDescriptionText.resizeTextMaxSize = 35;
        }
        else if (LeanLocalization.CurrentLanguage == "Traditional Chinese" || LeanLocalization.CurrentLanguage == "Simplified Chinese")
        {
            tutorialDescriptionText.fontSize = 40;
            tutorialDescriptionText.resizeTextMinSize = 40;
            tutorialDescriptionText.resizeTextMaxSize = 40;
            goalDescriptionText.fontSize = 36;
            goalDescriptionText.resizeTextMinSize = 36;
            goalDescriptionText.resizeTextMaxSize = 36;
            hintDescriptionText.fontSize = 40;
            hintDescriptionText.resizeTextMinSize = 40;
            hintDescriptionText.resizeTextMaxSize = 40;
            runDescriptionText.fontSize = 40;
            runDescriptionText.resizeTextMinSize = 40;
            runDescriptionText.resizeTextMaxSize = 40;
        }
        else if (LeanLocalization.CurrentLanguage == "Japanese")
        {
            goalDescriptionText.fontSize = 30;
            goalDescriptionText.resizeTextMinSize = 30;
            goalDescriptionText.resizeTextMaxSize = 30;
            // Japanese keeps the scene size for the tutorial description and gives hint and run
            // text a 32 to 40 range, the only range here not pinned to one size.
            hintDescriptionText.fontSize = 32;
            hintDescriptionText.resizeTextMinSize = 32;
            hintDescriptionText.resizeTextMaxSize = 40;
            runDescriptionText.fontSize = 32;
            runDescriptionText.resizeTextMinSize = 32;
            runDescriptionText.resizeTextMaxSize = 40;
        }
        else if (LeanLocalization.CurrentLanguage == "German")
        {
            goalDescriptionText.fontSize = 28;
            goalDescriptionText.resizeTextMinSize = 28;
            goalDescriptionText.resizeTextMaxSize = 28;
            hintDescriptionText.fontSize = 28;
            hintDescriptionText.resizeTextMinSize = 28;
            hintDescriptionText.resizeTextMaxSize = 28;
            runDescriptionText.fontSize = 28;
            runDescriptionText.resizeTextMinSize = 28;
            runDescriptionText.resizeTextMaxSize = 28;
        }
    }

    /// <summary>
    /// Fades the board alpha linearly over about half a second, as time runs from 0 to 1 at twice
    /// the frame delta. The loop stops once time passes 1 without sampling there, so the last line
    /// sets the exact end value.
    /// </summary>
    private IEnumerator FadeBoardFromTo(float from, float to)
    {
        AnimationCurve curve = new AnimationCurve(new Keyframe(0, from), new Keyframe(1, to));
        float time = 0f;

        while (time < 1f)
        {
            board.alpha = curve.Evaluate(time);
            time += Time.deltaTime * 2;
            yield return null;
        }
        board.alpha = curve.Evaluate(1f);
    }

    /// <summary>
    /// Goes back one page, only from page 2 or later while Playing. Stopping all coroutines first
    /// cancels any generation, move or pending restart still running on this component.
    /// </summary>
    public void PreviousPageButtonHandler()
    {
        if (Tutorial.tutorial.Id > 1 && State == GameState.Playing)
        {
            StopAllCoroutines();
            FindObjectOfType<AudioManager>().PlaySound("Click");

            Tutorial.tutorial.Id--;
            // Generation appends the new page's blueprint and reads entries 0 to 35, so the old
            // page's entries must be gone first.
            numberListInBluePrint.Clear();

            // Any page below 11 has a next page, so the button is shown.
            if (Tutorial.tutorial.Id < 11)
            {
                nextPageButton.SetActive(true);
            }
            else
            {
                nextPageButton.SetActive(false);
            }
            tutorialTitleLocalizedText.PhraseName = "TutorialTitle_" + Tutorial.tutorial.Id;
            tutorialDescriptionLocalizedText.PhraseName = "TutorialDescription_" + Tutorial.tutorial.Id;
            // Page 10 has no board: coming back from page 11 only swaps panels, and no tiles are
            // generated.
            if (Tutorial.tutorial.Id == 10)
            {
                animToolsTutorial.Play("SwipeOutToRight");
                animGoalTutorial.Play("SwipeInFromLeft");
                return;
            }
            else if (Tutorial.tutorial.Id == 9)
            {
                // Going from page 10 to page 9 re-enables swiping and brings the board back before
                // page 9 is generated.
                PublicInfo.DisableSwipeTiles = false;
                animGoalTutorial.Play("SwipeOutToRight");
                animMainField.Play("SwipeInFromLeft");
            }
            StartCoroutine(GenerateAndRunCoroutineWithDestroy(Tutorial.tutorial, true));
        }
    }

    /// <summary>
    /// Advances one page, only below page 11 while Playing; pages 10 and 11 are panel-only and
    /// return before any generation.
    /// </summary>
    public void NextPageButtonHandler()
    {
        if (Tutorial.tutorial.Id < 11 && State == GameState.Playing)
        {
            StopAllCoroutines();
            FindObjectOfType<AudioManager>().PlaySound("Click");

            Tutorial.tutorial.Id++;
            numberListInBluePrint.Clear();

            if (Tutorial.tutorial.Id < 11)
            {
                nextPageButton.SetActive(true);
            }
            else
            {
                nextPageButton.SetActive(false);
            }
            tutorialTitleLocalizedText.PhraseName = "TutorialTitle_" + Tutorial.tutorial.Id;
            tutorialDescriptionLocalizedText.PhraseName = "TutorialDescription_" + Tutorial.tutorial.Id;
            if (Tutorial.tutorial.Id == 10)
            {
                // Swiping is turned off while the board slides away for page 10.
                PublicInfo.DisableSwipeTiles = true;
                animMainField.Play("SwipeOutToLeft");
                animGoalTutorial.Play("SwipeInFromRight");
                return;
            }
            else if (Tutorial.tutorial.Id == 11)
            {
                animGoalTutorial.Play("SwipeOutToLeft");
                animToolsTutorial.Play("SwipeInFromRight");
                // Like the begin event, completion is logged only once, guarded by a PlayerPrefs
                // flag that reads 0 until set.
                if (PlayerPrefs.GetInt("FirstFinishTutorial") == 0)
                {
                    FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventTutorialComplete);
                    PlayerPrefs.SetInt("FirstFinishTutorial", 1);
                }
                return;
            }
            StartCoroutine(GenerateAndRunCoroutineWithDestroy(Tutorial.tutorial, true));
        }
    }

    /// <summary>
    /// Rebuilds the current page while Playing, resetting only movable tiles so fixed objects stay.
    /// It is called at the end of MoveCoroutine, so StopAllCoroutines also stops that caller, which
    /// has nothing left to do. The blueprint list is kept: its first 36 entries still belong to
    /// this page, and generation reads only those.
    /// </summary>
    private void RestartButtonHandler()
    {
        if (State == GameState.Playing)
        {
            StopAllCoroutines();
            PublicInfo.WillResetTutorialTiles = false;
            StartCoroutine(GenerateAndRunCoroutineWithDestroy(Tutorial.tutorial, false));
        }
    }

    /// <summary>
    /// Snapshots every tile number into a new 6×6 array; the caller appends it to
    /// TilesNumberRecordList.
    /// </summary>
    private void CopyAlltilesToRecord()
    {
        tilesNumberRecord = new int[6, 6];
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                tilesNumberRecord[i, j] = allTiles[i, j].Number;
            }
        }
    }

    /// <summary>
    /// Restores tile numbers from the second-to-last snapshot, the board before the latest recorded
    /// move, leaving any cell whose current number is -10 untouched. Needs at least two snapshots,
    /// or the index is out of range.
    /// </summary>
    private void PasteRecordToAlltiles()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                if (allTiles[i, j].Number != -10)
                {
                    allTiles[i, j].Number = TilesNumberRecordList[TilesNumberRecordList.Count - 2][i, j];
                }
            }
        }
    }

    /// <summary>
    /// Takes a pooled object under the given parent and copies the tile's position, size, and the
    /// sprite and colour of its tile image, marked-cell image and state mark. The object needs
    /// children MarkedCell and MarkedCell/StateMark carrying Image components.
    /// </summary>
    private GameObject GenerateTileObject(Tile tile, GameObject parent)
    {
        GameObject go = TileObjectPool.instance.TakeFromPool(parent.transform);
        go.transform.position = tile.transform.position;
        (go.transform as RectTransform).sizeDelta = (tile.transform as RectTransform).sizeDelta;

        prefabTileImage = go.GetComponent<Image>();
        prefabMarkedCellImage = go.transform.Find("MarkedCell").GetComponent<Image>();
        prefabStateMark = go.transform.Find("MarkedCell/StateMark").GetComponent<Image>();

        prefabTileImage.sprite = tile.TileImage.sprite;
        prefabTileImage.color = tile.TileImage.color;
        prefabMarkedCellImage.sprite = tile.MarkedCellImage.sprite;
        prefabMarkedCellImage.color = tile.MarkedCellImage.color;
        prefabStateMark.sprite = tile.StateMark.sprite;
        prefabStateMark.color = tile.StateMark.color;

        return go;
    }

    /// <summary>
    /// Restyles an existing object from tile[i, j] without moving it, copying the same three images
    /// as GenerateTileObject, and returns the same object.
    /// </summary>
    private GameObject UpdateTileObject(GameObject go, Tile[,] tile, int i, int j)
    {
        prefabTileImage = go.GetComponent<Image>();
        prefabMarkedCellImage = go.transform.Find("MarkedCell").GetComponent<Image>();
        prefabStateMark = go.transform.Find("MarkedCell/StateMark").GetComponent<Image>();

        prefabTileImage.sprite = tile[i, j].TileImage.sprite;
        prefabTileImage.color = tile[i, j].TileImage.color;
        prefabMarkedCellImage.sprite = tile[i, j].MarkedCellImage.sprite;
        prefabMarkedCellImage.color = tile[i, j].MarkedCellImage.color;
        prefabStateMark.sprite = tile[i, j].StateMark.sprite;
        prefabStateMark.color = tile[i, j].StateMark.color;
        return go;
    }

    /// <summary>
    /// Creates a pooled movable object for each cell whose number counts as movable and stores it
    /// at that cell.
    /// </summary>
    private void GenerateMovableTileObjectFromAllTile()
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (TileNumberIsMovable(allTiles, i, j))
                {
                    allMovableTileObjects[i, j] = GenerateTileObject(allTiles[i, j], movableTileObjects);
                }
            }
        }
    }

    /// <summary>
    /// Full reset: every non-empty tile gets number 0, tag "0" and a hidden state mark, and all
    /// movable and fixed objects go back to the pool with their slots set to null.
    /// </summary>
    private void ResetTilesAndAllTileObjects()
    {
        for (int i = 0; i < tileListInBoard.Count; i++)
        {
            // Tiles already at 0 are skipped, so their tag and state mark stay as they are.
            if (tileListInBoard[i].Number != 0)
            {
                tileListInBoard[i].tag = "0";
                tileListInBoard[i].Number = 0;
                tileListInBoard[i].StateMark.sprite = null;
                tileListInBoard[i].StateMark.color = transparent;
            }
        }

        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (allMovableTileObjects[i, j] != null)
                {
                    TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                    allMovableTileObjects[i, j] = null;
                }
                if (allFixedTileObjects[i, j] != null)
                {
                    TileObjectPool.instance.BackToPool(allFixedTileObjects[i, j]);
                    allFixedTileObjects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Same tile reset as the full version, but only movable objects are pooled; fixed objects
    /// stay, since generation without full reset does not recreate them.
    /// </summary>
    private void ResetTilesAndMovableTileObjects()
    {
        for (int i = 0; i < tileListInBoard.Count; i++)
        {
            if (tileListInBoard[i].Number != 0)
            {
                tileListInBoard[i].tag = "0";
                tileListInBoard[i].Number = 0;
                tileListInBoard[i].StateMark.sprite = null;
                tileListInBoard[i].StateMark.color = transparent;
            }
        }

        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (allMovableTileObjects[i, j] != null)
                {
                    TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                    allMovableTileObjects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Builds a page. It sets the page buttons and resets tiles and objects, either all or only the
    /// movable ones, then runs generation and waits for it. It then starts the history with a
    /// snapshot of the new board and enters Playing. The buttons read the static Tutorial.tutorial
    /// while generation reads the tutorial argument; every call here passes that same object.
    /// </summary>
    private IEnumerator GenerateAndRunCoroutineWithDestroy(Tutorial tutorial, bool IsResetAll)
    {
        if (Tutorial.tutorial.Id > 1)
        {
            previousPageButton.SetActive(true);
        }
        else
        {
            previousPageButton.SetActive(false);
        }

        // Next is shown for pages below 10.
        if (Tutorial.tutorial.Id < 10)
        {
            nextPageButton.SetActive(true);
        }
        else
        {
            nextPageButton.SetActive(false);
        }
        PublicInfo.WillResetTutorialTiles = false;
        // Generating keeps the page buttons and restart idle, since they act only in Playing,
        // until the snapshot below is taken.
        State = GameState.Generating;

        if (IsResetAll)
        {
            ResetTilesAndAllTileObjects();
        }
        else
        {
            ResetTilesAndMovableTileObjects();
        }

        // 36 for the 6×6 grid; the generation coroutine decrements it once per cell, so zero means
        // every cell has been visited.
        notGenerateTileCount = allTiles.Length;
        StartCoroutine(GenerateTilesAndTileObjectsCoroutine(allTiles, tutorial, IsResetAll));
        while (notGenerateTileCount > 0)
        {
            yield return null;
        }

        // History restarts with the freshly generated board as its only entry.
        TilesNumberRecordList.Clear();
        CopyAlltilesToRecord();
        TilesNumberRecordList.Add(tilesNumberRecord);
        State = GameState.Playing;
    }

    /// <summary>
    /// Fills the board from the blueprint in shuffled cell order, so tiles appear at random, and
    /// plays Appear on each new object. Fixed values (-5 to -10 and -13) get objects only on a full
    /// reset; movable values (positive, -1 to -4, -11, -12) get one whenever their cell is reached.
    /// Cells with any other value get no object.
    /// </summary>
    private IEnumerator GenerateTilesAndTileObjectsCoroutine(Tile[,] allTiles, Tutorial tutorial, bool IsResetAll)
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                // BluePrint[i, j] is read as row i, column j, matching tileListInBoard's row-major
                // index.
                numberListInBluePrint.Add(tutorial.BluePrint[i, j]);
            }
        }

        // Sets the visit order; if the shuffle starts with 17, for example, cell (2, 5) is placed
        // first.
        GenerateNumberList(0, 36);
        numberList.Shuffle();

        for (int i = 0; i < numberList.Count; i++)
        {
            int index = numberList[i];
            // Every cell's number is set, including empty cells and, on restarts, fixed cells
            // whose objects already exist.
            tileListInBoard[index].Number = numberListInBluePrint[index];

            if (tileListInBoard[index].Number != 0)
            {
                if (IsResetAll && ((tileListInBoard[index].Number <= -5 && tileListInBoard[index].Number >= -10) || tileListInBoard[index].Number == -13))
                {
                    allFixedTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol] = GenerateTileObject(tileListInBoard[index], fixedTileObjects);
                    allFixedTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol].GetComponent<Animator>().Play("Appear");
                    // The count is even on every other visited cell, so only those pause. The
                    // first cell is visited at count 36 and pauses if non-empty; the second, at
                    // 35, does not.
                    if ((notGenerateTileCount % 2) == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
                else if ((tileListInBoard[index].Number >= -4 && tileListInBoard[index].Number != 0) || tileListInBoard[index].Number == -11 || tileListInBoard[index].Number == -12)
                {
                    allMovableTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol] = GenerateTileObject(tileListInBoard[index], movableTileObjects);
                    allMovableTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol].GetComponent<Animator>().Play("Appear");
                    if ((notGenerateTileCount % 2) == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
            }

            // Decremented for every cell, empty or not, so the waiting parent finishes after all
            // 36 visits.
            notGenerateTileCount--;
        }

    }

    /// <summary>
    /// Entry point for a swipe: clears moveMade so the line methods can set it, then runs the move
    /// as a coroutine.
    /// </summary>
    public void Move(MoveDriection md)
    {
        moveMade = false;
        StartCoroutine(MoveCoroutine(md));
    }

    /// <summary>
    /// Runs one move in stages. Line methods update numbers and plan paths, then the slide
    /// animations and the merges of overlapping objects each run and are awaited. If anything
    /// moved, the new object grid is adopted, one-way marks animate, and matches are eliminated and
    /// awaited. Objects are then restyled and a snapshot recorded. Last, if a merge or elimination
    /// flagged it, movable tiles are rebuilt after waitBeforeReset.
    /// </summary>
    private IEnumerator MoveCoroutine(MoveDriection md)
    {
        State = GameState.Moving;
        // Cleared so only a merge or elimination in this move can schedule the reset at the end.
        PublicInfo.WillResetTutorialTiles = false;
        // Fresh arrays so the previous move's paths cannot send objects again; null entries mean
        // no movement.
        startPosition = new Transform[6, 6];
        endPosition = new Transform[6, 6];
        // Cache cleared so cells the line methods do not fill stay null.
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                cacheAllMovableTileObjects[i, j] = null;
            }
        }

        switch (md)
        {
            case MoveDriection.Up:
                MoveComplete = false;
                // Each column is processed on its own; i is passed so the methods write into
                // column i of the shared grids.
                for (int i = 0; i < columns.Count; i++)
                {
                    MakeColumnMoveUp(columns[i], i);
                }
                if (moveMade)
                {
                    FindObjectOfType<AudioManager>().PlaySound("Move");
                }

                // Zeroed before launching; a slide coroutine whose object is already at its target
                // raises and lowers the count before returning, so only slides still running keep
                // it above zero.
                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        // One coroutine per cell; cells with no end position return at once
                        // without touching the count.
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                // Merges are looked for only after every slide ends, because they are found as
                // objects that now share a position.
                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    // One merge coroutine per column.
                    StartCoroutine(MergeAndDestroyObjectAfterMoveUpCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;
            case MoveDriection.Down:
                MoveComplete = false;
                for (int i = 0; i < columns.Count; i++)
                {
                    // Down scans each column from row 5 toward row 0; the rest of this case
                    // mirrors Up.
                    MakeColumnMoveDown(columns[i], i);
                }
                if (moveMade)
                {
                    FindObjectOfType<AudioManager>().PlaySound("Move");
                }

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(MergeAndDestroyObjectAfterMoveDownCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;
            case MoveDriection.Left:
                MoveComplete = false;
                for (int i = 0; i < rows.Count; i++)
                {
                    // Left and Right work on rows, so i here is a row and the merge coroutines run
                    // once per row.
                    MakeRowMoveLeft(rows[i], i);
                }
                if (moveMade)
                {
                    FindObjectOfType<AudioManager>().PlaySound("Move");
                }

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(MergeAndDestroyObjectAfterMoveLeftCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;
            case MoveDriection.Right:
                MoveComplete = false;
                for (int i = 0; i < rows.Count; i++)
                {
                    MakeRowMoveRight(rows[i], i);
                }
                if (moveMade)
                {
                    FindObjectOfType<AudioManager>().PlaySound("Move");
                }

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 6; j++)
                    {
                        StartCoroutine(TileMoveAnimationCoroutine(i, j));
                    }
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(MergeAndDestroyObjectAfterMoveRightCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;
        }

        // Each case above waits for its animations before setting MoveComplete, so for the four
        // directions this loop passes at once.
        while (!MoveComplete)
        {
            yield return null;
        }

        // When nothing moved, numbers are unchanged and no snapshot is recorded.
        if (moveMade)
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    // Each cell takes the object the line methods planned for it, switching the
                    // grid from start-cell to final-cell indexing; cells whose number is 10 keep
                    // their current entries.
                    if (allTiles[i, j].Number != 10)
                    {
                        // A Stop Point tag becomes end of stop after a move, unless the cell's
                        // number is -13.
                        if (allTiles[i, j].tag == "Stop Point" && allTiles[i, j].Number != -13)
                        {
                            allTiles[i, j].tag = "end of stop";
                        }
                        allMovableTileObjects[i, j] = cacheAllMovableTileObjects[i, j];
                        cacheAllMovableTileObjects[i, j] = null;
                    }
                }
            }
            // Runs after the grid switch so each one-way cell's animation plays on the object now
            // standing there.
            PlayStateMarkAnimationOnOneWayTile();
            // Eliminate zeroes matched tiles; the coroutines below then remove the objects whose
            // cells became empty.
            Eliminate();
            // Reset so the next move's checks start from no match.
            WereTilesMatch = false;

            eliminateAndDestroyObjectCoroutineCount = 0;
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    StartCoroutine(EliminateAndDestroyObjectCoroutine(i, j));
                }
            }

            while (eliminateAndDestroyObjectCoroutineCount != 0)
            {
                yield return null;
            }
            // Restyles every remaining movable object from its cell's final number, such as a cell
            // that became 2 after a merge.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (TileNumberIsMovable(allTiles, i, j))
                    {
                        UpdateTileObject(allMovableTileObjects[i, j], allTiles, i, j);
                    }
                }
            }

            CopyAlltilesToRecord();
            TilesNumberRecordList.Add(tilesNumberRecord);
        }
        else
        {
            // Nothing moved, so the cache is discarded and allMovableTileObjects stays as it was.
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    cacheAllMovableTileObjects[i, j] = null;
                }
            }
        }

        // Playing is set before the reset delay, so the page buttons work during the wait.
        State = GameState.Playing;
        if (PublicInfo.WillResetTutorialTiles)
        {
            // The loop re-checks elapsed Time.time after the WaitForSeconds, so at least
            // waitBeforeReset seconds pass before the restart.
            float timerStart = Time.time;
            yield return new WaitForSeconds(waitBeforeReset);
            while (Time.time - timerStart <= waitBeforeReset)
            {
                yield return null;
            }
            // Does nothing if State is no longer Playing when the delay ends; a page change during
            // the wait stops this coroutine entirely.
            RestartButtonHandler();
        }
    }

    /// <summary>
    /// Movable numbers are positives, -1 to -4, -11 and -12; 0 and the fixed values are not. The
    /// test reads the allTiles field, and every caller passes that same array.
    /// </summary>
    private bool TileNumberIsMovable(Tile[,] tile, int i, int j)
    {
        if ((allTiles[i, j].Number >= -4 && allTiles[i, j].Number != 0) || allTiles[i, j].Number == -11 || allTiles[i, j].Number == -12)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same movable test as above for position i of one line.
    /// </summary>
    private bool TileNumberIsMovable(Tile[] LineOfTiles, int i)
    {
        if ((LineOfTiles[i].Number >= -4 && LineOfTiles[i].Number != 0) || LineOfTiles[i].Number == -11 || LineOfTiles[i].Number == -12)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True unless the number is one of the fixed values -5 to -10; 0 and -13 pass.
    /// </summary>
    private bool TileNumberIsNotStaticType(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i].Number != -5 && LineOfTiles[i].Number != -6 && LineOfTiles[i].Number != -7 && LineOfTiles[i].Number != -8 && LineOfTiles[i].Number != -9 && LineOfTiles[i].Number != -10)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A tile may leave its cell in this move's direction when it is non-empty, not a fixed value,
    /// and not tagged Static Tile, Stop Point or another arrow; a tile tagged ▲, for example, can
    /// move up but not down.
    /// </summary>
    private bool TileIsMovableAndTagIsItSelfOrOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        if (LineOfTiles[i].Number != 0 && TileNumberIsNotStaticType(LineOfTiles, i) && TileTagIsNotStaticTypeExceptOneWay(LineOfTiles, i, oneWay))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// False for Static Tile and Stop Point tags and for any arrow tag other than oneWay; true for
    /// the matching arrow and any other tag. A oneWay outside the four arrows gives false.
    /// </summary>
    private bool TileTagIsNotStaticTypeExceptOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        if (LineOfTiles[i].tag == "Static Tile" || LineOfTiles[i].tag == "Stop Point")
        {
            return false;
        }
        switch (oneWay)
        {
            case "▲":
                if (LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                return false;
            case "▼":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                return false;
            case "◄":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                return false;
            case "►":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄")
                {
                    return true;
                }
                return false;
            default:
                return false;
        }
    }

    /// <summary>
    /// Like the check above, but Static Tile and Stop Point tags pass and an unknown oneWay gives
    /// true, so only a tile tagged with a different arrow is rejected.
    /// </summary>
    private bool TileTagIfHaveOneWayIsThat(Tile[] LineOfTiles, int i, string oneWay)
    {
        switch (oneWay)
        {
            case "▲":
                if (LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "◄" || LineOfTiles[i].tag == "►")
                {
                    return false;
                }
                return true;
            case "▼":
                if (LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "◄" || LineOfTiles[i].tag == "►")
                {
                    return false;
                }
                return true;
            case "◄":
                if (LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "►")
                {
                    return false;
                }
                return true;
            case "►":
                if (LineOfTiles[i].tag == "▲" || LineOfTiles[i].tag == "▼" || LineOfTiles[i].tag == "◄")
                {
                    return false;
                }
                return true;
            default:
                return true;
        }
    }

    /// <summary>
    /// Moves the number only; objects and positions are handled by the callers. Whatever the
    /// destination held, such as a one-way value, is overwritten.
    /// </summary>
    private void MoveTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number = LineOfTiles[from].Number;
        LineOfTiles[from].Number = 0;
    }


    /// <summary>
    /// Doubles the destination and empties the source; the callers merge only when both are 1, so
    /// the result is 2.
    /// </summary>
    private void MergeTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number *= 2;
        LineOfTiles[from].Number = 0;
    }


    /// <summary>
    /// Records the object that started at cell i + j + 1, having already stepped j times, with
    /// destination cell i. Each further step overwrites the entry, so it ends at the furthest cell;
    /// i = 1 with j = 1, for example, sends row 3's object to row 1.
    /// </summary>
    private void UpdateStartEndPositionOfUpMoveColumn(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[i + j + 1, index] = LineOfTiles[i + j + 1].transform;
        endPosition[i + j + 1, index] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// Row version of the Up case: the start column is i + j + 1 and the destination column is i.
    /// </summary>
    private void UpdateStartEndPositionOfLeftMoveRow(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[index, i + j + 1] = LineOfTiles[i + j + 1].transform;
        endPosition[index, i + j + 1] = LineOfTiles[i].transform;
    }


    /// <summary>
    /// Mirror of the Up case for downward scans: the object started at cell i - j - 1 and ends at
    /// cell i, so i = 4 with j = 1 sends row 2's object to row 4.
    /// </summary>
    private void UpdateStartEndPositionOfDownMoveColumn(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[i - j - 1, index] = LineOfTiles[i - j - 1].transform;
        endPosition[i - j - 1, index] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// Row version of the Down case, used for Right moves.
    /// </summary>
    private void UpdateStartEndPositionOfRightMoveRow(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[index, i - j - 1] = LineOfTiles[i - j - 1].transform;
        endPosition[index, i - j - 1] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// A cell can receive a tile if empty, if its number is -9 or -13, or if it holds this
    /// direction's one-way value (-5 up, -6 down, -7 left, -8 right).
    /// </summary>
    private bool TileOrOneWayTileIsReplaceable(Tile[] LineOfTiles, int i, int oneWayNumber)
    {
        if (LineOfTiles[i].Number == 0 || LineOfTiles[i].Number == -9 || LineOfTiles[i].Number == oneWayNumber || LineOfTiles[i].Number == -13)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// One pass from the top. When a tile steps up and the cell above can also take it, i -= 2 with
    /// the loop's i++ re-examines one cell higher, so a tile keeps sliding until blocked. j
    /// tracks its steps so its object is read from the row it started on.
    /// </summary>
    private void MakeColumnMoveUp(Tile[] LineOfTiles, int index)
    {
        // Steps taken by the tile now sliding; reset to 0 once that tile stops.
        int j = 0;
        for (int i = 0; i < LineOfTiles.Length - 1; i++)
        {
            // Move case: cell i can take a tile and the tile at i + 1 may leave upward.
            if (TileOrOneWayTileIsReplaceable(LineOfTiles, i, -5) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "▲"))
            {
                MoveTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfUpMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
                j++;

                // At the edge the tile cannot move further. Its object comes from i + j, for
                // example row 3 when it moved three steps to row 0.
                if (i == 0)
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + j, index];
                    j = 0;
                }
                else
                {
                    // The slide goes on if the next cell up can take the tile, or both are 1 so
                    // the next pass merges them. It stops if the tile landed on a Static Tile or
                    // Stop Point cell, or the next cell carries a different arrow.
                    if (TileOrOneWayTileIsReplaceable(LineOfTiles, i - 1, -5) || (LineOfTiles[i - 1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, (i - 1), "▲"))
                        {
                            i -= 2;
                            continue;
                        }
                    }
                    // The tile stopped below the edge, and its destination gets the object from
                    // its start row i + j.
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + j, index];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "▲") && LineOfTiles[i + 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "▲"))
            {
                // Merge case: two 1s, the upper not held by another arrow and the lower free to
                // move up; the lower folds into the upper to make 2, and a reset is scheduled.
                MergeTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfUpMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
                PublicInfo.WillResetTutorialTiles = true;
                j++;

                // Both branches leave the destination with the object from the merging tile's
                // start row i + j; j is 1 when it merged without sliding first.
                if (j == 1)
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + j, index];
                }
                else
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + j, index];
                }
                j = 0;
            }
            else
            {
                // Nothing moved into i, so a movable tile here keeps its object at the same cell.
                if (TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                }
                // The loop never reaches the last index as i, so the last cell's unmoved tile is
                // cached on the final pass.
                if (i == LineOfTiles.Length - 2 && TileNumberIsMovable(LineOfTiles, i + 1))
                {
                    cacheAllMovableTileObjects[i + 1, index] = allMovableTileObjects[i + 1, index];
                }
            }
        }
    }

    /// <summary>
    /// Left counterpart of MakeColumnMoveUp over one row: same scan from index 0, using the ◄ arrow
    /// and value -7, with the grids indexed [row, col].
    /// </summary>
    private void MakeRowMoveLeft(Tile[] LineOfTiles, int index)
    {
        int j = 0;
        for (int i = 0; i < LineOfTiles.Length - 1; i++)
        {
            if (TileOrOneWayTileIsReplaceable(LineOfTiles, i, -7) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "◄"))
            {
                MoveTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(LineOfTiles, index, i, j);
                moveMade = true;
                j++;

                if (i == 0)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + j];
                    j = 0;
                }
                else
                {
                    if (TileOrOneWayTileIsReplaceable(LineOfTiles, i - 1, -7) || (LineOfTiles[i - 1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, (i - 1), "◄"))
                        {
                            // Backs up so the loop's i++ revisits one cell further left,
                            // continuing the slide.
                            i -= 2;
                            continue;
                        }
                    }
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + j];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "◄") && LineOfTiles[i + 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "◄"))
            {
                MergeTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(LineOfTiles, index, i, j);
                moveMade = true;
                PublicInfo.WillResetTutorialTiles = true;
                j++;

                if (j == 1)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + j];
                }
                else
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + j];
                }
                j = 0;
            }
            else
            {
                if (TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                }
                if (i == LineOfTiles.Length - 2 && TileNumberIsMovable(LineOfTiles, i + 1))
                {
                    cacheAllMovableTileObjects[index, i + 1] = allMovableTileObjects[index, i + 1];
                }
            }
        }
    }

    /// <summary>
    /// Down counterpart of MakeColumnMoveUp: scans from row 5 toward row 1, moving the tile at i -
    /// 1 into i with the ▼ arrow and value -6; i += 2 with the loop's i-- re-examines one cell
    /// lower.
    /// </summary>
    private void MakeColumnMoveDown(Tile[] LineOfTiles, int index)
    {
        int j = 0;
        for (int i = LineOfTiles.Length - 1; i > 0; i--)
        {
            if (TileOrOneWayTileIsReplaceable(LineOfTiles, i, -6) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "▼"))
            {
                MoveTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfDownMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
                j++;

                if (i == LineOfTiles.Length - 1)
                {
                    // At the bottom edge the object comes from i - j, such as row 1 for a tile
                    // that slid four steps to row 5.
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - j, index];
                    j = 0;
                }
                else
                {
                    if (TileOrOneWayTileIsReplaceable(LineOfTiles, i + 1, -6) || (LineOfTiles[i + 1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, (i + 1), "▼"))
                        {
                            i += 2;
                            continue;
                        }
                    }
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - j, index];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "▼") && LineOfTiles[i - 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "▼"))
            {
                MergeTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfDownMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
                PublicInfo.WillResetTutorialTiles = true;
                j++;

                if (j == 1)
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - j, index];
                }
                else
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - j, index];
                }
                j = 0;
            }
            else
            {
                if (TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                }
                // Row 0 is never visited as i, so its unmoved tile is cached when i reaches 1.
                if (i == 1 && TileNumberIsMovable(LineOfTiles, i - 1))
                {
                    cacheAllMovableTileObjects[i - 1, index] = allMovableTileObjects[i - 1, index];
                }
            }
        }
    }

    /// <summary>
    /// Right counterpart: scans a row from column 5 toward 1 with the ► arrow and value -8,
    /// mirroring MakeColumnMoveDown with [row, col] indexing.
    /// </summary>
    private void MakeRowMoveRight(Tile[] LineOfTiles, int index)
    {
        int j = 0;
        for (int i = LineOfTiles.Length - 1; i > 0; i--)
        {
            if (TileOrOneWayTileIsReplaceable(LineOfTiles, i, -8) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "►"))
            {
                MoveTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(LineOfTiles, index, i, j);
                moveMade = true;
                j++;

                if (i == LineOfTiles.Length - 1)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - j];
                    j = 0;
                }
                else
                {
                    if (TileOrOneWayTileIsReplaceable(LineOfTiles, i + 1, -8) || (LineOfTiles[i + 1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, (i + 1), "►"))
                        {
                            i += 2;
                            continue;
                        }
                    }
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - j];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "►") && LineOfTiles[i - 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "►"))
            {
                MergeTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(LineOfTiles, index, i, j);
                moveMade = true;
                PublicInfo.WillResetTutorialTiles = true;
                j++;

                if (j == 1)
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - j];
                }
                else
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - j];
                }
                j = 0;
            }
            else
            {
                if (TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i];
                }
                if (i == 1 && TileNumberIsMovable(LineOfTiles, i - 1))
                {
                    cacheAllMovableTileObjects[index, i - 1] = allMovableTileObjects[index, i - 1];
                }
            }
        }
    }

    /// <summary>
    /// After the slides, finds pairs of objects in one column that now overlap within
    /// distBetweenStartAndTarget, pools the one that started higher, and keeps the one that started
    /// lower. The survivor plays Merge and is restyled from the column tile numbered 2 beneath it,
    /// and the coroutine waits until the animator leaves the Merge state.
    /// </summary>
    private IEnumerator MergeAndDestroyObjectAfterMoveUpCoroutine(int index)
    {
        for (int i = 0; i < 6; i++)
        {
            if (allMovableTileObjects[i, index] != null)
            {
                for (int j = i + 1; j < 6; j++)
                {
                    if (allMovableTileObjects[i, index] != null && allMovableTileObjects[j, index] != null)
                    {
                        Vector3 delta = allMovableTileObjects[i, index].transform.position - allMovableTileObjects[j, index].transform.position;
                        if (delta.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i, index]);
                            allMovableTileObjects[i, index] = null;

                            // The increment comes before the first yield and right after the
                            // previous merge's decrement with no yield between, so the count
                            // cannot read zero while this column still has merges left.
                            tileMergeAnimationCoroutineRunningCount++;
                            Animator anim = allMovableTileObjects[j, index].GetComponent<Animator>();
                            anim.Play("Merge");
                            FindObjectOfType<AudioManager>().PlaySound("Merge");

                            // One frame lets Animator.Play take effect, so the Merge-state check
                            // below does not see the old state and end at once.
                            yield return null;

                            // Finds the column's cell numbered 2 under the survivor and copies its
                            // look.
                            for (int k = 0; k < 6; k++)
                            {
                                if (allTiles[k, index].Number == 2)
                                {
                                    if ((allTiles[k, index].transform.position - allMovableTileObjects[j, index].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j, index], allTiles, k, index);
                                    }
                                }
                            }

                            while (anim.GetCurrentAnimatorStateInfo(0).IsName("Merge"))
                            {
                                yield return null;
                            }
                            tileMergeAnimationCoroutineRunningCount--;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Down version: scans from row 5 upward, pooling the object that started lower and keeping the
    /// one that slid down onto it.
    /// </summary>
    private IEnumerator MergeAndDestroyObjectAfterMoveDownCoroutine(int index)
    {
        for (int i = 5; i >= 0; i--)
        {
            if (allMovableTileObjects[i, index] != null)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (allMovableTileObjects[i, index] != null && allMovableTileObjects[j, index] != null)
                    {
                        Vector3 delta = allMovableTileObjects[i, index].transform.position - allMovableTileObjects[j, index].transform.position;
                        if (delta.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i, index]);
                            allMovableTileObjects[i, index] = null;
                            tileMergeAnimationCoroutineRunningCount++;

                            Animator anim = allMovableTileObjects[j, index].GetComponent<Animator>();
                            anim.Play("Merge");
                            FindObjectOfType<AudioManager>().PlaySound("Merge");

                            yield return null;

                            for (int k = 0; k < 6; k++)
                            {
                                if (allTiles[k, index].Number == 2)
                                {
                                    if ((allTiles[k, index].transform.position - allMovableTileObjects[j, index].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j, index], allTiles, k, index);
                                    }
                                }
                            }

                            while (anim.GetCurrentAnimatorStateInfo(0).IsName("Merge"))
                            {
                                yield return null;
                            }
                            tileMergeAnimationCoroutineRunningCount--;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Left version over one row: pools the object that started further left and keeps the one that
    /// slid onto it.
    /// </summary>
    private IEnumerator MergeAndDestroyObjectAfterMoveLeftCoroutine(int index)
    {
        for (int i = 0; i < 6; i++)
        {
            if (allMovableTileObjects[index, i] != null)
            {
                for (int j = i + 1; j < 6; j++)
                {
                    if (allMovableTileObjects[index, i] != null && allMovableTileObjects[index, j] != null)
                    {
                        Vector3 delta = allMovableTileObjects[index, i].transform.position - allMovableTileObjects[index, j].transform.position;
                        if (delta.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[index, i]);
                            allMovableTileObjects[index, i] = null;
                            tileMergeAnimationCoroutineRunningCount++;

                            Animator anim = allMovableTileObjects[index, j].GetComponent<Animator>();
                            anim.Play("Merge");
                            FindObjectOfType<AudioManager>().PlaySound("Merge");

                            yield return null;

                            for (int k = 0; k < 6; k++)
                            {
                                if (allTiles[index, k].Number == 2)
                                {
                                    if ((allTiles[index, k].transform.position - allMovableTileObjects[index, j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[index, j], allTiles, index, k);
                                    }
                                }
                            }

                            while (anim.GetCurrentAnimatorStateInfo(0).IsName("Merge"))
                            {
                                yield return null;
                            }
                            tileMergeAnimationCoroutineRunningCount--;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Right version over one row, scanning from column 5 and keeping the object that slid right.
    /// </summary>
    private IEnumerator MergeAndDestroyObjectAfterMoveRightCoroutine(int index)
    {
        for (int i = 5; i >= 0; i--)
        {
            if (allMovableTileObjects[index, i] != null)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (allMovableTileObjects[index, i] != null && allMovableTileObjects[index, j] != null)
                    {
                        Vector3 delta = allMovableTileObjects[index, i].transform.position - allMovableTileObjects[index, j].transform.position;
                        if (delta.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[index, i]);
                            allMovableTileObjects[index, i] = null;
                            tileMergeAnimationCoroutineRunningCount++;

                            Animator anim = allMovableTileObjects[index, j].GetComponent<Animator>();
                            anim.Play("Merge");
                            FindObjectOfType<AudioManager>().PlaySound("Merge");

                            yield return null;

                            for (int k = 0; k < 6; k++)
                            {
                                if (allTiles[index, k].Number == 2)
                                {
                                    if ((allTiles[index, k].transform.position - allMovableTileObjects[index, j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[index, j], allTiles, index, k);
                                    }
                                }
                            }

                            while (anim.GetCurrentAnimatorStateInfo(0).IsName("Merge"))
                            {
                                yield return null;
                            }
                            tileMergeAnimationCoroutineRunningCount--;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Neighbours are i - 1 (left or upper) and i + 1 (right or lower); true for 2 then 1.
    /// </summary>
    private bool LeftHandIsGreaterThanRightHand(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True for 1 then 2 around cell i.
    /// </summary>
    private bool LeftHandIsLessThanRightHand(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 2)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when both neighbours are 1 or both are 2.
    /// </summary>
    private bool LeftHandIsEqualToRightHand(Tile[] LineOfTiles, int i)
    {
        if ((LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 1) || (LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 2))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds the operator and both neighbours; a tile that belongs to two triples is added twice,
    /// and Eliminate removes the copy.
    /// </summary>
    private void AddMatchedTileToList(Tile[] LineOfTiles, int i)
    {
        matchedTiles.Add(LineOfTiles[i - 1]);
        matchedTiles.Add(LineOfTiles[i]);
        matchedTiles.Add(LineOfTiles[i + 1]);
    }

    /// <summary>
    /// Scans middle cells 1 to 4 of a column, since an operator needs a tile on each side. -1
    /// matches 1 above and 2 below, -2 matches 2 above and 1 below, and -11 matches equal
    /// neighbours. A cell holds one number, so it adds at most one triple, though neighbouring
    /// triples can share tiles.
    /// </summary>
    private void CheckColTileRelevance(Tile[] LineOfTiles)
    {
        for (int i = 1; i < LineOfTiles.Length - 1; i++)
        {
            if (LineOfTiles[i].Number == -1 && LeftHandIsLessThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -2 && LeftHandIsGreaterThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -11 && LeftHandIsEqualToRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }

        }
    }

    /// <summary>
    /// Row counterpart: -3 matches 1 left and 2 right, -4 matches 2 left and 1 right, and -12
    /// matches equal neighbours.
    /// </summary>
    private void CheckRowTileRelevance(Tile[] LineOfTiles)
    {
        for (int i = 1; i < LineOfTiles.Length - 1; i++)
        {
            if (LineOfTiles[i].Number == -3 && LeftHandIsLessThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -4 && LeftHandIsGreaterThanRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
            if (LineOfTiles[i].Number == -12 && LeftHandIsEqualToRightHand(LineOfTiles, i))
            {
                AddMatchedTileToList(LineOfTiles, i);
                WereTilesMatch = true;
            }
        }
    }

    /// <summary>
    /// Checks every column and row. On any match it enters Eliminating, plays a sound, schedules
    /// the page reset, drops duplicates and sets each matched tile to 0, leaving matchedTiles empty
    /// for the next move.
    /// </summary>
    private void Eliminate()
    {
        // rows.Count is 6, equal to the number of columns, so one loop covers both.
        for (int i = 0; i < rows.Count; i++)
        {
            CheckColTileRelevance(columns[i]);
            CheckRowTileRelevance(rows[i]);
        }

        if (WereTilesMatch)
        {
            State = GameState.Eliminating;
            FindObjectOfType<AudioManager>().PlaySound("Eliminate");
            PublicInfo.WillResetTutorialTiles = true;

            // Removing from the end down to i + 1 keeps entries at i and below in place; [A, B, A,
            // C], for example, becomes [A, B, C].
            for (int i = 0; i < matchedTiles.Count; i++)
            {
                for (int j = matchedTiles.Count - 1; j > i; j--)
                {
                    if (matchedTiles[i] == matchedTiles[j])
                    {
                        matchedTiles.RemoveAt(j);
                    }
                }
            }

            // Walks backwards so RemoveAt never shifts entries still to be visited.
            for (int i = matchedTiles.Count - 1; i >= 0; i--)
            {
                matchedTiles[i].Number = 0;
                matchedTiles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Slides the object that started at cell (i, j) to its planned end cell, if it has one, then
    /// restyles it from the tile lying within 0.1 of where it landed. The per-frame fraction grows
    /// by 0.01, so with moveFraction 0.3 it reaches 1 after about 70 frames and the object is on
    /// target by then.
    /// </summary>
    private IEnumerator TileMoveAnimationCoroutine(int i, int j)
    {
        if (endPosition[i, j] != null)
        {
            float speedCorrectionFactor = 0f;
            tileMoveAnimationCoroutineRunningCount++;
            while ((allMovableTileObjects[i, j].transform.position - endPosition[i, j].position).magnitude > distBetweenStartAndTarget)
            {
                float deltaDistance = (allMovableTileObjects[i, j].transform.position - endPosition[i, j].position).magnitude;
                // Vector2.Lerp drops z, so the object's z becomes 0 while it slides.
                allMovableTileObjects[i, j].transform.position = Vector2.Lerp(allMovableTileObjects[i, j].transform.position, endPosition[i, j].position, moveFraction + speedCorrectionFactor);
                speedCorrectionFactor += 0.01f;

                if (deltaDistance < distBetweenStartAndTarget)
                {
                    allMovableTileObjects[i, j].transform.position = endPosition[i, j].position;
                }
                else
                {
                    yield return null;
                }
            }
            // Snaps exactly onto the end cell, since the loop stops once within
            // distBetweenStartAndTarget of it.
            allMovableTileObjects[i, j].transform.position = endPosition[i, j].position;

            for (int k = 0; k < 6; k++)
            {
                for (int l = 0; l < 6; l++)
                {
                    // Matched by world position, because the object is still indexed by its start
                    // cell at this point.
                    if ((allTiles[k, l].transform.position - allMovableTileObjects[i, j].transform.position).magnitude < 0.1f)
                    {
                        UpdateTileObject(allMovableTileObjects[i, j], allTiles, k, l);
                    }
                }
            }

            tileMoveAnimationCoroutineRunningCount--;
        }
    }

    /// <summary>
    /// Removes the object at cell (i, j) when its tile was eliminated, now 0, or the cell holds a
    /// fixed value -5 to -9 or -13. Other cells return at once without touching the count.
    /// </summary>
    private IEnumerator EliminateAndDestroyObjectCoroutine(int i, int j)
    {
        if (allMovableTileObjects[i, j] != null)
        {
            if (allTiles[i, j].Number == 0 || ((allTiles[i, j].Number <= -5 && allTiles[i, j].Number >= -9) || allTiles[i, j].Number == -13))
            {
                eliminateAndDestroyObjectCoroutineCount++;
                Animator anim = allMovableTileObjects[i, j].GetComponent<Animator>();
                // Staggered by cell, (i + j) / 20 seconds: cell (2, 3), for example, waits 0.25 s,
                // so removals sweep diagonally from cell (0, 0).
                yield return new WaitForSeconds((i + j) / 20f);
                anim.Play("Eliminate");
                // Waits until the animator reaches its Empty state, then sets Idle so the object
                // is back in Idle before it goes to the pool.
                while (!anim.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
                {
                    yield return null;
                }

                anim.Play("Idle");
                TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                allMovableTileObjects[i, j] = null;
                eliminateAndDestroyObjectCoroutineCount--;
            }
        }
    }

    /// <summary>
    /// Plays the matching one-way animation on each arrow-tagged cell whose number is no longer
    /// that arrow's own value (-5 ▲, -6 ▼, -7 ◄, -8 ►), meaning a tile now stands on the arrow.
    /// Such a cell needs an object in allMovableTileObjects.
    /// </summary>
    private void PlayStateMarkAnimationOnOneWayTile()
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                switch (allTiles[i, j].tag)
                {
                    case "▲":
                        if (allTiles[i, j].Number != -5)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayUp");
                        }
                        break;
                    case "▼":
                        if (allTiles[i, j].Number != -6)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayDown");
                        }
                        break;
                    case "◄":
                        if (allTiles[i, j].Number != -7)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayLeft");
                        }
                        break;
                    case "►":
                        if (allTiles[i, j].Number != -8)
                        {
                            allMovableTileObjects[i, j].GetComponent<Animator>().Play("OneWayRight");
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
