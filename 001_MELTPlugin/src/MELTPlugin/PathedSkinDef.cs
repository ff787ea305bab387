using UnityEngine;

namespace MELTPlugin
{
    [CreateAssetMenu(fileName = "PathedSkinDef", menuName = "SyneRel/MELT/PathedSkinDef", order = 2)]
    public class PathedSkinDef : RoR2.SkinDef
    {
        /// <summary>
        /// Copies the renderer layout from the root object's CharacterModel so skins follow the
        /// model's own renderers; rootObject must have a CharacterModel.
        /// </summary>
        public void Awake()
        {
            rendererInfos = rootObject.GetComponent<RoR2.CharacterModel>().baseRendererInfos;
        }
    }
}
