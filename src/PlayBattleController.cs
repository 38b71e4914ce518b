/*
 * Runs the battle scene's UI. Awake applies the saved speed, and Start shows the stage label and
 * activates the BGameController object, which sets up the map and players. EndStage, called by
 * BGameController, picks the winner's message, shows the result popup, closes the sockets and
 * freezes time. The option, resume and return buttons pause with timeScale 0 and state PAUSED,
 * restore the saved state and speed, or reset GameManager and leave for "BattleScene".
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayBattleController : MonoBehaviour
{
    // Scene Controll
    public SceneController sceneScript;
    private readonly string UNIQUE_NAME = "PLAY BATTLE"; // Name of class for log output

    // Game Controll
    public GameObject mapController;
    public GameObject bGameController;
    private GameObject networkController;

    /// <summary>
    /// Saved by ClickOptionButton and written back by ClickResumeButton.
    /// </summary>
    private STATE currentState;

    // UI Controll
    public GameObject[] speedButtons; // Speed control button list
    private Color PRESSED_BUTTON_COLOR = new Color(120f/255f, 150f/255f, 240f/255f);
    public GameObject stageName;
    public GameObject popup;
    public GameObject overlay;
    public GameObject options;
    public GameObject leftArrow;
    public GameObject rightArrow;

    // Class Initializer
    void Awake() {
        int speed = GameManager.manager.GetCurrentSpeed();
        // Carries the stored speed index into this scene and highlights the matching button.
        SetSpeed(speed);

        networkController = GameObject.Find("Network Controller");
    }

    // Start called before the first from of queue
    void Start()
    {
        // Initialize Scene
        sceneScript = new SceneController("PlayBattleScene"); // Initialize new Scene Script instance

        // Setup Round & Stage name indication.
        stageName.GetComponentInChildren<Text>().text = "Battle";
        stageName.SetActive(true);

        // Enable game controller
        bGameController.SetActive(true);
    }
        
    // EndStage function
    public void EndStage() {
        // GetComponentInChildren also searches the object itself, so the script can sit on
        // bGameController directly.
        BGameController bGameScript = bGameController.GetComponentInChildren<BGameController>();

        // Show End Message
        string msgWhoWin = string.Empty;
        // Checks run in this order: turret B, turret A, disconnect, then timeout. The first match
        // wins. The left arrow marks a team A win and the right arrow a team B win. If nothing
        // matches, the message is empty.
        if(bGameScript.turretB <= 0) {
            leftArrow.SetActive(true);
            rightArrow.SetActive(false);
            msgWhoWin += "Team A 승리";
            msgWhoWin += "\n\n(Team B의 포탑이 파괴되었습니다.)";
        }
        else if(bGameScript.turretA <= 0) {
            leftArrow.SetActive(false);
            rightArrow.SetActive(true);
            msgWhoWin += "Team B 승리";
            msgWhoWin += "\n\n(Team A의 포탑이 파괴되었습니다.)";
        }
        else if(bGameScript.disconnectedPlayer > -1) {
            string who = bGameScript.nameOfReason;
            // Even indices are team A tanks (A1, A2 and A3 sit at 0, 2 and 4), so an even player
            // dropping gives the win to team B. Example: index 3, which is B2, gives the win to
            // Team A.
            if(bGameScript.disconnectedPlayer % 2 == 0) {
                leftArrow.SetActive(false);
                rightArrow.SetActive(true);
                msgWhoWin += "Team B 승리";
            } else {
                leftArrow.SetActive(true);
                rightArrow.SetActive(false);
                msgWhoWin += "Team A 승리";
            }
            msgWhoWin += "\n\n(" + who + "의 연결이 끊어졌습니다.)";
        }
        else if(bGameScript.timeoutPlayer > -1) {
            string who = bGameScript.nameOfReason;
            if(bGameScript.timeoutPlayer % 2 == 0) {
                leftArrow.SetActive(false);
                rightArrow.SetActive(true);
                msgWhoWin += "Team B 승리";
            } else {
                leftArrow.SetActive(true);
                rightArrow.SetActive(false);
                msgWhoWin += "Team A 승리";
            }
            msgWhoWin += "\n\n(" + who + "의 응답이 시간을 초과하였습니다.)";
        }
        popup.GetComponentInChildren<Text>().text = msgWhoWin;
        overlay.SetActive(true);
        popup.SetActive(true);
        options.SetActive(false);

        // Close socket
        if(networkController.activeSelf)
            networkController.GetComponent<NetworkController>().CloseConnection();

        // A timeScale of 0 stops FixedUpdate, which halts BGameController's turn loop behind the
        // popup.
        Time.timeScale = 0;
    }

    // ClickOptionButton function
    public void ClickOptionButton()
    {
        GameManager gmr = GameManager.manager;
        currentState = gmr.GetState();
        Debug.Log("[" + UNIQUE_NAME + "] option clicked");
        // Freezes the game loop while the options panel is open. Resuming restores the speed
        // through SetSpeed.
        Time.timeScale = 0;
        gmr.SetState(STATE.PAUSED);
        overlay.SetActive(true);
        popup.SetActive(false);
        options.SetActive(true);
    }

    // ClickResumeButton function
    public void ClickResumeButton()
    {
        // Resume restores the speed of the selected speed button.
        SetSpeed(GameManager.manager.GetCurrentSpeed());
        // Restores the state captured in ClickOptionButton, which replaces PAUSED.
        GameManager.manager.SetState(currentState);
        overlay.SetActive(false);
        options.SetActive(false);
    }

    // ClickReturnButton function
    public void ClickReturnButton()
    {
        GameManager gmr = GameManager.manager;
        gmr.SetState(STATE.NONE);
        gmr.SetProceed(PROCEED.STOPPED);

        sceneScript.ChangeScene("BattleScene");

        // Destroying the network controller runs its OnDestroy, which closes the main socket and
        // every client socket.
        Destroy(networkController);
    }

    // Speed Control Functions
    public void SetSpeed(int index)
    {
        GameManager.manager.SetCurrentSpeed(index);
        foreach(GameObject gameObj in speedButtons) {
            gameObj.GetComponent<Image>().color = Color.white;
        }
        // The index must be valid for speedButtons, or this line throws. Indices 0 to 5 map to
        // timeScale 0, 1, 2, 3, 5 and 10. Any other index leaves timeScale unchanged.
        speedButtons[index].GetComponent<Image>().color = PRESSED_BUTTON_COLOR;

        if(index == 0) {
            Time.timeScale = 0;
            return ;
        } else if(index == 1) {
            Time.timeScale = 1;
            return ;
        } else if(index == 2) {
            Time.timeScale = 2;
            return ;
        } else if(index == 3) {
            Time.timeScale = 3;
            return ;
        } else if(index == 4) {
            Time.timeScale = 5;
            return ;
        } else if(index == 5) {
            Time.timeScale = 10;
            return ;
        }
    }
    
}
