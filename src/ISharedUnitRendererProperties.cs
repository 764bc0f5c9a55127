/*
 * Rendering state and controls shared by unit renderers: energy size, depth, tint, fog visibility,
 * spawn and destroy timing, blinking, hover, leech depth and shake offset. UpdateVisibility takes
 * a Fog, and AxonPosition maps an axon to a position.
 */
using UnityEngine;

public interface ISharedUnitRendererProperties {
    float EnergySize { get; }
    bool IsBlinkTransparent { get; }
    bool IsBlinking { get; }
    bool Visible { get; }
    /// <summary>
    /// InputSpawnHandle calls this with GameConstants.DefaultBlinkTempo and a 0.15 offset instead
    /// of these defaults.
    /// </summary>
    void StartBlinking (float tempo = 0.15f, float offset = 0.0f);
    void StopBlinking ();
    float Z { get; }
    void SetLeechZ ();
    float SmoothFogRadius { get; }
    float DestroyTime { get; } //like reverse spawn time
    float GetSmoothSizeOncePerFrame ();
    float SpawnTime { get; }
    bool UpdateVisibility(Fog fog);
    void StopNegBalance ();
    void StartHover ();
    void EndHover ();
    void SmoothVirtualDestroy();
    void OnStartAfterInit ();
    void Reset ();
    void OnPowerubGrab (Node grabber);
    void OnEngage(Node onNode);
    Color Tint { get; }
    Vector2 AxonPosition(Axon axon);
    Vector2 ShakeOffset { get; }
}
