using UnityEngine;

public class BattleController : MonoBehaviour
{
    // Scene Controll
    public SceneController sceneScript;
    private readonly string UNIQUE_NAME = "BATTLE"; // Name of class for log output

    // Game Controll
    public GameObject tankPrefab;
    private GameObject networkController;
    private GameObject newestTank;

    // Class Initializer
    void Awake() {
        Debug.Log("[" + UNIQUE_NAME + "] Awaken");
        // Time was frozen when the last battle ended
        Time.timeScale = 1;
    }

    // Start called before the first from of queue
    void Start()
    {
        // Initialize Scene
        sceneScript = new SceneController("BattleScene"); // Initialize new Scene Script instance

        networkController = GameObject.Find("Network Controller");
        networkController.GetComponent<NetworkController>().OpenMainSocket(6);
    }

    // Give each connecting client a tank: clients are numbered from 0, and those that connect
    // within one step share the one connecting-client value
    void FixedUpdate()
    {
        GameManager gmr = GameManager.manager;

        int clientNo = gmr.GetConnectingClient();
        if(clientNo >= 0) {
            gmr.SetConnectingClient(-1);
            for(int no = networkController.transform.childCount; no <= clientNo; no++) {
                newestTank = Instantiate(tankPrefab, networkController.transform);
                newestTank.GetComponent<Tank>().AssignSocket(no);
                Debug.Log(string.Format("[{0}] Tank for client {1} is ready. (total tanks: {2})", UNIQUE_NAME, no, networkController.transform.childCount));
            }
        }

        // INIT names the newest tank
        if(gmr.IsCommand() && newestTank != null) {
            gmr.SetIsCommand(false);
            if(gmr.GetCommand().StartsWith("INIT"))
                newestTank.GetComponent<Tank>().HandleCommand(gmr.GetCommand());
        }
    }

    // ClickStartButton function
    public void ClickStartButton()
    {
        Debug.Log("[" + UNIQUE_NAME + "] start clicked");
        sceneScript.ChangeScene("PlayBattleScene");
    }
}
