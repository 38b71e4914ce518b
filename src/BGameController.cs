/*
 * Runs a turn-based tank battle. Start takes each child of the "Network Controller" object as a
 * player tank, places it at a team spawn chosen by its child index, and registers it on the map
 * and in a UI panel. FixedUpdate polls the flags on GameManager.manager. After a turn passes, it
 * checks turret health, waits effectDelay fixed steps, then moves currentPlayer round-robin and
 * sends the map to the next tank. HitPlayer deals damage and empties the list slot of a destroyed
 * tank. Once the state is ENDED, a countdown runs and then PlayBattleController.EndStage is
 * called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BGameController : MonoBehaviour
{
    // Log Parameter
    private readonly string UNIQUE_NAME = "BATTLE GAME CONTROL"; // Name of class for log output

    // Player Parameter
    public List<GameObject> players = new List<GameObject>();
    /// <summary>
    /// Indexed in step with players: LoadPlayers activates panel i for child i, and
    /// UpdatePlayerPanel reads both lists with the same index.
    /// </summary>
    public List<GameObject> playerPanels = new List<GameObject>();
    /// <summary>
    /// Fixed steps to wait after a turn passes before the next player starts. It is reset to 60 on
    /// each turn change, and whatever remains of it is also the countdown before EndStage once the
    /// game ends.
    /// </summary>
    private int effectDelay = 60;

    // Scene Controll Parameter
    public GameObject playBattleController;
    public GameObject mapController;
    public GameObject debuggingPanel;
    public GameObject turretPanel0;
    public GameObject turretPanel1;
    
    // Game Controll Parameter
    public int turretA = 50; // Component A health
    public int turretB = 50; // Component B health
    /// <summary>
    /// Index into players. FixedUpdate advances it modulo players.Count.
    /// </summary>
    public int currentPlayer = 0; // Client number of now location in list

    /// <summary>
    /// A value of -1 means no player. EndStage reads this field, timeoutPlayer and nameOfReason to
    /// pick the winner when neither turret is at zero.
    /// </summary>
    public int disconnectedPlayer = -1;
    public int timeoutPlayer = -1;
    public string nameOfReason = string.Empty;

    // Material Parameter
    public Material[] tankMaterials;

    // Network Controller Game Object
    private GameObject networkController;

    private bool endForced = false;

    // Class Initializer
    void Awake() {
        Debug.Log("[" + UNIQUE_NAME + "] Awaken");
        GameManager gmr = GameManager.manager;
        // The battle starts with state NONE and proceed STOPPED; LoadPlayers switches the state to
        // PLAYING once every tank is placed.
        gmr.SetState(STATE.NONE);
        gmr.SetProceed(PROCEED.STOPPED);

        // Found by name. Its children are the tanks read in LoadPlayers, and OnDestroy destroys it
        // together with this controller.
        networkController = GameObject.Find("Network Controller");
    }

    // Class enializer with network state
    void OnEnable()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Enabled");
        // OnEnable runs before Start, so the map exists when LoadPlayers reads its size and marks
        // the spawn cells.
        mapController.GetComponent<MapController>().CreateMap(0, 0); // Setup initial map

        turretA = 50;
        turretB = 50;
        
        disconnectedPlayer =-1;
        timeoutPlayer = -1;
        nameOfReason = string.Empty;
            
        UpdateTurretPanel();
    }

    // Load clients on start
    void Start()
    {
        LoadPlayers(); // Load players data
    }

    // Update is called once per frame
    void FixedUpdate()
    {
        GameManager gmr = GameManager.manager;

        // The turn-going flag is handled once: the panels are redrawn and the flag is cleared.
        if(gmr.IsTurnGoing()) {
            UpdatePlayerPanels();
            gmr.SetTurnGoing(false);
        }

        // This block runs on every fixed step while the turn-pass flag stays set, so the flag
        // stays raised for the whole effect delay.
        if(gmr.GetState() != STATE.WAITING && gmr.IsTurnPassed()) {
            // If first time, check is game end
            UpdatePlayerPanels();

            // The end check comes before the delay, so a destroyed turret ends the game on the
            // first step after the turn.
            if(ReachedEnd()) {
                // Stop game, set proceed, move scene
                gmr.SetState(STATE.ENDED);
                gmr.SetTurnPass(false);
                players[currentPlayer].GetComponent<Tank>().SendEndSignal();
            }
            // Play effect by delay
            else if(effectDelay > 0)
                effectDelay--;
            // If turn passed, check next player and execute command.
            else {
                // Next Turn
                gmr.SetTurnPass(false);
                effectDelay = 60;

                // Change currentPlayer
                int newPlayer = (currentPlayer + 1) % players.Count;
                Debug.Log(string.Format("[{0}] currentPlayer change from {1} to {2}.", UNIQUE_NAME, currentPlayer, newPlayer));
                currentPlayer = newPlayer;

                // Update Player Panel
                if(players[currentPlayer] == null) {
                    // The slot of a destroyed tank is null. Raising the flag again skips it on a
                    // later step, but only after another full 60-step delay, because effectDelay
                    // was just reset.
                    gmr.SetTurnPass(true);
                }
                else {
                    UpdatePlayerPanels();
                    // Send map for new command
                    players[currentPlayer].GetComponent<Tank>().SendMapToClient();
                }
            }
        }

        // Counts down what is left of effectDelay. Setting the state to NONE makes sure EndStage
        // is called only once.
        if(gmr.GetState() == STATE.ENDED) {
            if(effectDelay > 0) {
                effectDelay--;
            } else {
                gmr.SetState(STATE.NONE);
                playBattleController.GetComponent<PlayBattleController>().EndStage();
            }
        }
    }
    
    /* Player Control Functions */

    // Load players from Client list and place.
    void LoadPlayers()
    {
        GameManager gmr = GameManager.manager;
        MapController mapScript = mapController.GetComponent<MapController>();

        // Create connected client
        for(int childCount = networkController.transform.childCount, i=0; i < childCount; i++) {
            // The child index picks the spawn, the material and the panel. Even indices are team A
            // and odd indices are team B, which matches the name-to-index table in HitPlayer.
            int materialNo = i;
            GameObject player = networkController.transform.GetChild(i).gameObject;
            ChangeTankMaterial(player, materialNo);

            // Element [0] is the x extent and [1] the y extent. With a 10 by 7 map, team B spawns
            // at x 9 with y values 5, 3 and 1, facing 270, while team A sits at x 0 with y values
            // 1, 3 and 5, facing 90. Indices above 5 keep the A1 defaults.
            int[] arrMapSize = mapController.GetComponent<MapController>().GetMapSize(); // Get map size by map controller.
            int x = 0;
            int y = 1;
            int dir = 90;
            string name = "A1";
            if(materialNo == 0) {
                x = 0;
                y = 1;
                dir = 90;
                name = "A1";
            }
            else if(materialNo == 2) {
                x = 0;
                y = 3;
                dir = 90;
                name = "A2";
            }
            else if(materialNo == 4) {
                x = 0;
                y = 5;
                dir = 90;
                name = "A3";
            }
            else if(materialNo == 1) {
                x = arrMapSize[0] - 1;
                y = arrMapSize[1] - 2;
                dir = 270;
                name = "B1";
            }
            else if(materialNo == 3) {
                x = arrMapSize[0] - 1;
                y = arrMapSize[1] - 4;
                dir = 270;
                name = "B2";
            }
            else if(materialNo == 5) {
                x = arrMapSize[0] - 1;
                y = arrMapSize[1] - 6;
                dir = 270;
                name = "B3";
            }
            // The grid x becomes world x and the grid y becomes world z.
            player.transform.position = new Vector3(x, 0, y);

            // Set Player
            player.GetComponent<Tank>().InitPlayer(materialNo, name.Substring(0, 1), name);
            // A health of 30 means three hits from HitPlayer, at 10 each, destroy the tank.
            player.GetComponent<Tank>().InitPlayerStat(30, dir, 99, 99); // 30: Health, dir: direction
            player.GetComponent<Tank>().InitPlayerPosition(new int[] { x, y });
            // Writes the tank name into its spawn cell. HitPlayer overwrites the cell with "G"
            // when the tank is destroyed.
            mapScript.SetMap(x, y, name);
            players.Add(player);
            player.GetComponent<Tank>().SetPlayerNo(materialNo);

            // Set Player Panel
            UpdatePlayerPanel(materialNo);
            playerPanels[i].SetActive(true);
        }
        gmr.SetState(STATE.PLAYING);

        // Send Map
        players[currentPlayer].GetComponent<Tank>().SendMapToClient();
    }

    // Change materials or sprites
    void ChangeTankMaterial(GameObject tankObject, int materialNo)
    {
        // Change tank_tower
        for(int i = 0; i < tankObject.transform.childCount; i++)
        {
            Transform child = tankObject.transform.GetChild(i);
            // Only the first child named "tank_tower" is recolored. If there is no such child, the
            // tank keeps its material.
            if(child.name.Equals("tank_tower")) {
                child.GetComponent<MeshRenderer>().material = tankMaterials[materialNo];
                return ;
            }
        }
    }

    // Update all player panels
    public void UpdatePlayerPanels()
    {
        UpdateTurretPanel();
        for(int i = 0; i < players.Count; i++) {
            // A null slot would throw in UpdatePlayerPanel, so its panel is only blackened here.
            if(players[i] == null) {
                playerPanels[i].GetComponent<Image>().color = Color.black;
                continue;
            }
            UpdatePlayerPanel(i);
        }
    }
    public void UpdateTurretPanel()
    {
        string strTurretA = string.Empty;
        // Adds one square for each 10 points, rounded up: 35 gives 4 squares. A value above 50
        // starts a new line before the sixth square. A value of zero or less gives an empty
        // string.
        for(int i = 0; i < turretA; i += 10) {
            if(i == 50) {
                strTurretA += "\n";
            }
            strTurretA += "■";
        }
        string strTurretB = string.Empty;
        for(int i = 0; i < turretB; i += 10) {
            if(i == 50) {
                strTurretB += "\n";
            }
            strTurretB += "■";
        }
        turretPanel0.GetComponentInChildren<Text>().text = strTurretA;
        turretPanel1.GetComponentInChildren<Text>().text = strTurretB;
    }
    
    // Undate single player panel
    public void UpdatePlayerPanel(int playerNo)
    {
        Debug.Log(string.Format("[{0}] Player Panel Updated {1}", UNIQUE_NAME, playerNo));
        GameObject playerPanel = playerPanels[playerNo];
        int panelChildLength = playerPanel.transform.childCount;

        Tank curTank = players[playerNo].GetComponent<Tank>();

        // HitPlayer redraws the panels before it nulls the slot, so a destroyed tank's panel is
        // drawn in this black and gray look once.
        bool isDestroyed = curTank.health <= 0;
        // Set Color
        if(isDestroyed) {
            playerPanels[playerNo].GetComponent<Image>().color = Color.black;
        }
        else if(playerNo == currentPlayer) {
            // Highlight color for the player whose turn it is.
            playerPanels[playerNo].GetComponent<Image>().color = new Color(255f / 255f, 80f / 255f, 120f / 255f);
        }
        else {
            playerPanels[playerNo].GetComponent<Image>().color = Color.white;
        }
        
        // Update Childs
        for(int i = 0; i < panelChildLength; i++) {
            Transform panelChild = playerPanel.transform.GetChild(i);

            // Change Text by status
            if(panelChild.name == "Player Name") {
                if(isDestroyed)
                    panelChild.GetComponent<Image>().color = Color.gray;
                else {
                    panelChild.GetComponentInChildren<Text>().text = curTank.nickname;
                    panelChild.gameObject.SetActive(true);
                }
            }
            else if(panelChild.name == "Tank Health") {
                string strHealth = string.Empty;
                // A health of 30 gives 3 squares, and 25 also gives 3.
                for(int j = 0; j < curTank.health; j += 10) {
                    strHealth += "■";
                }
                panelChild.GetComponentInChildren<Text>().text = strHealth;
            }
            else if(panelChild.name == "Missiles") {
                panelChild.GetComponentInChildren<Text>().text = "× " + curTank.missiles.ToString();
            }
            else if(panelChild.name == "Smart Missiles") {
                panelChild.GetComponentInChildren<Text>().text = "× " + curTank.smartMissiles.ToString();
            }
            else if(panelChild.name == "Turn Count") {
                panelChild.GetComponentInChildren<Text>().text = curTank.turn.ToString();
            }
            else if(panelChild.name == "Command Box") {
                // Only the living player whose turn it is shows their command. Every other panel
                // hides the box.
                if(currentPlayer == playerNo && !isDestroyed) {
                    panelChild.GetComponentInChildren<Text>().text = curTank.GetCommand();
                    panelChild.gameObject.SetActive(true);
                }
                else {
                    panelChild.gameObject.SetActive(false);
                }
            }
        }
    }

    // Debugg panel functions
    private string CreateDebugText()
    {
        GameManager gmr = GameManager.manager;
        
        string strMode = gmr.GetMode().ToString();
        string strState = gmr.GetState().ToString();
        string strProceed = gmr.GetProceed().ToString();
        string strNetwork = gmr.GetNetwork().ToString();
        string strClient = gmr.GetConnectingClient().ToString();

        string debugText = "==== GameManager ====\n";
        // Each column is padded to 10 characters, so the value rows line up under their header
        // rows.
        debugText += ("MODE".PadRight(10) +  "STATE".PadRight(10) + "PROCEED".PadRight(10) + "NETWORK".PadRight(10) + "CLIENT".PadRight(10) + "\n");
        debugText += strMode.PadRight(10) +  strState.PadRight(10) + strProceed.PadRight(10) + strNetwork.PadRight(10) + strClient.PadRight(10) + "\n";
        debugText += ("TURNGOING".PadRight(10) + "TURNPASS".PadRight(10) + "CURPLAYER".PadRight(10) + "\n");
        debugText += gmr.IsTurnGoing().ToString().PadRight(10) + gmr.IsTurnPassed().ToString().PadRight(10) + currentPlayer.ToString().PadRight(10);
        return debugText;
    }

    /// <summary>
    /// Setting ENDED makes FixedUpdate run the end countdown and call EndStage. With both turrets
    /// still up, EndStage takes the winner from disconnectedPlayer or timeoutPlayer.
    /// </summary>
    public void ForceEnd() {
        endForced = true;
        GameManager.manager.SetState(STATE.ENDED);
        GameManager.manager.SetProceed(PROCEED.STOPPED);
    }

    public void HitPlayer(string targetTank)
    {
        // Unknown names keep 99, so the players.Count check fails and nothing happens. The
        // name-to-index table matches the spawn order in LoadPlayers.
        int target = 99;
        if(targetTank.Equals("A1")) {
            target = 0;
        }
        else if(targetTank.Equals("B1")) {
            target = 1;
        }
        else if(targetTank.Equals("A2")) {
            target = 2;
        }
        else if(targetTank.Equals("B2")) {
            target = 3;
        }
        else if(targetTank.Equals("A3")) {
            target = 4;
        }
        else if(targetTank.Equals("B3")) {
            target = 5;
        }
        
        if(players.Count > target) {
            players[target].GetComponent<Tank>().health -= 10;
            // The panels are redrawn before the slot is emptied, so the destroyed tank's panel
            // still renders.
            UpdatePlayerPanels();
            Debug.Log(string.Format("[{0}] {1} got damaged -10. current health: {2}", UNIQUE_NAME, targetTank, players[target].GetComponent<Tank>().health));
            if(players[target].GetComponent<Tank>().health <= 0) {
                int[] pos = players[target].GetComponent<Tank>().GetPosition();
                mapController.GetComponent<MapController>().SetMap(pos[0], pos[1], "G");
                players[target].SetActive(false);
                // The slot is set to null rather than removed, so indices stay aligned with
                // playerPanels and currentPlayer. FixedUpdate and UpdatePlayerPanels skip null
                // slots.
                players[target] = null;
            }
        }
    }

    private bool ReachedEnd() {
        Debug.Log(string.Format("Check if ended. A: {0}, B: {1}", turretA, turretB));
        if(turretA <= 0 || turretB <= 0) {
            return true;
        }
        return false;
    }
    
    // Destroy Clients function
    public void DestroyPlayers() {
        // Destroyed tanks are already null and are skipped. Both lists are cleared afterwards.
        for(int i = 0; i < players.Count; i++) {
            if(players[i] != null) {
                Destroy(players[i]);
            }
        }
        players.Clear();
        playerPanels.Clear();
    }

    private void OnDestroy() {
        DestroyPlayers();
        // NetworkController.OnDestroy closes every socket when this object goes.
        Destroy(networkController);
    }
}
