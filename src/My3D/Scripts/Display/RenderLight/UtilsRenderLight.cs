/*
 * Static helpers that put a cubemap on the scene skybox or clear the skybox, then reapply trilight
 * ambient lighting. Each path ends by starting a coroutine on ResourcesManager that waits two
 * frame ends before refreshing reflection probes and unfreezing camera rendering.
 */
using System.Collections;
using UnityEngine;

public class UtilsRenderLight
{
    public static void SetCubeMapToRenderSettingSkyBox(Cubemap cm)
    {
        if (cm != null)
        {
            // If RenderSettings has no skybox material, a void skybox material is loaded from
            // Resources onto the main camera's Skybox component. That same material becomes the
            // render-settings skybox and is handed to CameraManager, so the "_Tex" assignment
            // below has a material to target.
            if (RenderSettings.skybox == null) // Sometimes skybox is null
            {
                Skybox _comp = Camera.main.gameObject.GetComponent<Skybox>();
                _comp.material = Resources.Load<Material>("DONOTDELETE/DONOTDELETE_VoidSkybox");
            
                RenderSettings.skybox = _comp.material;
                
                CameraManager.Instance.InitSkyboxMaterial(_comp.material);
            }

            RenderSettings.skybox.SetTexture("_Tex", cm);

            ApplyRenderSetting();

            ResourcesManager.Instance.StartCoroutine(RefreshReflectionProbeCoroutine());
        }
    }

    public static void NoRenderProbeWithSkybox()
    {
        RenderSettings.skybox = null;
        ApplyRenderSetting();
        ResourcesManager.Instance.StartCoroutine(RefreshReflectionProbeCoroutine());
    }

    public static IEnumerator RefreshReflectionProbeCoroutine()
    {
        // The probe refresh and camera unfreeze run only after two end-of-frame waits, so they
        // follow the frames after the skybox change.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        AbstractControler.AbstractInstance.RefreshReflectionProb();
        
        CameraManager.Instance.UnFreezeCamRenderAfterOneFrame();
    }

    public static void ApplyRenderSetting()
    {
        // Trilight ambient mode is set before DynamicGI.UpdateEnvironment, so the environment
        // lighting is recomputed from the current skybox.
        RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
        DynamicGI.UpdateEnvironment();
    }
}
