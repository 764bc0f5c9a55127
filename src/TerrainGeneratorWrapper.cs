/*
 * Runs terrain generation through a temporary TerrainGenAlgoritm, either with the caller's
 * progress callback or behind a dialog that shows percent and offers Cancel. Each static entry
 * point makes a fresh wrapper. GenerateSafe stores the caller's callback and the algorithm, and
 * the algorithm's finish goes through finishCallback to that stored callback. Abort cancels and
 * drops the algorithm.
 */
using UnityEngine;
using UnityEngine.Events;

public class TerrainGeneratorWrapper
{
    private UI.SimpleDialog dialog;
    private UnityAction<TerrainData> callback;
    private TerrainGenAlgoritm algo;
    public static void WithoutUI(int maxPlayers, float areaPerPlayer, bool symmetric, UnityAction<float> progress, UnityAction<TerrainData> callback)
    {
        TerrainGeneratorWrapper generator = new TerrainGeneratorWrapper();
        generator.GenerateSafe(maxPlayers, areaPerPlayer, symmetric, progress, callback);
    }
    public static void WithUI(int maxPlayers, float areaPerPlayer, bool symmetric, UnityAction<TerrainData> callback)
    {
        TerrainGeneratorWrapper generator = new TerrainGeneratorWrapper();

        UI.SimpleDialog dialog = UI.SimpleDialog.Create("Generating terrain...", "0%", new string[] { "Cancel" }, (onCancel) =>
        {
            generator.Abort();
        });

        // Progress at or below 0 shows "Generating map..." instead of a number; CeilToInt rounds
        // up, so 0.001 reads 1% and 0.5 reads 50%.
        generator.GenerateSafe(maxPlayers, areaPerPlayer, symmetric, (progress) =>
        {
            if (progress > 0)
                dialog.BodyText = Mathf.CeilToInt(progress * 100) + "%";
            else
                dialog.BodyText = "Generating map...";
        }, (TerrainData data) =>
        {
            // The dialog is closed before the result is handed on.
            dialog.Dispose();
            callback(data);
        });
    }
    private void GenerateSafe(int maxPlayers, float areaPerPlayer, bool symmetric, UnityAction<float> progressCallback, UnityAction<TerrainData> callback)
    {
        this.callback = callback;
        this.algo = TerrainGenAlgoritm.GetTemporary();
        this.algo.Generate(maxPlayers, areaPerPlayer, symmetric, progressCallback, this.finishCallback);
    }
    private void finishCallback(TerrainData data)
    {
        this.callback(data);
    }
    /// <summary>
    /// Nulling algo after Cancel makes further Cancel clicks do nothing.
    /// </summary>
    private void Abort()
    {
        if (this.algo != null)
        {
            this.algo.Cancel();
            this.algo = null;
        }
    }
}
