/*
 * Static helpers that clone prefabs held by PrefabManager.Instance under a given parent and return
 * the wanted component of the new object. Several unit types come in plain, client and server
 * flavours, each method picking its own prefab field. Each call clones a new object; nothing here
 * keeps or reuses earlier ones. PrefabManager must have run Awake first, since Instance is null
 * until then.
 */
using UnityEngine;

public class PoolInstantiator : MonoBehaviour
{
    public static BlobRenderer InstantiateBlobRenderer(Transform parent)
    {
        // Instantiate with a parent places the clone under that transform with the prefab's
        // transform values taken relative to it; a null parent leaves the clone at the scene root.
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.BlobRendererPrefab, parent);
        // GetComponent yields null when the prefab lacks that component type, so callers get null
        // rather than an error; the same holds for every method below.
        return obj.GetComponent<BlobRenderer>();
    }

    /// <summary>
    /// Mobile and web tips use separate prefabs and return different component types.
    /// </summary>
    public static IngameTipMobile InstantiateIngameMobileTip(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.IngameTipPrefabMobile, parent);
        return obj.GetComponent<IngameTipMobile>();
    }

    public static IngameTipWeb InstantiateIngameWebTip(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.IngameTipPrefabWeb, parent);
        return obj.GetComponent<IngameTipWeb>();
    }
    public static Ripple.RippleUnit InstantiateRipple(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.RipplePrefab, parent);
        return obj.GetComponent<Ripple.RippleUnit>();
    }



    /// <summary>
    /// The three Triangle methods differ only in which prefab field they clone; Food, Node, Axon
    /// and Powerup follow the same plain, client and server pattern.
    /// </summary>
    public static Triangle InstantiateTriangle(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.TrianglePrefab, parent);
        return obj.GetComponent<Triangle>();
    }
    public static Triangle InstantiateClientTriangle(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.TrianglePrefabClient, parent);
        return obj.GetComponent<Triangle>();
    }
    public static Triangle InstantiateServerTriangle(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.TrianglePrefabServer, parent);
        return obj.GetComponent<Triangle>();
    }

    public static Food InstantiateFood(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.FoodPrefab, parent);
        return obj.GetComponent<Food>();
    }
    public static Food InstantiateClientFood(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.FoodPrefabClient, parent);
        return obj.GetComponent<Food>();
    }
    public static Food InstantiateServerFood(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.FoodPrefabServer, parent);
        return obj.GetComponent<Food>();
    }

    public static Node InstantiateNode(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.NodePrefab, parent);
        return obj.GetComponent<Node>();
    }
    public static Node InstantiateClientNode(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.NodePrefabClient, parent);
        return obj.GetComponent<Node>();
    }
    public static Node InstantiateServerNode(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.NodePrefabServer, parent);
        return obj.GetComponent<Node>();
    }


    public static Axon InstantiateAxon(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.AxonPrefab, parent);
        return obj.GetComponent<Axon>();
    }
    public static Axon InstantiateClientAxon(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.AxonPrefabClient, parent);
        return obj.GetComponent<Axon>();
    }
    public static Axon InstantiateServerAxon(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.AxonPrefabServer, parent);
        return obj.GetComponent<Axon>();
    }

    /// <summary>
    /// The virtual helpers each have a single prefab, with no client or server variant.
    /// </summary>
    public static VirtualAxon InstantiateVirtualAxon(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.VirtualAxonPrefab, parent);
        return obj.GetComponent<VirtualAxon>();
    }

    public static VirtualGrabAxon InstantiateVirtualGrabAxon(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.VirtualGrabAxonPrefab, parent);
        return obj.GetComponent<VirtualGrabAxon>();
    }

    public static VirtualPowerup InstantiateVirtualPowerup(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.VirtualPowerupPrefab, parent);
        return obj.GetComponent<VirtualPowerup>();
    }

    public static VirtualNode InstantiateVirtualNode(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.VirtualNodePrefab, parent);
        return obj.GetComponent<VirtualNode>();
    }

    public static Powerup InstantiatePowerup(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.PowerupPrefab, parent);
        return obj.GetComponent<Powerup>();
    }
    public static Powerup InstantiateClientPowerup(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.PowerupPrefabClient, parent);
        return obj.GetComponent<Powerup>();
    }
    public static Powerup InstantiateServerPowerup(Transform parent)
    {
        GameObject obj = GameObject.Instantiate(PrefabManager.Instance.PowerupPrefabServer, parent);
        return obj.GetComponent<Powerup>();
    }
}
