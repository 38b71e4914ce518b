/*
 * Plays stages through one client each: Play.Start's third argument fixes the map (1_0, 2_0 and so
 * on), and the test reads each state and sends a command, as in battle. The tests check that
 * winning gives stars by turn count, that a jumped turn counter ends a stage with fewer stars,
 * that scripted enemies move and water spreads, and that evaluation mode runs two trials of each
 * stage over one connection while keeping the scores.
 */
using UnityEngine;
using Xunit;

public class StageTests
{
    /// <summary>
    /// Seven commands that end map 1_0, used both in stage mode and as the first trial in
    /// evaluation.
    /// </summary>
    private static readonly string[] STAGE_1_MAP_0 = { "D A", "R A", "R A", "R A", "R A", "R A", "U F" };

    [Fact]
    public void StageOneWonWithStars()
    {
        Play.Start(MODE.STAGE, 1, 1); // map 1_0
        Play.Until(() => GameObject.Find("Demo Tank(Clone)") != null);
        Vector3 demo = GameObject.Find("Demo Tank(Clone)").transform.position;
        // The demo tank's x and z are expected to hold the map cell (0, 1).
        Assert.Equal((0f, 1f), (demo.x, demo.z));
        Assert.Equal("Stage 1", Play.Text(GameObject.Find("Stage Name")));

        using Client client = new Client();
        foreach (string command in STAGE_1_MAP_0)
        {
            // Each Read waits for the state that opens the turn before the next command is sent.
            client.Read();
            client.Send(command);
        }
        Assert.Equal("END", client.Read());
        Play.Until(() => Play.Popup() != null);
        Assert.Equal("Stage 1 종료\n\n(별 3개를 획득하였습니다.)", Play.Popup());
        Assert.True(client.IsClosed());
    }

    [Fact]
    public void TurnsDecideTheStars()
    {
        // Past the turn limit the stage ends with no star
        Play.Start(MODE.STAGE, 1, 1);
        using (Client client = new Client())
        {
            client.Read();
            // Setting the counter to 49 lets a single command pass the turn limit without playing
            // 49 turns.
            Play.Get<GameController>("Game Controller").players[0].GetComponent<Tank>().turn = 49;
            client.Send("U S");
            Assert.Equal("END", client.Read());
            Play.Until(() => Play.Popup() != null);
            Assert.Equal("Stage 1 종료\n\n(별 0개를 획득하였습니다.)", Play.Popup());
        }

        // Stage 2: 31 turns earn two stars
        Play.Start(MODE.STAGE, 2, 1); // map 2_0
        using (Client client = new Client())
        {
            client.Read();
            // 29 plus the two commands sent below gives the 31 turns that the comment names.
            Play.Get<GameController>("Game Controller").players[0].GetComponent<Tank>().turn = 29;
            client.Send("D A");
            client.Read();
            client.Send("R F");
            Assert.Equal("END", client.Read());
            Play.Until(() => Play.Popup() != null);
            Assert.Equal("Stage 2 종료\n\n(별 2개를 획득하였습니다.)", Play.Popup());
        }
    }

    [Fact]
    public void ScriptedEnemiesMoveAndWaterRises()
    {
        Play.Start(MODE.STAGE, 4, 1); // map 4_0
        using (Client client = new Client())
        {
            Assert.Equal("B1", Play.Cell(client.Read(), 8, 1));
            client.Send("U S");
            string state = client.Read();
            Assert.Equal("G", Play.Cell(state, 8, 1));
            // After one player command, the scripted B1 is expected to move from row 8 to row 7
            // and leave G behind.
            Assert.Equal("B1", Play.Cell(state, 7, 1));
        }

        Play.Start(MODE.STAGE, 5, 1); // map 5_0
        using (Client client = new Client())
        {
            Assert.Equal("G", Play.Cell(client.Read(), 5, 2));
            client.Send("U S");
            string state = client.Read();
            Assert.Equal("W", Play.Cell(state, 5, 2));
            // The cell at (5, 2) turns from G to W after one turn, and B1 at (18, 18) means map
            // 5_0 has at least 19 rows.
            Assert.Equal("B1", Play.Cell(state, 18, 18));
        }
    }

    [Fact]
    public void EvaluationPlaysEachStageTwiceOverOneConnection()
    {
        Play.Start(MODE.EVALUTION, 1, 1); // maps 1_0, 1_1, 2_0, 2_1
        GameManager gameManager = GameManager.manager;
        using Client client = new Client();
        foreach (string command in STAGE_1_MAP_0)
        {
            client.Read();
            client.Send(command);
        }

        // After map 1_0 ends, the same connection gets the state of stage 1, trial 1 (map 1_1)
        // with no new client.
        string state = client.Read();
        Assert.Equal((1, 1), (gameManager.GetCurrentStage(), gameManager.GetTrial()));
        Assert.Equal("X", Play.Cell(state, 3, 7));
        foreach (string command in new[] { "R A", "R A", "R A", "U F" })
        {
            client.Send(command);
            state = client.Read();
        }
        Assert.Equal((2, 0), (gameManager.GetCurrentStage(), gameManager.GetTrial()));
        // The total of 25 comes from stage 1's two trials, before stage 2 adds anything.
        Assert.Equal(25, gameManager.GetTotalScore());

        client.Send("D A");
        client.Read();
        client.Send("R F");
        state = client.Read();
        // The same two commands that won map 2_0 in TurnsDecideTheStars move the game on to trial
        // 1 of stage 2.
        Assert.Equal((2, 1), (gameManager.GetCurrentStage(), gameManager.GetTrial()));
        Assert.Equal("B1", Play.Cell(state, 6, 5));
        Assert.Equal(2, GameObject.Find("Network Controller").transform.childCount);
        Assert.Equal(25, gameManager.GetStageScore(2));

        // A forced end takes the stage's stars and score
        client.Close();
        Play.Until(() => gameManager.GetTrial() == 0);
        Assert.Equal((0, 0), (gameManager.GetStageStars(2), gameManager.GetStageScore(2)));
        // The forced end zeroes stage 2's stars and its score of 25, and the total keeps the 25 it
        // had after stage 1.
        Assert.Equal(25, gameManager.GetTotalScore());
    }
}
