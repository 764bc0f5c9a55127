/*
 * Scene component holding inspector-assigned prefabs for units and their client and server
 * variants, virtual units, tips, hovers and ripples, and publishing itself through a static
 * Instance so code such as PoolInstantiator reaches them without a scene lookup.
 */
using UnityEngine;


public class PrefabManager : MonoBehaviour
{
    public GameObject BlobRendererPrefab;
    public GameObject AxonPrefab;
    public GameObject AxonPrefabServer;
    public GameObject AxonPrefabClient;
    public GameObject NodePrefab;
    public GameObject NodePrefabServer;
    public GameObject NodePrefabClient;
    public GameObject FoodPrefab;
    public GameObject FoodPrefabServer;
    public GameObject FoodPrefabClient;
    public GameObject TrianglePrefab;
    public GameObject TrianglePrefabServer;
    public GameObject TrianglePrefabClient;
    public GameObject PowerupPrefab;
    public GameObject PowerupPrefabServer;
    public GameObject PowerupPrefabClient;
    public GameObject VirtualAxonPrefab;
    public GameObject VirtualNodePrefab;
    public GameObject VirtualPowerupPrefab;
    public GameObject VirtualGrabAxonPrefab;
    public GameObject IngameTipPrefabMobile;
    public GameObject IngameTipPrefabWeb;
    public GameObject MobileHoverPrefab;
    public GameObject MobileHoverFoodPrefab;
    public GameObject MobileHoverOtherPrefab;
    public GameObject MobileHoverPowerupPrefab;
    public GameObject RipplePrefab;

    public static PrefabManager Instance { get; private set; }

    /// <summary>
    /// Instance stays null until Awake runs; if several PrefabManagers awake, the last one replaces
    /// the others.
    /// </summary>
    private void Awake()
    {
        Instance = this;
    }
}
