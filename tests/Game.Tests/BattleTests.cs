/*
 * Plays battles in MODE.BATTLE through real TCP clients: Battle.Join adds players to the lobby,
 * Battle.Begin starts play, and each test then alternates between reading the state text the game
 * sends and sending a move. Read runs fixed steps until a whole state or END arrives, while Send
 * only waits for the command to reach the game manager, so each client reads before it sends on
 * its turn. The checks cover the state layout, the player and turret panels, hits and turret
 * damage that end a battle, the speed and pause controls with the return to the lobby, and two
 * clients that connect at once.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests
{
    [Fact]
    public void TwoClientsJoinAndTakeTurns()
    {
        Play.Start(MODE.BATTLE, 1);
        using Client alice = Battle.Join("alice"), bob = Battle.Join("bob");
        Battle.Begin();
        string state = alice.Read();
        // Client.Take reads the header "10 8 2" as 3 + 10 + 2 = 15 lines: the header, ten map
        // rows, two tank lines, then the H and X turret lines.
        Assert.StartsWith("10 8 2\n", state);
        // Cell(state, 0, 1) takes map row 1 + 0 and its token at index 1.
        Assert.Equal("A1", Play.Cell(state, 0, 1));
        Assert.Equal("B1", Play.Cell(state, 9, 6));
        // The reader's own tank comes first, with its direction and two counts, and the other tank
        // shows only its health.
        Assert.EndsWith("\nA1 30 R 99 99\nB1 30\nH 50\nX 50", state);
        // The expected panels show one square per 10 points: 50 gives five, and later 30 gives
        // three and 10 gives one.
        Assert.Equal("■■■■■", Play.Text(GameObject.Find("Turret Panel 0")));
        Assert.Equal("■■■■■", Play.Text(GameObject.Find("Turret Panel 1")));

        alice.Send("U S");
        // The state bob reads lists B1 first, facing L, so each client sees its own tank at the
        // top of the tank lines.
        Assert.EndsWith("\nB1 30 L 99 99\nA1 30\nH 50\nX 50", bob.Read());
        bob.Send("D S");
        // No state is awaited here, so two fixed steps let the game take bob's command before the
        // panels are read.
        Play.Steps(2);
        GameObject panel = GameObject.Find("Player Panel 1");
        Assert.Equal("bob", Play.Panel(panel, "Player Name"));
        Assert.Equal("■■■", Play.Panel(panel, "Tank Health"));
        Assert.Equal("× 99", Play.Panel(panel, "Missiles"));
        // The command box is expected to show the last command that bob sent.
        Assert.Equal("D S", Play.Panel(panel, "Command Box"));
        Assert.Equal("alice", Play.Panel(GameObject.Find("Player Panel 0"), "Player Name"));
        // Runs steps until alice's next state arrives, so the turn after bob's command is
        // complete.
        alice.Read();
    }

    [Fact]
    public void HitsAndTurretsDecideTheBattle()
    {
        Play.Start(MODE.BATTLE, 1);
        using Client alice = Battle.Join("alice"), bob = Battle.Join("bob");
        Battle.Begin();
        BGameController game = Play.Get<BGameController>("Game Controller");

        // B1 comes down to (9, 2), A1 up to (0, 2), and A1 hits it twice
        string[] turns = { "U A", "D A", "U S", "D A", "U S", "D A", "U S", "D A", "R F", "L S", "R F", "L S" };
        for (int i = 0; i < turns.Length; i++)
        {
            // Even indexes are alice's turns and odd ones are bob's, and each Read waits for the
            // state that opens that client's turn.
            Client client = i % 2 == 0 ? alice : bob;
            client.Read();
            client.Send(turns[i]);
        }
        alice.Read();
        // Two hits take B1 from 30 to 10, so each hit is expected to cost 10.
        Assert.Equal(10, game.players[1].GetComponent<Tank>().health);
        Assert.Equal("■", Play.Panel(GameObject.Find("Player Panel 1"), "Tank Health"));

        // The third hit takes B1 off the map, and its turns are skipped
        alice.Send("R F");
        string state = alice.Read();
        Assert.Null(game.players[1]);
        Assert.Equal("G", Play.Cell(state, 9, 2));
        // With B1 gone, the header's tank count drops to 1, and the tail now holds one tank line.
        Assert.StartsWith("10 8 1\n", state);
        // The panel of a tank that was removed from the map is expected to turn black.
        Assert.Equal(Color.black, GameObject.Find("Player Panel 1").GetComponent<Image>().color);

        // A rock stops a missile, not a smart missile; five hits destroy X
        alice.Send("D A");
        alice.Read();
        alice.Send("R F");
        state = alice.Read();
        // Four plain shots so far (two in the loop, one at the third hit, and this one) take the
        // first count from 99 to 95, while the smart count stays at 99.
        Assert.Equal("A1 30 R 95 99", Play.Line(state, 3));
        Assert.Equal("X 50", Play.Line(state, 1));
        for (int i = 0; i < 4; i++)
        {
            alice.Send("R F M");
            state = alice.Read();
        }
        // Four smart hits take X from 50 to 50 - 4 × 10 = 10, and the fifth brings it to zero.
        Assert.Equal("X 10", Play.Line(state, 1));
        alice.Send("R F M");
        // A destroyed turret ends the game: END comes in place of a state.
        Assert.Equal("END", alice.Read());
        Play.Until(() => Play.Popup() != null);
        Assert.Equal("Team A 승리\n\n(Team B의 포탑이 파괴되었습니다.)", Play.Popup());
        Assert.NotNull(GameObject.Find("Left Arrow"));
        Assert.Null(GameObject.Find("Right Arrow"));
        // After END, both client sockets are expected to be closed by the game.
        Assert.True(alice.IsClosed() && bob.IsClosed());
    }

    [Fact]
    public void SpeedsPauseResumeAndReturn()
    {
        Play.Start(MODE.BATTLE, 1);
        using Client alice = Battle.Join("alice"), bob = Battle.Join("bob");
        Battle.Begin();
        PlayBattleController play = Play.Get<PlayBattleController>("PlayBattleController");
        // Speed index i is expected to give scale scales[i], so index 3 gives 3 and index 4 gives
        // 5.
        float[] scales = { 0, 1, 2, 3, 5, 10 };
        for (int i = 0; i < scales.Length; i++)
        {
            play.SetSpeed(i);
            Assert.Equal(scales[i], Time.timeScale);
        }

        play.SetSpeed(3);
        play.ClickOptionButton();
        // Opening the options freezes time and sets PAUSED, and resuming is expected to restore
        // the speed chosen before, here 3.
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(STATE.PAUSED, GameManager.manager.GetState());
        Assert.NotNull(GameObject.Find("Options"));
        play.ClickResumeButton();
        Assert.Equal(3f, Time.timeScale);
        Assert.Equal(STATE.PLAYING, GameManager.manager.GetState());
        // The chosen speed button at index 3 is expected to show the colour (120, 150, 240) / 255.
        Assert.Equal(new Color(120f / 255f, 150f / 255f, 240f / 255f), play.speedButtons[3].GetComponent<Image>().color);

        alice.Read();
        GameObject network = GameObject.Find("Network Controller");
        play.ClickReturnButton();
        Play.Until(() => GameObject.Find("BattleController") != null);
        Assert.True(alice.IsClosed());
        // Returning reloads the lobby: alice's socket is closed, a new Network Controller exists,
        // and carol can still join.
        Assert.NotSame(network, GameObject.Find("Network Controller"));
        using Client carol = Battle.Join("carol");
    }

    [Fact]
    public void ClientsThatConnectAtOnceEachGetATank()
    {
        Play.Start(MODE.BATTLE, 1);
        using Client first = new Client(), second = new Client();
        // Wait runs no step, so both connections reach the game before the single step that is
        // expected to give each one a tank.
        Play.Wait(() => GameManager.manager.GetConnectingClient() == 1);
        Play.Steps(1);
        Assert.Equal(2, GameObject.Find("Network Controller").transform.childCount);

        Battle.Begin();
        Assert.Equal("A1 30 R 99 99", Play.Line(first.Read(), 4));
        first.Send("U S");
        Assert.Equal("B1 30 L 99 99", Play.Line(second.Read(), 4));
    }
}
