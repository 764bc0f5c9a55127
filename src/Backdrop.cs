/*
 * Draws one quad that follows the main camera and covers exactly the visible orthographic area.
 * Each frame it also passes the viewport corners and a zoom factor to the backdrop material. Init
 * builds the mesh and material and subscribes to the terrain's teardown, so the backdrop is
 * destroyed along with its terrain.
 */
using UnityEngine;

public class Backdrop : MonoBehaviour {
    public const float Z = 0;
    private MeshRenderer meshRenderer;
    private MeshFilter meshFilter;
    private FungiTerrain terrain;
    private bool terrainIsDestroyed;

    public static Backdrop Create(FungiTerrain terrain) {
        var bdgo = new GameObject("Backdrop");
        var bd = bdgo.AddComponent<Backdrop>();
        bd.Init(terrain);
        return bd;
    }

    public void Init(FungiTerrain boundary) {
        terrain = boundary;
        createMesh();
        applyMaterial();
        // OnDestroy removes this handler only when the backdrop was not destroyed through it.
        terrain.WillDestroy += onTerrainWillDestroy;

        transform.localPosition = new Vector3(0, 0, 0);
    }

    private void applyMaterial() {
        meshRenderer.material = Materials.BackdropMaterial;
        meshRenderer.material.mainTexture = Materials.BackdropTexture;
    }

    private void createMesh() {
        meshFilter = Util.MeshCreator.QuadScaled(gameObject, 1, 1, Z);

        meshRenderer = gameObject.AddComponent<MeshRenderer>();
    }

    void Update() {
        Camera mainCam = Camera.main;
        meshRenderer.material.SetVector("upperLeft", ViewportController.Instance.UpperLeft);
        meshRenderer.material.SetVector("bottomRight", ViewportController.Instance.BottomRight);

        // Zoom is inversely proportional to orthographic size: size 6 gives 1, size 12 gives 0.5.
        meshRenderer.material.SetFloat("zoom", 6 / mainCam.orthographicSize);

        // The quad is one unit square, so this scale fills the view exactly: size 5 at aspect 1.6
        // gives 16 by 10.
        float scale = mainCam.orthographicSize * 2;
        gameObject.transform.localScale = new Vector2(scale * mainCam.aspect, scale);

        gameObject.transform.localPosition = new Vector3(mainCam.transform.position.x, mainCam.transform.position.y, Z);
    }

    void onTerrainWillDestroy(FungiTerrain terrain) {
        terrainIsDestroyed = true;
        Destroy(gameObject);
    }

    void OnDestroy() {
        // When the terrain's own teardown started this destroy, the event is left alone.
        if (terrain != null && !terrainIsDestroyed) {
            terrain.WillDestroy -= onTerrainWillDestroy;
        }
    }
}
