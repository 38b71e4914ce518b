/*
 * Checks stage maps: the size MapController reports, the temporal data text written into the
 * Bottom Frame, and that re-enabling the Game Controller picks a map index other than the last one
 * each time.
 */
using UnityEngine;
using Xunit;

public class MapTests
{
    [Fact]
    public void StageTwoMapAndItsTemporalData()
    {
        Play.Start(MODE.STAGE, 2);
        Play.Until(() => GameObject.Find("Game Controller") != null);
        MapController map = Play.Get<MapController>("Map Controller");
        Assert.Equal(new[] { 10, 8 }, map.GetMapSize());

        Play.Get<GameController>("Game Controller").GetTemporalData();
        string data = Play.Text(GameObject.Find("Bottom Frame"));
        // The temporal data header has five numbers, against the three in a battle state.
        Assert.StartsWith("10 8 1 2 0\n", data);
        Assert.Equal("A", Play.Cell(data, 6, 0));
        Assert.Equal("X", Play.Cell(data, 0, 7));
        Assert.Equal("E1", Play.Cell(data, 2, 6));
        Assert.EndsWith("\nE1 10\nX 10", data);

        // The live array holds other values at the three cells where the text shows A, X and E1,
        // so the text is not a plain copy of GetMap.
        string[,] live = map.GetMap();
        Assert.NotEqual("A", live[6, 0]);
        Assert.NotEqual("X", live[0, 7]);
        Assert.NotEqual("E1", live[2, 6]);
    }

    [Fact]
    public void StartingAStageAgainPicksAnotherMap()
    {
        Play.Start(MODE.STAGE, 3);
        Play.Until(() => GameObject.Find("Game Controller") != null);
        GameObject gameController = GameObject.Find("Game Controller");
        for (int i = 0; i < 8; i++)
        {
            int previous = GameManager.manager.GetLatestMapIndex();
            // In the stub, turning the object off and on calls OnDisable and then OnEnable on its
            // behaviours, which is expected to pick a new map each of the eight rounds.
            gameController.SetActive(false);
            gameController.SetActive(true);
            Assert.NotEqual(previous, GameManager.manager.GetLatestMapIndex());
            Assert.Equal(new[] { 10, 10 }, Play.Get<MapController>("Map Controller").GetMapSize());
        }
    }
}
