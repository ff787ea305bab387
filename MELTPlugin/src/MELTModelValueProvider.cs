/*
 * On Awake, the deferred hgstandard shader is loaded into a static field that all instances share,
 * and the assigned footstep handler gets the dust prefab found at footStepEffectPath.
 */
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

public class MELTModelValueProvider : MonoBehaviour
{
    public FootstepHandler footstepHandler;
    public ModelSkinController skinController;

    public Renderer targetRenderer;
    public static string footStepEffectPath = "Prefabs/GenericFootstepDust";

    public static Shader hGStandard;

    public void Awake()
    {
        hGStandard = Resources.Load<Shader>("Shaders/Deferred/hgstandard");

        footstepHandler.footstepDustPrefab = Resources.Load<GameObject>(footStepEffectPath);

    }
}
