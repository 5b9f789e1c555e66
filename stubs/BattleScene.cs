// Stand-in for the game's battle scene (scenes are not written): it makes the objects that
// CrashManager finds by name. Loading it replaces whatever scene was loaded before.
using UnityEngine;

public static class BattleScene
{
    public static void Load()
    {
        GameObject.s_lScene.Clear();
        GameObject camera = new GameObject("CrashCamera");
        camera.transform.position = new Vector3(16, 30, 9);
        camera.AddComponent<Camera>();
        GameObject floor = new GameObject("Floor");
        floor.layer = LayerMask.NameToLayer("Floor");
        foreach (string name in new string[] { "red_00", "red_01", "red_10", "red_11", "mousemask", "AoeArea" })
        {
            new GameObject(name);
        }
    }
}
