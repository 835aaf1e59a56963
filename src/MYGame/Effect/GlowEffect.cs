/*
 * A camera image effect that blends a glow layer over the camera's image. On Start it creates a
 * material from the "ElsaFen/GlowBlend" shader and a child camera that copies Camera.main, renders
 * only the "GlowGroup" layer on black into a quarter-size temporary texture, and binds that
 * texture to the material's _GlowTex. OnRenderImage then blits each frame of this camera through
 * the material. OnDestroy releases the texture and destroys the material.
 */
using UnityEngine;

namespace MYGame.Effect
{
    [RequireComponent(typeof(Camera))]
    [AddComponentMenu("MYGame/EffectGlowEffect")]
    public class GlowEffect : MonoBehaviour 
    {
        public enum GlowQuality
        {
            High = 1,
            Half = 2,
            Quater = 3,
        }

        public GlowQuality glowQuality = GlowQuality.Half;

        private Camera glowCam;
        private GameObject glowObj;
        private Material blendMaterial;
        private RenderTexture glowRt;


        void Awake()
        {
        }

        void Start() 
        {
            CheckAndCreateShader();
            CreateGlowCamera();
        }

        void Update () {
         
        }

        void OnEnable() 
        {

        }

        void OnDisable()
        {
        }

        void OnDestroy()
        {
            if (glowRt != null)
            {
                // Pairs with GetTemporary in CreateGlowCamera.
                RenderTexture.ReleaseTemporary(glowRt);
            }
            if (blendMaterial != null)
            {
                Destroy(blendMaterial);
            }
        }


        private void CheckAndCreateShader()
        {
            if (blendMaterial == null)
            {
                Shader shader = Shader.Find("ElsaFen/GlowBlend");
                blendMaterial = new Material(shader);
            }
        }

        private void CreateGlowCamera()
        {
            glowObj = new GameObject("You should never see me, haha");
            // Passing false keeps the local values set below, so the glow camera sits exactly on
            // this camera and moves with it.
            glowObj.transform.SetParent(transform, false);
            glowObj.transform.localPosition = Vector3.zero;
            glowObj.transform.localRotation = Quaternion.identity;
            glowObj.transform.localScale = Vector3.one;

            // Integer division: a 1920 x 1080 screen gives a 480 x 270 texture. The size is fixed
            // at Start and is not updated when the screen size changes.
            glowRt = RenderTexture.GetTemporary(Screen.width / 4, Screen.height / 4, 0, RenderTextureFormat.Default);


            glowCam = glowObj.AddComponent<Camera>();
            // CopyFrom overwrites every camera setting, so the mask, clear flags and target must
            // be set after it.
            glowCam.CopyFrom(Camera.main);
            // If the layer is missing, NameToLayer returns -1, and in C# 1 << -1 equals 1 << 31,
            // which selects layer 31.
            glowCam.cullingMask = 1 << LayerMask.NameToLayer("GlowGroup");
            glowCam.clearFlags = CameraClearFlags.SolidColor;
            glowCam.backgroundColor = Color.black;
            glowCam.targetTexture = glowRt;

            blendMaterial.SetTexture("_GlowTex", glowRt);
        }


        void OnRenderImage(RenderTexture sourceTexture, RenderTexture destTexture)
        {
            // Blit binds the source image as the material's main texture, so the shader sees both
            // that image and _GlowTex.
            Graphics.Blit(sourceTexture, destTexture, blendMaterial);
        }
    }

}
