using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using ExtensionMethods;
using Lean.Localization;
using UnityStandardAssets.ImageEffects;
using UnityEngine.Purchasing;
using Firebase.Analytics;


/// <summary>
/// UI counters live on singleton instances such as StepCounter.Instance, BestStepCounter.Instance
/// and UnlockHintStep.Instance, and cross-scene flags live on PublicInfo. This class writes those
/// values, but it holds the board model itself.
/// </summary>
public class GameManager : MonoBehaviour 
{
    /// <summary>
    /// Seconds that GenerateCoroutineWithDestroyAndDelay waits before it clears and rebuilds the
    /// board. The wait applies only when its IsWaitBeforeGenerate argument is true, which is the
    /// case for the pop-up Next and Restart buttons.
    /// </summary>
    [Range(0, 2)]
    public float waitBeforeGenerate;
    /// <summary>
    /// Pause after a tile object is created during generation. It is taken only on iterations where
    /// notGenerateTileCount is even, and empty cells never pause.
    /// </summary>
    [Range(0, 1)]
    public float waitBetweenGenerateTile;
    /// <summary>
    /// Pause taken on the last of the 36 generation iterations, before the count reaches zero and
    /// releases the waiting caller.
    /// </summary>
    [Range(0, 2)]
    public float waitAfterGenerate;
    /// <summary>
    /// Base Lerp fraction per frame in TileMoveAnimationCoroutine. Each frame adds 0.01 to it, so a
    /// value of 0.2 gives fractions of 0.2, 0.21, 0.22 and so on.
    /// </summary>
    [Range(0, 1)]
    public float moveFraction;
    /// <summary>
    /// World-space distance with two uses: it ends a slide animation, and in the merge coroutines
    /// it decides that two movable objects now overlap.
    /// </summary>
    [Range(0, 5)]
    public float distBetweenStartAndTarget;
    /// <summary>
    /// Delay from the last move of a cleared board to State becoming Clear and the clear panel
    /// starting.
    /// </summary>
    [Range(0, 2)]
    public float waitBeforePopUpClearPanel;
    /// <summary>
    /// Spacing between the successive reveal stages in ShowClearPanelCoroutine.
    /// </summary>
    [Range(0, 1)]
    public float waitBeforeShowUI;
    /// <summary>
    /// Pause before each replayed hint step, counted after the board has returned to Playing.
    /// </summary>
    [Range(0, 1)]
    public float intervalTimeInAutoPlay;
    /// <summary>
    /// Pause after an ad or purchase ends, before PlayerHintPoints is read back for display.
    /// </summary>
    [Range(0, 1)]
    public float waitForUpdateHintPoint;
    /// <summary>
    /// Button handlers act only in Playing or Clear. RunUnlockedStepsCoroutine polls this value
    /// between replayed steps.
    /// </summary>
    public GameState State;

    private Canvas mainCanvas;
    private Canvas popCanvas;
    private CanvasGroup board;

    private GameObject previousLevelButton;
    private GameObject nextLevelButton;
    private GameObject movableTileObjects;
    private GameObject fixedTileObjects;
    private GameObject airWallPanel;
    private GameObject clearPanel;
    private GameObject runButtonObjectOnPopUI;
    private GameObject restartButtonObjectOnPopUI;
    private GameObject nextLevelButtonObjectOnPopUI;
    private GameObject backButtonObject;
    private GameObject undoButtonObject;
    private GameObject hintNextStepButtonObject;
    private GameObject runButtonObject;
    private GameObject restartButtonObject;
    private GameObject regularButtonPosition;

    /// <summary>
    /// Pooled objects for cells whose number is movable, indexed [row, col]; an entry is null where
    /// there is none. During a move the indices stay at each object's starting cell until
    /// MoveCoroutine adopts the cache.
    /// </summary>
    private GameObject[,] allMovableTileObjects = new GameObject[6, 6];
    /// <summary>
    /// Filled by the line passes with the object that will occupy each cell once the move ends. It
    /// is copied into allMovableTileObjects after the slide and merge animations finish.
    /// </summary>
    private GameObject[,] cacheAllMovableTileObjects = new GameObject[6, 6];
    /// <summary>
    /// Objects for the fixed numbers -5 to -10 and -13. They are created only when generation runs
    /// with IsResetAll true.
    /// </summary>
    private GameObject[,] allFixedTileObjects = new GameObject[6, 6];
    /// <summary>
    /// Model grid. Each Tile is placed at its own indRow and indCol in InitializeAllTiles.
    /// </summary>
    private Tile[,] allTiles = new Tile[6, 6];
    /// <summary>
    /// Every Tile present when Awake runs. FindObjectsOfType gives no layout order, which is why
    /// InitializeAllTiles re-indexes them by their own coordinates.
    /// </summary>
    private Tile[] allTilesOneDim;

    /// <summary>
    /// columns[c][r] and rows[r][c] both refer to the same Tile instance as allTiles[r, c], so a
    /// line pass that writes Number through a line changes the grid directly.
    /// </summary>
    private List<Tile[]> columns = new List<Tile[]>();
    private List<Tile[]> rows = new List<Tile[]>();
    /// <summary>
    /// Triples collected by the relevance checks. Eliminate empties the list before it returns.
    /// </summary>
    private List<Tile> matchedTiles = new List<Tile>();
    /// <summary>
    /// Row-major flattening of allTiles: index r * 6 + c. For example, index 14 is row 2, column 2.
    /// </summary>
    private List<Tile> tileListInBoard = new List<Tile>();
    /// <summary>
    /// Cell indexes 0 to 35, shuffled so tiles appear in a random order.
    /// </summary>
    private List<int> numberList = new List<int>();
    /// <summary>
    /// Blueprint values in row-major order. Generation appends 36 values every time, but only the
    /// level-change handlers clear the list, so generation reads indexes 0 to 35, which hold the
    /// first blueprint appended since the last clear.
    /// </summary>
    private List<int> numberListInBluePrint = new List<int>();
    /// <summary>
    /// Undo history: the initial board plus one 6×6 Number snapshot per counted move. Undo restores
    /// the second-to-last entry and drops the last.
    /// </summary>
    private List<int[,]> TilesNumberRecordList = new List<int[,]>();

    private Color32 transparent = new Color32(0, 0, 0, 0);
    /// <summary>
    /// Grey applied to disabled buttons and to all their texts.
    /// </summary>
    private Color32 disableColor = new Color32(200, 200, 200, 255);

    /// <summary>
    /// Rebuilt for every move. A non-null endPosition[r, c] means the object that started at cell
    /// (r, c) slides to that Tile's transform.
    /// </summary>
    private Transform[,] startPosition;
    private Transform[,] endPosition;

    private Animator panelAnim;
    private Animator animClearPanel;
    private Animator animUnlockedStepsText;
    private Animator animClearFrameImage;
    private Animator animAchieveClearImage;
    private Animator animGoalFrameImage;
    private Animator animAchieveGoalImage;
    private Animator animAllGoalsAchievePanel;
    private Animator animAllLevelsClearPanel;
    private Animator animStorePanel;
    private Animator animReceivePanel;

    private Text hintPointsNumberText;
    private Text playerHintPointsText;
    private Text priceOf20HintPointsText;
    private Text priceOf50HintPointsText;
    private Text priceOf100HintPointsText;
    private Text receiveMessageText;

    private Image airPanelImage;
    private Image prefabTileImage;
    private Image prefabMarkedCellImage;
    private Image prefabStateMark;

    private Color32 enableHintNextStepButtonColor;
    private Color32 enableRunButtonColor;
    private Color32 enableUndoButtonColor;
    private Color32 enableRestartButtonColor;
    private Color32 enableRunButtonOnPopUI_Color;
    private Color32 enableNextLevelButtonOnPopUI_Color;

    private BlurOptimized blurOptimized;

    /// <summary>
    /// Letter (U, D, L or R) of the current swipe. It is appended to tracks only when the move
    /// changed the board.
    /// </summary>
    private string moveDirection;
    private string levelBestStepsKey;
    private string levelUnlockHintStepsKey;
    private string mostMatchedChallengeStepsKey;
    private string mostMatchedChallengePathIndexKey;
    /// <summary>
    /// One character per counted move since the last generation, in order. It is null after
    /// generation; appending a string to null yields just that string.
    /// </summary>
    private string tracks;
    /// <summary>
    /// Prefix of the best-matching stored path, compared with tracks to decide whether a single
    /// hint step can run from the current position.
    /// </summary>
    private string standardRoute;

    /// <summary>
    /// Move sets this to false, and any shift or merge in a line pass sets it to true. It decides
    /// whether the step is counted, recorded and post-processed.
    /// </summary>
    private bool moveMade;
    private bool MoveComplete;
    private bool WereTilesMatch;
    /// <summary>
    /// Set in FinishLevelCoroutine from PlayerPrefs before the flags are written, and read by
    /// ShowClearPanelCoroutine to choose which achievement animations to play.
    /// </summary>
    private bool FirstTimeClear;
    private bool FirstTimeAchieveGoal;
    /// <summary>
    /// True when AnalyzePlayerTracks raised the unlocked hint count on this clear.
    /// ShowClearPanelCoroutine then shows the unlocked-steps text.
    /// </summary>
    private bool UpdateUnlockHintStepCount;

    /// <summary>
    /// Alpha for the dimming panel. BlurCanvasCoroutine adds 10 per frame over 8 frames, so it ends
    /// at 80.
    /// </summary>
    private byte airWallPanelImageAlpha;

    private int currentLevel;
    /// <summary>
    /// Set to 36 before generation. The tile coroutine decrements it once per cell, and the caller
    /// waits for it to reach zero.
    /// </summary>
    private int notGenerateTileCount;
    private int[,] tilesNumberRecord;
    private int MovableTileCount;
    /// <summary>
    /// Each of these three counters is raised by a child coroutine that has real work and lowered
    /// when that work ends. The parent polls the counter until it reaches zero.
    /// </summary>
    private int tileMoveAnimationCoroutineRunningCount;
    private int tileMergeAnimationCoroutineRunningCount;
    private int eliminateAndDestroyObjectCoroutineCount;
    /// <summary>
    /// Number of leading steps of the best-matching stored path that the player has matched, and
    /// that path's index. The index chooses which stepPath hints replay.
    /// </summary>
    private int mostMatchedChallengeSteps;
    private int mostMatchedChallengePathIndex;

    public Text undoButtonText;
    public Text restartButtonText;
    public Text allGoalsAchieveDescriptionText;

    private LeanLocalizedText allLevelsClearDescriptionTextLocalizedText;
    private LeanLocalizedText allGoalsAchieveDescriptionTextLocalizedText;

    /// <summary>
    /// Caches scene objects by name. GameObject.Find returns only active objects, so every named
    /// object must be active when Awake runs, or a later call on it throws.
    /// </summary>
    void Awake()
    {
        Application.targetFrameRate = PublicInfo.AllFrameRate;

        mainCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        popCanvas = GameObject.Find("PopCanvas").GetComponent<Canvas>();
        board = GameObject.Find("Board").GetComponent<CanvasGroup>();

        // Collects every Tile in the scene. InitializeAllTiles assumes these fill all 36 cells of
        // the 6×6 grid.
        allTilesOneDim = FindObjectsOfType<Tile>();

        previousLevelButton = GameObject.Find("PreviousLevelButton");
        nextLevelButton = GameObject.Find("NextLevelButton");
        fixedTileObjects = GameObject.Find("FixedTileObjects");
        movableTileObjects = GameObject.Find("MovableTileObjects");
        airWallPanel = GameObject.Find("AirWallPanel");
        clearPanel = GameObject.Find("ClearPanel");
        runButtonObjectOnPopUI = GameObject.Find("RunButtonOnPopUI");
        restartButtonObjectOnPopUI = GameObject.Find("RestartButtonOnPopUI");
        nextLevelButtonObjectOnPopUI = GameObject.Find("NextButtonOnPopUI");
        backButtonObject = GameObject.Find("BackButton");
        undoButtonObject = GameObject.Find("UndoButton");
        hintNextStepButtonObject = GameObject.Find("HintNextStepButton");
        runButtonObject = GameObject.Find("RunButton");
        restartButtonObject = GameObject.Find("RestartButton");
        regularButtonPosition = GameObject.Find("RegularButtonPosition");

        blurOptimized = GameObject.Find("MainCamera").GetComponent<BlurOptimized>();

        panelAnim = GameObject.Find("Panel").GetComponent<Animator>();
        animClearPanel = clearPanel.GetComponent<Animator>();
        animUnlockedStepsText = GameObject.Find("UnlockedStepsText").GetComponent<Animator>();
        animClearFrameImage = GameObject.Find("ClearFrameImage").GetComponent<Animator>();
        animAchieveClearImage = GameObject.Find("AchieveClearImage").GetComponent<Animator>();
        animGoalFrameImage = GameObject.Find("GoalFrameImage").GetComponent<Animator>();
        animAchieveGoalImage = GameObject.Find("AchieveGoalImage").GetComponent<Animator>();
        animAllGoalsAchievePanel = GameObject.Find("AllGoalsAchievePanel").GetComponent<Animator>();
        animAllLevelsClearPanel = GameObject.Find("AllLevelsClearPanel").GetComponent<Animator>();
        animStorePanel = GameObject.Find("StorePanel").GetComponent<Animator>();
        animReceivePanel = GameObject.Find("ReceivePanel").GetComponent<Animator>();

        // Records each button's enabled colour from the first Image on it or its children, before
        // anything greys it. ChangeButtonGroupEnabled and the other re-enable calls use these
        // values to restore it.
        enableHintNextStepButtonColor = hintNextStepButtonObject.GetComponentInChildren<Image>().color;
        enableRunButtonColor = runButtonObject.GetComponentInChildren<Image>().color;
        enableUndoButtonColor = undoButtonObject.GetComponentInChildren<Image>().color;
        enableRestartButtonColor = restartButtonObject.GetComponentInChildren<Image>().color;
        enableRunButtonOnPopUI_Color = runButtonObjectOnPopUI.GetComponentInChildren<Image>().color;
        enableNextLevelButtonOnPopUI_Color = nextLevelButtonObjectOnPopUI.GetComponentInChildren<Image>().color;

        airPanelImage = airWallPanel.GetComponent<Image>();
        hintPointsNumberText = GameObject.Find("HintPointsNumberText").GetComponent<Text>();
        playerHintPointsText = GameObject.Find("PlayerHintPointsText").GetComponent<Text>();
        priceOf20HintPointsText = GameObject.Find("PriceOf20HintPointsText").GetComponent<Text>();
        priceOf50HintPointsText = GameObject.Find("PriceOf50HintPointsText").GetComponent<Text>();
        priceOf100HintPointsText = GameObject.Find("PriceOf100HintPointsText").GetComponent<Text>();
        receiveMessageText = GameObject.Find("ReceiveMessageText").GetComponent<Text>();
        allLevelsClearDescriptionTextLocalizedText = GameObject.Find("AllLevelsClearDescriptionText").GetComponent<LeanLocalizedText>();
        allGoalsAchieveDescriptionTextLocalizedText = GameObject.Find("AllGoalsAchieveDescriptionText").GetComponent<LeanLocalizedText>();
    }

