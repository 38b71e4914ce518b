using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The engine's state is static and the port is fixed: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the game as the example joins it, one fixed step at a time.
public static class Play
{
    // A new game as the menu leaves it, its socket open; the map index keeps OnEnable off that map
    public static void Start(MODE mode, int stage, int latestMapIndex = -1)
    {
        Time.timeScale = 1;
        UnityEngine.Object.Destroy(GameObject.Find("Game Manager"));
        UnityEngine.Object.Destroy(GameObject.Find("Network Controller"));
        Engine.FixedStep();
        Scenes.Start(mode, stage);
        GameManager.manager.SetLatestMapIndex(latestMapIndex);
        Until(() => GameManager.manager.GetNetwork());
    }

    public static void Until(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
            Engine.FixedStep();
        }
    }

    // Waits for the socket threads, with no step run
    public static void Wait(Func<bool> done)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
            Thread.Sleep(1);
        }
    }

    public static void Steps(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.FixedStep();
    }

    public static T Get<T>(string name) where T : class => GameObject.Find(name).GetComponent<T>();

    public static string Text(GameObject gameObject) => gameObject.GetComponentInChildren<Text>().text;

    // The text of a player panel's child
    public static string Panel(GameObject panel, string child)
    {
        for (int i = 0; i < panel.transform.childCount; i++)
            if (panel.transform.GetChild(i).name == child)
                return Text(panel.transform.GetChild(i).gameObject);
        return null;
    }

    public static string Popup() => Scenes.popup.activeSelf ? Text(Scenes.popup) : null;

    // Cell (x, y) of a state's map
    public static string Cell(string state, int x, int y) => state.Split('\n')[1 + x].Split(' ')[y];

    // Line of a state counted from its end: 1 is "X <turretB>"
    public static string Line(string state, int fromEnd)
    {
        string[] lines = state.Split('\n');
        return lines[lines.Length - fromEnd];
    }
}

// A player's own client on port 8747
public class Client : IDisposable
{
    private readonly Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
    private string received = string.Empty;

    public Client()
    {
        socket.Connect("127.0.0.1", 8747);
    }

    // Sends a command and waits until it reaches GameManager's command slot
    public void Send(string message)
    {
        socket.Send(Encoding.UTF8.GetBytes(message + "\n"));
        Play.Wait(() => GameManager.manager.IsCommand());
    }

    public void Close()
    {
        socket.Close();
        Play.Wait(() => GameManager.manager.IsCommand());
    }

    // The next state or END, running the game until it comes
    public string Read()
    {
        string message = null;
        Play.Until(() => (message = Take()) != null);
        return message;
    }

    public bool IsClosed() => socket.Poll(0, SelectMode.SelectRead) && socket.Available == 0;

    public void Dispose() => socket.Dispose();

    private string Take()
    {
        byte[] buffer = new byte[4096];
        while (socket.Available > 0)
            received += Encoding.UTF8.GetString(buffer, 0, socket.Receive(buffer));
        string[] lines = received.Split('\n');
        string[] header = lines[0].Split(' ');
        int count = lines[0] == "END" ? 1 : header.Length == 3 ? 3 + int.Parse(header[0]) + int.Parse(header[2]) : int.MaxValue;
        if (lines.Length <= count)
            return null;
        received = string.Join("\n", lines, count, lines.Length - count);
        return string.Join("\n", lines, 0, count);
    }
}
