/*
 * Draws the terrain by running the blob shader into a downsampled render texture that is shown on
 * a quad covering the camera view. Init builds the quad and materials, uploads the blob data
 * through ReInit and subscribes to threshold changes and terrain destruction. Update re-blits only
 * when the zoom, the viewport corners or the radius change, or while a size animation runs.
 * Threshold changes animate the shader radius over two seconds using SmoothStep.
 */
using Network;
using static Network.Commands;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetriTerrainRenderer : TerrainRenderer
{
    RenderTexture terrainRenderTexture;
    Material blitMaterial;

    public static PetriTerrainRenderer Instance { get; private set; }

    public override void Init(FungiTerrain boundary)
    {
        this.terrain = boundary;
        // Instance points to the most recently initialised renderer and is cleared in OnDestroy
        // only if it still refers to this one.
        Instance = this; createMesh(); applyMaterial();

        terrain.TerrainData.OnUpperTresholdChange += onTresholdChange;
        terrain.WillDestroy += onTerrainWillDestroy;
        Camera.main.backgroundColor = Color.white;
    }

    public override void ReInit()
    {
        var boundary = terrain;
        blitMaterial.SetFloat("treshold", terrain.TerrainData.Treshold);
        blitMaterial.SetFloat("radius", boundary.TerrainData.CurrentRadius);

        // Packs 64 blobs in groups of four into three vectors each (two holding x,y pairs and one
        // holding four radii), giving 16 × 3 = 48. For example, blob 5 ends up in v[3].zw for its
        // position and in v[5].y for its radius, which relies on the arrays being padded to 64.
        Vector4[] v = new Vector4[48];
        int ind = 0;
        for (int i = 0; i < 64; i += 4)
        {
            v[ind] = new Vector4(boundary.TerrainData.X[i], boundary.TerrainData.Y[i], boundary.TerrainData.X[i + 1], boundary.TerrainData.Y[i + 1]);
            v[ind + 1] = new Vector4(boundary.TerrainData.X[i + 2], boundary.TerrainData.Y[i + 2], boundary.TerrainData.X[i + 3], boundary.TerrainData.Y[i + 3]);
            v[ind + 2] = new Vector4(boundary.TerrainData.R[i], boundary.TerrainData.R[i + 1], boundary.TerrainData.R[i + 2], boundary.TerrainData.R[i + 3]);
            ind += 3;
        }

        blitMaterial.SetVectorArray("v", v);
    }

    public virtual void applyMaterial(bool upd = true)
    {
        //RenderTexture
        int w = Mathf.FloorToInt((float)Screen.width / GameOptions.TerrainDownSampling);
        int h = Mathf.FloorToInt((float)Screen.height / GameOptions.TerrainDownSampling);

        Debug.Log("Terrain surface: " + w + "x" + h);
        // A texture and material copy from an earlier apply are destroyed before new ones are made.
        Destroy(terrainRenderTexture);
        Destroy(meshRenderer.material);
        terrainRenderTexture = new RenderTexture(w, h, 0, SystemInfo.SupportsRenderTextureFormat(RenderTextureFormat.ARGBHalf) ? RenderTextureFormat.ARGBHalf : RenderTextureFormat.Default);

        meshRenderer.material = Materials.TerrainSurfaceMaterial;
        meshRenderer.material.mainTexture = terrainRenderTexture;
        blitMaterial = Materials.PetriTerrainMaterial;

        ReInit();
        // No positive orthographic size equals -1, so the next Update is forced to re-blit into
        // the new texture.
        prevZoom = -1;
    }

    protected virtual void createMesh()
    {
        this.meshFilter = Util.MeshCreator.QuadScaled(gameObject, 1, 1, 0);
        meshRenderer = gameObject.AddComponent<MeshRenderer>();
    }

    float prevZoom;
    Vector2 prevUpperleft, prevBottomRight;
    public void Update()
    {
        var cam = ViewportController.Instance.GetCameraOrCaptureCamera;
        // The quad is sized to the full orthographic view: its height is twice the camera size and
        // its width is that height times the aspect ratio, so size 5 at 16:9 gives about 17.8 ×
        // 10.
        float d = cam.orthographicSize * 2;
        gameObject.transform.localScale = new Vector2(d * cam.aspect, d);
        gameObject.transform.localPosition = new Vector3(cam.transform.position.x, cam.transform.position.y, Z);
        //Check if zoom or the viewport corners changed
        if (isChangingSize || prevZoom != cam.orthographicSize || prevUpperleft != ViewportController.Instance.UpperLeft || prevBottomRight != ViewportController.Instance.BottomRight
            || prevRadius != terrain.TerrainData.CurrentRadius)
        {
            blitMaterial.SetVector("upperLeft", ViewportController.Instance.UpperLeft);
            blitMaterial.SetVector("bottomRight", ViewportController.Instance.BottomRight);
            // A null source makes the blit run the terrain shader over the whole render texture.
            Graphics.Blit(null, terrainRenderTexture, blitMaterial);
            prevZoom = cam.orthographicSize;
            prevUpperleft = ViewportController.Instance.UpperLeft;
            prevBottomRight = ViewportController.Instance.BottomRight;
            prevRadius = terrain.TerrainData.CurrentRadius;
        }
    }
    float prevRadius;

    bool IsDestroyed;
    void onTerrainWillDestroy(FungiTerrain terrain)
    {
        if (IsDestroyed)
            return;

        Destroy(gameObject);
    }

    private void OnDestroy()
    {
        IsDestroyed = true;
        terrain.TerrainData.OnUpperTresholdChange -= onTresholdChange;
        Destroy(terrainRenderTexture);

        if (Instance == this)
            Instance = null;
    }

    Coroutine sizeRoutine;
    bool isChangingSize;

    /// <summary>
    /// Any running animation is stopped so two coroutines do not write the radius at once. The new
    /// one starts from the radius the shader currently holds, so the size does not jump.
    /// </summary>
    void onTresholdChange(float r)
    {
        if (sizeRoutine != null)
        {
            StopCoroutine(sizeRoutine);
            isChangingSize = false;
            sizeRoutine = null;
        }

        sizeRoutine = StartCoroutine(ChangeSize(r, 2f));
    }

    private IEnumerator ChangeSize(float target, float d)
    {
        float t = 0;
        float start = blitMaterial.GetFloat("radius");

        isChangingSize = true;
        while (t < d)
        {
            t += Time.deltaTime;
            // SmoothStep clamps t/d to 0–1, so an overshooting last frame is harmless; after the
            // loop the target is written exactly.
            blitMaterial.SetFloat("radius", Mathf.SmoothStep(start, target, t / d));
            yield return null;
        }
        blitMaterial.SetFloat("radius", target);
        isChangingSize = false;
        sizeRoutine = null;
    }
}
