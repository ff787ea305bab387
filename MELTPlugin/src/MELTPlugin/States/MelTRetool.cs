/*
 * Swaps each skill slot whose current definition is a PairedSkillDef to that definition's paired
 * retool skill, then returns to the main state within the same OnEnter. The colour stored in
 * MELTComponent is compared with the colour of the new skills. When it differs, the old colour's
 * trail and particles are stopped and the new colour's are started. MELTComponent then stores the
 * new colour and switches equipment.
 */
using EntityStates;
using EntityStates.Toolbot;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTPlugin.States
{
    public class MelTRetool : BaseSkillState
    {
        /// <summary>
        /// Colour read from MELTComponent on entry, kept so the old trail can be stopped after the
        /// swap.
        /// </summary>
        public PairedSkillDef.ControlLightColor lightColor;

        /// <summary>
        /// Slots are handled in the order secondary, utility, primary, special. The last slot whose
        /// new skill has a colour other than None sets the final colour, so special wins over the
        /// others. A slot whose definition is not a PairedSkillDef is left as it is.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            lightColor = base.GetComponent<MELTComponent>().lightColor;
            PairedSkillDef.ControlLightColor controlLightColor = lightColor;

            if (base.skillLocator.secondary && base.skillLocator.secondary.skillDef && base.skillLocator.secondary.skillDef is PairedSkillDef)
            {
                PairedSkillDef retoolSkill = (base.skillLocator.secondary.skillDef as PairedSkillDef).retoolSkill as PairedSkillDef;
                // A None colour leaves the colour chosen so far, or the stored one, in place.
                if (retoolSkill.lightColor != PairedSkillDef.ControlLightColor.None)
                {
                    controlLightColor = retoolSkill.lightColor;
                }

                // Each slot may play its own animations, and a later slot playing on the same
                // layer replaces the earlier one.
                if (retoolSkill.playRetoolAnim)
                {
                    base.PlayAnimation(retoolSkill.animatorLayer, retoolSkill.animatorState);
                    base.PlayAnimation(retoolSkill.animatorArmLayer, retoolSkill.animatorArmState);
                }

                // Both the base skill and the current skill are set, so the slot holds the retool
                // skill rather than reverting to the old one.
                base.skillLocator.secondary.SetBaseSkill(retoolSkill);
                base.skillLocator.secondary.SetSkillInternal(retoolSkill);
            }

            if (base.skillLocator.utility && base.skillLocator.utility.skillDef && base.skillLocator.utility.skillDef is PairedSkillDef)
            {
                PairedSkillDef retoolSkill = (base.skillLocator.utility.skillDef as PairedSkillDef).retoolSkill as PairedSkillDef;
                if (retoolSkill.lightColor != PairedSkillDef.ControlLightColor.None)
                {
                    controlLightColor = retoolSkill.lightColor;
                }

                if (retoolSkill.playRetoolAnim)
                {
                    base.PlayAnimation(retoolSkill.animatorLayer, retoolSkill.animatorState);
                    base.PlayAnimation(retoolSkill.animatorArmLayer, retoolSkill.animatorArmState);
                }

                base.skillLocator.utility.SetBaseSkill(retoolSkill);
                base.skillLocator.utility.SetSkillInternal(retoolSkill);
            }

            if (base.skillLocator.primary && base.skillLocator.primary.skillDef && base.skillLocator.primary.skillDef is PairedSkillDef)
            {
                PairedSkillDef retoolSkill = (base.skillLocator.primary.skillDef as PairedSkillDef).retoolSkill as PairedSkillDef;
                if (retoolSkill.lightColor != PairedSkillDef.ControlLightColor.None)
                {
                    controlLightColor = retoolSkill.lightColor;
                }

                if (retoolSkill.playRetoolAnim)
                {
                    base.PlayAnimation(retoolSkill.animatorLayer, retoolSkill.animatorState);
                    base.PlayAnimation(retoolSkill.animatorArmLayer, retoolSkill.animatorArmState);
                }

                base.skillLocator.primary.SetBaseSkill(retoolSkill);
                base.skillLocator.primary.SetSkillInternal(retoolSkill);
            }

            if (base.skillLocator.special && base.skillLocator.special.skillDef && base.skillLocator.special.skillDef is PairedSkillDef)
            {
                PairedSkillDef retoolSkill = (base.skillLocator.special.skillDef as PairedSkillDef).retoolSkill as PairedSkillDef;
                if (retoolSkill.lightColor != PairedSkillDef.ControlLightColor.None)
                {
                    controlLightColor = retoolSkill.lightColor;
                }

                if (retoolSkill.playRetoolAnim)
                {
                    base.PlayAnimation(retoolSkill.animatorLayer, retoolSkill.animatorState);
                    base.PlayAnimation(retoolSkill.animatorArmLayer, retoolSkill.animatorArmState);
                }
                
                base.skillLocator.special.SetBaseSkill(retoolSkill);
                base.skillLocator.special.SetSkillInternal(retoolSkill);
            }

            Util.PlaySound("Play_MULT_R_toSnipe", base.gameObject);

            // Trails and equips change only when the colour changes; the state returns to main
            // either way.
            if (controlLightColor != lightColor)
            {
                ChildLocator cl = base.GetComponent<MELTComponent>().childLocator;
                // Only Red and Blue have trails, so any other old colour has nothing to stop.
                switch (lightColor)
                {
                    default:
                        break;
                    case PairedSkillDef.ControlLightColor.Red:
                        cl.FindChild("RedTrail").gameObject.GetComponent<TrailRenderer>().emitting = false;
                        cl.FindChild("RedTrail").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        break;
                    case PairedSkillDef.ControlLightColor.Blue:
                        cl.FindChild("BlueTrail").gameObject.GetComponent<TrailRenderer>().emitting = false;
                        cl.FindChild("BlueTrail").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
                        break;
                }
                // Starts the new colour's trail and plays its particle system with its children.
                switch (controlLightColor)
                {
                    default:
                        break;
                    case PairedSkillDef.ControlLightColor.Red:
                        cl.FindChild("RedTrail").gameObject.GetComponent<TrailRenderer>().emitting = true;
                        cl.FindChild("RedTrail").gameObject.GetComponent<ParticleSystem>().Play(true);
                        break;
                    case PairedSkillDef.ControlLightColor.Blue:
                        cl.FindChild("BlueTrail").gameObject.GetComponent<TrailRenderer>().emitting = true;
                        cl.FindChild("BlueTrail").gameObject.GetComponent<ParticleSystem>().Play(true);
                        break;
                }
                
                // The colour is stored before SwitchEquips runs.
                base.GetComponent<MELTComponent>().lightColor = controlLightColor;
                base.GetComponent<MELTComponent>().SwitchEquips();
            }
            // The state hands off to main within OnEnter, so it never reaches a FixedUpdate.
            outer.SetNextStateToMain();
        }

        /// <summary>
        /// The swap cannot be cut short by anything below PrioritySkill.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
