/*
 * Renders the blob surface layer with a second orthographic camera into a down-sampled render
 * texture, and shows that texture on a child quad that follows the main camera. One instance
 * survives scene loads. Start builds the camera, quad and texture, and Update copies the main
 * camera's position, rotation and orthographic size each frame. An orientation change rebuilds the
 * texture. Activate and Deactivate switch the object on or off and move blob renderers onto or off
 * the surface layer.
 */
using UnityEngine;

public class BlobSurface : MonoBehaviour
{

    public static BlobSurface Instance { get; private set; }

    private Camera cam;
    public bool IsDestroyed = false;

    private MeshFilter meshFilter;
    private MeshRenderer meshRenderer;
    GameObject QuadGO;

    private void Awake()
    {
        // A second instance destroys itself, leaving the first as Instance.
        if (Instance != null)
        {
            Debug.LogWarning("Only one blobsurface can exist at a time!");
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void Start()
    {
        // Create a new camera
        cam = gameObject.AddComponent<Camera>();

        ViewportController.Instance.OnOrientationChange += OnOrientationChange;

        // Draws only the BlobSurface layer, over a solid white clear.
        cam.cullingMask = LayerMask.GetMask("BlobSurface");
        cam.backgroundColor = Color.white;
        cam.clearFlags = CameraClearFlags.SolidColor;
        cam.orthographic = true;
        cam.allowHDR = false;
        cam.allowMSAA = false;

        // Apply texture to quad
        CreateQuad();
        // CreateQuad must run first, because InitRenderTexture assigns the new texture to the
        // quad's material.
        InitRenderTexture() ;
    }


    void OnDestroy()
    {
        IsDestroyed = true;
        ViewportController.Instance.OnOrientationChange -= OnOrientationChange;
        // Releave texture
        if (cam != null && cam.targetTexture != null)
        {
            cam.targetTexture.Release();
            cam.targetTexture = null;
        }
    }

    void OnOrientationChange()
    {
        InitRenderTexture();
    }

    
    public void InitRenderTexture()
    {
        if (cam != null && cam.targetTexture != null)
        {
            cam.targetTexture.Release();
            // The old texture is destroyed before it is replaced, so each rebuild leaves just one.
            Destroy(cam.targetTexture);
            cam.targetTexture = null;
        }
        if (cam != null)
        {
            // The size is the screen size divided by the down-sampling factor and rounded down, so
            // 1920x1080 with a factor of 2 gives 960x540. The 24 is the depth buffer's bit count.
            cam.targetTexture = new RenderTexture(
                Mathf.FloorToInt((float) Screen.width / GameOptions.BlobSurfaceDownSampling),
                Mathf.FloorToInt((float) Screen.height / GameOptions.BlobSurfaceDownSampling),
                24,
                RenderTextureFormat.Default
            );
            Debug.Log("Blobsurface size: " + cam.targetTexture.width + "x" + cam.targetTexture.height);

            meshRenderer.material.mainTexture = cam.targetTexture;
        }
    }

    void Update()
    {
        // Keep camera position and rotation in sync with main camera
        cam.transform.position = Camera.main.transform.position;
        cam.orthographicSize = Camera.main.orthographicSize;
        cam.transform.rotation = Camera.main.transform.rotation;

        // Adjust size to match screen
        float height = cam.orthographicSize * 2;
        // Fits the quad to the camera's view: an orthographic size of 5 at a 16:9 aspect gives
        // about 17.8 by 10.
        QuadGO.transform.localScale = new Vector2(height * cam.aspect, height);

    }


    void CreateQuad()
    {
        QuadGO = new GameObject("Quad");
        QuadGO.transform.SetParent(gameObject.transform);
        meshFilter = Util.MeshCreator.QuadScaled(QuadGO);
        meshRenderer = QuadGO.AddComponent<MeshRenderer>();
        meshRenderer.material = Materials.BlobSurfaceMaterial;
        meshRenderer.material.color = Color.white;


        // As a child at local z 50, the quad stays ahead of the camera and moves with it.
        QuadGO.transform.localPosition = new Vector3(0, 0, 50);
    }

    public void Activate()
    {
        this.gameObject.SetActive(true);
        if(BlobManager.Instance != null) {
            // The manager may not exist at this point, so the renderer layers are switched only if
            // it does.
            BlobManager.Instance.SetUseBlobSurface(true);
        }
    }
    public void Deactivate()
    {
        this.gameObject.SetActive(false);
        if(BlobManager.Instance != null) {
            BlobManager.Instance.SetUseBlobSurface(false);
        }
    }



}
