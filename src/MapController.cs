using System;
using System.IO;
using UnityEngine;

// MapController Script: the map of the current game, indexed [x, y]
public class MapController : MonoBehaviour
{
    // Log Parameter
    private readonly string UNIQUE_NAME = "MAP CONTROL"; // Name of class for log output

    // Map files: Maps/<stage>_<index>.txt, one line per x with the tiles of y = 0, 1, ...
    private readonly string MAP_FOLDER = Path.Combine(AppContext.BaseDirectory, "Maps");

    private string[,] map = new string[0, 0];

    // Load map file of stage (0: battle)
    public void CreateMap(int stage, int index) {
        string[] lines = File.ReadAllLines(Path.Combine(MAP_FOLDER, string.Format("{0}_{1}.txt", stage, index)));
        int sizeY = lines[0].Split(' ').Length;
        map = new string[lines.Length, sizeY];
        for(int x = 0; x < lines.Length; x++) {
            string[] tiles = lines[x].Split(' ');
            for(int y = 0; y < sizeY; y++) {
                map[x, y] = tiles[y];
            }
        }
        Debug.Log(string.Format("[{0}] Map {1}_{2} created. ({3} x {4})", UNIQUE_NAME, stage, index, lines.Length, sizeY));
    }

    // Number of maps of stage
    public int GetMapLength(int stage) {
        return Directory.GetFiles(MAP_FOLDER, stage + "_*.txt").Length;
    }

    public int[] GetMapSize() {
        return new int[] { map.GetLength(0), map.GetLength(1) };
    }

    // Copy of the map, so changes on it stay out of the live map
    public string[,] GetMap() {
        return (string[,])map.Clone();
    }

    // Put tank name or "G" on cell
    public void SetMap(int x, int y, string name) {
        map[x, y] = name;
    }

    // Change ground of cell
    public void ChangeTile(int x, int y, string tile) {
        map[x, y] = tile;
    }
}
