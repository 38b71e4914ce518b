using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using UnityEngine;

// Tank Script: one player's tank, played by its client or by a stage's scenario
public class Tank : MonoBehaviour
{
    // Log Parameter
    private readonly string UNIQUE_NAME = "TANK"; // Name of class for log output

    // Player Parameter
    public int health = 100;
    public string nickname = string.Empty;
    public int missiles = 0;
    public int smartMissiles = 0;
    public int turn = 0;
    public int timeout = 500; // Fixed steps to wait for a command, ten seconds at speed 1

    private int playerNo = 0;
    private string tankName = string.Empty; // A1, B1, ... as on the map
    private string direction = "R"; // U, R, D, L
    private int[] position = { 0, 0 };
    private string command = string.Empty;

    // Network Parameter
    private Socket socket;
    private bool isWaiting = false;
    private bool isReceiving = false; // A receive of its own is pending
    private int waitingSteps = 0;

    /* Player Setting Functions */

    public void InitPlayer(int no, string team, string name) {
        playerNo = no;
        tankName = name;
        // A nickname given by INIT is kept
        if(nickname.Length == 0)
            nickname = name;
    }

    // dir: 0 U, 90 R, 180 D, 270 L
    public void InitPlayerStat(int health, int dir, int missiles, int smartMissiles) {
        this.health = health;
        this.missiles = missiles;
        this.smartMissiles = smartMissiles;
        turn = 0;
        Turn("URDL".Substring(dir / 90 % 4, 1));
    }

    public void InitPlayerPosition(int[] position) {
        this.position = position;
    }

    public int[] GetPosition() {
        return position;
    }

    public void SetPlayerNo(int no) {
        playerNo = no;
    }

    public string GetCommand() {
        return command;
    }

    /* Network Functions */

    public void AssignSocket(int clientNo) {
        socket = GameObject.Find("Network Controller").GetComponent<NetworkController>().GetClient(clientNo);
    }

    // One receive at a time, so two messages never race for the one command slot
    public void ReceiveFromClient() {
        if(isReceiving)
            return;
        isReceiving = true;
        GameObject.Find("Network Controller").GetComponent<NetworkController>().ReceiveFromClient(socket);
    }

    // Send the game state and wait for the command of this turn
    public void SendMapToClient() {
        // A client that closed before its turn ends the game on its turn
        if(!socket.Connected) {
            EndGame(true);
            return;
        }
        MapController mapScript = GameObject.Find("Map Controller").GetComponent<MapController>();
        string[,] map = mapScript.GetMap();

        string tanks = string.Format("{0} {1} {2} {3} {4}", tankName, health, direction, missiles, smartMissiles);
        int tankLines = 1;
        foreach(GameObject player in GetPlayers()) {
            if(player == null || player == gameObject)
                continue;
            Tank other = player.GetComponent<Tank>();
            tanks += string.Format("\n{0} {1}", other.tankName, other.health);
            tankLines++;
        }

        string state = string.Format("{0} {1} {2}", map.GetLength(0), map.GetLength(1), tankLines);
        for(int x = 0; x < map.GetLength(0); x++) {
            state += "\n" + map[x, 0];
            for(int y = 1; y < map.GetLength(1); y++) {
                state += " " + map[x, y];
            }
        }
        int[] turrets = GetTurrets();
        state += string.Format("\n{0}\nH {1}\nX {2}\n", tanks, turrets[0], turrets[1]);

        Debug.Log(string.Format("[{0}] Send map to {1} ({2}), turn {3}", UNIQUE_NAME, tankName, nickname, turn));
        socket.Send(Encoding.UTF8.GetBytes(state));
        ReceiveFromClient();
        waitingSteps = 0;
        isWaiting = true;
    }

    public void SendEndSignal() {
        Debug.Log(string.Format("[{0}] Send END to {1} ({2})", UNIQUE_NAME, tankName, nickname));
        socket.Send(Encoding.UTF8.GetBytes("END\n"));
    }

    // Take the command when it arrives, or end the game when it does not in time
    void FixedUpdate() {
        if(!isWaiting)
            return;

        GameManager gmr = GameManager.manager;
        if(gmr.IsCommand()) {
            gmr.SetIsCommand(false);
            HandleCommand(gmr.GetCommand());
        }
        else if(++waitingSteps > timeout) {
            Debug.Log(string.Format("[{0}] {1} ({2}) timed out.", UNIQUE_NAME, tankName, nickname));
            isWaiting = false;
            EndGame(false);
        }
    }

    // Handle a message of the client: INIT <nickname>, <U|R|D|L> <A|S|F> [M], or "" when closed
    public void HandleCommand(string message) {
        // "" while this tank's socket is open tells of another client's close: go on waiting
        if(message.Length == 0 && socket.Connected)
            return;
        isReceiving = false;
        command = message.Trim();
        GameManager.manager.SetTurnGoing(true);
        Debug.Log(string.Format("[{0}] {1} ({2}): {3}", UNIQUE_NAME, tankName, nickname, command));

        string[] words = command.Split(' ');
        if(words[0].Equals("INIT")) {
            if(words.Length > 1)
                nickname = command.Substring(5).Trim();
            // No turn: a waiting tank goes on waiting for its command
            if(isWaiting)
                ReceiveFromClient();
            return;
        }

        isWaiting = false;
        if(message.Length == 0) {
            EndGame(true);
        }
        else if(words.Length > 1 && words[0].Length == 1 && "URDL".Contains(words[0])) {
            Pivot(words[0], words[1], words.Length > 2 ? words[2] : string.Empty);
        }
        else {
            PassTurn();
        }
    }

