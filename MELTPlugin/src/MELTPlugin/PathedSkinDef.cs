using UnityEngine;

namespace MELTPlugin
{
    [CreateAssetMenu(fileName = "PathedSkinDef", menuName = "SyneRel/MELT/PathedSkinDef", order = 2)]
    public class PathedSkinDef : RoR2.SkinDef
    {
        /// <summary>
        /// Copies the renderer layout from the root object's CharacterModel so skins follow the
        /// model's own renderers; rootObject must have a CharacterModel. An asset made before its
        /// rootObject is set is left as it is.
        /// </summary>
        public void Awake()
        {
            if (rootObject)
            {
                rendererInfos = rootObject.GetComponent<RoR2.CharacterModel>().baseRendererInfos;
            }
        }
    }
}
