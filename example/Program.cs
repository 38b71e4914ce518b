// The host's part: starts the game as the menu would, runs 50 fixed steps a second times
// Time.timeScale, and takes typed lines as button clicks.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Returns 2 when the arguments match no mode and 0 after a "quit" line; otherwise it loops for
    /// good, one pass about every 20 ms.
    /// </summary>
    public static int Main(string[] args)
    {
        // A stage number must parse and lie in 1 to 5, so "stage 7" or "stage x" falls through to
        // the usage line.
        if (args.Length == 2 && args[0] == "stage" && int.TryParse(args[1], out int stage) && stage >= 1 && stage <= 5)
            Scenes.Start(MODE.STAGE, stage);
        else if (args.Length == 1 && args[0] == "evaluation")
            Scenes.Start(MODE.EVALUTION, 1);
        else if (args.Length == 1 && args[0] == "battle")
            Scenes.Start(MODE.BATTLE, 1);
        else
        {
            Console.WriteLine("usage: dotnet run --project example -- stage N (1 to 5) | evaluation | battle");
            return 2;
        }

        ConcurrentQueue<string> clicks = new ConcurrentQueue<string>();
        // Console.ReadLine blocks, so a background thread feeds the queue and the step loop never
        // waits for input; at end of input the thread stops and the game keeps stepping.
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                clicks.Enqueue(line.Trim());
        }) { IsBackground = true }.Start();

        GameObject shownPopup = null;
        while (true)
        {
            // Every queued click is handled before the next step, in typed order; "quit" returns
            // at once and drops any clicks behind it.
            while (clicks.TryDequeue(out string click))
            {
                if (click == "quit")
                    return 0;
                // A failing click, such as "speed x" whose int.Parse throws, is only logged, so
                // the loop goes on.
                try
                {
                    Click(click);
                }
                catch (Exception e)
                {
                    Debug.Log(e);
                }
            }

            // The cast truncates and Math.Max keeps at least one step: timeScale 2.5 gives 2 steps
            // a pass, and timeScale 0, set when a stage ends, still gives 1.
            for (int i = 0; i < Math.Max(1, (int)Time.timeScale); i++)
                Engine.FixedStep();

            // shownPopup makes each popup print once; a newly built scene brings a new popup
            // object, which prints again.
            if (Scenes.popup != null && Scenes.popup.activeSelf && Scenes.popup != shownPopup)
            {
                shownPopup = Scenes.popup;
                Console.WriteLine("[POPUP] " + shownPopup.GetComponent<Text>().text);
            }
            Thread.Sleep(20);
        }
    }

    // start, speed N, option, resume, return, data
    private static void Click(string click)
    {
        // Words are split on single spaces, so "speed" takes exactly one number after it.
        string[] words = click.Split(' ');
        PlayBattleController play = GameObject.Find("PlayBattleController")?.GetComponent<PlayBattleController>();
        GameObject gameController = GameObject.Find("Game Controller");
        if (words[0] == "start" && GameObject.Find("BattleController") != null)
            GameObject.Find("BattleController").GetComponent<BattleController>().ClickStartButton();
        else if (words[0] == "speed" && words.Length == 2 && play != null)
            play.SetSpeed(int.Parse(words[1]));
        else if (words[0] == "option" && play != null)
            play.ClickOptionButton();
        else if (words[0] == "resume" && play != null)
            play.ClickResumeButton();
        else if (words[0] == "return" && play != null)
            play.ClickReturnButton();
        else if (words[0] == "data" && gameController?.GetComponent<GameController>() != null)
        {
            gameController.GetComponent<GameController>().GetTemporalData();
            Console.WriteLine(GameObject.Find("Bottom Frame").GetComponent<Text>().text);
        }
        else
            Console.WriteLine("[EXAMPLE] No such button here: " + click);
    }
}
