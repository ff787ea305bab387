/*
 * Toggles the character's skill set through MelTComponent.SwitchSkills, plays the switch animation
 * that matches the new set and a sound, and then returns to the main state on the first fixed
 * tick.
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
    public class MelTSwitch : BaseSkillState
    {
        public override void OnEnter()
        {
            
            base.OnEnter();
            // The state needs a MelTComponent on the body's object, because it is used here
            // without a check.
            MELTComponents.MelTComponent component = base.characterBody.gameObject.GetComponent<MELTComponents.MelTComponent>();
            
            component.SwitchSkills();
            // switchState is read after SwitchSkills, so it reflects the set just switched to:
            // true plays SwitchWeapon2 and false plays SwitchWeapon1, on both layers.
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
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The state has no duration. It exits on its first fixed update, so the switch itself
            // is instant and the animations keep playing after the state ends.
            this.outer.SetNextStateToMain();
        }


        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The switch can be interrupted only by PrioritySkill or stronger states.
            return InterruptPriority.PrioritySkill;
        }
    }
}
