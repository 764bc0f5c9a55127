/*
 * Animates a loading indicator by giving it the loader material, the theme color and a shader
 * offset that grows each frame. It runs in edit mode too, and the layout is applied again on
 * start, on inspector changes and on rect resizes.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Mobile
{
[ExecuteInEditMode]
public class MobileLoader : MonoBehaviour
{
    public TMP_Text LoaderText;
    public Image LoaderImage;
    float transportOffset = 0f;
    void Start()
    {
        SetLayout();
    }
    void OnValidate()
    {
        SetLayout();
    }
    void OnRectTransformDimensionsChange()
    {
        SetLayout();
    }
    void SetLayout()
    {
        LoaderText.color = Theme.CoreColor;
        LoaderImage.material = Materials.AxonLoaderMaterial;
        LoaderImage.material.SetFloat("Sharpness", 1f);
        LoaderImage.color = Theme.CoreColor;
        LoaderImage.material.SetFloat("Triangles", 12);
    }
    void Update()
    {
        // The offset grows by 0.25 per second and is never wrapped.
        transportOffset += 0.25f * Time.deltaTime;
        LoaderImage.material.SetFloat("TransportOffset", transportOffset);
    }
}
}
