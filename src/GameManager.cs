/*
 * Keeps the state every scene shares in one component: Awake puts it in the static manager and
 * keeps it across scene loads, and scripts read and write it only through the getters and setters.
 * The network fields carry messages from socket threads to the fixed steps; Tank and
 * BattleController take a message by checking IsCommand, clearing it with SetIsCommand(false),
 * then reading GetCommand. Scores are kept per stage in six-slot arrays indexed by stage number.
 */
using UnityEngine;

public enum STATE { NONE, WAITING, PLAYING, ENDED, PAUSED }
public enum PROCEED { STOPPED }
public enum MODE { STAGE, EVALUTION, BATTLE }

// GameManager Script: the game state shared by every scene
public class GameManager : MonoBehaviour
{
    // Log Parameter
    private readonly string UNIQUE_NAME = "GAME MANAGER"; // Name of class for log output

    /// <summary>
    /// Set by the latest Awake; scripts reach the shared state only through this field.
    /// </summary>
    public static GameManager manager;

    // Left set by the menu scene
    public MODE mode = MODE.STAGE;
    public int currentStage = 1; // 1 to 5
    public bool isStarter = false;

    // Game State Parameter
    private STATE state = STATE.NONE;
    private PROCEED proceed = PROCEED.STOPPED;
    private int currentSpeed = 1;
    private int latestMapIndex = -1;
    /// <summary>
    /// In an evaluation 0 or 1: EndStage moves trial 0 to 1, then trial 1 to 0 with the next stage,
    /// e.g. stage 2 trial 1 becomes stage 3 trial 0.
    /// </summary>
    private int trial = 0;
    private bool isTurnGoing = false;
    private bool isTurnPassed = false;

    // Network Parameter, written from socket callback threads
    private volatile bool network = false;
    /// <summary>
    /// -1 means no client is waiting; BattleController builds tanks for every number from its tank
    /// count up to this one, so with 2 tanks and 4 here it adds tanks 2, 3 and 4, then resets it to
    /// -1.
    /// </summary>
    private volatile int connectingClient = -1;
    private volatile string command = string.Empty;
    private volatile bool isCommand = false;

    // Score Parameter
    private int currentStars = 0;
    private int totalScore = 0;
    /// <summary>
    /// Six slots so stage 5 is a valid index; an index outside 0 to 5 throws
    /// IndexOutOfRangeException.
    /// </summary>
    private int[] stageStars = new int[6]; // Index is the stage number
    private int[] stageScores = new int[6];

    // Class Initializer
    void Awake() {
        Debug.Log("[" + UNIQUE_NAME + "] Awaken");
        manager = this;
        // Without this the manager would be destroyed by the next SceneManager.LoadScene and lose
        // its state.
        DontDestroyOnLoad(this);
    }

    // Getters
    public MODE GetMode() {
        return mode;
    }
    public int GetCurrentStage() {
        return currentStage;
    }
    public STATE GetState() {
        return state;
    }
    public PROCEED GetProceed() {
        return proceed;
    }
    public int GetCurrentSpeed() {
        return currentSpeed;
    }
    public int GetLatestMapIndex() {
        return latestMapIndex;
    }
    public int GetTrial() {
        return trial;
    }
    public bool IsTurnGoing() {
        return isTurnGoing;
    }
    public bool IsTurnPassed() {
        return isTurnPassed;
    }
    public bool GetNetwork() {
        return network;
    }
    public int GetConnectingClient() {
        return connectingClient;
    }
    public string GetCommand() {
        return command;
    }
    public bool IsCommand() {
        return isCommand;
    }
    public int GetCurrentStars() {
        return currentStars;
    }
    public int GetTotalScore() {
        return totalScore;
    }
    public int GetStageStars(int stageNo) {
        return stageStars[stageNo];
    }
    public int GetStageScore(int stageNo) {
        return stageScores[stageNo];
    }

    // Setters
    public void SetCurrentStage(int currentStage) {
        this.currentStage = currentStage;
    }
    public void SetState(STATE state) {
        this.state = state;
    }
    public void SetProceed(PROCEED proceed) {
        this.proceed = proceed;
    }
    public void SetCurrentSpeed(int currentSpeed) {
        this.currentSpeed = currentSpeed;
    }
    public void SetLatestMapIndex(int latestMapIndex) {
        this.latestMapIndex = latestMapIndex;
    }
    public void SetTrial(int trial) {
        this.trial = trial;
    }
    public void SetTurnGoing(bool isTurnGoing) {
        this.isTurnGoing = isTurnGoing;
    }
    public void SetTurnPass(bool isTurnPassed) {
        this.isTurnPassed = isTurnPassed;
    }
    public void SetNetwork(bool network) {
        this.network = network;
    }
    public void SetConnectingClient(int connectingClient) {
        this.connectingClient = connectingClient;
    }
    public void SetCommand(string command) {
        this.command = command;
    }
    public void SetIsCommand(bool isCommand) {
        this.isCommand = isCommand;
    }
    public void SetCurrentStars(int currentStars) {
        this.currentStars = currentStars;
    }
    public void SetTotalScore(int totalScore) {
        this.totalScore = totalScore;
    }
    public void SetStageStars(int stageNo, int stars) {
        stageStars[stageNo] = stars;
    }
    public void SetStageScore(int stageNo, int score) {
        stageScores[stageNo] = score;
    }
    /// <summary>
    /// Both clear by replacing the array with a new zeroed one of six slots.
    /// </summary>
    public void ClearTotalStars() {
        stageStars = new int[6];
    }
    public void ClearStageScores() {
        stageScores = new int[6];
    }
}
