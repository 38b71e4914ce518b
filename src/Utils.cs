using System;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Runtime;
using System.Xml.Serialization;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

////////////////// Object Util Class ///////////////////
[Serializable]
public class Team
{
    private string teamId;
    private string teamKey;

    public Team()
    {
        teamId = string.Empty;
        teamKey = string.Empty;
    }
    public Team(string teamId, string teamKey)
    {
        this.teamId = teamId;
        this.teamKey = teamKey;
    }

    // Getters
    public string GetTeamId() {
        return teamId;
    }
    public string GetTeamKey() {
        return teamKey;
    }
    public Team GetTeam() {
        return this;
    }

    // Setters
    public void SetTeamId(string teamId) {
        this.teamId = teamId;
    }
    public void SetTeamKey(string teamKey) {
        this.teamKey = teamKey;
    }
}
[Serializable]
public class User
{
    private string userId;
    private string userName;
    private string clssName;
    
    private Team team;

    public User()
    {
        userId = string.Empty;
        userName = string.Empty;
        clssName = string.Empty;
        // The three-argument constructor leaves team null, unlike this one, so GetTeam can return
        // null.
        team = new Team();
    }
    public User(string userId, string userName, string clssName)
    {
        this.userId = userId;
        this.userName = userName;
        this.clssName = clssName;
    }
    public User(string userId, string userName, string clssName, Team team)
    {
        this.userId = userId;
        this.userName = userName;
        this.clssName = clssName;
        this.team = team;
    }

    // Getters
    public string GetUserId() {
        return userId;
    }
    public string GetUserName() {
        return userName;
    }
    public string GetClssName() {
        return clssName;
    }
    public Team GetTeam() {
        return team;
    }

    // Setters
    public void SetUserId(string userId) {
        this.userId = userId;
    }
    public void SetUserName(string userName) {
        this.userName = userName;
    }
    public void SetClssName(string clssName) {
        this.clssName = clssName;
    }
    public void SetTeam(Team team) {
        this.team = team;
    }
}

/////////////// Socket Server Util Class ///////////////
public class AsyncObject
{
    public byte[] buffer;
    public Socket workingSocket;
    public int bufferSize;

    public AsyncObject(int size)
    {
        bufferSize = size;
        buffer = new Byte[bufferSize];
    }
    public void ClearBuffer()
    {
        // Zeroes only the first bufferSize bytes, which is the whole array as sized by the
        // constructor.
        Array.Clear(buffer, 0, bufferSize);
    }
}

// NetworkController Script
public class NetworkController : MonoBehaviour
{
    // Log Parameter
    private string UNIQUE_NAME = "NETWORK"; // Name of class instance for debug

    // Class Parameter
    private const int PORT = 8747; // Port Number
    private Socket mainSock; // Maine socket to accept
    /// <summary>
    /// Written from the accept callback thread and read from the main thread, each under its lock.
    /// </summary>
    private Dictionary<int, Socket> connectedClients = new Dictionary<int, Socket>(); // Client socket dictionary
    private int clientNo = 0; // Client number, not the index
    private int maxClients = 0; // Maximum client

    // Class initializer
    private void Awake()
    {
        Debug.Log("[" + UNIQUE_NAME + "] Awaken");
        DontDestroyOnLoad(this);
    }

    // Get client socket by index
    public Socket GetClient(int clientNo)
    {
        lock(connectedClients)
            return connectedClients[clientNo];
    }

    // Open socket to accept
    public void OpenMainSocket(int numOfClients) {
        Debug.Log("[" + UNIQUE_NAME + "] Opening main socket...");
        // The same count is also the listen backlog, which limits pending connections only, not
        // total clients.
        maxClients = numOfClients;

        try {
            // Create socket
            mainSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Binding socket with Port Number
            IPEndPoint endIP = new IPEndPoint(IPAddress.Any, PORT);
            mainSock.Bind(endIP);

            // Open lisening
            mainSock.Listen(numOfClients);

            // Watting for connection
            WaitingForConnection();

            GameManager.manager.SetNetwork(true);
            Debug.Log("[" + UNIQUE_NAME + "] Main socket is opened.");
        }
        catch(Exception ex) {
            Debug.Log("[" + UNIQUE_NAME + "] Main socket is failed to open.");
            Debug.Log("" + ex);
        }        
    }

