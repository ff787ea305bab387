/*
 * Holds a charge while the skill key is down and passes the reached fraction to MELTBigLaserFire
 * on release. FixedUpdate advances the timer and chooses the exit. Update mirrors the fraction
 * into the body's MelTComponent every frame.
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
    public class MELTBigLaserCharge : BaseSkillState
    {
        /// <summary>
        /// Full charge takes 5 s at attack speed 1. The charge rate scales with attack speed, so at
        /// 2.0 it takes 2.5 s.
        /// </summary>
        public static float chargeMax = 5f;
        public float chargeTimer = 0f;
        public bool hasPlayedEnterAnim = false;

        public override void OnEnter()
        {
            base.OnEnter();
            chargeTimer = 0f;
            PlayAnimation("Gesture, Additive", "FireBombCharge");
            RoR2.Util.PlayScaledSound(BaseChargeFist.enterSFXString, base.gameObject, 1.75f);
        }




        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // In FixedUpdate, Time.deltaTime equals the fixed timestep, so the charge advances per
            // physics tick.
            chargeTimer += Time.deltaTime * base.attackSpeedStat;
            // The timer is capped so the fraction never exceeds 1. hasPlayedEnterAnim keeps the
            // full-charge animation from restarting every tick.
            if (chargeTimer > chargeMax)
            {
                chargeTimer = chargeMax;
                if (!hasPlayedEnterAnim)
                {
                    PlayAnimation("Gesture, Additive", "FireBombEnter");
                    hasPlayedEnterAnim = true;
                }

            }
            // This runs on the authority only. A release before the 0.15 mark leaves the state
            // charging, and the fire happens on the first tick the mark is reached while the key
            // is up; at attack speed 1 that is 0.75 s.
            if (base.isAuthority && !base.IsKeyDownAuthority() && chargeTimer / chargeMax >= 0.15f)
            {
                MELTBigLaserFire laserFire = new MELTBigLaserFire();
                laserFire.chargeFrac = chargeTimer / chargeMax;
                outer.SetNextState(laserFire);
            }
        }

       

        public override void Update()
        {
            base.Update();
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().chargeFrac = chargeTimer / chargeMax;

        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
