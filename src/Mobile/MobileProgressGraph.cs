/*
 * Draws an array of values as a filled area chart on this object's CanvasRenderer. SetGraph sizes
 * the chart to the viewport height left over by the other scroll content, with a floor of 256. It
 * then builds one quad for each pair of neighboring samples and hands the mesh to the renderer,
 * tinted a half-transparent core color. The component owns the mesh and destroys it when it is
 * replaced and in OnDestroy. OnColorUpdate does nothing, so the tint only changes on the next
 * SetGraph.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mobile
{
public class MobileProgressGraph : MonoBehaviour,IThemeElement
{
    public RectTransform scrollContentRT;
    public RectTransform viewportRT;
    public Mesh mesh;
    public RectTransform parentRT;
    public RectTransform rt;
    public LayoutElement layoutElement;
    public VerticalLayoutGroup parentLayoutGroup;
    public const int MinHeight = 256;
    /// <summary>
    /// Fetched in Start, so SetGraph must not be called before Start has run.
    /// </summary>
    CanvasRenderer canvasRenderer;
    void Start()
    {
        canvasRenderer = GetComponent<CanvasRenderer>();
        Theme.RegisterThemeElement(this);
    }
    IEnumerator callAfterFrame(System.Action action)
    {
        yield return new WaitForEndOfFrame();
        action();
    }
    void OnDestroy()
    {
        Theme.UnRegisterThemeElement(this);
        if (mesh != null)
            Destroy(mesh);
    }


    public void OnColorUpdate()
    {

    }
    public void SetGraph( float[] graph )
    {
        float ourHeight = parentRT.rect.height;
        float ourWidth = parentRT.rect.width;
        // Content height minus this graph's own height is the height of everything else in the
        // scroll content.
        float scrollBottomHeight = scrollContentRT.rect.height - rt.rect.height;
        // Example: viewport 1000, content 1400 and graph 600 leave 1000 − 800 = 200, which is
        // raised to MinHeight 256.
        float availableGraphHeight = Mathf.Max(MinHeight,viewportRT.rect.height - scrollBottomHeight);
        
        // The width is the parent's width minus the layout group's left and right padding, floored
        // to whole pixels.
        Vector2 graphPixelDimensions  = new Vector2( Mathf.Floor(ourWidth-parentLayoutGroup.padding.horizontal),Mathf.Floor(availableGraphHeight));
        graphPixelDimensions.x = Mathf.Floor(graphPixelDimensions.x);
        graphPixelDimensions.y = Mathf.Floor(availableGraphHeight);
        layoutElement.preferredHeight = graphPixelDimensions.y;

        Vector3[] verts = new Vector3[graph.Length*4];
        int[] triangles = new int[graph.Length*6];
        Vector2[] uvs = new Vector2[graph.Length*4];
        Vector3[] normals = new Vector3[graph.Length*4];
        // Subtracting half the size centers the mesh on the object's local origin.
        Vector3 halfDim = graphPixelDimensions/2f;
        float z = -10;
        // With fewer than two samples the loop doesn't run and the mesh has no visible area.
        for(int i=0; i<graph.Length-1; ++i)
        {
            // Samples are spread evenly over the width; with 5 samples and width 400, quad 1 runs
            // from x 100 to 200.
            float x0 = graphPixelDimensions.x * ((float)i / (graph.Length-1));
            float x1 = graphPixelDimensions.x * ((float)(i+1) / (graph.Length-1));
            // A sample value maps to a fraction of the height, so 0 lies on the baseline and 1 at
            // the full height.
            float y0 = graphPixelDimensions.y * graph[i];
            float y1 = graphPixelDimensions.y * graph[i+1];

            verts[i*4]   = new Vector3( x0, 0f, z ) - halfDim;
            verts[i*4+1] = new Vector3( x0, y0, z ) - halfDim;
            verts[i*4+2] = new Vector3( x1, y1, z ) - halfDim;
            verts[i*4+3] = new Vector3( x1, 0f, z ) - halfDim;

            // Each quad is split into triangles (0,1,2) and (0,2,3): baseline left, top left, top
            // right and baseline right.
            triangles[i*6]   = i*4;
            triangles[i*6+1] = (i*4)+1;
            triangles[i*6+2] = (i*4)+2;
            triangles[i*6+3] = (i*4);
            triangles[i*6+4] = (i*4)+2;
            triangles[i*6+5] = (i*4)+3;

            normals[i*4]   = Vector3.forward;
            normals[i*4+1] = Vector3.forward;
            normals[i*4+2] = Vector3.forward;
            normals[i*4+3] = Vector3.forward;

            // The vertices are already centered, so these UVs range from −0.5 to 0.5 rather than 0
            // to 1.
            uvs[i*4] = (Vector2)verts[i*4] / graphPixelDimensions;
            uvs[i*4+1] = (Vector2)verts[i*4+1] / graphPixelDimensions;
            uvs[i*4+2] = (Vector2)verts[i*4+2] / graphPixelDimensions;
            uvs[i*4+3] = (Vector2)verts[i*4+3] / graphPixelDimensions;
        }
        // The mesh of an earlier call is released before it is replaced.
        if (mesh != null)
            Destroy(mesh);
        mesh = new Mesh();
        mesh.vertices = verts;
        mesh.triangles = triangles;
        mesh.uv = uvs;
        mesh.normals = normals;

        canvasRenderer.Clear();
        canvasRenderer.materialCount = 1;
        canvasRenderer.SetMaterial(Materials.UI3DMesh, 0 );
        canvasRenderer.SetMesh(mesh);
        // The tint copies the core color at 50% alpha and is set on the material the renderer
        // returns.
        canvasRenderer.GetMaterial(0).color = new Color( Theme.CoreColor.r, Theme.CoreColor.g, Theme.CoreColor.b, 0.5f );
    }
}
}
