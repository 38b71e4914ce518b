/*
 * Tests one tank under direct control and the socket edges around it. The first test moves and
 * fires on map 2_0 and checks blocked moves, the turn counter, missile use and the state text. The
 * second ends battles by a closed client, a silent one and one that closed without INIT. The third
 * caps how many clients the main socket accepts.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using Xunit;

public class TankTests
{
    [Fact]
    public void ClientMovesAndFiresThroughItsTank()
    {
        Play.Start(MODE.STAGE, 2, 1); // map 2_0
        using Client client = new Client();
        GameController game = Play.Get<GameController>("Game Controller");
        // Waits until the player's tank exists, so INIT has a tank to name.
        Play.Until(() => game.players.Count > 0);

        // INIT, the first state and the first command at once, with no step in between
        client.Send("INIT bob");
        string state = client.Read();
        Assert.StartsWith("10 8 2\n", state);
        Assert.Equal("A1", Play.Cell(state, 0, 1));
        Assert.Equal("B1", Play.Cell(state, 6, 5));
        // The first count, 1, is the missile that the shot further down uses up, leaving "R 0 0".
        Assert.EndsWith("\nA1 100 R 1 0\nB1 10\nH 10\nX 10", state);
        client.Send("L A");
        Thread.Sleep(100);
        Tank tank = game.players[0].GetComponent<Tank>();
        state = client.Read();
        Assert.Equal("bob", Play.Panel(game.playerPanels[0], "Player Name"));
        // One command sent makes the turn counter 1.
        Assert.Equal(1, tank.turn);

        // Off the map, into water, into rock: the tank stays and the turn counts
        Assert.Equal("A1", Play.Cell(state, 0, 1));
        foreach (string command in new[] { "U A", "R A" })
        {
            client.Send(command);
            state = client.Read();
            Assert.Equal("A1", Play.Cell(state, 0, 1));
        }
        // The two blocked moves still count: 1 + 2 = 3.
        Assert.Equal(3, tank.turn);
        Assert.Equal("A1 100 R 1 0", Play.Line(state, 4));

        foreach (string command in new[] { "D A", "R A", "R A", "R A", "R A", "R A", "U A", "U A", "U A", "U A", "U A" })
        {
            client.Send(command);
            state = client.Read();
        }
        Assert.Equal(new[] { 5, 5 }, tank.GetPosition());
        Assert.Equal("A1", Play.Cell(state, 5, 5));
        Assert.Equal("G", Play.Cell(state, 0, 1));
        // The tank's z is expected to follow the second coordinate, 5.
        Assert.Equal(5f, tank.transform.position.z);

        // Into another tank: it stays
        client.Send("R A");
        state = client.Read();
        Assert.Equal("A1", Play.Cell(state, 5, 5));

        // A shot destroys the enemy in line; with no missile left nothing flies
        client.Send("R F");
        state = client.Read();
        Assert.Null(game.players[1]);
        Assert.Equal("G", Play.Cell(state, 6, 5));
        Assert.StartsWith("10 8 1\n", state);
        Assert.Equal("A1 100 R 0 0", Play.Line(state, 3));

        client.Send("D F");
        client.Read();
        Assert.Equal(0, tank.missiles);
        Assert.Equal(10, game.turretB);
        // Turns: 3, plus 11 moves, plus the blocked move, plus two shots, is 17, and turretB stays
        // at 10 because nothing flew.
        Assert.Equal(17, tank.turn);
    }

    [Fact]
    public void ClosedOrSilentClientEndsTheBattle()
    {
        Play.Start(MODE.BATTLE, 1);
        using (Client alice = Battle.Join("alice"), bob = Battle.Join("bob"))
        {
            Battle.Begin();
            alice.Read();
            alice.Close();
            Play.Until(() => Play.Popup() != null);
            Assert.Equal("Team B 승리\n\n(alice의 연결이 끊어졌습니다.)", Play.Popup());
            // alice's closed socket is expected to give Team B the win and close bob's socket too.
            Assert.True(bob.IsClosed());
        }

        Play.Start(MODE.BATTLE, 1);
        using (Client alice = Battle.Join("alice"), bob = Battle.Join("bob"))
        {
            Battle.Begin();
            alice.Read();
            alice.Send("U S");
            bob.Read();
            Play.Until(() => Play.Popup() != null);
            // bob reads his state and never answers, so Until runs steps until the timeout popup
            // gives Team A the win.
            Assert.Equal("Team A 승리\n\n(bob의 응답이 시간을 초과하였습니다.)", Play.Popup());
        }

        // B1 closes on A1's turn, with no INIT: A1 plays on, and B1 loses on its turn
        Play.Start(MODE.BATTLE, 1);
        using (Client alice = Battle.Join("alice"), bob = new Client())
        {
            // bob sends no INIT, so the test waits for the second tank to appear without it.
            Play.Until(() => GameObject.Find("Network Controller").transform.childCount == 2);
            Battle.Begin();
            alice.Read();
            bob.Close();
            // One step lets the game see bob's closed socket before alice plays her turn.
            Play.Steps(1);
            alice.Send("U S");
            Play.Until(() => Play.Popup() != null);
            Assert.Equal("Team A 승리\n\n(B1의 연결이 끊어졌습니다.)", Play.Popup());
        }
    }

    [Fact]
    public void MainSocketAcceptsUpToItsClients()
    {
        Play.Start(MODE.STAGE, 1);
        NetworkController network = Play.Get<NetworkController>("Network Controller");
        network.CloseConnection();
        Assert.False(GameManager.manager.GetNetwork());
        // Reopening with 2 is expected to accept only the first two of the three clients.
        network.OpenMainSocket(2);
        Assert.True(GameManager.manager.GetNetwork());
        using Client first = new Client(), second = new Client(), third = new Client();
        Play.Wait(() => GameManager.manager.GetConnectingClient() == 1);
        Thread.Sleep(100);
        Assert.NotNull(network.GetClient(1));
        // Client keys run 0 and 1, so key 2 throws KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => network.GetClient(2));

        network.CloseConnection();
        // Closing the connection is expected to close both accepted sockets; the third is not
        // checked.
        Assert.True(first.IsClosed() && second.IsClosed());
    }
}
