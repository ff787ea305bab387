/*
 * Charges a heavy attack while the skill key is held, then hands the charge fraction it reached to
 * MELTBigLaserFire when the key is released. FixedUpdate grows the timer and decides when to leave
 * the state. Update copies the current fraction onto the body's MelTComponent every frame.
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
    public class MELTBigBombCharge : BaseSkillState
    {
        /// <summary>
        /// Seconds of charge needed for a full charge at attack speed 1. At attack speed 2 the
        /// timer fills in 2.5 s.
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
            // Inside FixedUpdate, Unity's Time.deltaTime returns the fixed step, so charge grows
            // by fixed time scaled by attack speed.
            chargeTimer += Time.deltaTime * base.attackSpeedStat;
            // Clamping keeps chargeTimer / chargeMax at most 1. The flag makes the full-charge
            // animation play only once.
            if (chargeTimer > chargeMax)
            {
                chargeTimer = chargeMax;
                if (!hasPlayedEnterAnim)
                {
                    PlayAnimation("Gesture, Additive", "FireBombEnter");
                    hasPlayedEnterAnim = true;
                }
                
            }
            // Only the authority reads the key. Releasing below 15% (0.75 s at attack speed 1)
            // does not cancel the charge: the state keeps charging and fires on the tick the
            // fraction reaches 0.15 with the key still up.
            if (base.isAuthority && !base.IsKeyDownAuthority() && chargeTimer/chargeMax >= 0.15f)
            {
                MELTBigLaserFire laserFire = new MELTBigLaserFire();
                laserFire.chargeFrac = chargeTimer / chargeMax;
                outer.SetNextState(laserFire);
            }
        }

       

        public override void Update()
        {
            base.Update();
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().chargeFrac = chargeTimer/chargeMax;

        }
        
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
