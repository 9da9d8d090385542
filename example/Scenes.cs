// The example host's scenes: it builds each scene's objects in code, as the engine would load
// the scene from its file, with the names the scripts look up and every button wired.
using System;
using System.IO;
using System.Reflection;
using Lean.Localization;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Each Build method first calls AddCommon, then creates a manager and its canvas tree, and returns
/// the manager. Objects are parented as they are created, and buttons are wired to the manager's
/// methods by name.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Space between two cells, in world units.
    /// </summary>
    public const float CellSpacing = 10f;

    /// <summary>
    /// Each name becomes an AudioClip of that name, and AudioManager.PlaySound finds clips by
    /// comparing clip names.
    /// </summary>
    static readonly string[] soundNames = { "Click", "Move", "Merge", "Eliminate", "Unlock", "Achieve1", "Achieve2", "AllComplete", "Clear", "Theme" };

    public static void LoadPhrases()
    {
        // Each line must hold "key=value". The split is at the first '=', so "a=b=c" adds key "a"
        // with value "b=c".
        foreach (string line in File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Phrases.English.txt")))
        {
            int split = line.IndexOf('=');
            LeanLocalization.AddPhrase("English", line.Substring(0, split), line.Substring(split + 1));
        }
    }

    /// <summary>
    /// The controller every animator gets: which state each clip ends in, after 0.3 s.
    /// </summary>
    public static RuntimeAnimatorController Controller(string defaultState)
    {
        // Each call makes a new controller, so the Clip calls added later for one object never
        // reach another object.
        RuntimeAnimatorController controller = new RuntimeAnimatorController { defaultState = defaultState };
        // Merge ends after 0.2 s and Intro after 0.5 s; every other clip here ends after 0.3 s.
        controller.Clip("Appear", "Idle", 0.3f).Clip("Disappear", "OutIdle", 0.3f)
                  .Clip("CenterFadeIn", "Center", 0.3f).Clip("CenterToTop", "Idle", 0.3f)
                  .Clip("FadeIn", "Idle", 0.3f).Clip("FadeOut", "Disappeared", 0.3f)
                  .Clip("Merge", "Idle", 0.2f).Clip("Eliminate", "Empty", 0.3f).Clip("Intro", "Idle", 0.5f);
        // This adds eight clips: each SwipeInFrom clip ends in Idle, and each SwipeOutTo clip ends
        // in OutIdle, just as Appear and Disappear do.
        foreach (string side in new[] { "Top", "Bottom", "Left", "Right" })
        {
            controller.Clip("SwipeInFrom" + side, "Idle", 0.3f).Clip("SwipeOutTo" + side, "OutIdle", 0.3f);
        }
        return controller;
    }

    static GameObject Add(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        // A null parent leaves the object at the scene root, which is where the singletons and
        // canvases go.
        if (parent != null)
        {
            // Passing false keeps the child's local transform as set, instead of shifting it to
            // keep its world position.
            go.transform.SetParent(parent.transform, false);
        }
        return go;
    }

    static Text AddText(string name, GameObject parent)
    {
        return Add(name, parent).AddComponent<Text>();
    }

    static Animator AddAnimator(GameObject go, string defaultState)
    {
        Animator animator = go.AddComponent<Animator>();
        animator.runtimeAnimatorController = Controller(defaultState);
        return animator;
    }

    static GameObject AddPanel(string name, GameObject parent, string defaultState)
    {
        GameObject panel = Add(name, parent);
        AddAnimator(panel, defaultState);
        return panel;
    }

    /// <summary>
    /// A button with an Image and a Text that calls the handler of the same purpose.
    /// </summary>
    static GameObject AddButton(string name, GameObject parent, MonoBehaviour target, string handler, params object[] args)
    {
        // A button has an Image, a Button and a child "Text", so GetComponentInChildren<Text>
        // finds the label.
        GameObject button = Add(name, parent);
        button.AddComponent<Image>();
        AddText("Text", button);
        Button component = button.AddComponent<Button>();
        // A null handler makes a button with no listener, as BackButton has.
        if (handler != null)
        {
            // GetMethod searches by name among the target's public methods, so the strings passed
            // in must match the manager's method names exactly.
            MethodInfo method = target.GetType().GetMethod(handler);
            // The params array is captured once and becomes the argument list on every click. For
            // example, Buy20Button calls BuyHintPointsButtonHandler(20).
            component.onClick.AddListener(() => method.Invoke(target, args));
        }
        return button;
    }

    static Image AddImage(string name, GameObject parent)
    {
        return Add(name, parent).AddComponent<Image>();
    }

    static Tile AddTile(GameObject parent, int row, int col)
    {
        // Row 2, column 3 is named "Tile23", and that name is the one scripts look up.
        GameObject go = Add(string.Format("Tile{0}{1}", row, col), parent);
        // The tag "0" marks a plain cell; Tile.Number only changes the tag for special cell codes.
        go.tag = "0";
        // Row 0 is at the top. Row 0, column 3 sits at (30, 50), and row 5, column 0 sits at (0,
        // 0).
        go.transform.position = new Vector3(col * CellSpacing, (5 - row) * CellSpacing, 0f);
        ((RectTransform)go.transform).sizeDelta = new Vector2(CellSpacing, CellSpacing);
        Tile tile = go.AddComponent<Tile>();
        tile.indRow = row;
        tile.indCol = col;
        tile.TileImage = go.AddComponent<Image>();
        tile.MarkedCellImage = AddImage("MarkedCell", go);
        // StateMark is nested under MarkedCell, the same nesting the tile prefab has in AddCommon.
        tile.StateMark = AddImage("StateMark", tile.MarkedCellImage.gameObject);
        return tile;
    }

    /// <summary>
    /// The board with its rows of six tiles, and the parents of the fixed and movable tile
    /// objects.
    /// </summary>
    static void AddBoard(GameObject parent, int rows)
    {
        GameObject board = Add("Board", parent);
        board.AddComponent<CanvasGroup>();
        for (int row = 0; row < rows; row++)
        {
            // There are always six columns; rows is 6 for the level and tutorial boards and 1 for
            // the cover board.
            for (int col = 0; col < 6; col++)
            {
                AddTile(board, row, col);
            }
        }
        // The two empty parents come after all the tiles, so they are the board's last children.
        Add("FixedTileObjects", board);
        Add("MovableTileObjects", board);
    }

    /// <summary>
    /// The singletons every scene holds: sound, the tile pool and its prefab.
    /// </summary>
    static void AddCommon()
    {
        GameObject audio = Add("AudioManager", null);
        audio.AddComponent<AudioSource>();
        // The clips follow the order of soundNames.
        audio.AddComponent<AudioManager>().clips = Array.ConvertAll(soundNames, n => new AudioClip(n));

        GameObject prefab = Add("TileObject", null);
        prefab.AddComponent<Image>();
        AddAnimator(prefab, "Idle");
        // This is the same MarkedCell-then-StateMark nesting that AddTile builds.
        AddImage("StateMark", AddImage("MarkedCell", prefab).gameObject);
        // The prefab is made inactive and handed to the TileObjectPool, so it is never a live tile
        // on the board.
        prefab.SetActive(false);
        Add("TileObjectPool", null).AddComponent<TileObjectPool>().prefab = prefab;
    }

    static void AddStore(GameObject popCanvas, MonoBehaviour manager)
    {
        // Popups start in OutIdle, the state Disappear ends in. Appear brings them to Idle.
        GameObject store = AddPanel("StorePanel", popCanvas, "OutIdle");
        AddText("PlayerHintPointsText", store);
        AddText("PriceOf20HintPointsText", store);
        AddText("PriceOf50HintPointsText", store);
        AddText("PriceOf100HintPointsText", store);
        AddButton("CloseStoreButton", store, manager, "CloseStorePanelButtonHandler");
        AddButton("WatchAdButton", store, manager, "WatchRewardedAdButtonHandler");
        // All three buy buttons call one handler and differ only in the argument: 20, 50 or 100.
        AddButton("Buy20Button", store, manager, "BuyHintPointsButtonHandler", 20);
        AddButton("Buy50Button", store, manager, "BuyHintPointsButtonHandler", 50);
        AddButton("Buy100Button", store, manager, "BuyHintPointsButtonHandler", 100);
        AddText("ReceiveMessageText", AddPanel("ReceivePanel", popCanvas, "OutIdle"));

        // The store, the ads and the camera blur are added as roots, so both the level scene and
        // the cover scene, which call AddStore, get them.
        Add("IAPManager", null).AddComponent<IAPManager>();
        Add("AdmobManager", null).AddComponent<AdmobManager>();
        Add("MainCamera", null).AddComponent<BlurOptimized>();
    }

    public static GameManager BuildLevelScene()
    {
        AddCommon();
        GameManager manager = Add("GameManager", null).AddComponent<GameManager>();
        manager.waitBeforeGenerate = 0.5f;
        manager.waitBetweenGenerateTile = 0.05f;
        manager.waitAfterGenerate = 0.3f;
        manager.moveFraction = 0.3f;
        manager.distBetweenStartAndTarget = 1f;
        manager.waitBeforePopUpClearPanel = 0.5f;
        manager.waitBeforeShowUI = 0.3f;
        manager.intervalTimeInAutoPlay = 0.3f;
        manager.waitForUpdateHintPoint = 0.3f;
        Add("SwipeHandler", null).AddComponent<SwipeHandler>();

        GameObject canvas = Add("Canvas", null);
        canvas.AddComponent<Canvas>();
        // The level panel starts in Intro, the state that the 0.5 s Intro clip leaves for Idle.
        GameObject panel = AddPanel("Panel", canvas, "Intro");
        AddBoard(panel, 6);

        LevelTitle title = Add("LevelTitle", panel).AddComponent<LevelTitle>();
        // The order matches LevelTitle's array: the bare number first, the phrase second.
        title.LevelTitleText = new[] { AddText("LevelNumberText", title.gameObject), AddText("LevelTitleText", title.gameObject) };
        ChallengeStepCounter challenge = Add("ChallengeStepCounter", panel).AddComponent<ChallengeStepCounter>();
        // The order matches ChallengeStepCounter's array: the number first, the phrase second.
        challenge.ChallengeStepCountText = new[] { AddText("ChallengeStepsNumberText", challenge.gameObject), AddText("ChallengeStepsText", challenge.gameObject) };
        // Each counter sits on the same object as its Text, which its setter writes to through
        // GetComponent.
        AddText("StepCounter", panel).gameObject.AddComponent<StepCounter>();
        AddText("BestStepCounter", panel).gameObject.AddComponent<BestStepCounter>();
        AddText("UnlockHintStep", panel).gameObject.AddComponent<UnlockHintStep>();
        AddText("HintPointsNumberText", panel);

        AddButton("PreviousLevelButton", panel, manager, "PreviousLevelButtonHandler");
        AddButton("NextLevelButton", panel, manager, "NextLevelButtonHandler");
        AddButton("BackButton", panel, manager, null);
        Add("RegularButtonPosition", panel);
        // The manager keeps the labels of Undo and Restart, not the buttons themselves.
        manager.undoButtonText = AddButton("UndoButton", panel, manager, "UndoButtonHandler").GetComponentInChildren<Text>();
        manager.restartButtonText = AddButton("RestartButton", panel, manager, "RestartButtonHandler").GetComponentInChildren<Text>();
        AddButton("HintNextStepButton", panel, manager, "HintNextStepButtonHandler");
        AddButton("RunButton", panel, manager, "RunUnlockedStepsButtonHandler");
        // AirWallPanel is added after Panel, so it is the canvas's last child.
        AddImage("AirWallPanel", canvas);

        GameObject popCanvas = Add("PopCanvas", null);
        popCanvas.AddComponent<Canvas>();
        GameObject clearPanel = AddPanel("ClearPanel", popCanvas, "OutIdle");
        AddButton("RunButtonOnPopUI", clearPanel, manager, "RunUnlockedStepsButtonOnPopUI");
        AddButton("RestartButtonOnPopUI", clearPanel, manager, "RestartButtonOnPopUI");
        AddButton("NextButtonOnPopUI", clearPanel, manager, "NextLevelButtonOnPopUI");
        // The clear panel's badges rest shown in ImageIdle and hidden in Idle.
        foreach (string name in new[] { "UnlockedStepsText", "ClearFrameImage", "AchieveClearImage", "GoalFrameImage", "AchieveGoalImage" })
        {
            // The badges start in ImageIdle. Their own controller gets extra entries that take
            // Appear to ImageIdle and Disappear to Idle.
            AddPanel(name, clearPanel, "ImageIdle").GetComponent<Animator>().runtimeAnimatorController.Clip("Appear", "ImageIdle", 0.3f).Clip("Disappear", "Idle", 0.3f);
        }
        GameObject allGoals = AddPanel("AllGoalsAchievePanel", popCanvas, "OutIdle");
        manager.allGoalsAchieveDescriptionText = AddText("AllGoalsAchieveDescriptionText", allGoals);
        // Unlike the badges, this text gets a LeanLocalizedText, and the manager also keeps a
        // reference to it.
        manager.allGoalsAchieveDescriptionText.gameObject.AddComponent<LeanLocalizedText>();
        AddButton("CloseAllGoalsAchieveButton", allGoals, manager, "CloseAllGoalsAchievePanel");
        GameObject allLevels = AddPanel("AllLevelsClearPanel", popCanvas, "OutIdle");
        AddText("AllLevelsClearDescriptionText", allLevels).gameObject.AddComponent<LeanLocalizedText>();
        AddButton("CloseAllLevelsClearButton", allLevels, manager, "CloseAllLevelsClearPanel");
        // This puts the store and receive popups on the level's PopCanvas, wired to GameManager.
        AddStore(popCanvas, manager);
        return manager;
    }

    public static TutorialManager BuildTutorialScene()
    {
        AddCommon();
        TutorialManager manager = Add("TutorialManager", null).AddComponent<TutorialManager>();
        // The tutorial manager gets waitBeforeReset but no wait-before-generate,
        // wait-after-generate or hint-point timings.
        manager.waitBetweenGenerateTile = 0.05f;
        manager.waitBeforeReset = 1f;
        manager.moveFraction = 0.3f;
        manager.distBetweenStartAndTarget = 1f;
        manager.waitBeforePopUpClearPanel = 0.5f;
        manager.intervalTimeInAutoPlay = 0.3f;
        Add("SwipeHandler", null).AddComponent<SwipeHandler>();

        GameObject canvas = Add("Canvas", null);
        canvas.AddComponent<Canvas>();
        GameObject panel = AddPanel("Panel", canvas, "Intro");
        // MainField sits between Panel and the board, so the board and the description text
        // animate with it.
        GameObject mainField = AddPanel("MainField", panel, "Idle");
        AddBoard(mainField, 6);
        AddText("TutorialTitleText", panel).gameObject.AddComponent<LeanLocalizedText>();
        AddText("TutorialDescriptionText", mainField).gameObject.AddComponent<LeanLocalizedText>();
        // The goal text is nested in its own GoalTutorial panel, which starts in OutIdle.
        AddText("GoalDescriptionText", AddPanel("GoalTutorial", panel, "OutIdle"));
        GameObject tools = AddPanel("ToolsTutorial", panel, "OutIdle");
        AddText("HintDescriptionText", tools);
        AddText("RunDescriptionText", tools);
        // Page buttons go straight onto Panel, outside MainField.
        AddButton("PreviousPageButton", panel, manager, "PreviousPageButtonHandler");
        AddButton("NextPageButton", panel, manager, "NextPageButtonHandler");
        return manager;
    }

    public static CoverManager BuildCoverScene()
    {
        AddCommon();
        CoverManager manager = Add("CoverManager", null).AddComponent<CoverManager>();
        manager.waitBeforeSwipeTitleIn = 0.5f;
        manager.waitBeforeGenerateTile = 0.3f;
        manager.waitBetweenGenerateTile = 0.1f;
        manager.waitAfterGenerateTile = 0.3f;
        manager.moveFraction = 0.3f;
        manager.distBetweenStartAndTarget = 1f;
        manager.intervalTimeInAutoPlay = 0.5f;
        manager.waitAfterElimination = 0.5f;
        manager.waitForUpdateHintPoint = 0.3f;
        SoundButtonSprite sprites = Add("SoundButtonSprite", null).AddComponent<SoundButtonSprite>();
        // These placeholder sprites are named by string, as Tile's are.
        sprites.muteSprite = new Sprite("mute");
        sprites.unmuteSprite = new Sprite("unmute");

        GameObject canvas = Add("Canvas", null);
        canvas.AddComponent<Canvas>();
        // The cover panel starts in Idle, not in Intro as the level and tutorial panels do.
        GameObject panel = AddPanel("Panel", canvas, "Idle");
        // AddPanel returns the object, so the Text is added after the animator and given "Title".
        AddPanel("TitleText", panel, "Idle").AddComponent<Text>().text = "Title";
        // The cover board has a single row of six tiles.
        AddBoard(panel, 1);
        AddPanel("ClearChallengeTotalRatioText", panel, "Idle").AddComponent<Text>();
        AddPanel("ClearChallengeTotalRatioOfExtraLevel_01_Text", panel, "Idle").AddComponent<Text>();

        GameObject main = AddPanel("MainPanel", panel, "Idle");
        AddText("CurrentProgressLevelText", main);
        AddButton("SoundButton", main, manager, "SwitchAudioListenerButtonHandler");
        AddButton("StoreButton", main, manager, "PopUpStorePanelButtonHandler");
        // Handler names are passed exactly as they stand, because GetMethod matches the manager's
        // method names character for character.
        AddButton("LanguageButton", main, manager, "SwicthToLanguagePanelButtonHandler");
        AddButton("WallColorButton", main, manager, "SwitchToWallColorPanelButtonHandler");
        AddButton("CreditsButton", main, manager, "SwitchToCreditsPanelButtonHandler");
        AddButton("ExtraLevelsButton", main, manager, "SwitchToExtraLevelsPanelButtonHandler");
        AddButton("FacebookButton", main, manager, "OpenFacebookPageButtonHandler");
        AddButton("RateButton", main, manager, "RateButtonHandler");
        // Each side panel is created inline, starting in OutIdle, and holds only its back button.
        AddButton("LanguageBackButton", AddPanel("LanguagePanel", panel, "OutIdle"), manager, "SwitchLanguageToMainPanelButtonHandler");
        AddButton("WallColorBackButton", AddPanel("WallColorPanel", panel, "OutIdle"), manager, "SwitchWallColorToMainPanelButtonHandler");
        AddButton("CreditsBackButton", AddPanel("CreditsPanel", panel, "OutIdle"), manager, "SwitchCreditsToMainPanelButtonHandler");
        GameObject extra = AddPanel("ExtraLevelsPanel", panel, "OutIdle");
        AddButton("ExtraLevelsBackButton", extra, manager, "SwitchExtraLevelsToMainPanelButtonHandler");
        // The extra-level entry button calls a license check rather than opening the pack
        // directly.
        AddButton("ExtraLevel01Button", extra, manager, "CheckExtraLevel01License");
        AddImage("AirWallPanel", canvas);

        GameObject popCanvas = Add("PopCanvas", null);
        popCanvas.AddComponent<Canvas>();
        // The purchase popup holds a description, a price text and the buy, restore and close
        // buttons.
        GameObject purchase = AddPanel("PurchaseExtraLevel_01_Panel", popCanvas, "OutIdle");
        AddText("DescriptionText", purchase);
        AddText("PriceOfExtraLevel_01_Text", purchase);
        AddButton("PurchaseExtraLevel01Button", purchase, manager, "PurchaseExtraLevel01ButtonHandler");
        AddButton("RestoreButton", purchase, manager, "RestoreButtonHandler");
        AddButton("ClosePurchaseExtraLevel01Button", purchase, manager, "ClosePurchaseExtraLevel_01_PanelButtonHandler");
        AddButton("CloseExtraLevel01UnlockedButton", AddPanel("ExtraLevel01UnlockedPanel", popCanvas, "OutIdle"), manager, "CloseExtraLevel_01_UnlockedPanelButtonHandler");
        // The cover scene shares the same store popups, wired to CoverManager instead of
        // GameManager.
        AddStore(popCanvas, manager);
        return manager;
    }
}
