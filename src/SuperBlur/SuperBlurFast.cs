/*
 * Camera component that renders each frame into a reduced-size temporary texture and blurs it.
 * OnPreCull allocates the texture and points the camera at it. OnPostRender restores the camera
 * target, blurs according to renderMode and releases the texture, so the two calls must pair
 * within one frame.
 */
using UnityEngine;
using UnityEngine.UI;

/*
	Super Blur

	Blurs the backbuffer image.
*/
namespace SuperBlur
{
    [AddComponentMenu("Effects/Super Blur Fast", -1)]
    [RequireComponent(typeof(Camera))]
    public class SuperBlurFast : SuperBlurBase
    {
        private Camera m_Camera;
        private RenderTexture rt;

        void OnEnable()
        {
            m_Camera = GetComponent<Camera>();
        }

        void OnPreCull()
        {
            if (blurMaterial == null || UIMaterial == null)
            {
                return;
            }
            // Each downsample step halves the size: 1920x1080 with downsample 2 gives 480x270.
            int width = Screen.width >> downsample;
            int height = Screen.height >> downsample;
            rt = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.Default);
            m_Camera.targetTexture = rt;
        }

        void OnPostRender()
        {
            if (blurMaterial == null || UIMaterial == null)
            {
                return;
            }
            m_Camera.targetTexture = null;

            // Screen draws the blurred image straight to the screen; UI and OnlyUI blur in place
            // and hand the texture to the UI material.
            if (renderMode == RenderMode.Screen)
            {
                Blur(rt, null);
            }
            else if (renderMode == RenderMode.UI)
            {
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
                // Graphics.Blit with a null destination draws the blurred texture to the screen
                // using pass 0 of blurMaterial.
                Graphics.Blit(rt, null, blurMaterial, 0);
            }
            else if (renderMode == RenderMode.OnlyUI)
            {
                Blur(rt, rt);
                UIMaterial.SetTexture(Uniforms._BackgroundTexture, rt);
            }
            // Released each frame, because OnPreCull gets a fresh temporary texture on the next
            // one.
            RenderTexture.ReleaseTemporary(rt);
        }
    }
}
