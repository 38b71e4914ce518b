// The host's part: what the menu scene leaves behind and what the three scene files hold.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Scenes
{
    // The open scene's result popup, which Program prints when it opens
    public static GameObject popup;

    // As the menu leaves it: the Game Manager with mode and stage, the Network Controller for a
    // stage or an evaluation, and the first scene on its way
    public static void Start(MODE mode, int stage)
    {
        // The Game Manager is built before any scene loads, so its Awake has set
        // GameManager.manager by the time scene scripts read it; mode and stage are set as the
        // menu would.
        GameManager gameManager = new GameObject("Game Manager").AddComponent<GameManager>();
        gameManager.mode = mode;
        gameManager.currentStage = stage;
        // A battle gets its Network Controller from BattleScene instead, where
        // BattleController.Start finds it and opens it for six clients.
        if (mode != MODE.BATTLE)
            new GameObject("Network Controller").AddComponent<NetworkController>();

        // These names must match the strings the scene scripts pass to SceneController.ChangeScene
        // and the name loaded below.
        Engine.RegisterScene("PlayStageScene", PlayStageScene);
        Engine.RegisterScene("BattleScene", BattleScene);
        Engine.RegisterScene("PlayBattleScene", PlayBattleScene);
        SceneManager.LoadScene(mode == MODE.BATTLE ? "BattleScene" : "PlayStageScene");
    }

    private static void PlayStageScene()
    {
        // Prefabs starts inactive, which also hides the tanks and player panel kept under it.
        GameObject prefabs = Make("Prefabs", null, false);
        GameObject mapController = Make("Map Controller", null, true);
        mapController.AddComponent<MapController>();
        GameObject stageController = Make("PlayStageController", null, true);
        // Game Controller starts inactive: PlayStageController.Start sets the stage name and opens
        // the socket first, then activates it.
        GameObject gameController = Make("Game Controller", null, false);

        GameController game = gameController.AddComponent<GameController>();
        game.playStageController = stageController;
        game.mapController = mapController;
        game.mainScreen = Make("Main Screen", null, true);
        game.notification = Make("Notification", null, true);
        game.debuggingPanel = MakeText("Debugging Panel", null, true);
        // Bottom Frame is active so that Program's "data" click can reach it through
        // GameObject.Find, which returns only active objects.
        game.bottomFrame = MakeText("Bottom Frame", null, true);
        game.tankPrefab = TankPrefab(prefabs, true);
        game.demoTankPrefab = TankPrefab(prefabs, false);
        game.playerPanelPrefab = PlayerPanel("Player Panel", prefabs.transform, true);
        game.tankMaterials = TankMaterials();

        PlayStageController stage = stageController.AddComponent<PlayStageController>();
        stage.gameController = gameController;
        stage.stageName = MakeText("Stage Name", null, false);
        // The popup is shared with Program through the static field and stays hidden until
        // EndStage fills and activates it.
        stage.popup = popup = MakeText("Popup", null, false);
        stage.overlay = Make("Overlay", null, false);
    }

    private static void BattleScene()
    {
        new GameObject("Network Controller").AddComponent<NetworkController>();
        BattleController battle = Make("BattleController", null, true).AddComponent<BattleController>();
        battle.tankPrefab = TankPrefab(Make("Prefabs", null, false), true);
        // BattleScene has no result popup; null makes Program's popup check skip it until
        // PlayBattleScene sets a new one.
        popup = null;
    }

    private static void PlayBattleScene()
    {
        GameObject mapController = Make("Map Controller", null, true);
        mapController.AddComponent<MapController>();
        GameObject battleController = Make("PlayBattleController", null, true);
        GameObject gameController = Make("Game Controller", null, false);

        PlayBattleController play = battleController.AddComponent<PlayBattleController>();
        play.mapController = mapController;
        play.bGameController = gameController;
        // Six speed buttons, numbered 0 to 5, each carry an Image.
        play.speedButtons = new GameObject[6];
        for (int i = 0; i < 6; i++)
        {
            play.speedButtons[i] = Make("Speed Button " + i, null, true);
            play.speedButtons[i].AddComponent<Image>();
        }
        play.stageName = MakeText("Stage Name", null, false);
        play.popup = popup = MakeText("Popup", null, false);
        play.overlay = Make("Overlay", null, false);
        play.options = Make("Options", null, false);
        play.leftArrow = Make("Left Arrow", null, false);
        play.rightArrow = Make("Right Arrow", null, false);

        BGameController game = gameController.AddComponent<BGameController>();
        game.playBattleController = battleController;
        game.mapController = mapController;
        game.debuggingPanel = MakeText("Debugging Panel", null, true);
        game.turretPanel0 = MakeText("Turret Panel 0", null, true);
        game.turretPanel1 = MakeText("Turret Panel 1", null, true);
        game.playerPanels = new List<GameObject>();
        // Player panels are built one by one here, inactive and at the root, rather than under
        // Prefabs as in PlayStageScene.
        for (int i = 0; i < 6; i++)
            game.playerPanels.Add(PlayerPanel("Player Panel " + i, null, false));
        game.tankMaterials = TankMaterials();
    }

    /// <summary>
    /// A null parent leaves the object at the root; an inactive parent hides every child, whatever
    /// the child's own flag.
    /// </summary>
    private static GameObject Make(string name, Transform parent, bool active)
    {
        GameObject gameObject = new GameObject(name);
        gameObject.transform.SetParent(parent);
        gameObject.SetActive(active);
        return gameObject;
    }

    private static GameObject MakeText(string name, Transform parent, bool active)
    {
        GameObject gameObject = Make(name, parent, active);
        gameObject.AddComponent<Text>();
        return gameObject;
    }

    // A tank with its turret "tank_tower"; the demo tank shown while waiting has no script
    private static GameObject TankPrefab(GameObject prefabs, bool withScript)
    {
        // The tank itself is active but sits under the inactive Prefabs object, so it shows only
        // once copied under an active parent, as BattleController does under Network Controller.
        GameObject tank = Make(withScript ? "Tank" : "Demo Tank", prefabs.transform, true);
        if (withScript)
            tank.AddComponent<Tank>();
        Make("tank_tower", tank.transform, true).AddComponent<MeshRenderer>();
        return tank;
    }

    private static GameObject PlayerPanel(string name, Transform parent, bool active)
    {
        GameObject panel = Make(name, parent, active);
        panel.AddComponent<Image>();
        // Player Name carries both a Text and an Image; the other five children carry only Text.
        MakeText("Player Name", panel.transform, true).AddComponent<Image>();
        foreach (string child in new[] { "Tank Health", "Missiles", "Smart Missiles", "Turn Count", "Command Box" })
            MakeText(child, panel.transform, true);
        return panel;
    }

    private static Material[] TankMaterials()
    {
        // Six materials named Tank Material 0 to 5, one per index.
        Material[] materials = new Material[6];
        for (int i = 0; i < 6; i++)
            materials[i] = new Material { name = "Tank Material " + i };
        return materials;
    }
}
