using UnityEngine;
using UnityEngine.SceneManagement;

// SceneController: moves from the scene it was made in to another
public class SceneController
{
    // Log Parameter
    private readonly string UNIQUE_NAME = "SCENE"; // Name of class for log output

    private string sceneName; // Scene this controller was made in

    public SceneController(string sceneName)
    {
        this.sceneName = sceneName;
    }

    // Load scene by name
    public void ChangeScene(string name)
    {
        Debug.Log(string.Format("[{0}] {1} -> {2}", UNIQUE_NAME, sceneName, name));
        SceneManager.LoadScene(name);
    }
}
