/*
 * Keeps one persistent instance that applies stored display and quality options once at startup; a
 * second copy destroys itself in Awake.
 */
using UnityEngine;

public class GameOptionsInitializer : MonoBehaviour
{
    private static GameOptionsInitializer _instance;

    public static GameOptionsInitializer Instance
    {
        get
        {
            // AddComponent runs Awake immediately, which assigns _instance, so the getter returns
            // the new component.
            if (_instance == null)
                new GameObject("GameOptionsInitializer").AddComponent<GameOptionsInitializer>();

            return _instance;
        }
        
        private set => _instance = value;
    }

    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;

            DontDestroyOnLoad(gameObject);

            InitOptions();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void InitOptions()
    {
        QualitySettings.vSyncCount = GameOptions.VSyncCount;
        Application.targetFrameRate = GameOptions.TargetFrameRate;
        // Any preset other than HQ, including Custom, applies and stores LQ.
        GameOptions.AdjustQuality(GameOptions.CurrentQuality == GameOptions.QualityPreset.HQ);
    }

    public void SetOptions(string data)
    {
        JsonUtility.FromJson<JSWebOptions>(data).Apply();
    }
}