    /* Action Functions */

    // Face dir, then A: move, S: stay, F: fire (option "M": smart missile)
    public void Pivot(string dir, string action, string option) {
        Turn(dir);
        if(action.Equals("A"))
            Move();
        else if(action.Equals("F"))
            Fire(option.Equals("M"));
        PassTurn();
    }

    public void Accelerate() {
        Move();
        PassTurn();
    }

    private void Turn(string dir) {
        direction = dir;
        transform.rotation = Quaternion.Euler(0f, "URDL".IndexOf(dir) * 90f, 0f);
    }

    // One cell forward when it is on the map and grass
    private void Move() {
        MapController mapScript = GameObject.Find("Map Controller").GetComponent<MapController>();
        string[,] map = mapScript.GetMap();
        int[] next = Forward(position);
        if(!IsOnMap(map, next) || !map[next[0], next[1]].Equals("G"))
            return;

        mapScript.SetMap(position[0], position[1], "G");
        mapScript.SetMap(next[0], next[1], tankName);
        position = next;
        transform.position = new Vector3(next[0], 0f, next[1]);
    }

    // A missile flies over G and W (a smart missile over every tile) to the first tank or turret
    private void Fire(bool isSmart) {
        if(isSmart ? smartMissiles <= 0 : missiles <= 0)
            return;
        if(isSmart)
            smartMissiles--;
        else
            missiles--;

        GameObject gameController = GameObject.Find("Game Controller");
        string[,] map = GameObject.Find("Map Controller").GetComponent<MapController>().GetMap();
        int[] cell = Forward(position);
        while(IsOnMap(map, cell)) {
            string tile = map[cell[0], cell[1]];
            if(tile.Equals("H") || tile.Equals("X")) {
                Debug.Log(string.Format("[{0}] {1} hit turret {2}", UNIQUE_NAME, tankName, tile));
                if(GameManager.manager.GetMode() == MODE.BATTLE) {
                    BGameController bGameScript = gameController.GetComponent<BGameController>();
                    if(tile.Equals("H")) bGameScript.turretA -= 10; else bGameScript.turretB -= 10;
                }
                else {
                    GameController gameScript = gameController.GetComponent<GameController>();
                    if(tile.Equals("H")) gameScript.turretA -= 10; else gameScript.turretB -= 10;
                }
                return;
            }
            if(!tile.Equals("G") && !tile.Equals("W") && !tile.Equals("R")) {
                if(GameManager.manager.GetMode() == MODE.BATTLE)
                    gameController.GetComponent<BGameController>().HitPlayer(tile);
                else
                    gameController.GetComponent<GameController>().HitPlayer(tile);
                return;
            }
            if(tile.Equals("R") && !isSmart)
                return;
            cell = Forward(cell);
        }
    }

    private void PassTurn() {
        turn += 1;
        GameManager.manager.SetTurnPass(true);
    }

    // Closed connection (isDisconnected) or timeout: the game ends
    private void EndGame(bool isDisconnected) {
        GameObject gameController = GameObject.Find("Game Controller");
        if(GameManager.manager.GetMode() == MODE.BATTLE) {
            BGameController bGameScript = gameController.GetComponent<BGameController>();
            if(isDisconnected)
                bGameScript.disconnectedPlayer = playerNo;
            else
                bGameScript.timeoutPlayer = playerNo;
            bGameScript.nameOfReason = nickname;
            bGameScript.ForceEnd();
        }
        else {
            gameController.GetComponent<GameController>().ForceEnd();
        }
    }

    /* Helper Functions */

    private int[] Forward(int[] cell) {
        int[] next = { cell[0], cell[1] };
        if(direction.Equals("U")) next[1] += 1;
        else if(direction.Equals("R")) next[0] += 1;
        else if(direction.Equals("D")) next[1] -= 1;
        else next[0] -= 1;
        return next;
    }

    private bool IsOnMap(string[,] map, int[] cell) {
        return cell[0] >= 0 && cell[1] >= 0 && cell[0] < map.GetLength(0) && cell[1] < map.GetLength(1);
    }

    private List<GameObject> GetPlayers() {
        GameObject gameController = GameObject.Find("Game Controller");
        if(GameManager.manager.GetMode() == MODE.BATTLE)
            return gameController.GetComponent<BGameController>().players;
        return gameController.GetComponent<GameController>().players;
    }

    // { turretA, turretB }
    private int[] GetTurrets() {
        GameObject gameController = GameObject.Find("Game Controller");
        if(GameManager.manager.GetMode() == MODE.BATTLE) {
            BGameController bGameScript = gameController.GetComponent<BGameController>();
            return new int[] { bGameScript.turretA, bGameScript.turretB };
        }
        GameController gameScript = gameController.GetComponent<GameController>();
        return new int[] { gameScript.turretA, gameScript.turretB };
    }
}
