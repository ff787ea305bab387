/*
 * Runs a one-shot vent jump that spawns a blast effect, pulls nearby targets toward the character
 * on the server, then launches the character and fires a damaging blast on the authority. The
 * state hands control back to the main state before OnEnter returns, so FixedUpdate and OnExit add
 * nothing beyond the base behaviour.
 */
using EntityStates;
using HG;
using RoR2;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;


namespace MELTPlugin.States
{
    public class MELTVentJump : BaseCharacterMain
    {
        public override void OnEnter()
        {
            
            base.OnEnter();
            EffectManager.SpawnEffect(MELTContentPackProvider.ventBlast, new EffectData()
            {
                origin = base.characterBody.corePosition
            }, false);
            // Only the server applies the pull, so clients skip this block.
            if (NetworkServer.active)
            {
                List<HurtBox> list = CollectionPool<HurtBox, List<HurtBox>>.RentCollection();


                BullseyeSearch search = new BullseyeSearch();
                // Fills the rented list with up to 40 hurt boxes within 20 units of the character,
                // chosen using its team index.
                RoR2.Orbs.BounceOrb.SearchForTargets(search, base.characterBody.teamComponent.teamIndex, this.gameObject.transform.position, 20.0f, 40, list, new List<HealthComponent>());
                int i = 0;
                int count = list.Count;
                while (i < count)
                {
                    HurtBox hurtBox = list[i];
                    // The Unity null check skips hurt boxes whose objects were destroyed after the
                    // search.
                    if (hurtBox)
                    {
                        DamageInfo di = new DamageInfo();
                        // Zero damage and a zero proc coefficient make this hit act only as a
                        // push.
                        di.damage = 0.0f;
                        di.inflictor = null;
                        // The vector runs from this character to the target and is then negated,
                        // so the force pulls the target inward; at attackSpeedStat 1.5 its
                        // magnitude is 1500.
                        di.force = (list[i].healthComponent.gameObject.transform.position - gameObject.transform.position).normalized * -1000f * attackSpeedStat;
                        di.crit = false;
                        di.procChainMask = default(ProcChainMask);
                        di.procCoefficient = 0;
                        di.position = list[i].healthComponent.gameObject.transform.position;
                        di.damageColorIndex = DamageColorIndex.Item;
                        di.attacker = this.gameObject;
                        hurtBox.healthComponent.TakeDamage(di);

                    }
                    i++;
                }

            }
            if (base.isAuthority)
            {
                // Horizontal speed is multiplied by 1.8 and any downward speed is clamped to zero,
                // so velocity (5, -10, 0) becomes (9, 0, 0) before the upward force is added.
                base.characterMotor.velocity = new Vector3(base.characterMotor.velocity.x*1.8f, Mathf.Max(base.characterMotor.velocity.y, 0f), base.characterMotor.velocity.z*1.8f);
                
                base.characterMotor.ApplyForce(Vector3.up * 10000f, true, false);
                // The blast damage is twice the body's base damage rather than its current damage
                // stat, falls off linearly over a radius of 10 and pushes nothing.
                new BlastAttack
                {
                    radius = 10f,
                    position = base.characterBody.corePosition,
                    baseForce = 0f,
                    attacker = base.gameObject,
                    teamIndex = base.teamComponent.teamIndex,
                    attackerFiltering = AttackerFiltering.Default,
                    baseDamage = base.characterBody.baseDamage * 2f,
                    falloffModel = BlastAttack.FalloffModel.Linear,
                    damageType = DamageType.Generic,
                    procCoefficient = 1.0f

                }.Fire();
               
            }
            this.outer.SetNextStateToMain();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            
        }
        public override void OnExit()
        {
            base.OnExit();
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
