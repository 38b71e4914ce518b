/*
 * Runs one stage of a turn-based tank game. When enabled it picks and builds a map, then shows
 * demo tanks until GameManager reports a connecting client, and then spawns the player tank with
 * its socket and the stage's enemy tanks. FixedUpdate drives the match by reading flags on the
 * shared GameManager singleton (state, connecting client, turn-going, turn-passed), acting on each
 * flag once and then clearing it. On each passed turn it refreshes the player panels and checks
 * ReachedEnd, which also writes stars and scores back to GameManager. After a 60-step delay it
 * either runs a scripted action for stages 4 and 5 or sends the map to the current player's
 * client. The players list is indexed by slot: even slots hold A tanks, odd slots hold B tanks,
 * and null entries keep each enemy at its slot number.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// Tag placed in brackets at the start of most log lines from this controller, so its messages
    /// can be picked out in the console.
    /// </summary>
    readonly string UNIQUE_NAME = "GAME CONTROL";

    public GameObject playStageController;
    public GameObject mapController;
    public GameObject mainScreen;
    public GameObject notification;
    public GameObject debuggingPanel;
    public GameObject bottomFrame;
    public GameObject mainCamera;
    public GameObject playGround;
    /// <summary>
    /// Slot index into players of the tank that gets the map after a turn and the end signal when a
    /// stage ends. It starts at 0, the player tank's slot, and is also shown in the debug panel.
    /// </summary>
    public int currentPlayer = 0;
    public GameObject tankPrefab;
    /// <summary>
    /// Prefab for the placeholder tanks shown before a client connects. TemporalPlacing only
    /// positions and colours them, and unlike tankPrefab copies they get no Tank set-up.
    /// </summary>
    public GameObject demoTankPrefab;
    public GameObject missilePrefab;
    public GameObject blastPrefab;
    public GameObject playerPanelPrefab;
    /// <summary>
    /// Indexed by player slot in ChangeTankMaterial, so each slot has its own tower colour. Stage 5
    /// colours slot 5, so the array needs at least six entries there.
    /// </summary>
    public Material[] tankMaterials;
    public Material matBlue;
    public Material matGreen;
    public Material matSkyblue;
    public Material matRed;
    public Material matYellow;
    public Material matOrange;
    
    /// <summary>
    /// Tanks by slot, laid out in AddPlayer. Slots 0, 2 and 4 are A positions and slots 1, 3 and 5
    /// are B1, B2 and B3. A slot is set to null, not removed, when its tank is destroyed or when
    /// AddPlayer needs a filler, so indexes stay fixed.
    /// </summary>
    public List<GameObject> players = new List<GameObject>();
    /// <summary>
    /// Panel objects kept parallel to players: UpdatePlayerPanels pairs panel i with players[i].
    /// </summary>
    public List<GameObject> playerPanels = new List<GameObject>();
    /// <summary>
    /// Demo tanks created by TemporalPlacing; NewPlayerConnected destroys them once a real player
    /// is added.
    /// </summary>
    public List<GameObject> temporalObjects = new List<GameObject>();

    private string currentCommand = string.Empty;
    private string handlingCommand = string.Empty;
    private string handlingArgument = string.Empty;
    private bool isMoving = false;

    private Vector3 currentPosition;
    private Vector3 targetPosition;
    private Quaternion currentRotation;
    private Quaternion targetRotation;

    private int rotating = 0;
    private int rotatingTarget = 0;

    /// <summary>
    /// Countdown in FixedUpdate calls, shared by the turn-pass and ended phases. Each phase waits
    /// until this reaches 0, acts, then resets it to 60. With 60 the action happens on the 61st
    /// call after the flag is seen, because the first 60 calls only decrement.
    /// </summary>
    private int effectDelay = 60;

    /// <summary>
    /// Parent transform for every tank instantiated here; it is found by name in Awake.
    /// </summary>
    private GameObject networkController;

    /// <summary>
    /// How many scripted actions have run this stage. IsScenario returns a turn's index only while
    /// this count has not passed it, so each scripted turn fires its action once.
    /// </summary>
    private int scenarioDone = 0;

    /// <summary>
    /// Counters checked by ReachedEnd: the stage ends when either is 0 or less, and if turretA is
    /// at or below 0 the stage records zero stars and score.
    /// </summary>
    public int turretA = 10;
    public int turretB = 10;

    private bool endForced = false;

    /**
     * UNITY DEFAULT FUNCTIONS
     */
    private void Awake()
    {
        // Unity runs Awake before OnEnable and Start. So GameManager is reset to state NONE and
        // proceed STOPPED before any map is built or any tank is placed.
        Debug.Log("[" + UNIQUE_NAME + "] Awaken");

        GameManager gameManager = GameManager.manager;
        gameManager.SetState(STATE.NONE);
        gameManager.SetProceed(PROCEED.STOPPED);

        // GameObject.Find returns only an active object with this exact name. Every Instantiate
        // call below parents tanks under it, so it has to exist when this component wakes.
        networkController = GameObject.Find("Network Controller");
    }

    private void OnEnable()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Enabled");

        // Picks a random map layout for the current stage that differs from the last one used,
        // records the choice in GameManager and builds that map.
        int stageNo = GameManager.manager.GetCurrentStage();
        int maxMap = mapController.GetComponent<MapController>().GetMapLength(stageNo);
        int previousMapIndex = GameManager.manager.GetLatestMapIndex();

        // Starting at -1 forces at least one draw. Random.Range with integer bounds excludes the
        // upper bound, so draws fall in 0 to maxMap-1. For example, with maxMap 3 and a previous
        // index of 1, the loop redraws until it gets 0 or 2.
        int chosenNumber = -1;
        while (previousMapIndex == chosenNumber || chosenNumber < 0)
        {
            chosenNumber = Random.Range(0, maxMap);
        }

        Debug.Log(string.Format("[{0}] Trying to create Map index {1}.", UNIQUE_NAME, chosenNumber));
        // Stored before building so the next OnEnable avoids this index.
        GameManager.manager.SetLatestMapIndex(chosenNumber);
        mapController.GetComponent<MapController>().CreateMap(stageNo, chosenNumber);
    }

    private void Start()
    {
        GameManager gameManager = GameManager.manager;

        // Stage mode and the first trial of evaluation stage 1 show demo tanks and wait for a
        // client in FixedUpdate. Any other evaluation run goes straight to NewPlayerConnected with
        // slot 0 and client 0. There, for later stages and for trial 1 of stage 1, AddPlayer
        // reuses the existing player0 object instead of binding a new connection.
        if (gameManager.GetMode() == MODE.STAGE)
        {
            TemporalPlacing();
            gameManager.SetState(STATE.WAITING);
        }
        else if (gameManager.GetMode() == MODE.EVALUTION)
        {
            if (gameManager.GetCurrentStage() == 1 && gameManager.GetTrial() == 0)
            {
                TemporalPlacing();
                gameManager.SetState(STATE.WAITING);
            }
            else
            {
                NewPlayerConnected(0,0);
            }
        }
        
    }

    void FixedUpdate()
    {
        GameManager gameManager = GameManager.manager;

        // Create / Add Player
        if (gameManager.GetState() == STATE.WAITING)
        {
            // Only read while waiting; a value of 0 or more names a client to attach. It is reset
            // to -1 before the player is added, so the same client is not picked up again on the
            // next fixed step.
            int clientNo = gameManager.GetConnectingClient();
            if (clientNo >= 0)
            {
                gameManager.SetConnectingClient(-1);
                // The new slot is the current player count, which is 0 for the first client.
                int newPlayerNo = players.Count;
                NewPlayerConnected(newPlayerNo, clientNo);
            }
        }

        // The turn-going flag only asks for a panel refresh here. It is cleared right after, so
        // each signal causes one refresh.
        if (gameManager.IsTurnGoing())
        {
            UpdatePlayerPanels();
            gameManager.SetTurnGoing(false);
        }

        // Player pass turn to others
        if (gameManager.GetState() != STATE.WAITING && gameManager.IsTurnPassed())
        {
            // Panels are refreshed before the end check, so the last move shows even when the
            // stage ends on this turn.
            UpdatePlayerPanels();

            // ReachedEnd also writes stars and scores to GameManager when it returns true. It is
            // called once per passed turn, and its result decides between ending and continuing.
            if (ReachedEnd())
            {
                gameManager.SetState(STATE.ENDED);
                // Clearing the pass flag stops this branch from running again; the ENDED branch
                // below then waits out effectDelay before closing the stage.
                gameManager.SetTurnPass(false);

                if (gameManager.GetMode() == MODE.STAGE)
                {
                    // Only stage mode sends the end signal to the current player's client;
                    // evaluation mode ends without it.
                    players[currentPlayer].GetComponent<Tank>().SendEndSignal();
                }
            }
            else
            {
                // The pass flag stays set during the countdown, so this branch is entered again on
                // each fixed step until effectDelay reaches 0.
                if (effectDelay > 0)
                {
                    effectDelay--;
                }
                else
                {
                    gameManager.SetTurnPass(false);
                    effectDelay = 60;

                    // A due scripted action takes precedence. The map is sent to the client only
                    // when IsScenario finds nothing due for the player's current turn.
                    int scenarioCheck = IsScenario();
                    if (scenarioCheck >= 0)
                    {
                        TakeScenarioAction(scenarioCheck);
                    }
                    else
                    {
                        players[currentPlayer].GetComponent<Tank>().SendMapToClient();
                    }
                }
            }
        }

        // Entered after ReachedEnd or ForceEnd sets ENDED. The remaining effectDelay counts down
        // first, so the stage closes after up to 60 more fixed steps. State is set to NONE before
        // EndStage so this branch does not run a second time.
        if (gameManager.GetState() == STATE.ENDED)
        {
            if (effectDelay > 0)
            {
                effectDelay--;
            }
            else
            {
                gameManager.SetState(STATE.NONE);
                playStageController.GetComponent<PlayStageController>().EndStage();
                effectDelay = 60;
            }
        }

        // The debug panel is rewritten on every fixed step from the current GameManager flags.
        string debugTxt = CreateDebugText();
        debuggingPanel.GetComponentInChildren<Text>().text = debugTxt;
    }

    /// <summary>
    /// Ends the stage at once with no stars, and in evaluation mode also zeroes the current stage's
    /// stored stars and score. Setting ENDED hands control to the ENDED branch of FixedUpdate,
    /// which calls EndStage after the effectDelay countdown.
    /// </summary>
    public void ForceEnd()
    {
        endForced = true;
        GameManager gm = GameManager.manager;
        gm.SetCurrentStars(0);
        if (gm.GetMode() == MODE.EVALUTION)
        {
            int currentStageNo = gm.GetCurrentStage();
            gm.SetStageStars(currentStageNo, 0);
            gm.SetStageScore(currentStageNo, 0);
        }

        gm.SetState(STATE.ENDED);
        GameManager.manager.SetProceed(PROCEED.STOPPED);
    }

    /// <summary>
    /// Returns the scripted step due for the player tank's current turn, or -1. Only stages 4 and 5
    /// have scripts, where turn t maps to index t - 1. An index is returned only while scenarioDone
    /// is not above it. For example, at turn 5 with scenarioDone 4 it returns 4 and
    /// TakeScenarioAction raises scenarioDone to 5; the next pass on turn 5 then returns -1, so the
    /// map is sent instead.
    /// </summary>
    private int IsScenario()
    {
        GameManager gm = GameManager.manager;

        // Turns are read from slot 0, the player tank, whatever currentPlayer holds.
        Tank player = players[0].GetComponent<Tank>();

        if (gm.GetCurrentStage() == 4)
        {
            int[] turnArr = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 };
            for (int i = 0; i < turnArr.Length; i++)
            {
                if (player.turn == turnArr[i])
                {
                    if (scenarioDone <= i)
                    {
                        return i;
                    }
                }
            }
        }
        else if (gm.GetCurrentStage() == 5)
        {
            int[] turnArr = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35 };
            for (int i = 0; i < turnArr.Length; i++)
            {
                if (player.turn == turnArr[i])
                {
                    if (scenarioDone <= i)
                    {
                        return i;
                    }
                }
            }
        }

        return -1;
    }

    private void TakeScenarioAction(int scenarioNo)
    {
        // Counted before branching, so every call uses up its step even when the branch below only
        // passes the turn.
        scenarioDone++;

        if (GameManager.manager.GetCurrentStage() == 4)
        {
            // In stage 4, even steps move B1 in slot 1 and odd steps move B2 in slot 3, mostly by
            // Accelerate with a few pivots. A null slot fails its check and falls through to the
            // final branch.
            if (scenarioNo == 0 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 1 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 2 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 3 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 4 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Pivot("U", "A", string.Empty);
            }
            else if (scenarioNo == 5 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 6 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 7 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Pivot("U", "A", string.Empty);
            }
            else if (scenarioNo == 8 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Pivot("L", "S", string.Empty);
            }
            else if (scenarioNo == 9 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Pivot("L", "S", string.Empty);
            }
            else
            {
                // Steps with no tank action, or whose tank slot is null, clear turn-going and set
                // turn-passed again, so FixedUpdate makes another pass after its delay. By then
                // scenarioDone is past this step, so that pass sends the map to the client.
                GameManager.manager.SetTurnGoing(false);
                GameManager.manager.SetTurnPass(true);
            }
        }
        else if (GameManager.manager.GetCurrentStage() == 5)
        {
            // Stage 5 first changes one map tile per step, writing tile code W at the listed
            // coordinates. It then moves an enemy in the second chain below, and both chains use
            // the same step number.
            MapController mc = mapController.GetComponent<MapController>();
            if (scenarioNo == 0)
            {
                mc.ChangeTile(5, 2, "W");
            }
            else if (scenarioNo == 1)
            {
                mc.ChangeTile(6, 2, "W");
            }
            else if (scenarioNo == 2)
            {
                mc.ChangeTile(7, 2, "W");
            }
            else if (scenarioNo == 3)
            {
                mc.ChangeTile(8, 3, "W");
            }
            else if (scenarioNo == 4)
            {
                mc.ChangeTile(8, 4, "W");
            }
            else if (scenarioNo == 5)
            {
                mc.ChangeTile(9, 4, "W");
            }
            else if (scenarioNo == 6)
            {
                mc.ChangeTile(10, 4, "W");
            }
            else if (scenarioNo == 7)
            {
                mc.ChangeTile(13, 6, "W");
            }
            else if (scenarioNo == 8)
            {
                mc.ChangeTile(5, 11, "W");
            }
            else if (scenarioNo == 9)
            {
                mc.ChangeTile(5, 10, "W");
            }
            else if (scenarioNo == 10)
            {
                mc.ChangeTile(3, 14, "W");
            }
            else if (scenarioNo == 11)
            {
                mc.ChangeTile(6, 12, "W");
            }
            else if (scenarioNo == 12)
            {
                mc.ChangeTile(3, 15, "W");
            }
            else if (scenarioNo == 13)
            {
                mc.ChangeTile(7, 12, "W");
            }
            else if (scenarioNo == 14)
            {
                mc.ChangeTile(3, 16, "W");
            }
            else if (scenarioNo == 15)
            {
                mc.ChangeTile(7, 11, "W");
            }
            else if (scenarioNo == 16)
            {
                mc.ChangeTile(4, 16, "W");
            }
            else if (scenarioNo == 17)
            {
                mc.ChangeTile(7, 10, "W");
            }
            else if (scenarioNo == 18)
            {
                mc.ChangeTile(5, 16, "W");
            }
            else if (scenarioNo == 19)
            {
                mc.ChangeTile(7, 9, "W");
            }
            else if (scenarioNo == 20)
            {
                mc.ChangeTile(5, 15, "W");
            }
            else if (scenarioNo == 21)
            {
                mc.ChangeTile(7, 8, "W");
            }
            else if (scenarioNo == 22)
            {
                mc.ChangeTile(5, 14, "W");
            }
            else if (scenarioNo == 23)
            {
                mc.ChangeTile(8, 8, "W");
            }
            else if (scenarioNo == 24)
            {
                mc.ChangeTile(5, 13, "W");
            }
            else if (scenarioNo == 25)
            {
                mc.ChangeTile(9, 8, "W");
            }
            else if (scenarioNo == 26)
            {
                mc.ChangeTile(4, 14, "W");
            }
            else if (scenarioNo == 27)
            {
                mc.ChangeTile(9, 7, "W");
            }
            else if (scenarioNo == 28)
            {
                mc.ChangeTile(4, 15, "W");
            }
            else if (scenarioNo == 29)
            {
                mc.ChangeTile(9, 6, "W");
            }
            else if (scenarioNo == 30)
            {
                mc.ChangeTile(13, 5, "W");
            }
            else if (scenarioNo == 31)
            {
                mc.ChangeTile(9, 5, "W");
            }
            else if (scenarioNo == 32)
            {
                mc.ChangeTile(5, 14, "W");
            }
            else if (scenarioNo == 33)
            {
                mc.ChangeTile(9, 3, "W");
            }
            else if (scenarioNo == 34)
            {
                mc.ChangeTile(5, 14, "W");
            }
            else if (scenarioNo == 35)
            {
                mc.ChangeTile(10, 3, "W");
            }

            // Enemy moves cycle through B1 in slot 1, B2 in slot 3 and B3 in slot 5, with the step
            // number mod 3 giving 0, 1 or 2. Steps 27 and above only change a tile and then fall
            // into the final branch that passes the turn.
            if (scenarioNo == 0 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 1 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 2 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Pivot("D", "A", string.Empty);
            }
            else if (scenarioNo == 3 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 4 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 5 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 6 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 7 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 8 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Pivot("U", "A", string.Empty);
            }
            else if (scenarioNo == 9 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 10 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 11 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 12 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 13 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Pivot("D", "A", string.Empty);
            }
            else if (scenarioNo == 14 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 15 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Pivot("D", "A", string.Empty);
            }
            else if (scenarioNo == 16 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 17 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 18 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 19 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 20 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 21 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 22 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 23 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 24 && players[1] != null)
            {
                players[1].GetComponent<Tank>().Pivot("L", "A", string.Empty);
            }
            else if (scenarioNo == 25 && players[3] != null)
            {
                players[3].GetComponent<Tank>().Accelerate();
            }
            else if (scenarioNo == 26 && players[5] != null)
            {
                players[5].GetComponent<Tank>().Pivot("D", "S", string.Empty);
            }
            else
            {
                GameManager.manager.SetTurnGoing(false);
                GameManager.manager.SetTurnPass(true);
            }
        }
    }

    /**
     * GAME FUNCTIONS
     */
    private void NewPlayerConnected(int playerNo, int clientNo)
    {
        // Replaces the waiting scene with live tanks. Demo tanks and the stage text in the bottom
        // frame are removed, then the tank and its panel are created. In stage and evaluation
        // modes play starts straight away: state PLAYING, notification hidden, panels refreshed
        // and the map sent to the current player's client.
        foreach (GameObject gObject in temporalObjects)
        {
            Destroy(gObject);
        }
        bottomFrame.GetComponentInChildren<Text>().text = string.Empty;

        AddPlayer(playerNo, clientNo);
        AddPlayerPanel(playerNo);

        GameManager gameManager = GameManager.manager;
        if (gameManager.GetMode() == MODE.STAGE || gameManager.GetMode() == MODE.EVALUTION)
        {
            gameManager.SetState(STATE.PLAYING);
            notification.SetActive(false);

            UpdatePlayerPanels();
            players[currentPlayer].GetComponent<Tank>().SendMapToClient();
        }
    }

    /// <summary>
    /// Maps a tank label to its slot (A1 0, B1 1, A2 2, B2 3, A3 4, B3 5) and takes 10 health from
    /// that tank. An unknown label keeps 99, which exceeds any list built here, so the count check
    /// makes the call do nothing. At 0 health or less, the tank's map cell becomes G, the object is
    /// deactivated and its slot is set to null, so other slots keep their numbers.
    /// </summary>
    public void HitPlayer(string targetTank)
    {
        int damagedPlayerNo = 99;
        if (targetTank.Equals("A1"))
        {
            damagedPlayerNo = 0;
        }
        else if (targetTank.Equals("B1"))
        {
            damagedPlayerNo = 1;
        }
        else if (targetTank.Equals("A2"))
        {
            damagedPlayerNo = 2;
        }
        else if (targetTank.Equals("B2"))
        {
            damagedPlayerNo = 3;
        }
        else if (targetTank.Equals("A3"))
        {
            damagedPlayerNo = 4;
        }
        else if (targetTank.Equals("B3"))
        {
            damagedPlayerNo = 5;
        }

        if (players.Count > damagedPlayerNo)
        {
            players[damagedPlayerNo].GetComponent<Tank>().health -= 10;

            if (players[damagedPlayerNo].GetComponent<Tank>().health <= 0)
            {
                int[] tPos = players[damagedPlayerNo].GetComponent<Tank>().GetPosition();
                mapController.GetComponent<MapController>().SetMap(tPos[0], tPos[1], "G");
                players[damagedPlayerNo].SetActive(false);
                players[damagedPlayerNo] = null;
            }

            UpdatePlayerPanels();
        }
    }

    /// <summary>
    /// Shows demo tanks while waiting for a client: the player's at (0, 1), plus each stage's
    /// enemies at the same cells and slot colours AddPlayer later uses for the real enemies. The
    /// first coordinate becomes world X, the second world Z, and height stays 0. They are kept in
    /// temporalObjects so NewPlayerConnected can destroy them.
    /// </summary>
    private void TemporalPlacing()
    {
        int playerNo = 0;
        GameObject player = Instantiate(demoTankPrefab, networkController.transform);
        ChangeTankMaterial(player, playerNo);

        int xPos = 0;
        int yPos = 1;

        player.transform.position = new Vector3(xPos, 0f, yPos);
        temporalObjects.Add(player);

        if (GameManager.manager.GetCurrentStage() == 2)
        {
            int enemyNo = 1;
            GameObject enemy = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, enemyNo);

            xPos = 6;
            yPos = 5;

            enemy.transform.position = new Vector3(xPos, 0f, yPos);
            enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            temporalObjects.Add(enemy);
        }
        else if (GameManager.manager.GetCurrentStage() == 3)
        {
            int enemyNo = 1;
            GameObject enemy = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, enemyNo);

            xPos = 8;
            yPos = 4;

            enemy.transform.position = new Vector3(xPos, 0f, yPos);
            enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            temporalObjects.Add(enemy);
        }
        else if (GameManager.manager.GetCurrentStage() == 4)
        {
            int enemyNo = 1;
            GameObject enemy = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, enemyNo);

            xPos = 8;
            yPos = 1;

            enemy.transform.position = new Vector3(xPos, 0f, yPos);
            enemy.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
            temporalObjects.Add(enemy);

            enemyNo = 3;
            enemy = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, enemyNo);

            xPos = 9;
            yPos = 5;

            enemy.transform.position = new Vector3(xPos, 0f, yPos);
            enemy.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
            temporalObjects.Add(enemy);
        }
        else if (GameManager.manager.GetCurrentStage() == 5)
        {
            int enemyNo = 1;
            GameObject enemy = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, enemyNo);

            xPos = 19;
            yPos = 18;

            enemy.transform.position = new Vector3(xPos, 0f, yPos);
            enemy.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
            temporalObjects.Add(enemy);

            enemyNo = 3;
            enemy = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, enemyNo);

            xPos = 19;
            yPos = 16;

            enemy.transform.position = new Vector3(xPos, 0f, yPos);
            enemy.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
            temporalObjects.Add(enemy);

            enemyNo = 5;
            enemy = Instantiate(demoTankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, enemyNo);

            xPos = 19;
            yPos = 14;

            enemy.transform.position = new Vector3(xPos, 0f, yPos);
            enemy.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
            temporalObjects.Add(enemy);
        }
    }

    /// <summary>
    /// Writes a text description of the current stage into the bottom frame. The map grid from
    /// MapController is overlaid with the stage's fixed markers at set cells: A for the player, X,
    /// E1 to E3, and H in stage 5. The grid size is read before the overlay.
    /// </summary>
    public void GetTemporalData()
    {
        GameManager gm = GameManager.manager;
        MapController mc = mapController.GetComponent<MapController>();

        string[,] map = mc.GetMap();
        int mapSizeX = map.GetLength(0);
        int mapSizeY = map.GetLength(1);
        int acquisition = 1;
        int playerPlacesCount = 0;
        int directionChangeCount = 0;
        string mapData = string.Empty;
        string playerPlaces = string.Empty;
        int[] missileDamage = { 100, 0, 0, 0, 0, 0 };
        string playerDefaultDirection = "R";

        // playerPlacesCount counts the player plus the enemies, so it is one more than the number
        // of E markers. Each enemy also adds one line to playerPlaces, and stage 5 raises
        // acquisition to 2.
        if (gm.GetCurrentStage() == 1)
        {
            // Player 1
            map[6, 0] = "A";
            map[0, 7] = "X";
            playerPlacesCount = 1;
        }
        else if (gm.GetCurrentStage() == 2)
        {
            map[6, 0] = "A";
            map[0, 7] = "X";
            map[2, 6] = "E1";
            playerPlacesCount = 2;
            missileDamage[1] = 10;
            playerPlaces += "\nE1 10";
        }
        else if (gm.GetCurrentStage() == 3)
        {
            // Player 1
            map[6, 0] = "A";
            map[0, 9] = "X";
            map[3, 8] = "E1";
            playerPlacesCount = 2;
            missileDamage[1] = 10;
            playerPlaces += "\nE1 10";
        }
        else if (gm.GetCurrentStage() == 4)
        {
            // Player 1
            map[6, 0] = "A";
            map[0, 9] = "X";
            map[6, 8] = "E1";
            map[4, 9] = "E2";
            playerPlacesCount = 3;
            missileDamage[1] = 10;
            missileDamage[3] = 10;
            playerPlaces += "\nE1 10";
            playerPlaces += "\nE2 10";
        }
        else if (gm.GetCurrentStage() == 5)
        {
            // Player 1
            map[6, 0] = "A";
            map[19, 0] = "H";
            map[1, 19] = "E1";
            map[3, 19] = "E2";
            map[5, 19] = "E3";
            map[0, 19] = "X";
            acquisition = 2;
            playerPlacesCount = 4;
            missileDamage[1] = 10;
            missileDamage[3] = 10;
            missileDamage[5] = 10;
            playerPlaces += "\nE1 10";
            playerPlaces += "\nE2 10";
            playerPlaces += "\nE3 10";
        }
        // Each first index becomes one text row and each second index one column. Tiles are
        // separated by single spaces, with no trailing space or newline, so a 2 by 3 grid of G
        // tiles becomes "G G G\nG G G".
        for (int i = 0; i < map.GetLength(0); i++)
        {
            for (int j = 0; j < map.GetLength(1); j++)
            {
                string tile = map[i, j];
                mapData += tile;
                if (j < map.GetLength(1) - 1)
                {
                    mapData += " ";
                }
            }
            if (i < map.GetLength(0) - 1)
            {
                mapData += "\n";
            }
        }

        // The header holds sizeX, sizeY, acquisition, the placed-player count and the
        // direction-change count; for stage 2 it ends in "1 2 0". After it come the grid, the
        // player line "A 100 R 1 0", one "E<n> 10" line per enemy, "H 10" in stage 5 only, and a
        // final "X 10".
        string stageInfos = string.Format("{0} {1} {2} {3} {4}",
            mapSizeX, mapSizeY, acquisition, playerPlacesCount, directionChangeCount);
        stageInfos += "\n" + mapData;
        stageInfos += "\nA 100 " + playerDefaultDirection + " 1 0";
        if (playerPlaces.Length > 0)
        {
            stageInfos += playerPlaces;
        }

        if (GameManager.manager.GetCurrentStage() == 5)
        {
            stageInfos += "\nH 10";
        }
        stageInfos += "\nX 10";

        bottomFrame.GetComponentInChildren<Text>().text = stageInfos;
    }

    /// <summary>
    /// Creates or resets the player tank, then adds the stage's enemy tanks. The reuse path finds
    /// the object named player0, toggles it inactive and active so its OnDisable and OnEnable run
    /// again, moves it back to (0, 1) and re-initialises it. Otherwise all existing tanks are
    /// destroyed and a fresh tank is made, positioned by slot, named player0 and bound to the
    /// client socket.
    /// </summary>
    private void AddPlayer(int playerNo, int clientNo)
    {
        GameManager gm = GameManager.manager;
        MapController mc = mapController.GetComponent<MapController>();

        Debug.Log(string.Format("[{0}] {1} / {2} / {3}", UNIQUE_NAME, gm.GetMode(), gm.GetCurrentStage(), gm.GetTrial()));
        if (gm.GetMode() == MODE.EVALUTION && (gm.GetCurrentStage() > 1 || (gm.GetCurrentStage() == 1 && gm.GetTrial() == 1)))
        {
            GameObject player = GameObject.Find("player0");
            player.SetActive(false);
            player.SetActive(true);
            int xPos = 0;
            int zPos = 1;
            string tankName = "A1";
            player.transform.position = new Vector3(xPos, 0f, zPos);
            player.GetComponent<Tank>().InitPlayerStat(100, 90, 1, 0);
            player.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            // The reused tank is written back onto the map at its start cell under label A1.
            mc.SetMap(xPos,zPos, tankName);
            players.Add(player);
        }
        else
        {
            DestroyPlayers();

            GameObject player = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(player, playerNo);

            // Slots 0, 2 and 4 sit in column 0. Slots 1 and 3 sit in the last column, with the row
            // counted from the far edge: on a 10 by 10 map, B1 goes to (9, 8) and B2 to (9, 4).
            int[] mapSize = mc.GetMapSize();
            int xPos = 0;
            int zPos = 1;
            string locationText = "A1";
            if (playerNo == 0)
            {
                xPos = 0;
                zPos = 1;
                locationText = "A1";
            }
            else if (playerNo == 2)
            {
                xPos = 0;
                zPos = 3;
                locationText = "A2";
            }
            else if (playerNo == 4)
            {
                xPos = 0;
                zPos = 5;
                locationText = "A3";
            }
            else if (playerNo == 1)
            {
                xPos = mapSize[0] - 1;
                zPos = mapSize[1] - 2;
                locationText = "B1";
            }
            else if (playerNo == 3)
            {
                xPos = mapSize[0] - 1;
                zPos = mapSize[1] - 6;
                locationText = "B2";
            }
            else if (playerNo == 5)
            {
                xPos = mapSize[0] - 1;
                zPos = mapSize[1] - 6;
                locationText = "B3";
            }

            player.name = "player0";
            player.transform.position = new Vector3(xPos, 0f, zPos);
            // The first letter of the label, A or B, is passed separately from the full label.
            player.GetComponent<Tank>().InitPlayer(playerNo, locationText.Substring(0, 1), locationText);
            player.GetComponent<Tank>().InitPlayerStat(100, 90, 1, 0);
            player.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(player);

            // Client Handling Thread
            Tank tScript = player.GetComponent<Tank>();
            tScript.SetPlayerNo(playerNo);
            tScript.AssignSocket(clientNo);
            tScript.ReceiveFromClient();
        }

        // Enemies are added after the player tank, and each one is also written onto the map under
        // its B label.
        if (GameManager.manager.GetCurrentStage() == 2)
        {
            int xPos = 6;
            int zPos = 5;
            string locationText = "B1";
            GameObject enemy = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, 1);

            enemy.transform.position = new Vector3(xPos, 0f, zPos);
            enemy.GetComponent<Tank>().InitPlayer(1, locationText.Substring(0, 1), locationText);
            enemy.GetComponent<Tank>().InitPlayerStat(10, 180, 0, 0);
            enemy.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(enemy);
        }
        else if (GameManager.manager.GetCurrentStage() == 3)
        {
            int xPos = 8;
            int zPos = 4; 
            string locationText = "B1";
            GameObject enemy = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, 1);

            enemy.transform.position = new Vector3(xPos, 0f, zPos);
            enemy.GetComponent<Tank>().InitPlayer(1, locationText.Substring(0, 1), locationText);
            enemy.GetComponent<Tank>().InitPlayerStat(10, 180, 0, 0);
            enemy.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(enemy);
        }
        else if (GameManager.manager.GetCurrentStage() == 4)
        {
            int xPos = 8;
            int zPos = 1;
            string locationText = "B1";
            GameObject enemy = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, 1);

            enemy.transform.position = new Vector3(xPos, 0f, zPos);
            enemy.GetComponent<Tank>().InitPlayer(1, locationText.Substring(0, 1), locationText);
            enemy.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);
            enemy.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(enemy);


            // Null filler at slot 2, so B2 lands in slot 3 as HitPlayer and TakeScenarioAction
            // expect.
            players.Add(null);

            xPos = 9;
            zPos = 5;
            locationText = "B2";
            enemy = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, 3);

            enemy.transform.position = new Vector3(xPos, 0f, zPos);
            enemy.GetComponent<Tank>().InitPlayer(1, locationText.Substring(0, 1), locationText);
            enemy.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);
            enemy.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(enemy);
        }
        else if (GameManager.manager.GetCurrentStage() == 5)
        {
            int xPos = 19;
            int zPos = 18;
            string locationText = "B1";
            GameObject enemy = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, 1);

            enemy.transform.position = new Vector3(xPos, 0f, zPos);
            enemy.GetComponent<Tank>().InitPlayer(1, locationText.Substring(0, 1), locationText);
            enemy.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);
            enemy.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(enemy);



            // Fillers at slots 2 and 4 keep B2 at slot 3 and B3 at slot 5.
            players.Add(null);

            xPos = 19;
            zPos = 16;
            locationText = "B2";
            enemy = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, 3);

            enemy.transform.position = new Vector3(xPos, 0f, zPos);
            enemy.GetComponent<Tank>().InitPlayer(1, locationText.Substring(0, 1), locationText);
            enemy.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);
            enemy.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(enemy);



            players.Add(null);

            xPos = 19;
            zPos = 14;
            locationText = "B3";
            enemy = Instantiate(tankPrefab, networkController.transform);
            ChangeTankMaterial(enemy, 5);

            enemy.transform.position = new Vector3(xPos, 0f, zPos);
            enemy.GetComponent<Tank>().InitPlayer(1, locationText.Substring(0, 1), locationText);
            enemy.GetComponent<Tank>().InitPlayerStat(10, 270, 0, 0);
            enemy.GetComponent<Tank>().InitPlayerPosition(new int[] { xPos, zPos });
            mc.SetMap(xPos, zPos, locationText);
            players.Add(enemy);
        }
    }

    /// <summary>
    /// Creates one panel under the main screen, fills it from the tank in slot playerNo and shows
    /// it. SetSiblingIndex(1) makes it the second child, so it draws above the first child and
    /// below later ones. Every panel gets the same local position, (-510, 180). UpdatePlayerPanel
    /// looks the panel up by playerNo, which matches only when panels are added in slot order.
    /// </summary>
    private void AddPlayerPanel(int playerNo)
    {
        Debug.Log(string.Format("[{0}] Player Added {1}", UNIQUE_NAME, playerNo));

        GameObject newPlayerPanel = Instantiate(playerPanelPrefab, mainScreen.transform);
        newPlayerPanel.transform.SetSiblingIndex(1);

        newPlayerPanel.transform.localPosition = new Vector2(-510, 180);
        playerPanels.Add(newPlayerPanel);
        UpdatePlayerPanel(playerNo);

        newPlayerPanel.SetActive(true);
    }

    /// <summary>
    /// Refreshes every panel from the tank in the same slot; called after turns, hits and new
    /// players.
    /// </summary>
    public void UpdatePlayerPanels()
    {
        for (int panelNo = 0; panelNo < playerPanels.Count; panelNo++)
        {
            UpdatePlayerPanel(panelNo);
        }
    }

    /// <summary>
    /// Fills the panel's children by name from the tank in the same slot; children with any other
    /// name are left unchanged.
    /// </summary>
    public void UpdatePlayerPanel(int playerNo)
    {
        Debug.Log(string.Format("[{0}] Player Panel Updated {1}", UNIQUE_NAME, playerNo));
        GameObject currentPlayerPanel = playerPanels[playerNo];
        int panelSize = currentPlayerPanel.transform.childCount;
        Tank tank = players[playerNo].GetComponent<Tank>();


        for (int i = 0; i < panelSize; i++)
        {
            Transform tr = currentPlayerPanel.transform.GetChild(i);
            if (tr.name == "Player Name")
            {
                tr.GetComponentInChildren<Text>().text = tank.nickname;
            }
            else if (tr.name == "Tank Health")
            {
                string health = string.Empty;
                // One square per started 10 health: 100 gives 10 squares, 95 also gives 10 (q runs
                // 0 to 90), 5 gives 1, and 0 or less gives none.
                for (int q = 0; q < tank.health; q += 10)
                {
                    health += "■";
                }
                tr.GetComponentInChildren<Text>().text = health;
            }
            else if (tr.name == "Missiles")
            {
                tr.GetComponentInChildren<Text>().text = string.Format("× {0}", tank.missiles);
            }
            else if (tr.name == "Smart Missiles")
            {
                tr.GetComponentInChildren<Text>().text = string.Format("× {0}", tank.smartMissiles);
            }
            else if (tr.name == "Turn Count")
            {
                tr.GetComponentInChildren<Text>().text = string.Format("{0}", tank.turn);
            }
            else if (tr.name == "Command Box")
            {
                // Command text is masked or replaced. A command starting with G shows as "G ***",
                // and one starting with C, or longer than four characters and starting with INIT,
                // shows as Connected. Anything else is shown as returned, including an empty
                // command or exactly "INIT".
                string thisCommand = tank.GetCommand();
                Debug.Log("[" + UNIQUE_NAME + "] thisCommand: " + thisCommand);

                if (thisCommand.Length > 0 && thisCommand.Substring(0, 1).Equals("G"))
                {
                    tr.GetComponentInChildren<Text>().text = "G ***";
                }
                else if (thisCommand.Length > 0 && thisCommand.Substring(0, 1).Equals("C"))
                {
                    tr.GetComponentInChildren<Text>().text = "Connected";
                }
                else if (thisCommand.Length > 4 && thisCommand.Substring(0, 4).Equals("INIT"))
                {
                    tr.GetComponentInChildren<Text>().text = "Connected";
                }
                else
                {
                    tr.GetComponentInChildren<Text>().text = tank.GetCommand();
                }
            }
        }
    }

    /// <summary>
    /// Colours only the first direct child named tank_tower with tankMaterials[materialNo], then
    /// stops. Deeper descendants are not searched, and a tank without that child keeps its
    /// materials. Callers pass the slot number, so slot 3 uses the fourth material.
    /// </summary>
    private void ChangeTankMaterial(GameObject tankObject, int materialNo)
    {
        for (int i = 0; i < tankObject.transform.childCount; i++)
        {
            Transform childObject = tankObject.transform.GetChild(i);
            if (childObject.name.Equals("tank_tower"))
            {
                childObject.GetComponent<MeshRenderer>().material = tankMaterials[materialNo];
                return;
            }
        }
    }

    /// <summary>
    /// Builds a two-block table of GameManager values plus currentPlayer for the debug panel. Each
    /// header and value is padded to 10 characters so columns line up; PadRight never truncates, so
    /// a value longer than 10 characters pushes later columns right.
    /// </summary>
    private string CreateDebugText()
    {
        GameManager gameManager = GameManager.manager;

        string mode = gameManager.GetMode().ToString();
        string state = gameManager.GetState().ToString();
        string proceed = gameManager.GetProceed().ToString();
        string network = gameManager.GetNetwork().ToString();
        string client = gameManager.GetConnectingClient().ToString();

        string debugInfos = "==== GameManager ====\n";
        debugInfos += "MODE".PadRight(10) + "STATE".PadRight(10) + "PROCEED".PadRight(10) + "NETWORK".PadRight(10) + "CLIENT".PadRight(10) + "\n";
        debugInfos += mode.PadRight(10) + state.PadRight(10) + proceed.PadRight(10) + network.PadRight(10) + client.PadRight(10) + "\n";
        debugInfos += "TURNGOING".PadRight(10) + "TURNPASS".PadRight(10) + "CURPLAYER".PadRight(10) + "\n";
        debugInfos += gameManager.IsTurnGoing().ToString().PadRight(10) + gameManager.IsTurnPassed().ToString().PadRight(10) + currentPlayer.ToString().PadRight(10);

        return debugInfos;
    }

    /// <summary>
    /// Decides whether the stage is over and, if so, records the result. It ends when either turret
    /// counter is 0 or less, or when the player's turn count passes the stage limit (49, 45, 28, 34
    /// and 48 for stages 1 to 5). In stage or evaluation mode it then sets stars, and in evaluation
    /// mode also a per-stage score.
    /// </summary>
    private bool ReachedEnd()
    {
        Debug.Log(string.Format("Check if ended. A: {0}, B: {1}", turretA, turretB));

        bool isEnded = false;
        bool isTurretA = false;
        if (turretA <= 0 || turretB <= 0)
        {
            isEnded = true;
            if (turretA <= 0)
            {
                isTurretA = true;
            }
        }

        GameManager gameManager = GameManager.manager;
        int currentStageNo = gameManager.GetCurrentStage();

        // Limits are strict comparisons on slot 0's turn count, so stage 2 ends on turn 46, not
        // 45.
        if (currentStageNo == 1 && players[0].GetComponent<Tank>().turn > 49)
        {
            isEnded = true;
        }
        else if (currentStageNo == 2 && players[0].GetComponent<Tank>().turn > 45)
        {
            isEnded = true;
        }
        else if (currentStageNo == 3 && players[0].GetComponent<Tank>().turn > 28)
        {
            isEnded = true;
        }
        else if (currentStageNo == 4 && players[0].GetComponent<Tank>().turn > 34)
        {
            isEnded = true;
        }
        else if (currentStageNo == 5 && players[0].GetComponent<Tank>().turn > 48)
        {
            isEnded = true;
        }

        if (isEnded)
        {
            if (gameManager.GetMode() == MODE.STAGE || gameManager.GetMode() == MODE.EVALUTION)
            {
                int thisStars = 0;
                int playerTurns = players[0].GetComponent<Tank>().turn;

                int trial = gameManager.GetTrial();

                // The first trial of stage 1 starts a new evaluation run, so total score, total
                // stars and stage scores are cleared before anything is recorded.
                if (currentStageNo == 1 && trial == 0)
                {
                    gameManager.SetTotalScore(0);
                    gameManager.ClearTotalStars();
                    gameManager.ClearStageScores();
                }

                // With turretA at or below 0 the stage gets zero stars and zero score whatever the
                // turn count, and current stars are not set in this branch.
                if (isTurretA)
                {
                    gameManager.SetStageStars(currentStageNo, 0);
                    gameManager.SetStageScore(currentStageNo, 0);
                }
                else if (currentStageNo == 1)
                {
                    // Stage 1 gives 3 stars only within 49 turns. Ending by the limit happens at
                    // turn 50, which gives 0 stars.
                    if (playerTurns <= 49)
                    {
                        thisStars = 3;
                    }
                    gameManager.SetCurrentStars(thisStars);
                    
                    if (gameManager.GetMode() == MODE.EVALUTION)
                    {
                        // Points per star count: 1 star gives 10, 2 stars 20 and 3 stars 25.
                        int thisScore = 0;
                        if (gameManager.isStarter)
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 20;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }
                        else
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 20;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }

                        // On the first trial the result is stored as the stage's stars and score.
                        if (trial == 0)
                        {
                            gameManager.SetStageScore(currentStageNo, thisScore);
                            gameManager.SetStageStars(currentStageNo, thisStars);
                        }
                        else
                        {
                            if (gameManager.GetStageStars(currentStageNo) > thisStars)
                            {
                                gameManager.SetStageStars(currentStageNo, thisStars);
                                gameManager.SetStageScore(currentStageNo, thisScore);
                            }
                            int currentTotalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStageNo) + currentTotalScore);
                        }
                    }
                }
                else if (currentStageNo == 2)
                {
                    // Stage 2 example: ending on turn 30 misses the 25-turn mark but is within 35,
                    // so it earns 2 stars and, in evaluation, 20 points. Ending by the limit at
                    // turn 46 gives 0 stars.
                    if (playerTurns <= 25)
                    {
                        thisStars = 3;
                    }
                    else if (playerTurns <= 35)
                    {
                        thisStars = 2;
                    }
                    else if (playerTurns <= 45)
                    {
                        thisStars = 1;
                    }
                    gameManager.SetCurrentStars(thisStars);

                    if (gameManager.GetMode() == MODE.EVALUTION)
                    {
                        int thisScore = 0;
                        if (gameManager.isStarter)
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 20;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }
                        else
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 20;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }

                        if (trial == 0)
                        {
                            gameManager.SetStageScore(currentStageNo, thisScore);
                            gameManager.SetStageStars(currentStageNo, thisStars);
                        }
                        else
                        {
                            if (gameManager.GetStageStars(currentStageNo) > thisStars)
                            {
                                gameManager.SetStageStars(currentStageNo, thisStars);
                                gameManager.SetStageScore(currentStageNo, thisScore);
                            }
                            int currentTotalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStageNo) + currentTotalScore);
                        }
                    }
                }
                else if (currentStageNo == 3)
                {
                    // Stage 3 bands: up to 22 turns gives 3 stars, 23 to 25 gives 2 stars, and 26
                    // to 28 gives 1 star. Ending by the limit at turn 29 gives 0.
                    if (playerTurns <= 22)
                    {
                        thisStars = 3;
                    }
                    else if (playerTurns <= 25)
                    {
                        thisStars = 2;
                    }
                    else if (playerTurns <= 28)
                    {
                        thisStars = 1;
                    }
                    gameManager.SetCurrentStars(thisStars);

                    if (gameManager.GetMode() == MODE.EVALUTION)
                    {
                        int thisScore = 0;
                        if (gameManager.isStarter)
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 20;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }
                        else
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 20;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }

                        if (trial == 0)
                        {
                            gameManager.SetStageScore(currentStageNo, thisScore);
                            gameManager.SetStageStars(currentStageNo, thisStars);
                        }
                        else
                        {
                            if (gameManager.GetStageStars(currentStageNo) > thisStars)
                            {
                                gameManager.SetStageStars(currentStageNo, thisStars);
                                gameManager.SetStageScore(currentStageNo, thisScore);
                            }
                            int currentTotalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStageNo) + currentTotalScore);
                        }
                    }
                }
                else if (currentStageNo == 4)
                {
                    // Stage 4 bands are 25, 30 and 34 turns, and 2 stars is worth 15 points here
                    // rather than 20. For example, ending on turn 28 gives 2 stars and 15 points.
                    if (playerTurns <= 25)
                    {
                        thisStars = 3;
                    }
                    else if (playerTurns <= 30)
                    {
                        thisStars = 2;
                    }
                    else if (playerTurns <= 34)
                    {
                        thisStars = 1;
                    }
                    gameManager.SetCurrentStars(thisStars);

                    if (gameManager.GetMode() == MODE.EVALUTION)
                    {
                        int thisScore = 0;
                        if (gameManager.isStarter)
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 15;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }
                        else
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 10;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 15;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }

                        if (trial == 0)
                        {
                            gameManager.SetStageScore(currentStageNo, thisScore);
                            gameManager.SetStageStars(currentStageNo, thisStars);
                        }
                        else
                        {
                            if (gameManager.GetStageStars(currentStageNo) > thisStars)
                            {
                                gameManager.SetStageStars(currentStageNo, thisStars);
                                gameManager.SetStageScore(currentStageNo, thisScore);
                            }
                            int currentTotalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStageNo) + currentTotalScore);
                        }
                    }
                }
                else if (currentStageNo == 5)
                {
                    // Stage 5 is all or nothing: 3 stars and 25 points within 48 turns, otherwise
                    // 0 stars and 0 points, since the 1- and 2-star entries add 0.
                    if (playerTurns <= 48)
                    {
                        thisStars = 3;
                    }
                    gameManager.SetCurrentStars(thisStars);

                    if (gameManager.GetMode() == MODE.EVALUTION)
                    {
                        int thisScore = 0;
                        if (gameManager.isStarter)
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 0;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 0;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }
                        else
                        {
                            if (thisStars == 1)
                            {
                                thisScore += 0;
                            }
                            else if (thisStars == 2)
                            {
                                thisScore += 0;
                            }
                            else if (thisStars == 3)
                            {
                                thisScore += 25;
                            }
                        }

                        if (trial == 0)
                        {
                            gameManager.SetStageScore(currentStageNo, thisScore);
                            gameManager.SetStageStars(currentStageNo, thisStars);
                        }
                        else
                        {
                            if (gameManager.GetStageStars(currentStageNo) > thisStars)
                            {
                                gameManager.SetStageStars(currentStageNo, thisStars);
                                gameManager.SetStageScore(currentStageNo, thisScore);
                            }
                            int currentTotalScore = gameManager.GetTotalScore();
                            gameManager.SetTotalScore(gameManager.GetStageScore(currentStageNo) + currentTotalScore);
                        }
                    }
                }
            }
            // True is returned whether or not results were recorded, since modes other than stage
            // and evaluation skip the scoring block.
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Destroys every tank except slot 0, skipping null slots. The list keeps its entries; Unity
    /// finishes destruction at the end of the frame, after which its null check reports those
    /// entries as null.
    /// </summary>
    public void DestroyExceptZero()
    {
        for (int i = 1; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                Destroy(players[i]);
            }
        }
    }

    /// <summary>
    /// Destroys every non-null tank and empties both players and playerPanels, so the next tank
    /// added goes back to index 0. AddPlayer calls this before making a fresh player tank.
    /// </summary>
    public void DestroyPlayers()
    {
        for (int i = 0; i < players.Count; i++)
        {
            if (players[i] != null)
            {
                Destroy(players[i]);
            }
        }
        players.Clear();
        playerPanels.Clear();
    }
}