    #region Main
    // Preparation
    IEnumerator Start()
    {
        // Start runs as a coroutine. It configures the scene, waits for the intro panel to reach
        // Idle and the board to fade in, and only then generates the first board. German gets
        // fixed smaller font sizes on three texts.
        if (LeanLocalization.CurrentLanguage == "German")
        {
            undoButtonText.fontSize = 28;
            restartButtonText.fontSize = 28;
            allGoalsAchieveDescriptionText.fontSize = 44;
        }

        // When the scene was opened from either list scene, the back button is moved under
        // RegularButtonPosition, keeping its local layout.
        if (PublicInfo.previousSceneName == "LevelList" || PublicInfo.previousSceneName == "ExtraLevel_01_List")
        {
            backButtonObject.transform.SetParent(regularButtonPosition.transform, false);
        }
        // Initializing matches none of the states the handlers accept, so the buttons do nothing
        // until the first generation finishes and sets Playing.
        State = GameState.Initializing;

        // A missing key reads as 0 points.
        PlayerHintPoints.PlayerHintPointsNumber = PlayerPrefs.GetInt("PlayerHintPoints");
        hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();

        // Only a stored value of 1 turns sound on. A missing key reads as 0 and mutes the game.
        if (PlayerPrefs.GetInt("AudioListenerVolume") == 1)
        {
            AudioListener.volume = 1f;
        }
        else
        {
            AudioListener.volume = 0f;
        }

        // The scene starts with the main canvas in overlay mode, the board transparent, the back
        // button inactive, no blur and no pop-up canvas. The back button is turned back on after
        // the intro panel settles.
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        board.alpha = 0f;

        backButtonObject.GetComponent<Button>().enabled = false;
        blurOptimized.enabled = false;
        airWallPanel.SetActive(false);
        popCanvas.enabled = false;

        PublicInfo.DisableSwipeTiles = false;

        // The normal and extra branches load the same four saved values from different key
        // prefixes and choose a different localized phrase index (0 or 1).
        if (PublicInfo.IsNormalLevel)
        {
            allLevelsClearDescriptionTextLocalizedText.PhraseName = string.Format("AllLevelsClearDescriptionText_{0}", 0);
            allGoalsAchieveDescriptionTextLocalizedText.PhraseName = string.Format("AllGoalsAchieveDescriptionText_{0}", 0);

            if (Level.level.Id > 1)
            {
                previousLevelButton.SetActive(true);
            }
            else
            {
                previousLevelButton.SetActive(false);
            }

            // Next is shown only when the current level is below the last one (100) and has
            // already been cleared.
            if (Level.level.Id < 100 && PlayerPrefs.GetInt(string.Format("Level_{0}_Clear", Level.level.Id)) == 1)
            {
                nextLevelButton.SetActive(true);
            }
            else
            {
                nextLevelButton.SetActive(false);
            }

            mostMatchedChallengeStepsKey = string.Format("level_{0}_MMS", Level.level.Id);
            mostMatchedChallengeSteps = PlayerPrefs.GetInt(mostMatchedChallengeStepsKey);

            mostMatchedChallengePathIndexKey = string.Format("level_{0}_MMCPI", Level.level.Id);
            mostMatchedChallengePathIndex = PlayerPrefs.GetInt(mostMatchedChallengePathIndexKey);

            levelBestStepsKey = string.Format("level_{0}_BS", Level.level.Id);
            BestStepCounter.Instance.BestStepCount = PlayerPrefs.GetInt(levelBestStepsKey);

            levelUnlockHintStepsKey = string.Format("level_{0}_UHS", Level.level.Id);
            UnlockHintStep.Instance.UnlockHintStepCount = PlayerPrefs.GetInt(levelUnlockHintStepsKey);
        }
        else if (!PublicInfo.IsNormalLevel)
        {
            allLevelsClearDescriptionTextLocalizedText.PhraseName = string.Format("AllLevelsClearDescriptionText_{0}", 1);
            allGoalsAchieveDescriptionTextLocalizedText.PhraseName = string.Format("AllGoalsAchieveDescriptionText_{0}", 1);

            if (ExtraLevel.level.Id > 1)
            {
                previousLevelButton.SetActive(true);
            }
            else
            {
                previousLevelButton.SetActive(false);
            }

            if(ExtraLevel.level.Id < 50 && PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Clear", ExtraLevel.level.Id)) == 1)
            {
                nextLevelButton.SetActive(true);
            }
            else
            {
                nextLevelButton.SetActive(false);
            }

            mostMatchedChallengeStepsKey = string.Format("Extra_Level_01_{0}_MMS", ExtraLevel.level.Id);
            mostMatchedChallengeSteps = PlayerPrefs.GetInt(mostMatchedChallengeStepsKey);

            mostMatchedChallengePathIndexKey = string.Format("Extra_Level_01_{0}_MMCPI", ExtraLevel.level.Id);
            mostMatchedChallengePathIndex = PlayerPrefs.GetInt(mostMatchedChallengePathIndexKey);

            levelBestStepsKey = string.Format("Extra_Level_01_{0}_BS", ExtraLevel.level.Id);
            BestStepCounter.Instance.BestStepCount = PlayerPrefs.GetInt(levelBestStepsKey);

            levelUnlockHintStepsKey = string.Format("Extra_Level_01_{0}_UHS", ExtraLevel.level.Id);
            UnlockHintStep.Instance.UnlockHintStepCount = PlayerPrefs.GetInt(levelUnlockHintStepsKey);
        }

        // With nothing unlocked, Run is greyed. With every challenge step unlocked, the hint
        // button is greyed instead.
        if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
        {
            ChangeButtonColorAndEnabled(runButtonObject, disableColor, false);
        }
        else if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
        }

        if (StepCounter.Instance.StepCount == 0)
        {
            ChangeButtonColorAndEnabled(undoButtonObject, disableColor, false);
        }

        // Must run before any generation: every later method indexes allTiles, rows, columns and
        // tileListInBoard.
        InitializeAllTiles();

        // Polls layer 0 of the intro panel's animator every frame until its current state is Idle.
        while (!panelAnim.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }

        backButtonObject.GetComponent<Button>().enabled = true;

        StartCoroutine(FadeBoardFromTo(0f, 1f));

        // Exact comparison with 1. It ends because FadeBoardFromTo finishes by assigning
        // curve.Evaluate(1f), which is the curve's last key value, 1.
        while (board.alpha != 1f)
        {
            yield return null;
        }

        // The first board does a full reset and no extra pre-generation wait.
        if (PublicInfo.IsNormalLevel)
        {
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, false));
        }
        else if (!PublicInfo.IsNormalLevel)
        {
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(ExtraLevel.level, true, false));
        }

    }

    /// <summary>
    /// Zeroes every tile, places it in allTiles by its own indRow and indCol, then builds the six
    /// column views, the six row views and the row-major tileListInBoard. The lists are only
    /// appended to, so a second call would add six more columns and rows and another 36 entries.
    /// </summary>
    void InitializeAllTiles()
    {
        for (int i = 0; i < allTilesOneDim.Length; i++)
        {
            allTilesOneDim[i].Number = 0;
            allTiles[allTilesOneDim[i].indRow, allTilesOneDim[i].indCol] = allTilesOneDim[i];
        }

        columns.Add(new Tile[] { allTiles[0, 0], allTiles[1, 0], allTiles[2, 0], allTiles[3, 0], allTiles[4, 0], allTiles[5, 0] });
        columns.Add(new Tile[] { allTiles[0, 1], allTiles[1, 1], allTiles[2, 1], allTiles[3, 1], allTiles[4, 1], allTiles[5, 1] });
        columns.Add(new Tile[] { allTiles[0, 2], allTiles[1, 2], allTiles[2, 2], allTiles[3, 2], allTiles[4, 2], allTiles[5, 2] });
        columns.Add(new Tile[] { allTiles[0, 3], allTiles[1, 3], allTiles[2, 3], allTiles[3, 3], allTiles[4, 3], allTiles[5, 3] });
        columns.Add(new Tile[] { allTiles[0, 4], allTiles[1, 4], allTiles[2, 4], allTiles[3, 4], allTiles[4, 4], allTiles[5, 4] });
        columns.Add(new Tile[] { allTiles[0, 5], allTiles[1, 5], allTiles[2, 5], allTiles[3, 5], allTiles[4, 5], allTiles[5, 5] });
        rows.Add(new Tile[] { allTiles[0, 0], allTiles[0, 1], allTiles[0, 2], allTiles[0, 3], allTiles[0, 4], allTiles[0, 5] });
        rows.Add(new Tile[] { allTiles[1, 0], allTiles[1, 1], allTiles[1, 2], allTiles[1, 3], allTiles[1, 4], allTiles[1, 5] });
        rows.Add(new Tile[] { allTiles[2, 0], allTiles[2, 1], allTiles[2, 2], allTiles[2, 3], allTiles[2, 4], allTiles[2, 5] });
        rows.Add(new Tile[] { allTiles[3, 0], allTiles[3, 1], allTiles[3, 2], allTiles[3, 3], allTiles[3, 4], allTiles[3, 5] });
        rows.Add(new Tile[] { allTiles[4, 0], allTiles[4, 1], allTiles[4, 2], allTiles[4, 3], allTiles[4, 4], allTiles[4, 5] });
        rows.Add(new Tile[] { allTiles[5, 0], allTiles[5, 1], allTiles[5, 2], allTiles[5, 3], allTiles[5, 4], allTiles[5, 5] });

        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                tileListInBoard.Add(allTiles[i, j]);
            }
        }
    }

    /// <summary>
    /// Fills numberList with 0 up to length - start - 1. start shortens the list rather than
    /// shifting its first value: (0, 36) gives 0 to 35, while (2, 5) would give 0, 1 and 2.
    /// </summary>
    void GenerateNumberList(int start, int length)
    {
        numberList.Clear();
        for (int i = 0; i < length - start; i++)
        {
            numberList.Add(i);
        }
    }

    /// <summary>
    /// Linear curve from one alpha to another. time advances by twice the frame delta, so a fade
    /// takes about half a second.
    /// </summary>
    IEnumerator FadeBoardFromTo(float from, float to)
    {
        AnimationCurve curve = new AnimationCurve(new Keyframe(0f, from), new Keyframe(1f, to));
        float time = 0f;

        while (time < 1f)
        {
            board.alpha = curve.Evaluate(time);
            time += Time.deltaTime * 2f;
            yield return null;
        }

        // Snaps to the exact end value, because the last loop frame can stop short of time 1.
        board.alpha = curve.Evaluate(1f);
    }

    /// <summary>
    /// Turns off only the Button component, so the object stays visible but ignores clicks. The
    /// same colour is applied to the first Image found on the button or its children and to every
    /// Text under it.
    /// </summary>
    void ChangeButtonColorAndEnabled(GameObject button, Color color, bool enabled)
    {
        button.GetComponent<Button>().enabled = enabled;

        button.GetComponentInChildren<Image>().color = color;

        Text[] buttonTexts = button.GetComponentsInChildren<Text>();
        for (int i = 0; i < buttonTexts.Length; i++)
        {
            buttonTexts[i].color = color;
        }
    }

    /// <summary>
    /// Back, previous and next are only toggled. The four action buttons are either restored to the
    /// colours recorded in Awake or greyed. Hint replay uses this so the player cannot press
    /// buttons while moves are being scripted.
    /// </summary>
    void ChangeButtonGroupEnabled(bool enabled)
    {
        backButtonObject.GetComponent<Button>().enabled = enabled;
        previousLevelButton.GetComponent<Button>().enabled = enabled;
        nextLevelButton.GetComponent<Button>().enabled = enabled;

        if (enabled)
        {
            ChangeButtonColorAndEnabled(restartButtonObject, enableRestartButtonColor, enabled);
            ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, enabled);
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, enableHintNextStepButtonColor, enabled);
            ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, enabled);
        }
        else
        {
            ChangeButtonColorAndEnabled(restartButtonObject, disableColor, enabled);
            ChangeButtonColorAndEnabled(undoButtonObject, disableColor, enabled);
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, enabled);
            ChangeButtonColorAndEnabled(runButtonObject, disableColor, enabled);
        }
    }

    // Button function
    public void PreviousLevelButtonHandler()
    {
        // Acts only in Playing or Clear, and only above level 1.
        if (State == GameState.Playing || State == GameState.Clear)
        {
            if (PublicInfo.IsNormalLevel && Level.level.Id > 1)
            {
                // Stops every coroutine on this component, including a clear-panel reveal or a
                // move in progress, before the new level is generated.
                StopAllCoroutines();
                AudioManager.Instance.PlaySound("Click");
                Level.level.Id--;
                // Cleared so the next generation writes the new level's blueprint at indexes 0 to
                // 35.
                numberListInBluePrint.Clear();
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, false));
            }
            else if (!PublicInfo.IsNormalLevel && ExtraLevel.level.Id > 1)
            {
                StopAllCoroutines();
                AudioManager.Instance.PlaySound("Click");
                ExtraLevel.level.Id--;
                numberListInBluePrint.Clear();
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(ExtraLevel.level, true, false));
            }
        }
    }

    public void NextLevelButtonHandler()
    {
        if (State == GameState.Playing || State == GameState.Clear)
        {
            // No upper bound is tested here. nextLevelButton is active only when the level is
            // below the last one and has been cleared, or right after a clear.
            if (PublicInfo.IsNormalLevel && Level.level.Id > 0)
            {
                StopAllCoroutines();
                AudioManager.Instance.PlaySound("Click");
                Level.level.Id++;
                numberListInBluePrint.Clear();
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, false));
            }
            else if (!PublicInfo.IsNormalLevel && ExtraLevel.level.Id > 0)
            {
                StopAllCoroutines();
                AudioManager.Instance.PlaySound("Click");
                ExtraLevel.level.Id++;
                numberListInBluePrint.Clear();
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(ExtraLevel.level, true, false));
            }
        }
    }

    public void RestartButtonHandler()
    {
        // Rebuilds the same level with IsResetAll false, so fixed objects stay in place.
        // numberListInBluePrint is not cleared, so the blueprint appended again lands after index
        // 35 while indexes 0 to 35 still hold this level. RunUnlockedStepsCoroutine also calls
        // this to restart a replay.
        if (State == GameState.Playing || State == GameState.Clear)
        {
            AudioManager.Instance.PlaySound("Click");

            if (PublicInfo.IsNormalLevel)
            {
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, false, false));
            }
            else
            {
                StartCoroutine(GenerateCoroutineWithDestroyAndDelay(ExtraLevel.level, false, false));
            }
        }
    }

    public void UndoButtonHandler()
    {
        if (State == GameState.Playing || State == GameState.Clear)
        {
            // Needs at least two snapshots: the initial board and one move. For example, after 3
            // moves the list has 4 entries; undo restores index 2 (the board after move 2) and the
            // list shrinks to 3.
            if (TilesNumberRecordList.Count > 1)
            {
                AudioManager.Instance.PlaySound("Click");
                // The order matters: objects go back to the pool, the numbers are restored from
                // the snapshot, objects are rebuilt from the restored numbers, and only then is
                // the last snapshot dropped, because PasteRecordToAlltiles reads Count - 2.
                ResetAllMovableTileObjects();
                PasteRecordToAlltiles();
                GenerateMovableTileObjectFromAllTile();
                PlayStateMarkAnimationOnOneWayTile();
                TilesNumberRecordList.RemoveAt(TilesNumberRecordList.Count - 1);
                StepCounter.Instance.StepCount--;
                // Drops the last letter so tracks keeps one character per counted move and stays
                // comparable with the stored paths.
                tracks = tracks.Remove(tracks.Length - 1, 1);

                if (StepCounter.Instance.StepCount == 0)
                {
                    ChangeButtonColorAndEnabled(undoButtonObject, disableColor, false);
                }
                else
                {
                    ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                }

                // Tiles tagged "Stop Point" that hold neither -10 nor -13 are retagged "end of
                // stop", the same pass MoveCoroutine runs after each counted move.
                for (int i = 0; i < 6; ++i)
                {
                    for (int j = 0; j < 6; ++j)
                    {
                        if (allTiles[i, j].Number != -10 &&
                        allTiles[i, j].tag == "Stop Point" && allTiles[i, j].Number != -13)
                        {
                            allTiles[i, j].tag = "end of stop";
                        }
                    }
                }

                // Undo pressed from Clear also returns the game to Playing.
                State = GameState.Playing;
            }
        }
    }

    public void HintNextStepButtonHandler()
    {
        // Allowed while fewer steps are unlocked than the challenge count, or while no best step
        // count is saved yet.
        if (UnlockHintStep.Instance.UnlockHintStepCount < ChallengeStepCounter.Instance.ChallengeStepCount ||
            BestStepCounter.Instance.BestStepCount == 0)
        {
            AudioManager.Instance.PlaySound("Click");

            // Spends one point, saves it, and raises the unlocked count. With no points left, the
            // blurred store opens instead.
            if (PlayerHintPoints.PlayerHintPointsNumber > 0)
            {
                PlayerHintPoints.PlayerHintPointsNumber--;
                hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();
                PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);

                // Tested before the increment below. It is true only when everything was already
                // unlocked, a case reachable only through BestStepCount being 0.
                if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
                {
                    ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
                }

                UnlockHintStep.Instance.UnlockHintStepCount++;
                PlayerPrefs.SetInt(levelUnlockHintStepsKey, UnlockHintStep.Instance.UnlockHintStepCount);

                ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, true);

                FirebaseAnalytics.LogEvent("spend_hint", "level", currentLevel);

                // Three replay cases. From an untouched board, the unlocked steps play from index
                // 0. If the player is exactly one step short of the new unlocked count and tracks
                // equals the matching prefix, only the next step plays. Otherwise the board
                // restarts and all unlocked steps replay.
                if (StepCounter.Instance.StepCount == 0)
                {
                    StartCoroutine(RunUnlockedStepsCoroutine(false, 0, UnlockHintStep.Instance.UnlockHintStepCount));
                }
                else if (StepCounter.Instance.StepCount == UnlockHintStep.Instance.UnlockHintStepCount - 1)
                {
                    if (PublicInfo.IsNormalLevel)
                    {
                        // Removing stepCounts - StepCount characters from the end keeps the first
                        // StepCount characters when the path is stepCounts long. For example, with
                        // path "UDLRU", stepCounts 5 and StepCount 2, Remove(2, 3) leaves "UD".
                        standardRoute = Level.level.stepPath[mostMatchedChallengePathIndex];
                        standardRoute = standardRoute.Remove(standardRoute.Length - (Level.level.stepCounts - StepCounter.Instance.StepCount),
                            (Level.level.stepCounts - StepCounter.Instance.StepCount));
                    }
                    else
                    {
                        standardRoute = ExtraLevel.level.stepPath[mostMatchedChallengePathIndex];
                        standardRoute = standardRoute.Remove(standardRoute.Length - (ExtraLevel.level.stepCounts - StepCounter.Instance.StepCount),
                            (ExtraLevel.level.stepCounts - StepCounter.Instance.StepCount));
                    }

                    if (string.Equals(tracks, standardRoute))
                    {
                        // Plays one step, the stored character at index StepCount.
                        StartCoroutine(RunUnlockedStepsCoroutine(false, StepCounter.Instance.StepCount, 1));
                    }
                    else
                    {
                        StartCoroutine(RunUnlockedStepsCoroutine(true, 0, UnlockHintStep.Instance.UnlockHintStepCount));
                    }
                }
                else
                {
                    StartCoroutine(RunUnlockedStepsCoroutine(true, 0, UnlockHintStep.Instance.UnlockHintStepCount));
                }
            }
            else
            {
                StartCoroutine(BlurCanvasCoroutine());
                ShowStorePanel();
            }
        }
    }

    public void RunUnlockedStepsButtonHandler()
    {
        // Without a restart, replay starts only from an untouched board. Any progress restarts the
        // board first so the stored path applies from the initial layout.
        if (UnlockHintStep.Instance.UnlockHintStepCount > 0)
        {
            AudioManager.Instance.PlaySound("Click");

            if (StepCounter.Instance.StepCount == 0)
            {
                StartCoroutine(RunUnlockedStepsCoroutine(false, 0, UnlockHintStep.Instance.UnlockHintStepCount));
            }
            else
            {
                StartCoroutine(RunUnlockedStepsCoroutine(true, 0, UnlockHintStep.Instance.UnlockHintStepCount));
            }
        }
    }

    /// <summary>
    /// Checks Level_1_Goal through Level_100_Goal and returns false at the first value that is 0,
    /// which is also the default for a missing key.
    /// </summary>
    private bool AllGoalsWereAchieved()
    {
        for (int i = 0; i < 100; i++)
        {
            if (PlayerPrefs.GetInt(string.Format("Level_{0}_Goal", i + 1), 0) == 0)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Same check over Extra_Level_01_1_Goal to Extra_Level_01_50_Goal.
    /// </summary>
    private bool AllExtraLevel_01_GoalsWereAchieved()
    {
        for (int i = 0; i < 50; i++)
        {
            if (PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Goal", i + 1), 0) == 0)
            {
                return false;
            }
        }

        return true;
    }

    private void EnablePopUpUI_Button(bool enable)
    {
        runButtonObjectOnPopUI.GetComponent<Button>().enabled = enable;
        restartButtonObjectOnPopUI.GetComponent<Button>().enabled = enable;
        nextLevelButtonObjectOnPopUI.GetComponent<Button>().enabled = enable;
    }

    /// <summary>
    /// Switches the main canvas to ScreenSpaceCamera because an overlay canvas is drawn outside the
    /// camera, where the camera's blur image effect cannot reach it. It then ramps the blur size
    /// from 0 to 4 in steps of 0.5, which takes 8 frames, raising the dim panel's alpha by 10 each
    /// frame.
    /// </summary>
    IEnumerator BlurCanvasCoroutine()
    {
        airWallPanel.SetActive(true);
        airWallPanelImageAlpha = 0;

        mainCanvas.renderMode = RenderMode.ScreenSpaceCamera;

        blurOptimized.enabled = true;
        blurOptimized.downsample = 2;
        blurOptimized.blurSize = 0f;

        while (blurOptimized.blurSize < 4f)
        {
            airWallPanelImageAlpha += 10;
            blurOptimized.blurSize += 0.5f;
            airPanelImage.color = new Color32(0, 0, 0, airWallPanelImageAlpha);

            yield return null;
        }
    }

    /// <summary>
    /// Reverses BlurCanvasCoroutine in one frame: no blur, overlay canvas again, dim panel hidden.
    /// </summary>
    void UndoBlurCanvas()
    {
        blurOptimized.enabled = false;
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        airWallPanel.SetActive(false);
    }

    /// <summary>
    /// Sequences the clear panel. Each achievement animator is first put into a resting state, then
    /// the panel slides in. After that come the unlocked-steps text, the first-clear badge and the
    /// goal badge, each separated by waitBeforeShowUI, followed by the all-levels and all-goals
    /// panels, which show once per save. The pop-up buttons are enabled only at the end.
    /// </summary>
    IEnumerator ShowClearPanelCoroutine()
    {
        popCanvas.enabled = true;

        if(UnlockHintStep.Instance.UnlockHintStepCount == 0)
        {
            ChangeButtonColorAndEnabled(runButtonObjectOnPopUI, disableColor, false);
        }
        else
        {
            ChangeButtonColorAndEnabled(runButtonObjectOnPopUI, enableRunButtonOnPopUI_Color, true);
        }

        // Show ClearPanel and wait for fully visible
        if (UpdateUnlockHintStepCount)
        {
            animUnlockedStepsText.Play("Idle");
        }
        else
        {
            animUnlockedStepsText.Play("ImageIdle");
        }

        // Starting states differ depending on whether this is the first clear. The first-clear
        // case later animates the frame out and the badge in; otherwise nothing below changes
        // them.
        if (!FirstTimeClear)
        {
            animClearFrameImage.Play("Idle");
            animAchieveClearImage.Play("ImageIdle");
        }
        else
        {
            animClearFrameImage.Play("ImageIdle");
            animAchieveClearImage.Play("Idle");
        }

        if(PublicInfo.IsNormalLevel)
        {
            // A goal saved on an earlier clear uses the same pair as a repeat clear. A goal just
            // achieved, or not achieved, starts from the other pair.
            if (PlayerPrefs.GetInt(string.Format("Level_{0}_Goal", Level.level.Id)) == 1 && !FirstTimeAchieveGoal)
            {
                animGoalFrameImage.Play("Idle");
                animAchieveGoalImage.Play("ImageIdle");
            }
            else
            {
                animGoalFrameImage.Play("ImageIdle");
                animAchieveGoalImage.Play("Idle");
            }
        }
        else if(!PublicInfo.IsNormalLevel)
        {
            if (PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Goal", ExtraLevel.level.Id)) == 1 && !FirstTimeAchieveGoal)
            {
                animGoalFrameImage.Play("Idle");
                animAchieveGoalImage.Play("ImageIdle");
            }
            else
            {
                animGoalFrameImage.Play("ImageIdle");
                animAchieveGoalImage.Play("Idle");
            }
        }

        animClearPanel.Play("SwipeInFromTop");

        // Waits one frame so the animator has entered SwipeInFromTop before the Idle check.
        // Otherwise the check could see the earlier Idle state and pass at once.
        yield return null;

        while (!animClearPanel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }

        yield return new WaitForSeconds(waitBeforeShowUI);

        // Show unlockedStepsText
        if (UpdateUnlockHintStepCount)
        {
            AudioManager.Instance.PlaySound("Unlock");
            animUnlockedStepsText.Play("Appear");
        }

        // Show achieveClearImage
        if (FirstTimeClear)
        {
            yield return new WaitForSeconds(waitBeforeShowUI);

            animClearFrameImage.Play("Disappear");

            // One frame between the frame's Disappear and the badge's Appear, so they start on
            // separate frames.
            yield return null;

            animAchieveClearImage.Play("Appear");
            AudioManager.Instance.PlaySound("Achieve1");
        }

        // Show achieveGoalImage
        if (StepCounter.Instance.StepCount == ChallengeStepCounter.Instance.ChallengeStepCount && FirstTimeAchieveGoal)
        {
            yield return new WaitForSeconds(waitBeforeShowUI);

            animGoalFrameImage.Play("Disappear");

            yield return null;

            animAchieveGoalImage.Play("Appear");
            AudioManager.Instance.PlaySound("Achieve2");
        }

        // Wait for achieveClearImage and achieveGoalImage be fully visible
        while ((!animAchieveClearImage.GetCurrentAnimatorStateInfo(0).IsName("Idle") && !animAchieveClearImage.GetCurrentAnimatorStateInfo(0).IsName("ImageIdle")) ||
                (!animAchieveGoalImage.GetCurrentAnimatorStateInfo(0).IsName("Idle") && !animAchieveGoalImage.GetCurrentAnimatorStateInfo(0).IsName("ImageIdle")))
        {
            yield return null;
        }

        if (PublicInfo.IsNormalLevel)
        {
            // Show all level complete
            if (currentLevel == 100 && PlayerPrefs.GetInt("AlreadyShowAllLevelsClear", 0) == 0)
            {
                // currentLevel is the level id captured when the board was generated.
                yield return new WaitForSeconds(waitBeforeShowUI);

                AudioManager.Instance.PlaySound("AllComplete");
                animAllLevelsClearPanel.Play("SwipeInFromTop");
                PlayerPrefs.SetInt("AlreadyShowAllLevelsClear", 1);

                yield return null;
            }

            // Passes at once when the panel is already in OutIdle. A panel that just swiped in
            // holds the sequence until its animator reaches OutIdle after the player closes it.
            while (!animAllLevelsClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
            {
                yield return null;
            }

            // Show all goals achieve
            if (PlayerPrefs.GetInt("AlreadyShowAllGoalsAchieve", 0) == 0 && AllGoalsWereAchieved())
            {
                yield return new WaitForSeconds(waitBeforeShowUI);

                AudioManager.Instance.PlaySound("AllComplete");
                animAllGoalsAchievePanel.Play("SwipeInFromTop");
                PlayerPrefs.SetInt("AlreadyShowAllGoalsAchieve", 1);

                yield return null;
            }

            // Both panels must be in OutIdle, so either one that was shown blocks the buttons
            // below.
            while (!animAllGoalsAchievePanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle") || !animAllLevelsClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
            {
                yield return null;
            }
        }
        else if(!PublicInfo.IsNormalLevel)
        {
            // Show all extra level 01 complete
            if (ExtraLevel.level.Id == 50 && PlayerPrefs.GetInt("AlreadyShowAllExtraLevel_01_Clear", 0) == 0)
            {
                yield return new WaitForSeconds(waitBeforeShowUI);

                AudioManager.Instance.PlaySound("AllComplete");
                animAllLevelsClearPanel.Play("SwipeInFromTop");
                PlayerPrefs.SetInt("AlreadyShowAllExtraLevel_01_Clear", 1);

                yield return null;
            }

            while (!animAllLevelsClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
            {
                yield return null;
            }

            // Show all extra level 01 goals achieve
            if (PlayerPrefs.GetInt("AlreadyShowAllExtraLevel_01_GoalsAchieve", 0) == 0 && AllExtraLevel_01_GoalsWereAchieved())
            {
                yield return new WaitForSeconds(waitBeforeShowUI);

                AudioManager.Instance.PlaySound("AllComplete");
                animAllGoalsAchievePanel.Play("SwipeInFromTop");
                PlayerPrefs.SetInt("AlreadyShowAllExtraLevel_01_GoalsAchieve", 1);

                yield return null;
            }

            while (!animAllGoalsAchievePanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle") || !animAllLevelsClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
            {
                yield return null;
            }
        }

        // The pop-up buttons were disabled in FinishLevelCoroutine and are enabled only here,
        // after every reveal step has finished.
        EnablePopUpUI_Button(true);
    }

    public void CloseAllLevelsClearPanel()
    {
        AudioManager.Instance.PlaySound("Click");
        animAllLevelsClearPanel.Play("Disappear");
    }

    public void CloseAllGoalsAchievePanel()
    {
        AudioManager.Instance.PlaySound("Click");
        animAllGoalsAchievePanel.Play("Disappear");
    }

    /// <summary>
    /// popCanvas is disabled only after the Disappear animation has reached OutIdle, so the exit
    /// animation stays visible.
    /// </summary>
    IEnumerator CloseClearPanelCoroutine()
    {
        animClearPanel.Play("Disappear");

        while (!animClearPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        popCanvas.enabled = false;
    }

    public void NextLevelButtonOnPopUI()
    {
        // Runs only below the last level (100 normal, 50 extra).
        if(PublicInfo.IsNormalLevel && Level.level.Id < 100)
        {
            AudioManager.Instance.PlaySound("Click");
            StartCoroutine(CloseClearPanelCoroutine());
            UndoBlurCanvas();
            // Empties the board right away so it stays empty during the waitBeforeGenerate pause.
            // The full reset inside generation then finds nothing left to return.
            ResetTilesAndAllTileObjects();
            Level.level.Id++;
            numberListInBluePrint.Clear();
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, true, true));
        }
        else if(!PublicInfo.IsNormalLevel && ExtraLevel.level.Id < 50)
        {
            AudioManager.Instance.PlaySound("Click");
            StartCoroutine(CloseClearPanelCoroutine());
            UndoBlurCanvas();
            ResetTilesAndAllTileObjects();
            ExtraLevel.level.Id++;
            numberListInBluePrint.Clear();
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(ExtraLevel.level, true, true));
        }
    }

    /// <summary>
    /// State is still Clear here, which RestartButtonHandler accepts when the replay needs a
    /// restart.
    /// </summary>
    public void RunUnlockedStepsButtonOnPopUI()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(CloseClearPanelCoroutine());
        UndoBlurCanvas();
        RunUnlockedStepsButtonHandler();
    }

    /// <summary>
    /// Rebuilds after the waitBeforeGenerate pause and keeps the fixed objects, like the main
    /// Restart button.
    /// </summary>
    public void RestartButtonOnPopUI()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(CloseClearPanelCoroutine());
        UndoBlurCanvas();

        if(PublicInfo.IsNormalLevel)
        {
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(Level.level, false, true));
        }
        else if(!PublicInfo.IsNormalLevel)
        {
            StartCoroutine(GenerateCoroutineWithDestroyAndDelay(ExtraLevel.level, false, true));
        }
        
    }

    #endregion Main

    #region BuyAndReceivePanel

    /// <summary>
    /// Waits for the store panel's Disappear to reach OutIdle, then hides the pop-up canvas,
    /// removes the blur and allows swipes again.
    /// </summary>
    IEnumerator CloseStorePanelAndUndoBlurCanvasCoroutine()
    {
        animStorePanel.Play("Disappear");

        while (!animStorePanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        popCanvas.enabled = false;
        UndoBlurCanvas();

        PublicInfo.DisableSwipeTiles = false;
    }

    /// <summary>
    /// Blocks swipes while the store is open, resets the receive message to OutIdle and shows the
    /// saved point count in the localized template.
    /// </summary>
    void ShowStorePanel()
    {
        PublicInfo.DisableSwipeTiles = true;
        animReceivePanel.Play("OutIdle");
        popCanvas.enabled = true;
        animStorePanel.Play("Appear");

        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerPrefs.GetInt("PlayerHintPoints").ToString());

        // Prices are read from the three IAPManager metadata entries. If any read throws, all
        // three fall back to the same text, including ones already set.
        try
        {
            priceOf20HintPointsText.text = string.Format("{0} {1}", IAPManager.prod20HintPointsMetadata.localizedPrice, IAPManager.prod20HintPointsMetadata.isoCurrencyCode);
            priceOf50HintPointsText.text = string.Format("{0} {1}", IAPManager.prod50HintPointsMetadata.localizedPrice, IAPManager.prod50HintPointsMetadata.isoCurrencyCode);
            priceOf100HintPointsText.text = string.Format("{0} {1}", IAPManager.prod100HintPointsMetadata.localizedPrice, IAPManager.prod100HintPointsMetadata.isoCurrencyCode);
        }
        catch
        {
            priceOf20HintPointsText.text = "Unavaliable";
            priceOf50HintPointsText.text = "Unavaliable";
            priceOf100HintPointsText.text = "Unavaliable";
        }
    }

    public void CloseStorePanelButtonHandler()
    {
        StartCoroutine(CloseStorePanelAndUndoBlurCanvasCoroutine());
    }

    public void WatchRewardedAdButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        animReceivePanel.Play("OutIdle");
        StartCoroutine(WatchRewardedAdAndGetHintPointsCoroutine());
    }

    /// <summary>
    /// Polls PublicInfo.AdIsOnPlaying every frame until it is false, then pauses before reading
    /// PlayerHintPoints. Points are not added here; the coroutine only displays them, and the
    /// message always reports 5.
    /// </summary>
    IEnumerator WatchRewardedAdAndGetHintPointsCoroutine()
    {
        AdmobManager.Instance.ShowRewardBasedVideo();

        while (PublicInfo.AdIsOnPlaying)
        {
            yield return null;
        }

        yield return new WaitForSeconds(waitForUpdateHintPoint);

        if (PublicInfo.AdWasFinished)
        {
            playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);
            hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();
            receiveMessageText.text = string.Format(LeanLocalization.GetTranslationText("ReceiveMessageText"), 5);
            animReceivePanel.Play("ShowMessage");
        }
    }

    public void BuyHintPointsButtonHandler(int hintPoints)
    {
        AudioManager.Instance.PlaySound("Click");
        animReceivePanel.Play("OutIdle");
        // Stops every coroutine on this component, including any ad wait, store close or move
        // still running, before starting the purchase wait.
        StopAllCoroutines();
        StartCoroutine(BuyAndGetHintPointsCoroutine(hintPoints));
    }

    /// <summary>
    /// Only 20, 50 and 100 start a purchase. Any other value starts none, and the coroutine goes
    /// straight to the IsOnBuying wait.
    /// </summary>
    IEnumerator BuyAndGetHintPointsCoroutine(int hintPoints)
    {
        switch (hintPoints)
        {
            case 20:
                IAPManager.Instance.Buy20HintPoints();
                break;
            case 50:
                IAPManager.Instance.Buy50HintPoints();
                break;
            case 100:
                IAPManager.Instance.Buy100HintPoints();
                break;
        }

        while (PublicInfo.IsOnBuying)
        {
            yield return null;
        }

        yield return new WaitForSeconds(waitForUpdateHintPoint);

        // The displayed amount comes from PlayerHintPoints after the pause. The message reports
        // the requested pack size.
        if (PublicInfo.SuccessPurchase)
        {
            playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);
            hintPointsNumberText.text = PlayerHintPoints.PlayerHintPointsNumber.ToString();
            receiveMessageText.text = string.Format(LeanLocalization.GetTranslationText("ReceiveMessageText"), hintPoints);
            animReceivePanel.Play("ShowMessage");
        }
    }
    #endregion BuyAndReceivePanel

    #region Exchange
    void CopyAlltilesToRecord()
    {
        // A fresh array for each snapshot, so earlier entries in TilesNumberRecordList are not
        // overwritten by later copies.
        tilesNumberRecord = new int[6, 6];

        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                tilesNumberRecord[i, j] = allTiles[i, j].Number;
            }
        }
    }

    void PasteRecordToAlltiles()
    {
        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                // Cells holding -10 keep their current number and are not overwritten from the
                // snapshot.
                if (allTiles[i, j].Number != -10)
                {
                    allTiles[i, j].Number = TilesNumberRecordList[TilesNumberRecordList.Count - 2][i, j];
                }
            }
        }
    }

    /// <summary>
    /// Takes a pooled object under the given parent, places it on the tile with the tile's size,
    /// and copies the sprite and colour of the tile's three image layers. prefabTileImage and the
    /// other prefab* fields are only scratch references, overwritten on every call.
    /// </summary>
    GameObject GenerateTileObject(Tile tile, GameObject parent)
    {
        var go = TileObjectPool.instance.TakeFromPool(parent.transform);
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
    /// Re-skins an existing object from tile[i, j] without moving it, and returns the same object.
    /// </summary>
    GameObject UpdateTileObject(GameObject go, Tile[,] tile, int i, int j)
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

    void ResetAllMovableTileObjects()
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                if (allMovableTileObjects[i, j] != null)
                {
                    // The animator is reset to Idle before the object goes back to the pool, so a
                    // reused object does not keep a one-way or merge state.
                    allMovableTileObjects[i, j].GetComponent<Animator>().Play("Idle");
                    TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                    allMovableTileObjects[i, j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Creates movable objects straight from allTiles with no Appear animation. Undo uses it after
    /// restoring the numbers.
    /// </summary>
    void GenerateMovableTileObjectFromAllTile()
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

    void ResetTilesAndAllTileObjects()
    {
        for (int i = 0; i < tileListInBoard.Count; i++)
        {
            // Only non-zero tiles are reset: tag "0", Number 0, no state mark. Tiles already at 0
            // keep their tag.
            if (tileListInBoard[i].Number != 0)
            {
                tileListInBoard[i].tag = "0";
                tileListInBoard[i].Number = 0;
                tileListInBoard[i].StateMark.sprite = null;
                tileListInBoard[i].StateMark.color = transparent;
            }
        }

        // Both object layers go back to the pool, and their entries are nulled so later null
        // checks see empty cells.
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
    /// Like ResetTilesAndAllTileObjects but keeps the fixed objects. Generation with IsResetAll
    /// false does not recreate them, so the old fixed objects stay in place.
    /// </summary>
    void ResetTilesAndMovableTileObjects()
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
    /// Refreshes the buttons, titles, counters and saved keys for the level, sets Generating,
    /// optionally waits, clears the board, and starts the tile coroutine. When every cell is
    /// processed it stores the initial undo snapshot and sets Playing. Everything before the first
    /// yield runs inside StartCoroutine, so the caller sees State as Generating immediately.
    /// </summary>
    IEnumerator GenerateCoroutineWithDestroyAndDelay(Level level, bool IsResetAll, bool IsWaitBeforeGenerate)
    {
        // currentLevel feeds the spend_hint analytics event and the level-100 check in
        // ShowClearPanelCoroutine.
        currentLevel = Level.level.Id;

        if (level.Id > 1)
        {
            previousLevelButton.SetActive(true);
        }
        else
        {
            previousLevelButton.SetActive(false);
        }

        if (level.Id < 100 && PlayerPrefs.GetInt(string.Format("Level_{0}_Clear", level.Id)) == 1)
        {
            nextLevelButton.SetActive(true);
        }
        else
        {
            nextLevelButton.SetActive(false);
        }

        // The pop-up Next button is hidden on the last level.
        if (level.Id < 100)
        {
            nextLevelButtonObjectOnPopUI.SetActive(true);
        }
        else
        {
            nextLevelButtonObjectOnPopUI.SetActive(false);
        }

        // level_start is logged once per level per save. The FirstLoadLevel_ key marks it as sent.
        if (PlayerPrefs.GetInt(string.Format("FirstLoadLevel_{0}", level.Id)) == 0)
        {
            FirebaseAnalytics.LogEvent("level_start", "level", level.Id);
            PlayerPrefs.SetInt(string.Format("FirstLoadLevel_{0}", level.Id), 1);
        }

        // A new attempt: no step counted, Undo greyed, and no recorded track or route.
        FirstTimeClear = false;
        FirstTimeAchieveGoal = false;
        StepCounter.Instance.StepCount = 0;
        ChangeButtonColorAndEnabled(undoButtonObject, disableColor, false);
        tracks = null;
        standardRoute = null;
        moveDirection = null;

        // Update level title text
        LevelTitle.Instance.LevelTitleText[0].text = level.Id.ToString();
        LevelTitle.Instance.LevelTitleText[1].text = string.Format(LeanLocalization.GetTranslationText("LevelTitleText"), level.Id.ToString());

        // Update challenge steps text
        ChallengeStepCounter.Instance.ChallengeStepCountText[0].text = level.stepCounts.ToString();
        ChallengeStepCounter.Instance.ChallengeStepCountText[1].text = string.Format(LeanLocalization.GetTranslationText("ChallengeSteps"), level.stepCounts.ToString());

        // Update mostMatchedChallengeSteps and mostMatchedChallengePathIndex
        mostMatchedChallengeStepsKey = string.Format("level_{0}_MMS", level.Id);
        mostMatchedChallengeSteps = PlayerPrefs.GetInt(mostMatchedChallengeStepsKey);

        mostMatchedChallengePathIndexKey = string.Format("level_{0}_MMCPI", level.Id);
        mostMatchedChallengePathIndex = PlayerPrefs.GetInt(mostMatchedChallengePathIndexKey);

        // Update best steps counter
        levelBestStepsKey = string.Format("level_{0}_BS", level.Id);
        BestStepCounter.Instance.BestStepCount = PlayerPrefs.GetInt(levelBestStepsKey);

        // Update unlocked hint steps counter
        levelUnlockHintStepsKey = string.Format("level_{0}_UHS", level.Id);
        UnlockHintStep.Instance.UnlockHintStepCount = PlayerPrefs.GetInt(levelUnlockHintStepsKey);

        // During a hint replay DisableSwipeTiles is true, so these buttons keep the grey that
        // RunUnlockedStepsCoroutine applied until it restores them.
        if (!PublicInfo.DisableSwipeTiles)
        {
            if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
            {
                ChangeButtonColorAndEnabled(runButtonObject, disableColor, false);
            }
            else
            {
                ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, true);
            }

            if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
            {
                ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
            }
            else
            {
                ChangeButtonColorAndEnabled(hintNextStepButtonObject, enableHintNextStepButtonColor, true);
            }
        }

        State = GameState.Generating;

        if (IsWaitBeforeGenerate)
        {
            yield return new WaitForSeconds(waitBeforeGenerate);
        }

        if (IsResetAll)
        {
            ResetTilesAndAllTileObjects();
        }
        else
        {
            ResetTilesAndMovableTileObjects();
        }

        // 36, the element count of the 6×6 array.
        notGenerateTileCount = allTiles.Length;
        StartCoroutine(GenerateTilesAndTileObjectsCoroutine(allTiles, level, IsResetAll));

        while (notGenerateTileCount > 0)
        {
            yield return null;
        }

        // The history is cleared, so undo cannot return to a previous level or to an earlier
        // attempt.
        TilesNumberRecordList.Clear();
        CopyAlltilesToRecord();
        TilesNumberRecordList.Add(tilesNumberRecord);

        State = GameState.Playing;
    }

    /// <summary>
    /// Same flow as the Level version, with 50 as the last id, Extra_Level_01_ keys and no
    /// level_start event.
    /// </summary>
    IEnumerator GenerateCoroutineWithDestroyAndDelay(ExtraLevel level, bool IsResetAll, bool IsWaitBeforeGenerate)
    {
        currentLevel = ExtraLevel.level.Id;

        if (level.Id > 1)
        {
            previousLevelButton.SetActive(true);
        }
        else
        {
            previousLevelButton.SetActive(false);
        }

        if (level.Id < 50 && PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Clear", level.Id)) == 1)
        {
            nextLevelButton.SetActive(true);
        }
        else
        {
            nextLevelButton.SetActive(false);
        }

        if (level.Id < 50)
        {
            nextLevelButtonObjectOnPopUI.SetActive(true);
        }
        else
        {
            nextLevelButtonObjectOnPopUI.SetActive(false);
        }

        FirstTimeClear = false;
        FirstTimeAchieveGoal = false;
        StepCounter.Instance.StepCount = 0;
        ChangeButtonColorAndEnabled(undoButtonObject, disableColor, false);
        tracks = null;
        standardRoute = null;
        moveDirection = null;

        // Update level title text
        LevelTitle.Instance.LevelTitleText[0].text = level.Id.ToString();
        LevelTitle.Instance.LevelTitleText[1].text = string.Format(LeanLocalization.GetTranslationText("LevelTitleText"), level.Id.ToString());

        // Update challenge steps text
        ChallengeStepCounter.Instance.ChallengeStepCountText[0].text = level.stepCounts.ToString();
        ChallengeStepCounter.Instance.ChallengeStepCountText[1].text = string.Format(LeanLocalization.GetTranslationText("ChallengeSteps"), level.stepCounts.ToString());

        // Update mostMatchedChallengeSteps and mostMatchedChallengePathIndex
        mostMatchedChallengeStepsKey = string.Format("Extra_Level_01_{0}_MMS", level.Id);
        mostMatchedChallengeSteps = PlayerPrefs.GetInt(mostMatchedChallengeStepsKey);

        mostMatchedChallengePathIndexKey = string.Format("Extra_Level_01_{0}_MMCPI", level.Id);
        mostMatchedChallengePathIndex = PlayerPrefs.GetInt(mostMatchedChallengePathIndexKey);

        // Update best steps counter
        levelBestStepsKey = string.Format("Extra_Level_01_{0}_BS", level.Id);
        BestStepCounter.Instance.BestStepCount = PlayerPrefs.GetInt(levelBestStepsKey);

        // Update unlocked steps counter
        levelUnlockHintStepsKey = string.Format("Extra_Level_01_{0}_UHS", level.Id);
        UnlockHintStep.Instance.UnlockHintStepCount = PlayerPrefs.GetInt(levelUnlockHintStepsKey);

        if (!PublicInfo.DisableSwipeTiles)
        {
            if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
            {
                ChangeButtonColorAndEnabled(runButtonObject, disableColor, false);
            }
            else
            {
                ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, true);
            }

            if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
            {
                ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
            }
            else
            {
                ChangeButtonColorAndEnabled(hintNextStepButtonObject, enableHintNextStepButtonColor, true);
            }
        }

        State = GameState.Generating;

        if (IsWaitBeforeGenerate)
        {
            yield return new WaitForSeconds(waitBeforeGenerate);
        }

        if (IsResetAll)
        {
            ResetTilesAndAllTileObjects();
        }
        else
        {
            ResetTilesAndMovableTileObjects();
        }

        notGenerateTileCount = allTiles.Length;
        StartCoroutine(GenerateTilesAndTileObjectsCoroutine(allTiles, level, IsResetAll));

        while (notGenerateTileCount > 0)
        {
            yield return null;
        }

        TilesNumberRecordList.Clear();
        CopyAlltilesToRecord();
        TilesNumberRecordList.Add(tilesNumberRecord);

        State = GameState.Playing;
    }

    /// <summary>
    /// Appends the blueprint in row-major order, shuffles the 36 cell indexes, and visits the cells
    /// in that order. Each cell gets its number; -5 to -10 and -13 get a fixed object only when
    /// IsResetAll is true, and movable numbers get a movable object with the Appear animation. Any
    /// other value, including fixed numbers during a restart, only sets Number.
    /// </summary>
    IEnumerator GenerateTilesAndTileObjectsCoroutine(Tile[,] allTiles, Level level, bool IsResetAll)
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                numberListInBluePrint.Add(level.BluePrint[i, j]);
            }
        }

        // Produces indexes 0 to 35, which the Shuffle extension then reorders.
        GenerateNumberList(0, 36);
        numberList.Shuffle();

        for (int k = 0; k < numberList.Count; k++)
        {
            int index = numberList[k];
            // index is row-major, so tileListInBoard[index] and numberListInBluePrint[index]
            // describe the same cell.
            tileListInBoard[index].Number = numberListInBluePrint[index];

            if (tileListInBoard[index].Number != 0)
            {
                if (IsResetAll && ((tileListInBoard[index].Number <= -5 && tileListInBoard[index].Number >= -10) || tileListInBoard[index].Number == -13))
                {
                    allFixedTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol] = GenerateTileObject(tileListInBoard[index], fixedTileObjects);
                    allFixedTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol].GetComponent<Animator>().Play("Appear");

                    // The pause is taken only when the remaining count is even, so consecutive
                    // tiles often appear without a gap between them.
                    if (notGenerateTileCount % 2 == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
                else if ((tileListInBoard[index].Number >= -4 && tileListInBoard[index].Number != 0) || (tileListInBoard[index].Number == -11 || tileListInBoard[index].Number == -12))
                {
                    allMovableTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol] = GenerateTileObject(tileListInBoard[index], movableTileObjects);
                    allMovableTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol].GetComponent<Animator>().Play("Appear");

                    if (notGenerateTileCount % 2 == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
            }

            // On the last cell the coroutine waits waitAfterGenerate before the count reaches
            // zero, which delays State becoming Playing.
            if (notGenerateTileCount == 1)
            {
                yield return new WaitForSeconds(waitAfterGenerate);
            }

            // Decrements for every cell, empty ones included, so the count reaches zero after
            // exactly 36 iterations.
            notGenerateTileCount--;
        }
    }

    /// <summary>
    /// Same as the Level version, reading the extra level's blueprint.
    /// </summary>
    IEnumerator GenerateTilesAndTileObjectsCoroutine(Tile[,] allTiles, ExtraLevel level, bool IsResetAll)
    {
        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                numberListInBluePrint.Add(level.BluePrint[i, j]);
            }
        }

        GenerateNumberList(0, 36);
        numberList.Shuffle();

        for (int k = 0; k < numberList.Count; k++)
        {
            int index = numberList[k];
            tileListInBoard[index].Number = numberListInBluePrint[index];

            if (tileListInBoard[index].Number != 0)
            {
                if (IsResetAll && ((tileListInBoard[index].Number <= -5 && tileListInBoard[index].Number >= -10) || tileListInBoard[index].Number == -13))
                {
                    allFixedTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol] = GenerateTileObject(tileListInBoard[index], fixedTileObjects);
                    allFixedTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol].GetComponent<Animator>().Play("Appear");

                    if (notGenerateTileCount % 2 == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
                else if ((tileListInBoard[index].Number >= -4 && tileListInBoard[index].Number != 0) || (tileListInBoard[index].Number == -11 || tileListInBoard[index].Number == -12))
                {
                    allMovableTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol] = GenerateTileObject(tileListInBoard[index], movableTileObjects);
                    allMovableTileObjects[tileListInBoard[index].indRow, tileListInBoard[index].indCol].GetComponent<Animator>().Play("Appear");

                    if (notGenerateTileCount % 2 == 0)
                    {
                        yield return new WaitForSeconds(waitBetweenGenerateTile);
                    }
                }
            }

            if (notGenerateTileCount == 1)
            {
                yield return new WaitForSeconds(waitAfterGenerate);
            }

            notGenerateTileCount--;
        }
    }
    #endregion Exchange

    #region Eliminate
    /// <summary>
    /// Entry point for swipes and for GoMoveDriection. moveMade is cleared before the coroutine
    /// starts, so only shifts made in this move set it.
    /// </summary>
    public void Move(MoveDriection md)
    {
        moveMade = false;
        StartCoroutine(MoveCoroutine(md));
    }

    /// <summary>
    /// For each direction: the line passes update the numbers and fill the cache and end positions,
    /// a real move is counted, every object slides at the same time, overlapping objects merge, and
    /// the cache is adopted. Then come eliminations, re-skinning, the undo snapshot and the finish
    /// check.
    /// </summary>
    IEnumerator MoveCoroutine(MoveDriection md)
    {
        State = GameState.Moving;

        // Initialize for consecutive elimination and destroy MovableTileObjects
        startPosition = new Transform[6, 6];
        // Fresh arrays, so end positions from the previous move cannot start new slides.
        endPosition = new Transform[6, 6];

        for (int i = 0; i < 6; i++)
        {
            for (int j = 0; j < 6; j++)
            {
                cacheAllMovableTileObjects[i,j] = null;
            }
        }

        // The four cases differ only in the line set, the line pass used and the merge coroutine
        // used.
        switch (md)
        {
            case MoveDriection.Up:
                moveDirection = "U";
                MoveComplete = false;

                for (int i = 0; i < columns.Count; i++)
                {
                    MakeColumnMoveUp(columns[i], i);
                }

                // Only a move that changed the board adds a step, a tracks letter and the move
                // sound. Undo is re-enabled only outside hint replay.
                if (moveMade)
                {
                    StepCounter.Instance.StepCount += 1;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
                }

                // Reset before starting 36 coroutines. StartCoroutine runs each one up to its
                // first yield at once, so every increment lands before the wait loop below tests
                // for zero. Cells without an end position never increment.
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

                // Each merge coroutine increments before its first yield, so the wait below cannot
                // pass before a merge has started.
                tileMergeAnimationCoroutineRunningCount = 0;

                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(MergeAndDestroyObjectAfterMoveUpCoroutine(i));
                }

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;

                break;
            case MoveDriection.Down:
                moveDirection = "D";
                MoveComplete = false;

                for (int i = 0; i < columns.Count; i++)
                {
                    MakeColumnMoveDown(columns[i], i);
                }

                if (moveMade)
                {
                    StepCounter.Instance.StepCount += 1;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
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
                moveDirection = "L";
                MoveComplete = false;

                for (int i = 0; i < rows.Count; i++)
                {
                    MakeRowMoveLeft(rows[i], i);
                }

                if (moveMade)
                {
                    StepCounter.Instance.StepCount += 1;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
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
                moveDirection = "R";
                MoveComplete = false;

                for (int i = 0; i < rows.Count; i++)
                {
                    MakeRowMoveRight(rows[i], i);
                }

                if (moveMade)
                {
                    StepCounter.Instance.StepCount += 1;
                    tracks += moveDirection;
                    AudioManager.Instance.PlaySound("Move");
                    if (!PublicInfo.DisableSwipeTiles)
                    {
                        ChangeButtonColorAndEnabled(undoButtonObject, enableUndoButtonColor, true);
                    }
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

        while (!MoveComplete)
        {
            yield return null;
        }

        // Moves that changed nothing skip elimination and the snapshot, so undo history and the
        // step count stay unchanged.
        if (moveMade)
        {
            // Condition of eliminate and destroy movable tile objects:
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    // Cells holding -10 keep their object entry as it was.
                    if (allTiles[i, j].Number != -10)
                    {
                        if (allTiles[i, j].tag == "Stop Point" && allTiles[i, j].Number != -13)
                        {
                            allTiles[i, j].tag = "end of stop";
                        }

                        // The objects are now indexed by their final cells, which
                        // EliminateAndDestroyObjectCoroutine and the re-skin loop rely on.
                        allMovableTileObjects[i, j] = cacheAllMovableTileObjects[i, j];
                        cacheAllMovableTileObjects[i, j] = null;

                    }
                }
            }

            // Runs after the cache is adopted, so the animations play on the object that now sits
            // on each arrow-tagged cell.
            PlayStateMarkAnimationOnOneWayTile();

            Eliminate();
            // Cleared after Eliminate so the next move starts with no match recorded.
            WereTilesMatch = false;

            // Each elimination coroutine increments before its first yield, so the wait below
            // holds until every removal finishes.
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

            // Update tile object
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    if (TileNumberIsMovable(allTiles, i, j))
                    {
                        // Survivors are re-skinned from the tile they now occupy, picking up
                        // merged values or changed marks.
                        UpdateTileObject(allMovableTileObjects[i, j], allTiles, i, j);
                    }
                }
            }

            // The snapshot is taken after elimination, so undo returns to boards as they looked
            // once matches were cleared.
            CopyAlltilesToRecord();
            TilesNumberRecordList.Add(tilesNumberRecord);
        }
        else
        {
            for (int i = 0; i < 6; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    cacheAllMovableTileObjects[i, j] = null;
                }
            }
        }

        // The level ends as soon as no movable number remains, including after a move that changed
        // nothing. Otherwise play resumes.
        if (MovableTileIsZero())
        {
            StartCoroutine(FinishLevelCoroutine());
        }
        else
        {
            State = GameState.Playing;
        }
    }

    /// <summary>
    /// Reads allTiles, and every caller passes allTiles as tile. The result is true for numbers of
    /// -4 and above except 0, and for -11 and -12: 2 and -3 are movable, while -5 and -13 are not.
    /// </summary>
    bool TileNumberIsMovable(Tile[,] tile, int i, int j)
    {
        if ((allTiles[i, j].Number >= -4 && allTiles[i, j].Number != 0) || (allTiles[i, j].Number == -11 || allTiles[i, j].Number == -12))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Same rule as the grid version, applied to one line.
    /// </summary>
    bool TileNumberIsMovable(Tile[] LineOfTiles, int i)
    {
        if ((LineOfTiles[i].Number >= -4 && LineOfTiles[i].Number != 0) || (LineOfTiles[i].Number == -11 || LineOfTiles[i].Number == -12))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns false only for -5 to -10. -13 and every other value count as not static here.
    /// </summary>
    bool TileNumberIsNotStaticType(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i].Number != -5 && LineOfTiles[i].Number != -6 && LineOfTiles[i].Number != -7 &&
            LineOfTiles[i].Number != -8 && LineOfTiles[i].Number != -9 && LineOfTiles[i].Number != -10)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True for a non-zero, non-static number whose tag is neither "Static Tile" nor "Stop Point"
    /// nor an arrow for another direction. For an upward move, tags "▲" and "0" pass, and "◄"
    /// fails.
    /// </summary>
    bool TileIsMovableAndTagIsItSelfOrOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        if (LineOfTiles[i].Number != 0 && TileNumberIsNotStaticType(LineOfTiles, i) && TileTagIsNotStaticTypeExceptOneWay(LineOfTiles, i, oneWay))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Blocked tags are rejected first. An unrecognised oneWay string also returns false.
    /// </summary>
    bool TileTagIsNotStaticTypeExceptOneWay(Tile[] LineOfTiles, int i, string oneWay)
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
                break;
            case "▼":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                break;
            case "◄":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                break;
            case "►":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄")
                {
                    return true;
                }
                break;
        }

        return false;
    }

    /// <summary>
    /// True unless the tag is one of the other three arrows. An unrecognised oneWay string returns
    /// true.
    /// </summary>
    bool TileTagIfHaveOneWayIsThat(Tile[] LineOfTiles, int i, string oneWay)
    {
        switch (oneWay)
        {
            case "▲":
                if (LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case "▼":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "◄" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case "◄":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "►")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            case "►":
                if (LineOfTiles[i].tag != "▲" && LineOfTiles[i].tag != "▼" && LineOfTiles[i].tag != "◄")
                {
                    return true;
                }
                else
                {
                    return false;
                }
        }

        return true;
    }

    void MoveTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number = LineOfTiles[from].Number;
        LineOfTiles[from].Number = 0;
    }

    /// <summary>
    /// Doubles the target. The line passes call this only when both cells hold 1, so the result is
    /// 2.
    /// </summary>
    void MergeTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number *= 2;
        LineOfTiles[from].Number = 0;
    }

    /// <summary>
    /// The origin row is i + j + 1. For example, a tile from row 3 pulled up twice sets row 3 → 2
    /// at (i 2, j 0), then row 3 → 1 at (i 1, j 1). endPosition[3] is overwritten and ends at the
    /// final cell.
    /// </summary>
    void UpdateStartEndPositionOfUpMoveColumn(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[i + j + 1, index] = LineOfTiles[i + j + 1].transform;
        endPosition[i + j + 1, index] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// Same as the upward version, with the column as the second index of the arrays.
    /// </summary>
    void UpdateStartEndPositionOfLeftMoveRow(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[index, i + j + 1] = LineOfTiles[i + j + 1].transform;
        endPosition[index, i + j + 1] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// The origin row is i - j - 1 for a downward slide. For example, i 4 and j 1 give row 2.
    /// </summary>
    void UpdateStartEndPositionOfDownMoveColumn(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[i - j - 1, index] = LineOfTiles[i - j - 1].transform;
        endPosition[i - j - 1, index] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// Rightward version: the origin column is i - j - 1 in row index.
    /// </summary>
    void UpdateStartEndPositionOfRightMoveRow(Tile[] LineOfTiles, int index, int i, int j)
    {
        startPosition[index, i - j - 1] = LineOfTiles[i - j - 1].transform;
        endPosition[index, i - j - 1] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// A cell takes a tile if it holds 0, -9, -13 or the number belonging to this direction.
    /// </summary>
    bool TileOrOneWayTileIsReplaceable(Tile[] LineOfTiles, int i, int oneWayNumber)
    {
        if (LineOfTiles[i].Number == 0 || LineOfTiles[i].Number == -9 || LineOfTiles[i].Number == oneWayNumber || LineOfTiles[i].Number == -13)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Slides every tile in one column one cell toward index 0, in a single pass from index 0
    /// downward. j counts how many cells the tile at i has already been pulled up in this pass, so
    /// that i + j gives its original row in allMovableTileObjects. When a tile moves into a cell
    /// whose upper neighbour is still free, or could merge with it, the loop steps i back by two so
    /// the same tile is pulled again. Its object is only cached once it stops. A cell can take a
    /// tile if it is 0, -9, -13 or -5. The tile below must be movable and must not carry a tag for
    /// another direction.
    /// </summary>
    void MakeColumnMoveUp(Tile[] LineOfTiles, int index)
    {
        int j = 0;

        for (int i = 0; i < LineOfTiles.Length - 1; i++)
        {
            // The cell at i can take a tile, and the tile below it may travel upward.
            if (TileOrOneWayTileIsReplaceable(LineOfTiles, i, -5) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "▲"))
            {
                MoveTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfUpMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
                j++;

                if (i == 0)
                {
                    // At the top edge the tile cannot go further. allMovableTileObjects[i + j] is
                    // the object that started j rows below, so the cache maps the new cell to the
                    // moved object.
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + j, index];
                    j = 0;
                }
                else
                {
                    if (TileOrOneWayTileIsReplaceable(LineOfTiles, i - 1, -5) || (LineOfTiles[i - 1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, i - 1, "▲"))
                        {
                            // i -= 2 plus the loop's i++ goes back one row, so the tile just moved
                            // is tested again against the cell above it. j is kept, so the cache
                            // entry still points at the tile's starting row.
                            i -= 2;
                            continue;
                        }
                    }

                    // The tile has stopped here after j steps. Record the object that started j
                    // rows lower as the occupant of row i, then reset j for the next tile.
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i + j, index];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "▲") &&
                LineOfTiles[i + 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "▲"))
            {
                // Two adjacent 1s merge into the upper cell as a 2. The loop then moves on, so the
                // new 2 is not pulled further in this pass.
                MergeTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfUpMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
                j++;

                // After a merge j is always at least 1, so this branch always runs. Its second
                // assignment overwrites the first, and the cached object is the one from j rows
                // lower.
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
                // Nothing moved at i. A movable tile stays where it is, so its object maps to
                // itself. At the second-to-last i, the last cell is mapped too, because the loop
                // never reaches it as i.
                if (TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                }

                if (i == LineOfTiles.Length - 2 && TileNumberIsMovable(LineOfTiles, i + 1))
                {
                    cacheAllMovableTileObjects[i + 1, index] = allMovableTileObjects[i + 1, index];
                }
            }
        }
    }

    /// <summary>
    /// Row counterpart of MakeColumnMoveUp, moving toward column 0 with -7 and "◄". The 2D arrays
    /// are indexed [index, i] instead of [i, index].
    /// </summary>
    void MakeRowMoveLeft(Tile[] LineOfTiles, int index)
    {
        int j = 0;

        for (int i = 0; i < LineOfTiles.Length - 1; i++)
        {
            // The cell at i can take a tile, and the tile to its right may travel left.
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
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, i - 1, "◄"))
                        {
                            i -= 2;
                            continue;
                        }
                    }

                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i + j];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "◄") &&
                LineOfTiles[i + 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i + 1, "◄"))
            {
                MergeTileFromTo(LineOfTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(LineOfTiles, index, i, j);
                moveMade = true;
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
                // The last column is visited only through i + 1 on the final iteration, so it is
                // mapped here.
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
    /// The column version moving toward the last index. It walks from the bottom cell up, uses -6
    /// and "▼", and i - j finds the tile's starting row. On a re-check, i += 2 plus the loop's i--
    /// moves one row back down.
    /// </summary>
    void MakeColumnMoveDown(Tile[] LineOfTiles, int index)
    {
        int j = 0;

        for (int i = LineOfTiles.Length - 1; i > 0; i--)
        {
            // The cell at i can take a tile, and the tile above it may travel down.
            if (TileOrOneWayTileIsReplaceable(LineOfTiles, i, -6) && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "▼"))
            {
                MoveTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfDownMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
                j++;

                // At the bottom edge the tile stops. It started j rows higher, at i - j.
                if (i == LineOfTiles.Length - 1)
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - j, index];
                    j = 0;
                }
                else
                {
                    if (TileOrOneWayTileIsReplaceable(LineOfTiles, i + 1, -6) || (LineOfTiles[i + 1].Number == 1 && LineOfTiles[i].Number == 1))
                    {
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, i + 1, "▼"))
                        {
                            i += 2;
                            continue;
                        }
                    }

                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i - j, index];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "▼") &&
                LineOfTiles[i - 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "▼"))
            {
                MergeTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfDownMoveColumn(LineOfTiles, index, i, j);
                moveMade = true;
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
                // Row 0 is never visited as i, because the loop stops at 1, so it is mapped on the
                // i == 1 pass.
                if (TileNumberIsMovable(LineOfTiles, i))
                {
                    cacheAllMovableTileObjects[i, index] = allMovableTileObjects[i, index];
                }

                if (i == 1 && TileNumberIsMovable(LineOfTiles, i - 1))
                {
                    cacheAllMovableTileObjects[i - 1, index] = allMovableTileObjects[i - 1, index];
                }
            }
        }
    }

    /// <summary>
    /// The row version moving toward the last column. It uses -8 and "►", walks from the right end,
    /// and uses i - j for the starting column.
    /// </summary>
    void MakeRowMoveRight(Tile[] LineOfTiles, int index)
    {
        // j counts how many cells the tile being handled has moved right, so i - j is its starting
        // column.
        int j = 0;

        for (int i = LineOfTiles.Length - 1; i > 0; i--)
        {
            // The cell at i can take a tile, and the tile to its left may travel right.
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
                        if (LineOfTiles[i].tag != "Static Tile" && LineOfTiles[i].tag != "Stop Point" && TileTagIfHaveOneWayIsThat(LineOfTiles, i + 1, "►"))
                        {
                            i += 2;
                            continue;
                        }
                    }

                    cacheAllMovableTileObjects[index, i] = allMovableTileObjects[index, i - j];
                    j = 0;
                }
            }
            else if (LineOfTiles[i].Number == 1 && TileTagIfHaveOneWayIsThat(LineOfTiles, i, "►") &&
                LineOfTiles[i - 1].Number == 1 && TileIsMovableAndTagIsItSelfOrOneWay(LineOfTiles, i - 1, "►"))
            {
                MergeTileFromTo(LineOfTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(LineOfTiles, index, i, j);
                moveMade = true;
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

                // Column 0 is never visited as i, so it is mapped on the i == 1 pass.
                if (i == 1 && TileNumberIsMovable(LineOfTiles, i - 1))
                {
                    cacheAllMovableTileObjects[index, i - 1] = allMovableTileObjects[index, i - 1];
                }
            }
        }
    }

    /// <summary>
    /// Runs after the slides and before the cache is adopted, so the indices are still each
    /// object's starting row. Two objects in the column that now overlap come from a merge: the
    /// upper one (i) goes back to the pool and the lower one (j) plays Merge. This keeps the object
    /// the line pass cached for that cell.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveUpCoroutine(int index)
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

                        // The threshold is the same one used to end a slide, so the merged pair
                        // sits closer than it.
                        if (delta.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i, index]);
                            allMovableTileObjects[i, index] = null;

                            tileMergeAnimationCoroutineRunningCount++;
                            Animator anim = allMovableTileObjects[j, index].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");
                            // Waits one frame so the animator is in Merge before the state poll
                            // below.
                            yield return null;

                            // Re-skins the survivor from whichever tile in the column holds 2 and
                            // lies under it.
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

                            // Holds the counter until Merge has finished, so MoveCoroutine does
                            // not continue during the animation.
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
    /// Downward mirror: the scan starts at the bottom, the lower object (i) returns to the pool and
    /// the upper one (j) survives.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveDownCoroutine(int index)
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
                            AudioManager.Instance.PlaySound("Merge");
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
    /// Leftward version over one row: the left object goes back to the pool and the right one plays
    /// Merge.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveLeftCoroutine(int index)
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
                            AudioManager.Instance.PlaySound("Merge");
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
    /// Rightward version: the right object goes back to the pool and the left one survives.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveRightCoroutine(int index)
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
                            AudioManager.Instance.PlaySound("Merge");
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
    /// The neighbours on each side of i are 2 and then 1.
    /// </summary>
    bool LeftHandIsGreaterThanRightHand(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 1)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The neighbours on each side of i are 1 and then 2.
    /// </summary>
    bool LeftHandIsLessThanRightHand(Tile[] LineOfTiles, int i)
    {
        if (LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 2)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The neighbours are equal, both 1 or both 2.
    /// </summary>
    bool LeftHandIsEqualToRightHand(Tile[] LineOfTiles, int i)
    {
        if ((LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 1) || (LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 2))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Adds the centre and both neighbours. A tile shared by two triples is added twice and
    /// deduplicated in Eliminate.
    /// </summary>
    void AddMatchedTileToList(Tile[] LineOfTiles, int i)
    {
        matchedTiles.Add(LineOfTiles[i - 1]);
        matchedTiles.Add(LineOfTiles[i]);
        matchedTiles.Add(LineOfTiles[i + 1]);
    }

    /// <summary>
    /// Only interior positions 1 to 4 have both neighbours. In a column the neighbours are the
    /// cells above and below. -1 needs 1 above and 2 below, -2 needs 2 then 1, and -11 needs a
    /// matching pair. For example, 1, -1, 2 from top to bottom marks all three cells.
    /// </summary>
    void CheckColTileRelevance(Tile[] LineOfTiles)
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
    /// Row rules: -3 needs 1 on the left and 2 on the right, -4 needs 2 then 1, and -12 needs equal
    /// neighbours.
    /// </summary>
    void CheckRowTileRelevance(Tile[] LineOfTiles)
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

    void Eliminate()
    {
        // rows.Count is also used for columns; both have 6 entries.
        for (int k = 0; k < rows.Count; k++)
        {
            CheckColTileRelevance(columns[k]);
            CheckRowTileRelevance(rows[k]);
        }

        // Matches are applied only after every line has been checked, so a tile cleared in one
        // triple can still complete another triple in the same pass.
        if (WereTilesMatch)
        {
            State = GameState.Eliminating;
            AudioManager.Instance.PlaySound("Eliminate");

            // Destroy same tile in list
            for (int i = 0; i < matchedTiles.Count; i++)
            {
                // j walks backward from the end, so RemoveAt shifts only entries already checked.
                for (int j = matchedTiles.Count - 1; j > i; j--)
                {
                    if (matchedTiles[i] == matchedTiles[j])
                    {
                        matchedTiles.RemoveAt(j);
                    }
                }
            }

            // Zeroes each matched tile and empties the list. The objects on those cells are then
            // removed by EliminateAndDestroyObjectCoroutine.
            for (int i = matchedTiles.Count - 1; i >= 0; i--)
            {
                matchedTiles[i].Number = 0;
                matchedTiles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// i and j are the object's starting cell, and endPosition is keyed the same way. The object
    /// approaches its target with a Lerp fraction that grows each frame, snaps to it, and is then
    /// re-skinned from the tile within 0.1 units of it.
    /// </summary>
    IEnumerator TileMoveAnimationCoroutine(int i, int j)
    {
        if (endPosition[i, j] != null)
        {
            float speedCorrectionFactor = 0;
            tileMoveAnimationCoroutineRunningCount++;

            while ((allMovableTileObjects[i, j].transform.position - endPosition[i, j].position).magnitude > distBetweenStartAndTarget)
            {
                float deltaDistance = (allMovableTileObjects[i, j].transform.position - endPosition[i, j].position).magnitude;

                // The fraction is taken of the remaining distance. With 0.2, a gap of 100 becomes
                // 80, then 80 × 0.79 = 63.2. Vector2.Lerp drops z, so the object sits at z 0 until
                // the final snap.
                allMovableTileObjects[i, j].transform.position = Vector2.Lerp(allMovableTileObjects[i, j].transform.position,
                                                                                endPosition[i, j].position, moveFraction + speedCorrectionFactor);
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

            // Exact placement and z restored, because the loop stops within the threshold rather
            // than on the target.
            allMovableTileObjects[i, j].transform.position = endPosition[i, j].position;

            for (int k = 0; k < 6; k++)
            {
                for (int l = 0; l < 6; l++)
                {
                    if ((allTiles[k, l].transform.position - allMovableTileObjects[i, j].transform.position).magnitude < 0.1f)
                    {
                        UpdateTileObject(allMovableTileObjects[i, j], allTiles, k, l);
                    }
                }
            }

            // Decremented only on paths that incremented it.
            tileMoveAnimationCoroutineRunningCount--;
        }
    }

    /// <summary>
    /// Runs after the cache is adopted, so i and j are the object's current cell. An object whose
    /// cell now holds 0, -5 to -9 or -13 is removed.
    /// </summary>
    IEnumerator EliminateAndDestroyObjectCoroutine(int i, int j)
    {
        if (allMovableTileObjects[i, j] != null)
        {
            if (allTiles[i, j].Number == 0 || (allTiles[i, j].Number <= -5 && allTiles[i, j].Number >= -9) || allTiles[i, j].Number == -13)
            {
                eliminateAndDestroyObjectCoroutineCount++;
                Animator anim = allMovableTileObjects[i, j].GetComponent<Animator>();

                // The delay is |i - j| × 0.1 s, so removals ripple out from the main diagonal. For
                // example, cell (4, 1) waits 0.3 s and cell (2, 2) waits 0.
                yield return new WaitForSeconds((Mathf.Abs(i - j) * 2) / 20.0f);

                anim.Play("Eliminate");

                // Waits until the Eliminate animation has reached the Empty state.
                while (!anim.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
                {
                    yield return null;
                }

                // Reset to Idle before pooling, so a reused object starts clean.
                anim.Play("Idle");
                TileObjectPool.instance.BackToPool(allMovableTileObjects[i, j]);
                allMovableTileObjects[i, j] = null;
                eliminateAndDestroyObjectCoroutineCount--;
            }
        }
    }

    /// <summary>
    /// For each cell tagged with an arrow whose number is not that arrow's own value (▲ with -5, ▼
    /// with -6, ◄ with -7, ► with -8), plays the matching direction animation on the movable object
    /// at that cell.
    /// </summary>
    void PlayStateMarkAnimationOnOneWayTile()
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

    #endregion Eliminate

    #region Finish

    /// <summary>
    /// Counts movable numbers across the grid and returns true when there are none.
    /// </summary>
    bool MovableTileIsZero()
    {
        MovableTileCount = 0;

        for (int i = 0; i < rows.Count; i++)
        {
            for (int j = 0; j < columns.Count; j++)
            {
                if (TileNumberIsMovable(allTiles, i, j))
                {
                    MovableTileCount++;
                }
            }
        }

        if (MovableTileCount == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Saves the best step count, updates the unlocked hints, clear and goal flags and progress,
    /// refreshes the hint buttons, then after a pause sets Clear and opens the blurred clear panel.
    /// </summary>
    IEnumerator FinishLevelCoroutine()
    {
        // A stored best of 0 means none yet. For example, a stored 7 and a clear in 5 saves 5; a
        // stored 0 saves any count.
        if (StepCounter.Instance.StepCount < PlayerPrefs.GetInt(levelBestStepsKey) || PlayerPrefs.GetInt(levelBestStepsKey) == 0)
        {
            BestStepCounter.Instance.BestStepCount = StepCounter.Instance.StepCount;
            PlayerPrefs.SetInt(levelBestStepsKey, StepCounter.Instance.StepCount);
        }

        if (PublicInfo.IsNormalLevel)
        {
            // Runs before the flags are written, so the unlocked-step count and the chosen path
            // index are up to date for the buttons below.
            AnalyzePlayerTracks(Level.level);

            // FirstTimeClear is decided from the saved flag before it is set, so it is true only
            // on the first clear of this level.
            if (PlayerPrefs.GetInt(string.Format("Level_{0}_Clear", Level.level.Id)) == 0)
            {
                FirstTimeClear = true;
                Analytics.CustomEvent("level_complete", new Dictionary<string, object> { { "level_index", Level.level.Id } });
                FirebaseAnalytics.LogEvent("level_complete", "level", Level.level.Id);
                PlayerPrefs.SetInt(string.Format("Level_{0}_Clear", Level.level.Id), 1);
            }
            else
            {
                FirstTimeClear = false;
            }

            // The goal counts only when the step count equals the challenge count exactly, and it
            // is recorded once.
            if (PlayerPrefs.GetInt(string.Format("Level_{0}_Goal", Level.level.Id)) == 0)
            {
                if (StepCounter.Instance.StepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
                {
                    FirstTimeAchieveGoal = true;
                    FirebaseAnalytics.LogEvent("complete_advanced_goal", "level", Level.level.Id);
                    PlayerPrefs.SetInt(string.Format("Level_{0}_Goal", Level.level.Id), 1);
                }
            }
            else
            {
                FirstTimeAchieveGoal = false;
            }

            // Progress advances only when clearing the frontier level below 100. On a fresh save
            // the first read returns its default 1 and the second returns 0, so clearing level 1
            // stores 2.
            if (PlayerPrefs.GetInt("CurrentProgressLevel", 1) == Level.level.Id && PlayerPrefs.GetInt("CurrentProgressLevel") < 100)
            {
                PlayerPrefs.SetInt("CurrentProgressLevel", Level.level.Id + 1);
            }
        }
        else if(!PublicInfo.IsNormalLevel)
        {
            AnalyzePlayerTracks(ExtraLevel.level);

            if (PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Clear", ExtraLevel.level.Id)) == 0)
            {
                FirstTimeClear = true;
                Analytics.CustomEvent("extra_level_01_complete", new Dictionary<string, object> { { "extra_level_index", ExtraLevel.level.Id } });
                FirebaseAnalytics.LogEvent("extra_level_01_complete", "level", ExtraLevel.level.Id);
                PlayerPrefs.SetInt(string.Format("Extra_Level_01_{0}_Clear", ExtraLevel.level.Id), 1);
            }
            else
            {
                FirstTimeClear = false;
            }

            if (PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Goal", ExtraLevel.level.Id)) == 0)
            {
                if (StepCounter.Instance.StepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
                {
                    FirstTimeAchieveGoal = true;
                    FirebaseAnalytics.LogEvent("extra_level_01_complete_advanced_goal", "level", ExtraLevel.level.Id);
                    PlayerPrefs.SetInt(string.Format("Extra_Level_01_{0}_Goal", ExtraLevel.level.Id), 1);
                }
            }
            else
            {
                FirstTimeAchieveGoal = false;
            }

            if (PlayerPrefs.GetInt("CurrentProgressExtraLevel_01", 1) == ExtraLevel.level.Id && PlayerPrefs.GetInt("CurrentProgressExtraLevel_01") < 50)
            {
                PlayerPrefs.SetInt("CurrentProgressExtraLevel_01", ExtraLevel.level.Id + 1);
            }
        }

        // AnalyzePlayerTracks may have raised the unlocked count, so both hint buttons are
        // refreshed here.
        if (UnlockHintStep.Instance.UnlockHintStepCount == 0)
        {
            ChangeButtonColorAndEnabled(runButtonObject, disableColor, false);
        }
        else
        {
            ChangeButtonColorAndEnabled(runButtonObject, enableRunButtonColor, true);
        }

        if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
        }
        else
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, enableHintNextStepButtonColor, true);
        }

        // The level is still in Moving during this pause, so the button handlers ignore presses.
        yield return new WaitForSeconds(waitBeforePopUpClearPanel);
        State = GameState.Clear;
        AudioManager.Instance.PlaySound("Clear");

        if (PublicInfo.IsNormalLevel)
        {
            if(Level.level.Id < 100)
            {
                nextLevelButton.SetActive(true);
                ChangeButtonColorAndEnabled(nextLevelButtonObjectOnPopUI, enableNextLevelButtonOnPopUI_Color, true);
            }
            else
            {
                ChangeButtonColorAndEnabled(nextLevelButtonObjectOnPopUI, disableColor, false);
            }
        }
        else if(!PublicInfo.IsNormalLevel)
        {
            if(ExtraLevel.level.Id < 50)
            {
                nextLevelButton.SetActive(true);
                ChangeButtonColorAndEnabled(nextLevelButtonObjectOnPopUI, enableNextLevelButtonOnPopUI_Color, true);
            }
            else
            {
                ChangeButtonColorAndEnabled(nextLevelButtonObjectOnPopUI, disableColor, false);
            }
        }

        // The pop-up buttons stay disabled until ShowClearPanelCoroutine has finished all its
        // reveals.
        EnablePopUpUI_Button(false);
        StartCoroutine(BlurCanvasCoroutine());
        StartCoroutine(ShowClearPanelCoroutine());
    }
    #endregion Finish

    #region PlayerTracks
    /// <summary>
    /// For each stored path, counts how many leading moves of tracks match it, stopping at the
    /// first mismatch. For example, tracks "UDL" against "UDRL" gives 2. The unlocked count can
    /// only rise. object.Equals compares the two characters by value.
    /// </summary>
    void AnalyzePlayerTracks(Level level)
    {
        int[] sameStepNumber = new int[level.stepPath.Length];

        for (int i = 0; i < level.stepPath.Length; i++)
        {
            for (int j = 0; j < level.stepCounts; j++)
            {
                if (object.Equals(tracks[j], level.stepPath[i][j]))
                {
                    sameStepNumber[i]++;
                }
                else
                {
                    break;
                }
            }
        }

        UpdateUnlockHintStepCount = false;

        // Only a better match than the current unlocked count is saved.
        if (sameStepNumber.Max() > UnlockHintStep.Instance.UnlockHintStepCount)
        {
            mostMatchedChallengeSteps = sameStepNumber.Max();
            PlayerPrefs.SetInt(mostMatchedChallengeStepsKey, mostMatchedChallengeSteps);

            // IndexOf returns the first path with the best count. For example, counts [2, 4, 4]
            // give index 1.
            mostMatchedChallengePathIndex = System.Array.IndexOf(sameStepNumber, mostMatchedChallengeSteps);
            PlayerPrefs.SetInt(mostMatchedChallengePathIndexKey, mostMatchedChallengePathIndex);

            UnlockHintStep.Instance.UnlockHintStepCount = sameStepNumber.Max();
            PlayerPrefs.SetInt(levelUnlockHintStepsKey, UnlockHintStep.Instance.UnlockHintStepCount);

            UpdateUnlockHintStepCount = true;
        }
    }

    /// <summary>
    /// Same analysis for the extra level's paths.
    /// </summary>
    void AnalyzePlayerTracks(ExtraLevel level)
    {
        int[] sameStepNumber = new int[level.stepPath.Length];

        for (int i = 0; i < level.stepPath.Length; i++)
        {
            for (int j = 0; j < level.stepCounts; j++)
            {
                if (object.Equals(tracks[j], level.stepPath[i][j]))
                {
                    sameStepNumber[i]++;
                }
                else
                {
                    break;
                }
            }
        }

        UpdateUnlockHintStepCount = false;

        if (sameStepNumber.Max() > UnlockHintStep.Instance.UnlockHintStepCount)
        {
            mostMatchedChallengeSteps = sameStepNumber.Max();
            PlayerPrefs.SetInt(mostMatchedChallengeStepsKey, mostMatchedChallengeSteps);

            mostMatchedChallengePathIndex = System.Array.IndexOf(sameStepNumber, mostMatchedChallengeSteps);
            PlayerPrefs.SetInt(mostMatchedChallengePathIndexKey, mostMatchedChallengePathIndex);

            UnlockHintStep.Instance.UnlockHintStepCount = sameStepNumber.Max();
            PlayerPrefs.SetInt(levelUnlockHintStepsKey, UnlockHintStep.Instance.UnlockHintStepCount);

            UpdateUnlockHintStepCount = true;
        }
    }

    /// <summary>
    /// Maps a stored path character to a move. Any other character does nothing.
    /// </summary>
    void GoMoveDriection(char moveDirection)
    {
        switch (moveDirection)
        {
            case 'U':
                Move(MoveDriection.Up);
                break;
            case 'D':
                Move(MoveDriection.Down);
                break;
            case 'L':
                Move(MoveDriection.Left);
                break;
            case 'R':
                Move(MoveDriection.Right);
                break;
        }
    }

    /// <summary>
    /// Greys the buttons and blocks swipes, optionally restarts, then plays the stored path
    /// characters from start to start + steps - 1, waiting for Playing before each one. For
    /// example, start 0 and steps 3 play indexes 0, 1 and 2. Afterwards it waits for Playing or
    /// Clear and restores the buttons.
    /// </summary>
    IEnumerator RunUnlockedStepsCoroutine(bool restart, int start, int steps)
    {
        ChangeButtonGroupEnabled(false);
        PublicInfo.DisableSwipeTiles = true;

        if (restart)
        {
            // The restart's generation sets Generating before its first yield, so the first wait
            // below holds until the rebuilt board is ready.
            RestartButtonHandler();
        }

        for (int i = start; i < start + steps; i++)
        {
            // Each Move sets Moving when it starts, so this wait also separates one replayed step
            // from the next.
            while (State != GameState.Playing)
            {
                yield return null;
            }

            yield return new WaitForSeconds(intervalTimeInAutoPlay);

            if (PublicInfo.IsNormalLevel)
            {
                // Uses the path chosen by the best match, stored in mostMatchedChallengePathIndex.
                GoMoveDriection(Level.level.stepPath[mostMatchedChallengePathIndex][i]);
            }
            else
            {
                GoMoveDriection(ExtraLevel.level.stepPath[mostMatchedChallengePathIndex][i]);
            }
        }

        // The last step may have cleared the level, which ends in Clear rather than Playing.
        while (State != GameState.Playing && State != GameState.Clear)
        {
            yield return null;
        }

        PublicInfo.DisableSwipeTiles = false;
        ChangeButtonGroupEnabled(true);

        // ChangeButtonGroupEnabled re-enabled the hint button, so it is greyed again once every
        // challenge step is unlocked.
        if (UnlockHintStep.Instance.UnlockHintStepCount == ChallengeStepCounter.Instance.ChallengeStepCount)
        {
            ChangeButtonColorAndEnabled(hintNextStepButtonObject, disableColor, false);
        }
    }
    #endregion PlayerTracks
}
