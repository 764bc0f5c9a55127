/*
 * Static entry points that load the test scene or ask the local input controller to kill or spawn
 * the player's fungi; each controller action logs a warning and returns when no controller exists.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class StaticActions
{
    public static void LoadTestGame()
    {
        SceneManager.LoadScene("TestGame");
    }

    public static void KillLocalFungi()
    {
        if (FungiLocalInputController.Instance == null)
        {
            Debug.LogWarning("No local input controller to respawn!");
            return;
        }

        FungiLocalInputController.Instance.RequestKill();
    }

    public static void SpawnLocalFungi()
    {
        if (FungiLocalInputController.Instance == null)
        {
            Debug.LogWarning("No local input controller to respawn!");
            return;
        }

        FungiLocalInputController.Instance.RequestSpawnFungi(false);
    }
}