    // Watting for accepting client socket as async function
    public void WaitingForConnection() {
        // Accepts one connection; AcceptClient calls this again while fewer than maxClients are
        // connected.
        mainSock.BeginAccept(AcceptClient, null);
        Debug.Log("[" + UNIQUE_NAME + "] Wainting for new connection...");
    }

    // Accpet connected client socket into dictionary
    public void AcceptClient(IAsyncResult ar) {
        // Runs on a thread-pool thread, not Unity's main thread, so the GameManager calls below
        // happen off the main thread.
        Socket connectedSock;
        try {
            connectedSock = mainSock.EndAccept(ar);
        }
        catch(Exception ex) when (ex is ObjectDisposedException || ex is SocketException { SocketErrorCode: SocketError.OperationAborted }) {
            // CloseConnection closed the main socket while this accept waited
            return;
        }

        // Keys come from clientNo, which only grows, so a slot number is never reused for a later
        // connection even after CloseConnection clears the dictionary.
        lock(connectedClients)
            connectedClients.Add(clientNo, connectedSock);
        GameManager.manager.SetConnectingClient(clientNo);
        Debug.Log(string.Format("[{0}] New client has been connected as Index {1}. (total clients: {2})", UNIQUE_NAME, clientNo, connectedClients.Count));

        clientNo += 1;

        if(connectedClients.Count < maxClients)
            WaitingForConnection();

        // Only in BATTLE mode does the first receive start; in other modes the socket is stored
        // but nothing is read from it.
        if(GameManager.manager.GetMode() == MODE.BATTLE)
            ReceiveFromClient(connectedSock);
    }

    // Listen new packet that come from client
    public void ReceiveFromClient(Socket socket) {
        AsyncObject obj = new AsyncObject(1024);
        obj.workingSocket = socket;
        // One receive per call; DataReceived does not re-arm it, so the next command needs another
        // ReceiveFromClient call.
        socket.BeginReceive(obj.buffer, 0, obj.bufferSize, 0, DataReceived, obj);
    }

    // After message received from client, executed as async function
    private void DataReceived(IAsyncResult ar) {
        AsyncObject obj = (AsyncObject)ar.AsyncState;
        int received;
        try {
            received = obj.workingSocket.EndReceive(ar);
        }
        catch(Exception ex) when (ex is ObjectDisposedException || ex is SocketException { SocketErrorCode: SocketError.OperationAborted }) {
            // CloseConnection closed the socket while this receive waited
            return;
        }
        // A zero-byte result means the client closed: its socket is closed here, and the empty
        // command tells the tank that holds this socket (Tank.HandleCommand).
        if(received == 0)
            obj.workingSocket.Close();
        Byte[] buffer = new Byte[received];
        Array.Copy(obj.buffer, buffer, received);

        // A 1024-byte read can end mid-character or hold a partial or joined message, since TCP
        // keeps no message boundaries.
        string text = Encoding.UTF8.GetString(buffer);
        obj.ClearBuffer();

        // The command text is set before the flag, so a reader that sees the flag set also finds
        // the text in place.
        GameManager.manager.SetCommand(text);
        GameManager.manager.SetIsCommand(true);
    }

    // Destroy client socket and close connection
    public void CloseConnection()
    {
        try {
            mainSock.Close();
            mainSock.Dispose();
            GameManager.manager.SetNetwork(false);
            Debug.Log("[" + UNIQUE_NAME + "] Main socketet has been closed.");
        }
        catch(Exception e) {
            Debug.Log("[" + UNIQUE_NAME + "] Main socketet is failed to close.");
            Debug.Log(e);
        }
        
        // The main socket is closed first so no new client can be added while this loop runs over
        // the dictionary.
        lock(connectedClients) {
            foreach(KeyValuePair<int, Socket> pair in connectedClients)
            {
                pair.Value.Close();
                pair.Value.Dispose();
                Debug.Log(string.Format("[{0}] Client connection closed.(Index {1})", UNIQUE_NAME, pair.Key));
            }
            connectedClients.Clear();
        }
    }

    // OnDestroy Event handler
    private void OnDestroy()
    {
        CloseConnection();
    }
}
