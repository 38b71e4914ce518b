using UnityEngine;
using UnityEngine.UI;

public class PlayStageController : MonoBehaviour
{
    // Scene Controll
    public SceneController sceneScript;
    private readonly string UNIQUE_NAME = "PLAY STAGE"; // Name of class for log output

    // Game Controll
    public GameObject gameController;
    private GameObject networkController;

    // UI Controll
    public GameObject stageName;
    public GameObject popup;
    public GameObject overlay;

    // Class Initializer
    void Awake() {
        networkController = GameObject.Find("Network Controller");
    }

    // Start called before the first from of queue
    void Start()
    {
        GameManager gmr = GameManager.manager;

        // Initialize Scene
        sceneScript = new SceneController("PlayStageScene"); // Initialize new Scene Script instance

        // Setup Stage name indication.
        stageName.GetComponentInChildren<Text>().text = "Stage " + gmr.GetCurrentStage();
        stageName.SetActive(true);

        // Open socket for the client, unless an evaluation goes on with the client it has
        if(gmr.GetMode() == MODE.STAGE || (gmr.GetCurrentStage() == 1 && gmr.GetTrial() == 0))
            networkController.GetComponent<NetworkController>().OpenMainSocket(1);

        // Enable game controller
        gameController.SetActive(true);
    }

    // EndStage function
    public void EndStage() {
        GameManager gmr = GameManager.manager;
        int stageNo = gmr.GetCurrentStage();

        // Evaluation goes on with the same client: trial 1 of the stage, then trial 0 of the next
        if(gmr.GetMode() == MODE.EVALUTION && (stageNo < 5 || gmr.GetTrial() == 0)) {
            gameController.GetComponent<GameController>().DestroyExceptZero();
            if(gmr.GetTrial() == 0) {
                gmr.SetTrial(1);
            } else {
                gmr.SetTrial(0);
                gmr.SetCurrentStage(stageNo + 1);
            }
            Debug.Log(string.Format("[{0}] Next run: stage {1}, trial {2}", UNIQUE_NAME, gmr.GetCurrentStage(), gmr.GetTrial()));
            sceneScript.ChangeScene("PlayStageScene");
            return;
        }

        // Show End Message
        string msgResult = string.Empty;
        if(gmr.GetMode() == MODE.EVALUTION) {
            msgResult += "평가 종료";
            msgResult += "\n\n(총점: " + gmr.GetTotalScore() + "점)";
        }
        else {
            msgResult += "Stage " + stageNo + " 종료";
            msgResult += "\n\n(별 " + gmr.GetCurrentStars() + "개를 획득하였습니다.)";
        }
        popup.GetComponentInChildren<Text>().text = msgResult;
        overlay.SetActive(true);
        popup.SetActive(true);

        // Close socket
        if(networkController.activeSelf)
            networkController.GetComponent<NetworkController>().CloseConnection();

        // Freezes all scaled time. FixedUpdate stops, so no further turns run after the popup.
        Time.timeScale = 0;
    }
}
