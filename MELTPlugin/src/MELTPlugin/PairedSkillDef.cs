/*
 * Extends SkillDef with a partner skill and retool settings. MELTContentPackProvider links each
 * pair of primary, secondary and utility variants through retoolSkill in both directions. The
 * other fields are light and animator data set on the asset.
 */
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace MELTPlugin
{
    [CreateAssetMenu(fileName = "PairedSkillDef", menuName = "SyneRel/MELT/PairedSkillDef", order = 1)]
    public class PairedSkillDef : SkillDef
    {

        public enum ControlLightColor
        {
            None,
            Red,
            Blue
        }

        [Header("MELT PairedSkill data")]
        public SkillDef retoolSkill;
        public ControlLightColor lightColor = ControlLightColor.None;
        public bool playRetoolAnim = false;
        public string animatorLayer = "Gesture, Additive";
        public string animatorState = "Armature | SwitchWeapon1";
        public string animatorArmLayer = "WeaponSwitch";
        public string animatorArmState = "Armature | SwitchWeapon1";
    }
}
