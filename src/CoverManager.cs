/*
 * Runs the title screen. On the first load it plays a scripted demo on a six-cell row, then it
 * handles the menu panels, the store, the extra-level purchase and unlock popups, the sound toggle
 * and the outbound page links. In the demo a blueprint row sets each tile's Number. Pooled objects
 * are created for the non-empty cells. A move first recomputes every Number in MakeRowMoveLeft or
 * MakeRowMoveRight, then animates the objects to their target cells, merges objects that overlap,
 * and zeroes any matched triplet in Eliminate. Coroutines share running counters and the State
 * field, and the callers poll these to know when each phase has finished. State moves from
 * Generating to Playing, then Moving, then Eliminating, and ends on Playing or Clear.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Lean.Localization;
using ExtensionMethods;

public class CoverManager : MonoBehaviour
{
    /// <summary>
    /// Seconds to wait on first load after the title and panel are reset and before the board is
    /// initialized and the title starts fading in.
    /// </summary>
    [Range(0f, 1f)]
    public float waitBeforeSwipeTitleIn;
    /// <summary>
    /// Pause after the title reaches its Center state and before the first blueprint row is
    /// generated.
    /// </summary>
    [Range(0f, 1f)]
    public float waitBeforeGenerateTile;
    /// <summary>
    /// Pause after each non-empty cell's object appears, so the cells pop in one by one in shuffled
    /// order.
    /// </summary>
    [Range(0f, 1f)]
    public float waitBetweenGenerateTile;
    /// <summary>
    /// Extra pause taken just before the last cell of a generation pass is counted down, so anyone
    /// polling notGenerateTileCount waits this long as well. Start also waits this long before the
    /// second scripted move.
    /// </summary>
    [Range(0f, 1f)]
    public float waitAfterGenerateTile;
    /// <summary>
    /// Base Lerp fraction per frame in TileMoveAnimationCoroutine. Each frame adds 0.01 to it, so
    /// the step keeps growing until Lerp, which clamps at 1, lands on the target.
    /// </summary>
    [Range(0f, 1f)]
    public float moveFraction;
    /// <summary>
    /// Distance under which two positions count as the same cell. It ends a move animation and
    /// pairs an arriving object with the object it merges into.
    /// </summary>
    [Range(0f, 5f)]
    public float distBetweenStartAndTarget;
    /// <summary>
    /// Delay before each scripted demo move runs.
    /// </summary>
    [Range(0f, 1f)]
    public float intervalTimeInAutoPlay;
    /// <summary>
    /// Pause after the demo row clears and its objects go back to the pool, before the title slides
    /// up.
    /// </summary>
    [Range(0f, 1f)]
    public float waitAfterElimination;
    /// <summary>
    /// Pause after an ad or a purchase reports it is done, before the result flags are read and the
    /// hint point text is refreshed.
    /// </summary>
    [Range(0f, 1f)]
    public float waitForUpdateHintPoint;

    /// <summary>
    /// Pooled objects for movable cells, indexed by column. An entry is null where a column shows
    /// no movable object.
    /// </summary>
    GameObject[] allMovableTileObjects = new GameObject[6];
    /// <summary>
    /// Pooled objects for fixed cells, that is cells whose Number is from -10 to -5, indexed by
    /// column.
    /// </summary>
    GameObject[] allFixedTileObjects = new GameObject[6];
    /// <summary>
    /// Scratch array filled by MakeRowMoveLeft or MakeRowMoveRight: for each column, the object
    /// that should sit there after the move. MoveCoroutine copies it into allMovableTileObjects
    /// only after the animations, which still index objects by their old columns.
    /// </summary>
    GameObject[] cacheAllMovableTileObjects = new GameObject[6];

    /// <summary>
    /// Full-screen panel shown behind popups. Its image alpha rises while the blur ramps up.
    /// </summary>
    GameObject airWallPanel;

    GameObject movableTileObjects;
    GameObject fixedTileObjects;

    /// <summary>
    /// The board row ordered by column. InitializeAllTiles fills it from allTilesOneDim, using each
    /// tile's indCol.
    /// </summary>
    Tile[] allTiles = new Tile[6];
    Tile[] allTilesOneDim;

    /// <summary>
    /// The same six tiles in column order. The generator reads and writes Numbers through this
    /// list.
    /// </summary>
    List<Tile> tileListInBoard = new List<Tile>();
    /// <summary>
    /// Tiles found by CheckRowTileRelevance. Eliminate zeroes them and empties the list.
    /// </summary>
    List<Tile> matchedTiles = new List<Tile>();
    /// <summary>
    /// Copy of the blueprint row being generated. It is cleared at the end of each generation pass.
    /// </summary>
    List<int> numberListInBluePrint = new List<int>();
    /// <summary>
    /// Cell indices shuffled to set the order in which cells are generated.
    /// </summary>
    List<int> numberList = new List<int>();

    /// <summary>
    /// Phase of the demo board. Start and RunCoroutine poll it to order their steps.
    /// </summary>
    public GameState State;

    /// <summary>
    /// Two rows of six cell values, one per column. GenerateAndRunCoroutine uses row 0 and Start
    /// uses row 1 after the first move. Row 0 puts a 1 in columns 0 and 2 and leaves the rest
    /// empty.
    /// </summary>
    int[][] bluePrint = new int[][]
    {
        new int[] {1, 0, 1, 0, 0, 0},
        new int[] {2, 0, 0, -4, 0, 1}
    };

    /// <summary>
    /// Alpha byte of the air wall image. It rises by 10 on each frame of the blur ramp.
    /// </summary>
    byte airWallPanelImageAlpha;
    /// <summary>
    /// Cells in the current generation pass that are not yet processed. It is set to six before a
    /// pass and counted down once per cell, whether the cell changes or is skipped.
    /// </summary>
    int notGenerateTileCount;
    /// <summary>
    /// The move, merge and eliminate counters are each raised by a coroutine before its first yield
    /// and lowered when that coroutine ends. MoveCoroutine polls them once per frame and moves on
    /// at zero.
    /// </summary>
    int tileMoveAnimationCoroutineRunningCount;
    int tileMergeAnimationCoroutineRunningCount;
    int eliminateAndDestroyObjectCoroutineCount;

    /// <summary>
    /// Scripted demo moves, one character per RunCoroutine call, read as path[index].
    /// GoMoveDriection maps U, D, L and R to directions.
    /// </summary>
    string path = "LR";

    Canvas mainCanvas;
    Canvas popCanvas;

    /// <summary>
    /// Totals summed from saved per-level keys by UpdateClearChallengeTotalRatioText. Start's
    /// unlock check reads the main-level totals.
    /// </summary>
    int totalSteps;
    int totalClearCount;
    int totalChallengeAchieveCount;
    int totalStepsOfExtraLevel_01;
    int totalClearCountOfExtraLevel_01;
    int totalChallengeAchieveCountOfExtraLevel_01;

    /// <summary>
    /// Indexed by the moving tile's original column: the transform of the cell it starts from and
    /// the cell it ends on. Both arrays are recreated on every move, so a null end entry means that
    /// column's object does not move.
    /// </summary>
    Transform[] startPosition;
    Transform[] endPosition;

    /// <summary>
    /// RunIsOver turns true when a scripted move has settled. MoveComplete turns true once the move
    /// and merge animations are done.
    /// </summary>
    bool RunIsOver;
    bool MoveComplete;
    /// <summary>
    /// Set by CheckRowTileRelevance when any triplet matches, and reset by MoveCoroutine after
    /// Eliminate.
    /// </summary>
    bool WereTilesMatch;
    /// <summary>
    /// Set by OnApplicationPause. OpenFacebookPageCoroutine uses it to tell whether the app link
    /// took the player out of the game.
    /// </summary>
    bool LeftApp;

    UnityStandardAssets.ImageEffects.BlurOptimized blurOptimized;

    /// <summary>
    /// Scratch references reused by GenerateTileObject and UpdateTileObject. They point at the
    /// parts of whichever object was handled last.
    /// </summary>
    Image prefabTileImage;
    Image prefabMarkedCellImage;
    Image prefabStateMark;
    Image airPanelImage;
    Image soundButtonImage;

    Text clearChallengeTotalRatio;
    Text clearChallengeTotalRatioOfExtraLevel_01;
    Text currentProgressLevel;
    Text playerHintPointsText;
    Text priceOf20HintPointsText;
    Text priceOf50HintPointsText;
    Text priceOf100HintPointsText;
    Text priceOfExtraLevel_01_Text;
    Text receiveMessageText;
    Text purchaseExtraLevel_01_DescriptionText;

    Animator animPanel;
    Animator animTitleText;
    Animator animClearChallengeTotalRatioText;
    Animator animClearChallengeTotalRatioOfExtraLevel_01_Text;
    Animator animMainPanel;
    Animator animStorePanel;
    Animator animReceivePanel;
    Animator animCreditsPanel;
    Animator animWallColorPanel;
    Animator animLanguagePanel;
    Animator animExtraLevelsPanel;
    Animator animPurchaseExtraLevel_01_Panel;
    Animator animExtraLevel01UnlockedPanel;

    /// <summary>
    /// App and web links to the page, both built in Awake from facebookPageID.
    /// </summary>
    string facebookAddress;
    string facebookApp;
    string facebookPageID = "YOUR_FACEBOOK_PAGE_ID";

    /// <summary>
    /// Caches scene references by object name. GameObject.Find returns null for a name that is
    /// missing or inactive, so every named object must exist and be active when Awake runs, or the
    /// GetComponent call throws a NullReferenceException.
    /// </summary>
    private void Awake()
    {
        Application.targetFrameRate = PublicInfo.AllFrameRate;
        mainCanvas = GameObject.Find("Canvas").GetComponent<Canvas>();
        popCanvas = GameObject.Find("PopCanvas").GetComponent<Canvas>();
        blurOptimized = GameObject.Find("MainCamera").GetComponent<UnityStandardAssets.ImageEffects.BlurOptimized>();

        // Every Tile in the scene, in no set order. InitializeAllTiles indexes a six-slot array by
        // indCol, so each tile's indCol must lie in 0 to 5.
        allTilesOneDim = FindObjectsOfType<Tile>();

        fixedTileObjects = GameObject.Find("FixedTileObjects");
        movableTileObjects = GameObject.Find("MovableTileObjects");
        airWallPanel = GameObject.Find("AirWallPanel");

        clearChallengeTotalRatio = GameObject.Find("ClearChallengeTotalRatioText").GetComponent<Text>();
        clearChallengeTotalRatioOfExtraLevel_01 = GameObject.Find("ClearChallengeTotalRatioOfExtraLevel_01_Text").GetComponent<Text>();
        currentProgressLevel = GameObject.Find("CurrentProgressLevelText").GetComponent<Text>();
        playerHintPointsText = GameObject.Find("PlayerHintPointsText").GetComponent<Text>();
        priceOf20HintPointsText = GameObject.Find("PriceOf20HintPointsText").GetComponent<Text>();
        priceOf50HintPointsText = GameObject.Find("PriceOf50HintPointsText").GetComponent<Text>();
        priceOf100HintPointsText = GameObject.Find("PriceOf100HintPointsText").GetComponent<Text>();
        priceOfExtraLevel_01_Text = GameObject.Find("PriceOfExtraLevel_01_Text").GetComponent<Text>();
        receiveMessageText = GameObject.Find("ReceiveMessageText").GetComponent<Text>();
        purchaseExtraLevel_01_DescriptionText = GameObject.Find("PurchaseExtraLevel_01_Panel/DescriptionText").GetComponent<Text>();

        animPanel = GameObject.Find("Panel").GetComponent<Animator>();
        animTitleText = GameObject.Find("TitleText").GetComponent<Animator>();
        animClearChallengeTotalRatioText = GameObject.Find("ClearChallengeTotalRatioText").GetComponent<Animator>();
        animClearChallengeTotalRatioOfExtraLevel_01_Text = GameObject.Find("ClearChallengeTotalRatioOfExtraLevel_01_Text").GetComponent<Animator>();
        animMainPanel = GameObject.Find("MainPanel").GetComponent<Animator>();
        animStorePanel = GameObject.Find("StorePanel").GetComponent<Animator>();
        animReceivePanel = GameObject.Find("ReceivePanel").GetComponent<Animator>();
        animCreditsPanel = GameObject.Find("CreditsPanel").GetComponent<Animator>();
        animWallColorPanel = GameObject.Find("WallColorPanel").GetComponent<Animator>();
        animLanguagePanel = GameObject.Find("LanguagePanel").GetComponent<Animator>();
        animExtraLevelsPanel = GameObject.Find("ExtraLevelsPanel").GetComponent<Animator>();
        animPurchaseExtraLevel_01_Panel = GameObject.Find("PurchaseExtraLevel_01_Panel").GetComponent<Animator>();
        animExtraLevel01UnlockedPanel = GameObject.Find("ExtraLevel01UnlockedPanel").GetComponent<Animator>();

        soundButtonImage = GameObject.Find("SoundButton").GetComponent<Image>();
        airPanelImage = airWallPanel.GetComponent<Image>();

        facebookAddress = "https://facebook.com/" + facebookPageID;
        facebookApp = "fb://page/" + facebookPageID;
    }

    /// <summary>
    /// Runs as a coroutine. It restores the audio setting and the totals, plays the demo on first
    /// load or slides the panel in otherwise, then checks and shows the extra level unlock.
    /// </summary>
    IEnumerator Start()
    {
        // A missing key defaults to 1, so sound is on at first launch. Writing the key back means
        // the GetInt without a default in SwitchAudioListenerButtonHandler finds it.
        if (PlayerPrefs.GetInt("AudioListenerVolume", 1) == 1)
        {
            PlayerPrefs.SetInt("AudioListenerVolume", 1);
            soundButtonImage.sprite = SoundButtonSprite.instance.unmuteSprite;
            AudioListener.volume = 1f;
        }
        else
        {
            soundButtonImage.sprite = SoundButtonSprite.instance.muteSprite;
            AudioListener.volume = 0f;
        }

        // The extra level unlock check at the end of Start reads the totals computed here.
        UpdateClearChallengeTotalRatioText();
        currentProgressLevel.text = PlayerPrefs.GetInt("CurrentProgressLevel", 1).ToString();
        // A first launch starts with 10 hint points. Writing the value back stores the key even
        // when it came from the default.
        PlayerHintPoints.PlayerHintPointsNumber = PlayerPrefs.GetInt("PlayerHintPoints", 10);
        PlayerPrefs.SetInt("PlayerHintPoints", PlayerHintPoints.PlayerHintPointsNumber);
        // Starts unblurred, with the overlay canvas, no air wall and the popup canvas hidden.
        // BlurCanvasCoroutine and UndoBlurCanvas switch these same settings.
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        blurOptimized.enabled = false;
        airWallPanel.SetActive(false);
        popCanvas.enabled = false;
        animCreditsPanel.Play("OutIdle");
        animWallColorPanel.Play("OutIdle");
        animLanguagePanel.Play("OutIdle");
        animExtraLevelsPanel.Play("OutIdle");

        // First-load branch: run the scripted demo before the menu appears.
        if (PublicInfo.FirstLoadCover == true)
        {
            animTitleText.Play("OutIdle");
            animPanel.Play("Idle");
            animClearChallengeTotalRatioText.Play("Disappeared");
            animClearChallengeTotalRatioOfExtraLevel_01_Text.Play("Disappeared");
            animMainPanel.Play("OutIdle");

            yield return new WaitForSeconds(waitBeforeSwipeTitleIn);

            // This must run before generation, because the generator reads tileListInBoard, which
            // stays empty until this call.
            InitializeAllTiles();
            animTitleText.Play("CenterFadeIn");
            // Polls each frame until the title's fade-in reaches the Center state.
            while (!animTitleText.GetCurrentAnimatorStateInfo(0).IsName("Center"))
            {
                yield return null;
            }

            yield return new WaitForSeconds(waitBeforeGenerateTile);
            StartCoroutine(GenerateAndRunCoroutine());

            // GenerateAndRunCoroutine sets Playing only after every cell has been generated, so
            // the first move never starts on a half-built row.
            while (State != GameState.Playing)
            {
                yield return null;
            }

            // Move 'L' on the row [1,0,1,0,0,0]: the right 1 slides left and merges into the left
            // 1, which leaves [2,0,0,0,0,0].
            StartCoroutine(RunCoroutine(0));

            while (RunIsOver != true)
            {
                yield return null;
            }

            // Generation uses blueprint 1 on the row already changed by the first move. Cells that
            // already match keep their objects. The count is set first, as in GenerateAndRunCoroutine,
            // so the wait below lasts until the whole row is generated.
            notGenerateTileCount = allTiles.Length;
            // After this pass the row reads [2,0,0,-4,0,1]. Column 0 already held 2, so its object
            // is kept.
            StartCoroutine(GenerateTilesAndTileObjectsCoroutine(1));

            while (notGenerateTileCount > 0)
            {
                yield return null;
            }

            yield return new WaitForSeconds(waitAfterGenerateTile);
            // Move 'R' turns [2,0,0,-4,0,1] into [0,0,0,2,-4,1]. The -4 between 2 and 1 matches,
            // all three cells are zeroed, no movable tile is left, and State becomes Clear.
            StartCoroutine(RunCoroutine(1));

            while (State != GameState.Clear)
            {
                yield return null;
            }

            // Returns any demo objects still out, such as the fixed-cell entries, to the pool.
            BackAllTileObjectsToPool();

            yield return new WaitForSeconds(waitAfterElimination);
            animTitleText.Play("CenterToTop");
            AdmobManager.Instance.RequestBanner();

            while (!animTitleText.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                yield return null;
            }
            animClearChallengeTotalRatioText.Play("FadeIn");
            animClearChallengeTotalRatioOfExtraLevel_01_Text.Play("FadeIn");
            animMainPanel.Play("SwipeInFromBottom");
            // Waits until the main panel and both ratio texts have all reached Idle before the
            // theme music starts.
            while (!animMainPanel.GetCurrentAnimatorStateInfo(0).IsName("Idle") || 
                   !animClearChallengeTotalRatioText.GetCurrentAnimatorStateInfo(0).IsName("Idle") ||
                   !animClearChallengeTotalRatioOfExtraLevel_01_Text.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            {
                yield return null;
            }

            AudioManager.Instance.PlaySound("Theme");

            // Later loads of this scene, while the flag stays false, take the else branch and skip
            // the demo.
            PublicInfo.FirstLoadCover = false;
        }
        else
        {
            animPanel.Play("SwipeInFromLeft");
        }

        // Waits one frame first. An Animator only reports the state chosen by Play after its next
        // update, so polling at once could see the old Idle state.
        yield return null;
        while (!animPanel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }

        // Grants the license when both sums equal 100, that is, when the saved clear and goal
        // values over levels 1 to 100 add up to 100 each.
        if (PlayerPrefs.GetInt("LicenseOfExtraLevel01", 0) == 0 && totalClearCount == 100 && totalChallengeAchieveCount == 100)
        {
            PlayerPrefs.SetInt("LicenseOfExtraLevel01", 1);
        }

        // Shows the unlock popup only once. The flag is stored before the popup starts, so later
        // loads skip it.
        if (PlayerPrefs.GetInt("AlreadyShowUnlockExtraLevel01", 0) == 0 &&
            PlayerPrefs.GetInt("LicenseOfExtraLevel01", 0) == 1)
        {
            PlayerPrefs.SetInt("AlreadyShowUnlockExtraLevel01", 1);
            StartCoroutine(BlurCanvasCoroutine());
            StartCoroutine(ShowExtraLevel_01_UnlockedPanelCoroutine());
        }
    }

    /// <summary>
    /// Adds the stored value of every clear key and goal key for levels 1 to 100. It also adds the
    /// extra level keys for levels 1 to 50. Because the totals only accumulate, this is called once
    /// per scene load, from Start.
    /// </summary>
    void UpdateClearChallengeTotalRatioText()
    {
        for (int i = 1; i <= 100; i++)
        {
            totalClearCount += PlayerPrefs.GetInt(string.Format("Level_{0}_Clear", i), 0);
            totalChallengeAchieveCount += PlayerPrefs.GetInt(string.Format("Level_{0}_Goal", i), 0);

            if (i <= 50)
            {
                totalClearCountOfExtraLevel_01 += PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Clear", i), 0);
                totalChallengeAchieveCountOfExtraLevel_01 += PlayerPrefs.GetInt(string.Format("Extra_Level_01_{0}_Goal", i), 0);
            }
        }
        // For example, 37 cleared levels and 12 met goals read "37/12/100".
        clearChallengeTotalRatio.text = string.Format("{0}/{1}/{2}", totalClearCount, totalChallengeAchieveCount, 100);
        clearChallengeTotalRatioOfExtraLevel_01.text = string.Format("{0}/{1}/{2}", totalClearCountOfExtraLevel_01, totalChallengeAchieveCountOfExtraLevel_01, 50);
    }

    /// <summary>
    /// Opens the store popup over a blurred canvas, then fills in the hint point count and the
    /// prices.
    /// </summary>
    public void PopUpStorePanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(BlurCanvasCoroutine());
        StartCoroutine(ShowStorePanelCoroutine());
        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);

        // Any exception while reading the product metadata falls back to fixed price strings.
        try
        {
            priceOf20HintPointsText.text = string.Format("{0} {1}", IAPManager.prod20HintPointsMetadata.localizedPrice, IAPManager.prod20HintPointsMetadata.isoCurrencyCode);
            priceOf50HintPointsText.text = string.Format("{0} {1}", IAPManager.prod50HintPointsMetadata.localizedPrice, IAPManager.prod50HintPointsMetadata.isoCurrencyCode);
            priceOf100HintPointsText.text = string.Format("{0} {1}", IAPManager.prod100HintPointsMetadata.localizedPrice, IAPManager.prod100HintPointsMetadata.isoCurrencyCode);
        }
        catch
        {
            priceOf20HintPointsText.text = "0.99 USD";
            priceOf50HintPointsText.text = "1.99 USD";
            priceOf100HintPointsText.text = "2.99 USD";
        }
    }

    public void CloseStorePanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(CloseStorePanelAndUndoBlurCanvasCoroutine());
    }

    public void CloseExtraLevel_01_UnlockedPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(CloseExtraLevel_01_UnlockedPanelAndUndoBlurCanvasCoroutine());
    }

    public void ClosePurchaseExtraLevel_01_PanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(ClosePurchaseExtraLevel_01_PanelAndUndoBlurCanvasCoroutine());
    }

    /// <summary>
    /// Hides any earlier reward message before the ad starts.
    /// </summary>
    public void WatchRewardedAdButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        animReceivePanel.Play("OutIdle");
        StartCoroutine(WatchRewardedAdAndGetHintPointsCoroutine());
    }

    /// <summary>
    /// Plays a rewarded ad and polls AdIsOnPlaying until it clears. After waitForUpdateHintPoint it
    /// shows the new hint point count and a message, but only if AdWasFinished is set.
    /// </summary>
    IEnumerator WatchRewardedAdAndGetHintPointsCoroutine()
    {
        AdmobManager.Instance.ShowRewardBasedVideo();
        while (PublicInfo.AdIsOnPlaying) { yield return null; }

        yield return new WaitForSeconds(waitForUpdateHintPoint);

        if (PublicInfo.AdWasFinished == true)
        {
            playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);
            // The message is formatted with a fixed 5.
            receiveMessageText.text = string.Format(LeanLocalization.GetTranslationText("ReceiveMessageText"), 5);
            animReceivePanel.Play("ShowMessage");
        }
    }

    /// <summary>
    /// StopAllCoroutines stops every coroutine on this component, including a pending ad or
    /// purchase wait, before the new purchase starts.
    /// </summary>
    public void BuyHintPointsButtonHandler(int hintPoints)
    {
        AudioManager.Instance.PlaySound("Click");
        animReceivePanel.Play("OutIdle");
        StopAllCoroutines();
        StartCoroutine(BuyAndGetHintPointsCoroutine(hintPoints));
    }

    /// <summary>
    /// Starts the purchase that matches the amount, then polls IsOnBuying. After
    /// waitForUpdateHintPoint it shows the new hint point count and a message when SuccessPurchase
    /// is set.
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

            // Amounts other than 20, 50 and 100 start no purchase, but they still go through the
            // wait and the SuccessPurchase check below.
            default:
                break;
        }

        while (PublicInfo.IsOnBuying) { yield return null; }

        yield return new WaitForSeconds(waitForUpdateHintPoint);

        if (PublicInfo.SuccessPurchase == true)
        {
            playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);
            receiveMessageText.text = string.Format(LeanLocalization.GetTranslationText("ReceiveMessageText"), hintPoints);
            animReceivePanel.Play("ShowMessage");
        }
    }

    /// <summary>
    /// Opens the purchase popup only while the license is missing. When the extra level is already
    /// licensed, this does nothing.
    /// </summary>
    public void CheckExtraLevel01License()
    {
        if (PlayerPrefs.GetInt("LicenseOfExtraLevel01", 0) == 0)
        {
            StartCoroutine(BlurCanvasCoroutine());
            StartCoroutine(ShowPurchaseExtraLevel_01_PanelCoroutine());
        }
    }

    /// <summary>
    /// Like BuyHintPointsButtonHandler, this stops all of this component's coroutines before the
    /// purchase starts.
    /// </summary>
    public void PurchaseExtraLevel01ButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StopAllCoroutines();
        StartCoroutine(PurchaseExtraLevel01Coroutine());
    }

    /// <summary>
    /// The result is read as soon as IsOnBuying clears, with no waitForUpdateHintPoint delay.
    /// </summary>
    IEnumerator PurchaseExtraLevel01Coroutine()
    {
        IAPManager.Instance.BuyExtraLevel01();

        while (PublicInfo.IsOnBuying) { yield return null; }

        if (PublicInfo.SuccessPurchase == true)
        {
            animPurchaseExtraLevel_01_Panel.Play("Disappear");
            while (!animPurchaseExtraLevel_01_Panel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
            {
                yield return null;
            }
            // The blur and the popup canvas stay on while the purchase popup is swapped for the
            // unlock popup. Setting the flag keeps Start from showing the unlock popup again.
            StartCoroutine(ShowExtraLevel_01_UnlockedPanelCoroutine());
            PlayerPrefs.SetInt("AlreadyShowUnlockExtraLevel01", 1);
        }
    }

    public void RestoreButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(RestoreCoroutine());
    }

    /// <summary>
    /// Yields one frame before polling IsRestoring, then waits 0.5 seconds more before reading the
    /// license.
    /// </summary>
    IEnumerator RestoreCoroutine()
    {
        IAPManager.Instance.RestorePurchases();
        yield return null;
        while (PublicInfo.IsRestoring == true)
        {
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);

        // The unlock popup is shown only when the restore has set the license and it has not been
        // shown before. GetInt without a default reads a missing key as 0.
        if (PlayerPrefs.GetInt("AlreadyShowUnlockExtraLevel01") == 0 && 
            PlayerPrefs.GetInt("LicenseOfExtraLevel01") == 1)
        {
            animPurchaseExtraLevel_01_Panel.Play("Disappear");
            while (!animPurchaseExtraLevel_01_Panel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
            {
                yield return null;
            }
            StartCoroutine(ShowExtraLevel_01_UnlockedPanelCoroutine());
            PlayerPrefs.SetInt("AlreadyShowUnlockExtraLevel01", 1);
        }
    }

    public void SwitchAudioListenerButtonHandler()
    {
        // A missing key reads as 0 here and takes the Off branch. Start always writes the key
        // first.
        if (PlayerPrefs.GetInt("AudioListenerVolume") == 1) // On
        {
            soundButtonImage.sprite = SoundButtonSprite.instance.muteSprite;
            PlayerPrefs.SetInt("AudioListenerVolume", 0);
            AudioListener.volume = 0f;
        }
        else // Off
        {
            soundButtonImage.sprite = SoundButtonSprite.instance.unmuteSprite;
            PlayerPrefs.SetInt("AudioListenerVolume", 1);
            AudioListener.volume = 1f;
        }
    }

    /// <summary>
    /// Swipes the outgoing panel out and waits for its OutIdle state. It then adjusts the title and
    /// ratio texts and swipes the incoming panel in. The handlers below always pair the main panel
    /// with one other panel.
    /// </summary>
    IEnumerator SwitchPanelCoroutine(Animator outAnim, Animator inAnim)
    {
        outAnim.Play("SwipeOutToRight");
        while (!outAnim.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }

        // Leaving the main panel hides the ratio texts and lowers the title. Leaving any other
        // panel brings them back.
        if (outAnim == animMainPanel)
        {
            animClearChallengeTotalRatioText.Play("FadeOut");
            animClearChallengeTotalRatioOfExtraLevel_01_Text.Play("FadeOut");
            animTitleText.Play("MoveDown");
        }
        else
        {
            animClearChallengeTotalRatioText.Play("FadeIn");
            animClearChallengeTotalRatioOfExtraLevel_01_Text.Play("FadeIn");
            animTitleText.Play("MoveUp");
        }

        inAnim.Play("SwipeInFromRight");
    }

    public void SwicthToLanguagePanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animMainPanel, animLanguagePanel));
    }

    public void SwitchLanguageToMainPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animLanguagePanel, animMainPanel));
    }

    public void SwitchToWallColorPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animMainPanel, animWallColorPanel));
    }

    public void SwitchWallColorToMainPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animWallColorPanel, animMainPanel));
    }

    public void SwitchToCreditsPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animMainPanel, animCreditsPanel));
    }

    public void SwitchCreditsToMainPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animCreditsPanel, animMainPanel));
    }

    public void SwitchToExtraLevelsPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animMainPanel, animExtraLevelsPanel));
    }
    public void SwitchExtraLevelsToMainPanelButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(SwitchPanelCoroutine(animExtraLevelsPanel, animMainPanel));
    }

    public void OpenFacebookPageButtonHandler()
    {
        AudioManager.Instance.PlaySound("Click");
        StartCoroutine(OpenFacebookPageCoroutine());
    }

    /// <summary>
    /// Tries the app link first. If the app does not pause within one second, it opens the web link
    /// instead.
    /// </summary>
    IEnumerator OpenFacebookPageCoroutine()
    {
        // Cleared first, so a pause from an earlier visit does not count.
        LeftApp = false;
        Application.OpenURL(facebookApp);
        yield return new WaitForSeconds(1f);
        // When OnApplicationPause has not run during the wait, the app link is taken as unhandled.
        if (LeftApp == false)
        {
            Application.OpenURL(facebookAddress);
        }
    }

    /// <summary>
    /// Any call marks the app as left. OpenFacebookPageCoroutine reads the flag after its
    /// one-second wait.
    /// </summary>
    void OnApplicationPause()
    {
        LeftApp = true;
    }

    public void RateButtonHandler()
    {
        Application.OpenURL("market://details?id=com.RenreRex.Game1121");
    }

    /// <summary>
    /// Switches the main canvas to camera space so the camera's blur effect covers the UI. It then
    /// raises the blur size by 0.5 and the air wall alpha by 10 each frame. Going from 0 to 4 takes
    /// 8 frames, and the alpha ends at 80 out of 255.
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
    /// Undoes the blur at once, with no animation. The close coroutines call it after their popup
    /// has disappeared.
    /// </summary>
    void UndoBlurCanvas()
    {
        blurOptimized.enabled = false;
        mainCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
        airWallPanel.SetActive(false);
    }

    /// <summary>
    /// Forces the other popups to OutIdle so only the store shows, plays Appear, and waits one
    /// frame before polling for Idle.
    /// </summary>
    IEnumerator ShowStorePanelCoroutine()
    {
        playerHintPointsText.text = string.Format(LeanLocalization.GetTranslationText("PlayerHintPointsText"), PlayerHintPoints.PlayerHintPointsNumber);
        popCanvas.enabled = true;
        animReceivePanel.Play("OutIdle");
        animPurchaseExtraLevel_01_Panel.Play("OutIdle");
        animExtraLevel01UnlockedPanel.Play("OutIdle");
        animStorePanel.Play("Appear");
        yield return null;
        while (!animStorePanel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }
    }

    /// <summary>
    /// Keeps the popup canvas and the blur until Disappear reaches OutIdle, so the panel stays
    /// visible while it animates out.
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
    }

    IEnumerator ShowPurchaseExtraLevel_01_PanelCoroutine()
    {
        // Best-fit text sizing is turned on only for English and German.
        if (LeanLocalization.CurrentLanguage == "English" ||
            LeanLocalization.CurrentLanguage == "German")
        {
            purchaseExtraLevel_01_DescriptionText.resizeTextForBestFit = true;
        }
        else
        {
            purchaseExtraLevel_01_DescriptionText.resizeTextForBestFit = false;
        }

        // Same fallback as the store: any exception reading the metadata shows a fixed price.
        try
        {
            priceOfExtraLevel_01_Text.text = string.Format("{0} {1}", IAPManager.prodUnlockExtraLevel_01_Metadata.localizedPrice, IAPManager.prodUnlockExtraLevel_01_Metadata.isoCurrencyCode);
        }
        catch
        {
            priceOfExtraLevel_01_Text.text = "0.99 USD";
        }

        popCanvas.enabled = true;
        animReceivePanel.Play("OutIdle");
        animStorePanel.Play("OutIdle");
        animExtraLevel01UnlockedPanel.Play("OutIdle");
        animPurchaseExtraLevel_01_Panel.Play("Appear");
        yield return null;
        while (!animPurchaseExtraLevel_01_Panel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }
    }

    IEnumerator ClosePurchaseExtraLevel_01_PanelAndUndoBlurCanvasCoroutine()
    {
        animPurchaseExtraLevel_01_Panel.Play("Disappear");
        while (!animPurchaseExtraLevel_01_Panel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }
        popCanvas.enabled = false;
        UndoBlurCanvas();
    }

    /// <summary>
    /// Hides the other popups and plays Appear. PurchaseExtraLevel01Coroutine and RestoreCoroutine
    /// also call it without a blur of their own, because their blur is already on.
    /// </summary>
    IEnumerator ShowExtraLevel_01_UnlockedPanelCoroutine()
    {
        popCanvas.enabled = true;
        animReceivePanel.Play("OutIdle");
        animStorePanel.Play("OutIdle");
        animPurchaseExtraLevel_01_Panel.Play("OutIdle");
        animExtraLevel01UnlockedPanel.Play("Appear");
        yield return null;
        while (!animExtraLevel01UnlockedPanel.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
        {
            yield return null;
        }
    }

    IEnumerator CloseExtraLevel_01_UnlockedPanelAndUndoBlurCanvasCoroutine()
    {
        animExtraLevel01UnlockedPanel.Play("Disappear");
        while (!animExtraLevel01UnlockedPanel.GetCurrentAnimatorStateInfo(0).IsName("OutIdle"))
        {
            yield return null;
        }
        popCanvas.enabled = false;
        UndoBlurCanvas();
    }

    /// <summary>
    /// Resets every tile to 0 and places it by column. tileListInBoard is appended to and never
    /// cleared, so this is called once per load, in Start's first-load branch.
    /// </summary>
    void InitializeAllTiles()
    {
        for (int i = 0; i < allTilesOneDim.Length; i++)
        {
            allTilesOneDim[i].Number = 0;
            allTiles[allTilesOneDim[i].indCol] = allTilesOneDim[i];
        }

        for (int i = 0; i < 6; i++)
        {
            tileListInBoard.Add(allTiles[i]);
        }
    }

    /// <summary>
    /// Fills numberList with 0 up to length - start - 1. For (0, 6) that is 0 to 5. When start is
    /// not less than length, the list ends up empty.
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
    /// Takes an object from the pool under the given parent. It copies the tile's position, size,
    /// and the sprite and colour of its three images, so the object looks exactly like the tile's
    /// cell.
    /// </summary>
    GameObject GenerateTileObject(Tile tile, GameObject parent)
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
    /// Copies the sprites and colours of tile[i] onto an existing object, without changing its
    /// position. It returns the same object.
    /// </summary>
    GameObject UpdateTileObject(GameObject go, Tile[] tile, int i)
    {
        prefabTileImage = go.GetComponent<Image>();
        prefabMarkedCellImage = go.transform.Find("MarkedCell").GetComponent<Image>();
        prefabStateMark = go.transform.Find("MarkedCell/StateMark").GetComponent<Image>();
        prefabTileImage.sprite = tile[i].TileImage.sprite;
        prefabTileImage.color = tile[i].TileImage.color;
        prefabMarkedCellImage.sprite = tile[i].MarkedCellImage.sprite;
        prefabMarkedCellImage.color = tile[i].MarkedCellImage.color;
        prefabStateMark.sprite = tile[i].StateMark.sprite;
        prefabStateMark.color = tile[i].StateMark.color;

        return go;
    }

    /// <summary>
    /// Returns every movable and fixed object to the pool and clears both arrays.
    /// </summary>
    void BackAllTileObjectsToPool()
    {
        for (int i = 0; i < 6; i++)
        {
            if (allMovableTileObjects[i] != null)
            {
                TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                allMovableTileObjects[i] = null;
            }

            if (allFixedTileObjects[i] != null)
            {
                TileObjectPool.instance.BackToPool(allFixedTileObjects[i]);
                allFixedTileObjects[i] = null;
            }
        }
    }

    /// <summary>
    /// Sets Generating and builds row 0 of the blueprint, then sets Playing once
    /// notGenerateTileCount reaches zero. RunCoroutine polls for Playing to start its move.
    /// </summary>
    IEnumerator GenerateAndRunCoroutine()
    {
        State = GameState.Generating;
        notGenerateTileCount = allTiles.Length;
        // 每次開始生成時，index都將從0開始以第0個藍圖生成版圖
        StartCoroutine(GenerateTilesAndTileObjectsCoroutine(0));

        while (notGenerateTileCount > 0)
        {
            yield return null;
        }

        State = GameState.Playing;
    }

    /// <summary>
    /// Applies one blueprint row cell by cell, in random order. Cells that already hold the
    /// blueprint value are skipped. Changed cells get their new Number and, if they are non-empty,
    /// a new pooled object that plays Appear. Every cell counts notGenerateTileCount down by one.
    /// </summary>
    IEnumerator GenerateTilesAndTileObjectsCoroutine(int index)
    {
        AudioManager.Instance.PlaySound("Click");

        for (int i = 0; i < allTiles.Length; i++)
        {
            numberListInBluePrint.Add(bluePrint[index][i]);
        }

        GenerateNumberList(0, 6);
        numberList.Shuffle();

        for (int i = 0; i < numberList.Count; i++)
        {
            int _index = numberList[i];
            // For example, a tile already holding 2 where the blueprint has 2 keeps its object and
            // Number.
            if (tileListInBoard[_index].Number == numberListInBluePrint[_index])
            {
                // Before the last cell is counted, it waits waitAfterGenerateTile so that callers
                // see zero only after this pause.
                if (notGenerateTileCount == 1)
                {
                    yield return new WaitForSeconds(waitAfterGenerateTile);
                }
                notGenerateTileCount--;
                continue;
            }

            // The Number is set before the object is built, because GenerateTileObject copies the
            // tile's images, which follow its Number.
            tileListInBoard[_index].Number = numberListInBluePrint[_index];

            // Generate Tile
            if (tileListInBoard[_index].Number != 0)
            {
                // Fixed Block
                if (tileListInBoard[_index].Number <= -5 && tileListInBoard[_index].Number >= -10)
                {
                    allFixedTileObjects[tileListInBoard[_index].indCol] = GenerateTileObject(tileListInBoard[_index], fixedTileObjects);
                    allFixedTileObjects[tileListInBoard[_index].indCol].GetComponent<Animator>().Play("Appear");
                    yield return new WaitForSeconds(waitBetweenGenerateTile);
                }
                // Movable Block
                else if ((tileListInBoard[_index].Number >= -4 && tileListInBoard[_index].Number != 0) || // Less Than & Greater Than  
                        (tileListInBoard[_index].Number == -11 || tileListInBoard[_index].Number == -12)) // Equal To
                {
                    allMovableTileObjects[tileListInBoard[_index].indCol] = GenerateTileObject(tileListInBoard[_index], movableTileObjects);
                    allMovableTileObjects[tileListInBoard[_index].indCol].GetComponent<Animator>().Play("Appear");
                    yield return new WaitForSeconds(waitBetweenGenerateTile);
                }
            }

            if (notGenerateTileCount == 1)
            {
                yield return new WaitForSeconds(waitAfterGenerateTile);
            }
            notGenerateTileCount--;
        }

        numberListInBluePrint.Clear();
    }

    public void Move(MoveDriection md)
    {
        StartCoroutine(MoveCoroutine(md));
    }

    /// <summary>
    /// Computes the new Numbers first, animates the objects to their targets and merges the ones
    /// that overlap. It then swaps in the object layout from the cache, eliminates matches,
    /// refreshes the visuals and sets State to Playing or Clear.
    /// </summary>
    IEnumerator MoveCoroutine(MoveDriection md)
    {
        State = GameState.Moving;
        PublicInfo.WillResetTutorialTiles = false;

        // Fresh arrays mean a column with no end entry is skipped by TileMoveAnimationCoroutine.
        startPosition = new Transform[6];
        endPosition = new Transform[6];

        for (int i = 0; i < 6; i++)
        {
            cacheAllMovableTileObjects[i] = null;
        }

        switch (md)
        {
            case MoveDriection.Left:
                AudioManager.Instance.PlaySound("Move");
                MoveComplete = false;

                MakeRowMoveLeft();

                // Each started coroutine raises the counter before its first yield, while
                // StartCoroutine is still running. So the counter already holds the number of
                // moving objects when the wait below checks it. If nothing moved, it stays 0 and
                // the wait passes at once.
                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(TileMoveAnimationCoroutine(i));
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                // The merge coroutine raises the counter before its first yield and lowers it only
                // after a merge ends. So the counter is never zero across a frame while a merge is
                // still due.
                tileMergeAnimationCoroutineRunningCount = 0;

                StartCoroutine(MergeAndDestroyObjectAfterMoveLeftCoroutine());

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;

            case MoveDriection.Right:
                AudioManager.Instance.PlaySound("Move");
                MoveComplete = false;

                MakeRowMoveRight();

                tileMoveAnimationCoroutineRunningCount = 0;
                for (int i = 0; i < 6; i++)
                {
                    StartCoroutine(TileMoveAnimationCoroutine(i));
                }

                while (tileMoveAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                tileMergeAnimationCoroutineRunningCount = 0;

                StartCoroutine(MergeAndDestroyObjectAfterMoveRightCoroutine());

                while (tileMergeAnimationCoroutineRunningCount != 0)
                {
                    yield return null;
                }

                MoveComplete = true;
                break;

            default:
                break;
        }

        while (MoveComplete != true)
        {
            yield return null;
        }

        // Columns whose Number is 10 keep their current object entry. Every other column takes the
        // object chosen by the row move, or null.
        for (int i = 0; i < 6; i++)
        {
            if (allTiles[i].Number != 10)
            {
                allMovableTileObjects[i] = cacheAllMovableTileObjects[i];
                cacheAllMovableTileObjects[i] = null;
            }
        }

        // Eliminate only zeroes Numbers. The objects on zeroed cells are faded and pooled by the
        // coroutines started next.
        Eliminate();

        WereTilesMatch = false;
        eliminateAndDestroyObjectCoroutineCount = 0;
        for (int i = 0; i < 6; i++)
        {
            StartCoroutine(EliminateAndDestroyObjectCoroutine(i));
        }

        while (eliminateAndDestroyObjectCoroutineCount != 0)
        {
            yield return null;
        }

        // Refreshes each movable cell's object from its tile, so merged or changed Numbers show
        // correctly.
        for (int i = 0; i < 6; i++)
        {
            if (TileNumberIsMovable(allTiles, i))
            {
                UpdateTileObject(allMovableTileObjects[i], allTiles, i);
            }
        }

        if (MovableTileIsZero())
        {
            State = GameState.Clear;
        }
        else
        {
            State = GameState.Playing;
        }
    }

    bool TileNumberIsMovable(Tile[,] tile, int i)
    {
        return (allTiles[i].Number >= -4 && allTiles[i].Number != 0) || // Less Than & Greater Than  
               (allTiles[i].Number == -11 || allTiles[i].Number == -12) ? true : false; // Equal To
    }

    /// <summary>
    /// True for -4 to -1, for any positive number, and for -11 and -12. For example, 1 and -3 are
    /// movable, while 0 and -5 are not.
    /// </summary>
    bool TileNumberIsMovable(Tile[] LineOfTiles, int i)
    {
        return (LineOfTiles[i].Number >= -4 && LineOfTiles[i].Number != 0) || // Less Than & Greater Than  
               (LineOfTiles[i].Number == -11 || LineOfTiles[i].Number == -12) ? true : false; // Equal To
    }

    /// <summary>
    /// False only for -5 to -10, the range used for fixed cells.
    /// </summary>
    bool TileNumberIsNotStaticType(Tile[] LineOfTiles, int i)
    {
        return (LineOfTiles[i].Number != -5 &&
                LineOfTiles[i].Number != -6 &&
                LineOfTiles[i].Number != -7 &&
                LineOfTiles[i].Number != -8 &&
                LineOfTiles[i].Number != -9 &&
                LineOfTiles[i].Number != -10) ? true : false;
    }

    /// <summary>
    /// The tile at i can move in the given direction when it is non-empty, its Number is not fixed,
    /// and its tag is neither "Static Tile" nor an arrow other than oneWay.
    /// </summary>
    bool TileIsMovableAndTagIsItSelfOrOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        return (LineOfTiles[i].Number != 0 &&
               TileNumberIsNotStaticType(LineOfTiles, i) &&
               TileTagIsNotStaticTypeExceptOneWay(LineOfTiles, i, oneWay)) ? true : false;
    }

    /// <summary>
    /// Returns false for the "Static Tile" tag, for any arrow tag other than oneWay, and for any
    /// oneWay that is not one of the four arrows. An untagged tile passes.
    /// </summary>
    bool TileTagIsNotStaticTypeExceptOneWay(Tile[] LineOfTiles, int i, string oneWay)
    {
        if (LineOfTiles[i].tag != "Static Tile")
        {
            switch (oneWay)
            {
                case "▲":
                    return (LineOfTiles[i].tag != "▼" &&
                            LineOfTiles[i].tag != "◄" &&
                            LineOfTiles[i].tag != "►") ? true : false;
                case "▼":
                    return (LineOfTiles[i].tag != "▲" &&
                            LineOfTiles[i].tag != "◄" &&
                            LineOfTiles[i].tag != "►") ? true : false;
                case "◄":
                    return (LineOfTiles[i].tag != "▲" &&
                            LineOfTiles[i].tag != "▼" &&
                            LineOfTiles[i].tag != "►") ? true : false;
                case "►":
                    return (LineOfTiles[i].tag != "▲" &&
                            LineOfTiles[i].tag != "▼" &&
                            LineOfTiles[i].tag != "◄") ? true : false;
                default:
                    return false;
            }
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Returns true unless the tile carries one of the other three arrow tags. An unknown oneWay
    /// returns true.
    /// </summary>
    bool TileTagIfHaveOneWayIsThat(Tile[] LineOfTiles, int i, string oneWay)
    {
        switch (oneWay)
        {
            case "▲":
                return (LineOfTiles[i].tag == "▼" ||
                        LineOfTiles[i].tag == "◄" ||
                        LineOfTiles[i].tag == "►") ? false : true;
            case "▼":
                return (LineOfTiles[i].tag == "▲" ||
                        LineOfTiles[i].tag == "◄" ||
                        LineOfTiles[i].tag == "►") ? false : true;
            case "◄":
                return (LineOfTiles[i].tag == "▲" ||
                        LineOfTiles[i].tag == "▼" ||
                        LineOfTiles[i].tag == "►") ? false : true;
            case "►":
                return (LineOfTiles[i].tag == "▲" ||
                        LineOfTiles[i].tag == "▼" ||
                        LineOfTiles[i].tag == "◄") ? false : true;
            default:
                return true;
        }
    }

    /// <summary>
    /// True when no column holds a movable Number. MoveCoroutine then sets State to Clear.
    /// </summary>
    bool MovableTileIsZero()
    {
        int movableTileCount = 0;
        for (int i = 0; i < 6; i++)
        {
            if (TileNumberIsMovable(allTiles, i))
            {
                movableTileCount++;
            }
        }

        if (movableTileCount == 0)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Overwrites the target, so moving a 1 onto a -9 cell leaves 1 there and 0 where it came from.
    /// </summary>
    void MoveTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number = LineOfTiles[from].Number;
        LineOfTiles[from].Number = 0;
    }

    /// <summary>
    /// Doubles the target and empties the source, so 1 merged into 1 gives 2.
    /// </summary>
    void MergeTileFromTo(Tile[] LineOfTiles, int from, int to)
    {
        LineOfTiles[to].Number *= 2;
        LineOfTiles[from].Number = 0;
    }

    /// <summary>
    /// i + j + 1 is the sliding tile's original column, because j counts the steps it has already
    /// taken. Each step overwrites the end entry, so the final entry is the farthest cell the tile
    /// reaches.
    /// </summary>
    void UpdateStartEndPositionOfLeftMoveRow(Tile[] LineOfTiles, int i, int j)
    {
        startPosition[i + j + 1] = LineOfTiles[i + j + 1].transform;
        endPosition[i + j + 1] = LineOfTiles[i].transform;
    }

    void UpdateStartEndPositionOfRightMoveRow(Tile[] LineOfTiles, int i, int j)
    {
        startPosition[i - j - 1] = LineOfTiles[i - j - 1].transform;
        endPosition[i - j - 1] = LineOfTiles[i].transform;
    }

    /// <summary>
    /// A cell can take an incoming tile when it is empty, when it holds -9, or when it holds the
    /// value passed as oneWayNumber: -7 on a left move and -8 on a right move.
    /// </summary>
    bool TileOrOneWayTileIsReplaceable(Tile[] LineOfTiles, int i, int oneWayNumber)
    {
        if (LineOfTiles[i].Number == 0 || LineOfTiles[i].Number == -9 || LineOfTiles[i].Number == oneWayNumber)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Slides and merges the row leftward on Numbers only. It records the start and end cells for
    /// each moving object and fills cacheAllMovableTileObjects with the object each column will
    /// hold. Traced on [1,0,1,0,0,0]: the 1 at column 2 moves to 1, steps back and merges into
    /// column 0, which gives [2,0,0,0,0,0] and end[2] = column 0.
    /// </summary>
    private void MakeRowMoveLeft()
    {
        // How many cells the current tile has slid so far. i + j is then the column where its
        // object started.
        int j = 0;
        // allTiles.Length = 6
        for (int i = 0; i < allTiles.Length - 1; i++)
        {
            // 如果tile.Number為0，與旁邊的tile.Number交換
            if (TileOrOneWayTileIsReplaceable(allTiles, i, -7) && (TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i + 1, "◄")))
            {
                MoveTileFromTo(allTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(allTiles, i, j);
                j++;
                // The tile has reached column 0, so it takes its object from the original column
                // and the step count resets.
                if (i == 0)
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                    j = 0;
                }
                else
                {
                    // i-1 == 0 可讓tile.Number == 1 且 i == 0的情況("▲0100 ◄00L0")消除
                    if ((TileOrOneWayTileIsReplaceable(allTiles, i - 1, -7) ||
                        (allTiles[i - 1].Number == 1 && allTiles[i].Number == 1)) &&
                       allTiles[i].tag != "Static Tile" &&
                       TileTagIfHaveOneWayIsThat(allTiles, i - 1, "◄"))
                    {
                        // With the loop's i++, this steps back one cell, so the same tile tries to
                        // slide or merge again further left.
                        i -= 2;
                        continue; // 防止下一行clear把因“i-2"而更新的cacheAllMovableTileObjects覆蓋掉
                    }
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                    j = 0;
                }
            }
            // 如果tile.Number為1且右邊的tile.Number也為1，將此tile.Number設為2且右邊的tile.Number為0
            else if ((allTiles[i].Number == 1 &&
                     TileTagIfHaveOneWayIsThat(allTiles, i, "◄")) &&
                     (allTiles[i + 1].Number == 1 &&
                     TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i + 1, "◄")))
            {
                // Merge case: a 1 with a 1 to its right. The sliding object is cached at i, and
                // MergeAndDestroyObjectAfterMoveLeftCoroutine later pools the object that already
                // sat at i.
                MergeTileFromTo(allTiles, i + 1, i);
                UpdateStartEndPositionOfLeftMoveRow(allTiles, i, j);
                j++;
                if (j == 1)
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                }
                else
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i + j];
                }
                j = 0;
            }
            else
            {
                // Nothing moves into this cell, so a movable tile keeps its own object.
                if (TileNumberIsMovable(allTiles, i))
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                }

                // The loop stops at column 4, so the last column's object is kept here.
                if (i == (allTiles.Length - 2))
                {
                    if (TileNumberIsMovable(allTiles, i + 1))
                    {
                        cacheAllMovableTileObjects[i + 1] = allMovableTileObjects[i + 1];
                    }
                }
            } // if
        } // for
    } // R.M.L()

    /// <summary>
    /// Mirror of MakeRowMoveLeft that scans from column 5 down to 1. j counts the steps taken to
    /// the right, and i - j is the sliding tile's original column.
    /// </summary>
    private void MakeRowMoveRight()
    {
        int j = 0;
        for (int i = (allTiles.Length - 1); i > 0; i--)
        {
            if (TileOrOneWayTileIsReplaceable(allTiles, i, -8) && (TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i - 1, "►")))
            {
                MoveTileFromTo(allTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(allTiles, i, j);
                j++;
                if (i == (allTiles.Length - 1))
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                    j = 0;
                }
                else
                {
                    if ((TileOrOneWayTileIsReplaceable(allTiles, i + 1, -8) ||
                        (allTiles[i + 1].Number == 1 && allTiles[i].Number == 1)) &&
                       allTiles[i].tag != "Static Tile" &&
                       TileTagIfHaveOneWayIsThat(allTiles, i + 1, "►"))
                    {
                        // With the loop's i--, this steps forward one cell, so the tile keeps
                        // sliding right.
                        i += 2;
                        continue;
                    }
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                    j = 0;
                }
            }
            else if ((allTiles[i].Number == 1 &&
                     TileTagIfHaveOneWayIsThat(allTiles, i, "►")) &&
                     (allTiles[i - 1].Number == 1 &&
                     TileIsMovableAndTagIsItSelfOrOneWay(allTiles, i - 1, "►")))
            {
                MergeTileFromTo(allTiles, i - 1, i);
                UpdateStartEndPositionOfRightMoveRow(allTiles, i, j);
                j++;
                if (j == 1)
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                }
                else
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i - j];
                }
                j = 0;
            }
            else
            {
                if (TileNumberIsMovable(allTiles, i))
                {
                    cacheAllMovableTileObjects[i] = allMovableTileObjects[i];
                }

                // The loop stops at column 1, so column 0's object is kept here.
                if (i == 1)
                {
                    if (TileNumberIsMovable(allTiles, i - 1))
                    {
                        cacheAllMovableTileObjects[i - 1] = allMovableTileObjects[i - 1];
                    }
                }
            } // else if
        } // for
    } // R.M.R()

    /// <summary>
    /// After the move animations, pairs objects that now sit within distBetweenStartAndTarget of
    /// each other. The left object of a pair goes back to the pool, and the right object plays
    /// Merge and takes on the merged tile's look.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveLeftCoroutine()
    {
        for (int i = 0; i < 6; i++)
        {
            if (allMovableTileObjects[i] != null)
            {
                for (int j = i + 1; j < 6; j++)
                {
                    if (allMovableTileObjects[i] != null && allMovableTileObjects[j] != null)
                    {
                        Vector3 delta = allMovableTileObjects[i].transform.position - allMovableTileObjects[j].transform.position;
                        if (delta.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                            allMovableTileObjects[i] = null;

                            tileMergeAnimationCoroutineRunningCount++;
                            Animator anim = allMovableTileObjects[j].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");

                            // After one frame, the surviving object is refreshed from whichever
                            // tile with Number 2 sits under it.
                            yield return null;

                            // Update Number Of TileObject Value To New Tile Value
                            for (int x = 0; x < 6; x++)
                            {
                                if (allTiles[x].Number == 2)
                                {
                                    if ((allTiles[x].transform.position - allMovableTileObjects[j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j], allTiles, x);
                                    }
                                }
                            }

                            // The counter stays raised until the Merge state ends, so
                            // MoveCoroutine does not go on mid-animation.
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
    /// Mirror for right moves: the pair's right object is pooled and the left one survives.
    /// </summary>
    IEnumerator MergeAndDestroyObjectAfterMoveRightCoroutine()
    {
        for (int i = 5; i >= 0; i--)
        {
            if (allMovableTileObjects[i] != null)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (allMovableTileObjects[i] != null && allMovableTileObjects[j] != null)
                    {
                        Vector3 delta = allMovableTileObjects[i].transform.position - allMovableTileObjects[j].transform.position;
                        if (delta.magnitude < distBetweenStartAndTarget)
                        {
                            TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                            allMovableTileObjects[i] = null;

                            tileMergeAnimationCoroutineRunningCount++;
                            Animator anim = allMovableTileObjects[j].GetComponent<Animator>();
                            anim.Play("Merge");
                            AudioManager.Instance.PlaySound("Merge");

                            yield return null;

                            // Update Number Of TileObject Value To New Tile Value
                            for (int x = 0; x < 6; x++)
                            {
                                if (allTiles[x].Number == 2)
                                {
                                    if ((allTiles[x].transform.position - allMovableTileObjects[j].transform.position).magnitude < distBetweenStartAndTarget)
                                    {
                                        UpdateTileObject(allMovableTileObjects[j], allTiles, x);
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
    /// These checks read i - 1 and i + 1, so i must lie between 1 and the row length minus 2.
    /// </summary>
    bool LeftHandIsGreaterThanRightHand(Tile[] LineOfTiles, int i)
    {
        return (LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 1) ? true : false;
    }

    bool LeftHandIsLessThanRightHand(Tile[] LineOfTiles, int i)
    {
        return (LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 2) ? true : false;
    }

    bool LeftHandIsEqualToRightHand(Tile[] LineOfTiles, int i)
    {
        return ((LineOfTiles[i - 1].Number == 1 && LineOfTiles[i + 1].Number == 1) ||
               (LineOfTiles[i - 1].Number == 2 && LineOfTiles[i + 1].Number == 2)) ? true : false;
    }

    /// <summary>
    /// tiles[row] en route to being destoryed
    /// </summary>
    void AddMatchedTileToList(Tile[] LineOfTiles, int i)
    {
        matchedTiles.Add(LineOfTiles[i - 1]);
        matchedTiles.Add(LineOfTiles[i]);
        matchedTiles.Add(LineOfTiles[i + 1]);
    }

    /// <summary>
    /// Checks every inner cell for a sign between two neighbours. -3 matches 1 then 2, -4 matches 2
    /// then 1, and -12 matches 1 and 1 or 2 and 2. All the checks run before anything is zeroed, so
    /// overlapping triplets all count.
    /// </summary>
    void CheckRowTileRelevance(Tile[] LineOfTiles)
    {
        // allTiles.Length = 6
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
    /// For example, [1,-3,2,-4,1,0] matches columns 0 to 2 and 2 to 4. The shared column 2 is added
    /// twice and kept once, and then all five cells become 0.
    /// </summary>
    void Eliminate()
    {
        CheckRowTileRelevance(allTiles);

        if (WereTilesMatch == true)
        {
            State = GameState.Eliminating;
            AudioManager.Instance.PlaySound("Eliminate");

            // Let duplicate matched tiles be put in just once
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

            for (int i = matchedTiles.Count - 1; i >= 0; i--)
            {
                matchedTiles[i].Number = 0;
                matchedTiles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Moves one object toward its end cell with a Lerp fraction that grows each frame, then snaps
    /// it exactly onto the cell. It then refreshes the object from any tile within 0.1 units.
    /// Columns with no end entry return without touching the counter.
    /// </summary>
    IEnumerator TileMoveAnimationCoroutine(int i)
    {
        if (endPosition[i] != null)
        {
            float speedCorrectionFactor = 0f;

            tileMoveAnimationCoroutineRunningCount++;

            while ((allMovableTileObjects[i].transform.position - endPosition[i].position).magnitude > distBetweenStartAndTarget)
            {
                float deltaDistance = (allMovableTileObjects[i].transform.position - endPosition[i].position).magnitude;

                allMovableTileObjects[i].transform.position = Vector2.Lerp(allMovableTileObjects[i].transform.position, endPosition[i].position, moveFraction + speedCorrectionFactor);

                speedCorrectionFactor += 0.01f;

                if (deltaDistance < distBetweenStartAndTarget)
                {
                    allMovableTileObjects[i].transform.position = endPosition[i].position;
                }
                else
                {
                    yield return null;
                }
            }

            allMovableTileObjects[i].transform.position = endPosition[i].position;

            for (int j = 0; j < 6; j++)
            {
                if ((allTiles[j].transform.position - allMovableTileObjects[i].transform.position).magnitude < 0.1f)
                {
                    UpdateTileObject(allMovableTileObjects[i], allTiles, j);
                }
            }

            tileMoveAnimationCoroutineRunningCount--;
        }
    }

    /// <summary>
    /// Fades out and pools the object of a column whose Number is now 0 or from -9 to -5. Other
    /// columns keep their object.
    /// </summary>
    IEnumerator EliminateAndDestroyObjectCoroutine(int i)
    {
        if (allMovableTileObjects[i] != null)
        {
            if (allTiles[i].Number == 0 || (allTiles[i].Number <= -5 && allTiles[i].Number >= -9))
            {
                eliminateAndDestroyObjectCoroutineCount++;
                Animator anim = allMovableTileObjects[i].GetComponent<Animator>();

                // Staggers the fades by column. Column 3 waits 0.15 seconds and column 5 waits
                // 0.25 seconds.
                yield return new WaitForSeconds(i / 20f);

                anim.Play("Eliminate");

                while (!anim.GetCurrentAnimatorStateInfo(0).IsName("Empty"))
                {
                    yield return null;
                }

                // This will make EmptyTileObject back to idle state for continueing the matching process 
                anim.Play("Idle");

                TileObjectPool.instance.BackToPool(allMovableTileObjects[i]);
                allMovableTileObjects[i] = null;
                eliminateAndDestroyObjectCoroutineCount--;
            }
        }
    }

    // It works during gernerating, so shuold be initialized before gernerating
    IEnumerator RunCoroutine(int i)
    {
        // Cleared at once, so Start's wait does not pass on the true left by the previous run.
        RunIsOver = false;
        while (State != GameState.Playing)
        {
            yield return null;
        }
        yield return new WaitForSeconds(intervalTimeInAutoPlay);

        GoMoveDriection(path[i]);

        // The move is over when MoveCoroutine sets Playing again, or Clear if no movable tile is
        // left.
        while (State != GameState.Playing && State != GameState.Clear)
        {
            yield return null;
        }

        RunIsOver = true;
    }

    /// <summary>
    /// Maps a path character to a move. Any other character starts nothing.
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
            default:
                break;
        }
    }
}
