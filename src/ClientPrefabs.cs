/*
 * Fills every prefab field of a PrefabManager with a template object parented under the manager.
 * Build asks Prefab for each unit kind. Prefab gets a named, inactive object from Template, adds
 * the unit, its renderer and its sprite, and points the renderer at both. The blob renderer and
 * ripple templates are put together by hand instead, as they pair no unit with a renderer.
 */
using Network;
using Ripple;
using UnityEngine;

/// <summary>
/// Builds the prefabs that PrefabManager holds and PoolInstantiator clones (in Unity a scene sets
/// them): inactive templates carrying the real unit component with its renderer and sprite wired.
/// The server prefabs stay empty, the server classes are no part of the client.
/// </summary>
public static class ClientPrefabs
{
    public static void Build(PrefabManager prefabs)
    {
        // TBase is the type the renderer works on and TUnit is the component actually added;
        // Triangle, for one, goes in with Food as its base so that FoodCoreRenderer can take it.
        prefabs.NodePrefab = Prefab<Node, Node, NodeCoreRenderer, CoreSprite>(prefabs, out _, out _);
        prefabs.NodePrefabClient = Prefab<Node, ClientNode, NodeCoreRenderer, CoreSprite>(prefabs, out _, out _);
        prefabs.AxonPrefab = Prefab<Axon, Axon, AxonRenderer, AxonSprite>(prefabs, out _, out _);
        prefabs.AxonPrefabClient = Prefab<Axon, ClientAxon, AxonRenderer, AxonSprite>(prefabs, out _, out _);
        prefabs.FoodPrefab = Prefab<Food, Food, FoodCoreRenderer, CoreSprite>(prefabs, out _, out _);
        prefabs.FoodPrefabClient = Prefab<Food, ClientFood, FoodCoreRenderer, CoreSprite>(prefabs, out _, out _);
        prefabs.TrianglePrefab = Prefab<Food, Triangle, FoodCoreRenderer, CoreSprite>(prefabs, out _, out _);
        prefabs.TrianglePrefabClient = Prefab<Food, ClientTriangle, FoodCoreRenderer, CoreSprite>(prefabs, out _, out _);
        prefabs.PowerupPrefab = Prefab<Powerup, Powerup, PowerupRenderer, PowerupSprite>(prefabs, out _, out _);
        prefabs.PowerupPrefabClient = Prefab<Powerup, ClientPowerup, PowerupRenderer, PowerupSprite>(prefabs, out _, out _);

        // The virtual renderers also hold the concrete unit in a field of their own, so these
        // calls keep the out values that the other calls discard.
        prefabs.VirtualNodePrefab = Prefab<Node, VirtualNode, VirtualNodeRenderer, CoreSprite>(prefabs, out var virtualNode, out var virtualNodeRenderer);
        virtualNodeRenderer.VirtualNode = virtualNode;
        prefabs.VirtualAxonPrefab = Prefab<Axon, VirtualAxon, VirtualAxonRenderer, AxonSprite>(prefabs, out var virtualAxon, out var virtualAxonRenderer);
        virtualAxonRenderer.VirtualAxon = virtualAxon;
        prefabs.VirtualGrabAxonPrefab = Prefab<Axon, VirtualGrabAxon, VirtualAxonGrabRenderer, AxonSprite>(prefabs, out _, out _);
        prefabs.VirtualPowerupPrefab = Prefab<Powerup, VirtualPowerup, VirtualPowerupRenderer, PowerupSprite>(prefabs, out var virtualPowerup, out var virtualPowerupRenderer);
        virtualPowerupRenderer.VirtualPowerup = virtualPowerup;

        // No unit goes on this template; the BlobRenderer is handed the mesh renderer and mesh
        // filter added beside it.
        var blob = Template(prefabs, "BlobRenderer");
        var blobRenderer = blob.AddComponent<BlobRenderer>();
        blobRenderer.meshRenderer = blob.AddComponent<MeshRenderer>();
        blobRenderer.meshFilter = blob.AddComponent<MeshFilter>();
        prefabs.BlobRendererPrefab = blob;

        var ripple = Template(prefabs, "Ripple");
        ripple.AddComponent<RippleUnit>().spriteRenderer = ripple.AddComponent<SpriteRenderer>();
        prefabs.RipplePrefab = ripple;
    }

    /// <summary>
    /// Inactive, so nothing on it wakes; its copies wake when their pool first hands them out.
    /// </summary>
    static GameObject Template(PrefabManager prefabs, string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(prefabs.transform);
        return go;
    }

    static GameObject Prefab<TBase, TUnit, TRenderer, TSprite>(PrefabManager prefabs, out TUnit unit, out TRenderer renderer)
        where TBase : BaseUnit where TUnit : TBase
        where TRenderer : UnitRenderer<TBase, TSprite> where TSprite : MonoBehaviour, ISprite
    {
        // The object is named after the concrete unit type, so the ClientNode template is called
        // "ClientNode".
        var go = Template(prefabs, typeof(TUnit).Name);
        unit = go.AddComponent<TUnit>();
        renderer = go.AddComponent<TRenderer>();
        // Unit is typed as TBase, which the constraint TUnit : TBase lets the added component
        // fill.
        renderer.Unit = unit;
        renderer.coreRenderer = go.AddComponent<TSprite>();
        return go;
    }
}
