/*
 * Renders one layer of spawn-range objects through an extra orthographic camera into a downsampled
 * render texture, and shows that texture on a quad parented to the camera. Create builds the
 * GameObject and calls Init, which adds the camera, subscribes to orientation changes, sets the
 * layer mask and builds the quad before the first texture. Update copies the main camera's
 * position, rotation and size every frame, so both cameras see the same view. Assign moves a unit
 * onto this camera's layer, and OnDestroy unsubscribes and frees the texture.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;
using Util;

public class SpawnRange2Cam : MonoBehaviour {
    private Camera cam;
    
    private int spawnLayer;
    private int spawnMask;

    public bool IsDestroyed;
    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    
    private GameObject QuadGO;
    
    public static SpawnRange2Cam Create(SpawnRange2 spawnRange2, int camIndex) {
        GameObject camGO = new GameObject("SpawnRangeCam");
        camGO.transform.SetParent(spawnRange2.transform);
        var spawnRangeCam = camGO.AddComponent<SpawnRange2Cam>();
        spawnRangeCam.Init(spawnRange2,camIndex);
        return spawnRangeCam;
    }

    private void OnDestroy() {
        IsDestroyed = true;
        ViewportController.Instance.OnOrientationChange -= OnOrientationChange;
        if (cam.targetTexture != null) {
            cam.targetTexture.Release();
            Destroy(cam.targetTexture);
            cam.targetTexture = null;
        }
    }

    private void OnOrientationChange() {
        InitRenderTexture();
    }

    public void InitRenderTexture() {
        RenderTexture oldTexture = cam.targetTexture;
        // The texture is the screen size divided by the downsampling factor and floored. For
        // example, 1920x1080 with a factor of 4 gives 480x270.
        cam.targetTexture = new RenderTexture(Mathf.FloorToInt(Screen.width / (float) GameOptions.SpawnRangeDownSampling),
            Mathf.FloorToInt(Screen.height / (float) GameOptions.SpawnRangeDownSampling),
            24);
        // The old texture is freed only after the camera already targets the new one.
        if (oldTexture != null) {
            oldTexture.Release();
            Destroy(oldTexture);
        }
        meshRenderer.material.mainTexture = cam.targetTexture;
    }

    public void Init(SpawnRange2 spawnRange2, int camIndex) {
        cam = gameObject.AddComponent<Camera>();
        ViewportController.Instance.OnOrientationChange += OnOrientationChange;
        // Each camIndex gets its own layer, offset from StartLayerIndex.
        spawnLayer = SpawnRange2.StartLayerIndex + camIndex;
        // The mask has only the spawnLayer bit set. For example, layer 9 gives 512.
        spawnMask = Util.Math.UintPow(2,(uint) spawnLayer);
        cam.cullingMask = spawnMask;
        cam.backgroundColor = Color.clear;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.orthographic = true;
        CreateQuad();
        
        InitRenderTexture();
    }

    private void Update() {
        float camSize = Camera.main!.orthographicSize;
        transform.position = Camera.main.transform.position;
        cam.orthographicSize = camSize;
        transform.rotation = Camera.main.transform.rotation;
        var quadSize = camSize * 2;
        // The quad is twice the orthographic size tall, which is the full view height, and that
        // times the aspect ratio wide, so the unit quad fills the view.
        QuadGO.transform.localScale = new Vector2(quadSize * cam.aspect,quadSize);
    }

    private void CreateQuad() {
        QuadGO = new GameObject("Quad");
        QuadGO.transform.SetParent(gameObject.transform);
        meshFilter = MeshCreator.QuadScaled(QuadGO, 1, 1, 0);
        meshRenderer = QuadGO.AddComponent<MeshRenderer>();
        meshRenderer.material = Materials.EnemySpawnRangeBlitMaterial;
        // The quad sits at a random depth from 1 to 2 in front of the camera.
        QuadGO.transform.localPosition = new Vector3(0,0,1 + UnityEngine.Random.value);
    }

    public void Assign(SpawnRange2Unit unit) {
        unit.gameObject.layer = spawnLayer;
    }

    public void Activate() {
        gameObject.SetActive(true);
    }

    public void Deactivate() {
        gameObject.SetActive(false);
    }
}
