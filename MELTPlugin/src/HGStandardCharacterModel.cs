/*
 * When the model starts, each base renderer's default material is switched to the game's deferred
 * hgstandard shader, and the texture in its _BumpMap slot is copied into its _NormalTex slot.
 */
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;

public class HGStandardCharacterModel : CharacterModel
{
    public Shader hGStandard;

    public void Start()
    {
        base.Start();

        hGStandard = Resources.Load<Shader>("Shaders/Deferred/hgstandard");

        foreach (RendererInfo rendererInfo in this.baseRendererInfos)
        {
            rendererInfo.defaultMaterial.shader = this.hGStandard;
            rendererInfo.defaultMaterial.SetTexture("_NormalTex", rendererInfo.defaultMaterial.GetTexture("_BumpMap"));
        }
    }
}
