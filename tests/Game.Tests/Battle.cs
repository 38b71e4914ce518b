using UnityEngine;

// The battle lobby as the tests fill it
public static class Battle
{
    // A client that joins the open lobby with INIT
    public static Client Join(string nickname)
    {
        Play.Until(() => GameManager.manager.GetNetwork());
        Transform tanks = GameObject.Find("Network Controller").transform;
        int count = tanks.childCount;
        Client client = new Client();
        client.Send("INIT " + nickname);
        Play.Until(() => tanks.childCount > count && tanks.GetChild(count).GetComponent<Tank>().nickname == nickname);
        return client;
    }

    public static void Begin()
    {
        Play.Get<BattleController>("BattleController").ClickStartButton();
        Play.Until(() => GameManager.manager.GetState() == STATE.PLAYING);
    }
}
