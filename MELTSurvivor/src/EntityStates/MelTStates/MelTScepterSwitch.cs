/*
 * Toggles the weapon loadout through the body's MelTComponent and plays the switch animation and
 * sound for the loadout now active. It returns to main on the first fixed tick, and OnExit then
 * grants the scepter buff.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using RoR2.Orbs;
using RoR2.Skills;
using UnityEngine.Networking;
using EntityStates;
using R2API.Networking.Interfaces;
using R2API.Networking;
using MELTComponents;
using EntityStates.GolemMonster;
using EntityStates.Loader;

namespace EntityStates.MelTStates
{
    /// <summary>
    /// Same weapon toggle as the normal switch, plus a 3 second bonus buff once the state ends.
    /// </summary>
    public class MelTScepterSwitch : BaseSkillState
    {
        public override void OnEnter()
        {

            base.OnEnter();
            MELTComponents.MelTComponent component = base.characterBody.gameObject.GetComponent<MELTComponents.MelTComponent>();

            // SwitchSkills runs before switchState is checked, so a true value selects the
            // SwitchWeapon2 animations for the loadout just entered.
            component.SwitchSkills();
            if (component.switchState)
            {
                base.PlayAnimation("WeaponSwitch", "Armature|SwitchWeapon2");
                base.PlayAnimation("Gesture, Additive", "Armature|SwitchWeapon2");
            }
            else
            {
                base.PlayAnimation("WeaponSwitch", "Armature|SwitchWeapon1");
                base.PlayAnimation("Gesture, Additive", "Armature|SwitchWeapon1");
            }
            Util.PlaySound("Play_MULT_R_toSnipe", base.gameObject);


        }

        public override void OnExit()
        {
            base.OnExit();
            // Timed buffs are applied only on the server, so on a client this adds nothing.
            if (NetworkServer.active)
            {
                base.characterBody.AddTimedBuff(MELTPlugin.MELTSurvivor.scepterBuffIndex, 3f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Ending on the first fixed tick means the 3 second buff starts right after the switch
            // rather than after a delay.
            this.outer.SetNextStateToMain();
        }


        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
