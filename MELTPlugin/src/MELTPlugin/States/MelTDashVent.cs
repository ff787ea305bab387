/*
 * A timed movement state for a character that vents heat while it dashes, pulls nearby enemies
 * toward it and rams whatever it touches. OnEnter sets up effects, the armour buff, a horizontal
 * heading and an OverlapAttack on the model's "Dash" hitbox group. Each FixedUpdate ends the dash
 * once duration passes, and otherwise splits its work by role. The server pulls enemies in and
 * removes one heat stack per interval. The authority steers, fires the attack and may switch to a
 * jump or an impact state. heatGained and interrupted carry over to OnExit, which removes the rest
 * of the heat, clears the buff and keeps the dash speed as velocity.
 */
using EntityStates;
using EntityStates.Toolbot;
using HG;
using RoR2;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;


namespace MELTPlugin.States
{
    /// <summary>
    /// Timed dash that vents heat over its duration, pulls nearby enemies in, and rams targets.
    /// Jumping turns it into MELTVentJump.
    /// </summary>
    public class MelTDashVent : BaseCharacterMain
    {   
        /// <summary>
        /// Also sets the heat tick interval (baseDuration / heatToGain), so changing it changes
        /// both how long the dash lasts and how fast heat drains.
        /// </summary>
        [SerializeField]
        public float baseDuration = 3.0f;
        /// <summary>
        /// Scales moveSpeed in GetIdealVelocity, which feeds both the per-tick root motion and the
        /// velocity added on exit.
        /// </summary>
        [SerializeField]
        public float speedMultiplier = 2.0f;
        /// <summary>
        /// Counts heat ticks this dash; starts at 0 from the initializer and is compared against
        /// heatToGain both per tick and in OnExit.
        /// </summary>
        public int heatGained = 0;
        public float heatTimeStamp = 0.0f;
        public static string impactSoundString;

        /// <summary>
        /// Spawned at the body's core position on enter; when null, no effect is spawned.
        /// </summary>
        [SerializeField]
        public GameObject startEffectPrefab;

        /// <summary>
        /// Spawned on exit unless the state machine is being destroyed; when null, no effect is
        /// spawned.
        /// </summary>
        [SerializeField]
        public GameObject endEffectPrefab;

        /// <summary>
        /// Set when the dash hands off to an impact state. That skips the remaining heat refund in
        /// OnExit.
        /// </summary>
        public bool interrupted=false;
        /// <summary>
        /// Copied from baseDuration in OnEnter; FixedUpdate leaves the dash once fixedAge reaches
        /// it.
        /// </summary>
        private float duration;
        /// <summary>
        /// Horizontal heading: starts from the flattened aim direction and is replaced by
        /// normalized move input whenever any is held; it is also handed to ToolbotDashImpact.
        /// </summary>
        private Vector3 idealDirection;
        /// <summary>
        /// Built once in OnEnter and fired every authority tick, with its damage recomputed before
        /// each fire.
        /// </summary>
        private OverlapAttack attack;
        public static float chargeDamageCoefficient = 5.0f;
        public static float hitPauseDuration = 0.05f;
        public static float knockbackDamageCoefficient = 2.0f;
        public static float massThresholdForKnockback = 200.0f;
        public static float knockbackForce = 500.0f;
        /// <summary>
        /// Static, so it is shared by every instance; it is the number of heat stacks one full dash
        /// can remove.
        /// </summary>
        public static int heatToGain = 30;
        /// <summary>
        /// Counts down from ToolbotDash.hitPauseDuration while inHitPause is set.
        /// </summary>
        private float hitPauseTimer=0.0f;
        public override void OnEnter()
        {

            base.OnEnter();
            // The timestamp is measured against fixedAge, so it starts at zero for each dash.
            this.heatTimeStamp = 0;
            this.duration = this.baseDuration;
            // Requires a MELTComponent on the body, since the result of GetComponent is
            // dereferenced without a check; only a missing child is tolerated.
            Transform vacuumParticle = base.gameObject.GetComponent<MELTComponent>().childLocator.FindChild("VacuumParticle");
           
            if (vacuumParticle)
            {

                // The particle object is activated before Play so the system has an active object
                // to emit from.
                if (vacuumParticle.gameObject.activeSelf == false)
                    vacuumParticle.gameObject.SetActive(true);

                vacuumParticle.gameObject.GetComponent<ParticleSystem>().Play();
                
            }
            // Heading is computed only where this client has authority over the body.
            if (base.isAuthority)
            {
                if (base.inputBank)
                {
                    this.idealDirection = base.inputBank.aimDirection;
                    // The vertical component is flattened so the dash stays horizontal.
                    this.idealDirection.y = 0.0f;
                }
                // Runs right after the aim fallback, so held movement keys override the aim
                // direction from the first frame.
                this.UpdateDirection();
            }
            if (base.modelLocator)
            {
                // Enabled here and disabled in OnExit; both sides must stay in step.
                base.modelLocator.normalizeToFloor = true;
            }
            if (this.startEffectPrefab && base.characterBody)
            {
                EffectManager.SpawnEffect(this.startEffectPrefab, new EffectData()
                {
                    origin = base.characterBody.corePosition
                }, false);
            }
            if (base.characterDirection)
            {
                base.characterDirection.forward = this.idealDirection;
            }
           
            Util.PlaySound(ToolbotDash.startSoundString, base.gameObject);
            base.PlayAnimation("Dash, Override", "Dash");
            // Layer weight 1 and aimWeight 0 here are undone in OnExit (weight 0, aimWeight 1).
            base.modelAnimator.SetLayerWeight(base.modelAnimator.GetLayerIndex("Dash, Override"), 1f);
            base.modelAnimator.SetFloat("aimWeight", 0f);
           
            if (NetworkServer.active)
            {

                
                
                // The armour buff is added on the server and removed in OnExit. The two must stay
                // paired or the buff persists.
                base.characterBody.AddBuff(BuffCatalog.FindBuffIndex("ArmorBoost"));
            }
            HitBoxGroup hitBoxGroup = null;
            Transform modelTransform = base.GetModelTransform();
            if (modelTransform)
            {
                // Picks the model's HitBoxGroup named "Dash". If there is no model or no such
                // group, null is passed to the attack.
                hitBoxGroup = Array.Find<HitBoxGroup>(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Dash");
            }

            this.attack = new OverlapAttack();
            this.attack.attacker = this.outer.gameObject;
            this.attack.inflictor = this.outer.gameObject;
            this.attack.teamIndex = base.GetTeam();
            // Starting value only; FixedUpdate overwrites it with the speed-scaled damage before
            // every Fire.
            this.attack.damage = 2f * this.damageStat;
            this.attack.hitEffectPrefab = ToolbotDash.impactEffectPrefab;
            this.attack.forceVector = Vector3.up * ToolbotDash.upwardForceMagnitude;
            this.attack.pushAwayForce = ToolbotDash.awayForceMagnitude;
            this.attack.hitBoxGroup = hitBoxGroup;
            this.attack.attackerFiltering = AttackerFiltering.NeverHitSelf;
            // Rolled once, so every hit in this dash shares the same crit result, which is also
            // passed on to ToolbotDashImpact.
            this.attack.isCrit = base.RollCrit();

            
            
        }
        public override void OnExit()
        {
            Transform vacuumParticle = base.gameObject.GetComponent<MELTComponent>().childLocator.FindChild("VacuumParticle");

            if (vacuumParticle)
            {
                vacuumParticle.gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }

            if (base.characterBody)
            {
                // Skips the end effect when the state machine is being torn down rather than
                // switching states.
                if (!this.outer.destroying && this.endEffectPrefab)
                {
                    EffectManager.SpawnEffect(this.endEffectPrefab, new EffectData
                    {
                        origin = base.characterBody.corePosition
                    }, false);
                }
                // Plays the exit animation and zeroes the "Dash, Override" layer weight that
                // OnEnter set to 1.
                base.PlayAnimation("Dash, Override", "DashOut");
                base.modelAnimator.SetLayerWeight(base.modelAnimator.GetLayerIndex("Dash, Override"), 0f);
             
              
                if(NetworkServer.active)
                {
                    base.characterBody.RemoveBuff(BuffCatalog.FindBuffIndex("ArmorBoost"));
                }
            }
            if (this.characterMotor && !this.characterMotor.disableAirControlUntilCollision)
            {
                // Carries dash speed into normal movement on exit, unless air control is locked.
                this.characterMotor.velocity += this.GetIdealVelocity();
            }
            if (base.modelLocator)
            {
                base.modelLocator.normalizeToFloor = false;
            }
            Util.PlaySound(ToolbotDash.endSoundString, base.gameObject);
            base.modelAnimator.SetFloat("aimWeight", 1f);
          
            if (NetworkServer.active)
            {
                // Removes the rest of the heatToGain stacks not yet vented, stopping at zero. If a
                // dash ends at 10 of 30 ticks, up to 20 stacks are removed at once. A heavy-target
                // interruption skips this.
                if (heatToGain> heatGained && interrupted==false)
                {
                    // heatGained does not change inside the loop, so the bound is fixed: for
                    // example 30 - 12 gives 18 iterations at most.
                    for(int i = 0; i < heatToGain-heatGained; i++)
                    {
                        // Leaves early once heat is empty, so RemoveBuff is not called with no
                        // stacks present.
                        if (base.characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat) <= 0)
                        {
                            break;

                        }
                        base.characterBody.RemoveBuff(MELTContentPackProvider.buffDefHeat);
                    }
                   
                }

            }
            base.OnExit();
        }
        /// <summary>
        /// For example, moveSpeed 10.5 over baseMoveSpeed 7 gives 1.5. A slowed body at 3.5 would
        /// give 0.5, which the Max raises to 1.
        /// </summary>
        private float GetDamageBoostFromSpeed()
        {
            // Damage multiplier is never below 1. At double base move speed it is 2.
            return Mathf.Max(1f, base.characterBody.moveSpeed / base.characterBody.baseMoveSpeed);
        }
        /// <summary>
        /// Converts the XZ move input to a 2D vector and rebuilds a flat unit heading from it. Zero
        /// input keeps the previous heading, so letting go of the keys keeps the dash going
        /// straight.
        /// </summary>
        private void UpdateDirection()
        {
            if (base.inputBank)
            {
                Vector2 vector = Util.Vector3XZToVector2XY(base.inputBank.moveVector);
                if (vector != Vector2.zero)
                {
                    vector.Normalize();
                    this.idealDirection = new Vector3(vector.x, 0f, vector.y).normalized;
                }
            }
        }
        /// <summary>
        /// Follows the current characterDirection.forward, which FixedUpdate steers by setting
        /// moveVector. For example, moveSpeed 7 with multiplier 2 gives 14 units per second.
        /// </summary>
        private Vector3 GetIdealVelocity()
        {
            return base.characterDirection.forward * base.characterBody.moveSpeed * this.speedMultiplier;
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Checked first, so on the final tick no pull, heat tick or attack happens.
            if (base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
                return;
            }
            if (NetworkServer.active)
            {
                // Every tick, enemies within 10 m (up to 40) take zero-damage hits. The force
                // points toward the character and is scaled by attack speed, so they are pulled
                // inward.
                List<HurtBox> list = CollectionPool<HurtBox, List<HurtBox>>.RentCollection();

               
                BullseyeSearch search = new BullseyeSearch();
                RoR2.Orbs.BounceOrb.SearchForTargets(search, base.characterBody.teamComponent.teamIndex, this.gameObject.transform.position, 10.0f, 40, list, new List<HealthComponent>());
                int i = 0;
                int count = list.Count;
                while (i < count)
                {
                    HurtBox hurtBox = list[i];
                    if (hurtBox)
                    {
                        DamageInfo di = new DamageInfo();
                        di.damage = 0.0f;
                        di.inflictor = null;
                        // The offset from the character to the target, normalized and multiplied
                        // by -120 × attack speed, points back toward the character. At attack
                        // speed 1.5 the pull is 180 units of force.
                        di.force = (list[i].healthComponent.gameObject.transform.position - gameObject.transform.position).normalized * -120f*attackSpeedStat;
                        di.crit = false;
                        di.procChainMask = default(ProcChainMask);
                        // Damage and proc coefficient are both zero, so these hits only apply the
                        // pull force.
                        di.procCoefficient = 0;
                        di.position = list[i].healthComponent.gameObject.transform.position;
                        di.damageColorIndex =DamageColorIndex.Item;
                        di.attacker = this.gameObject;
                        hurtBox.healthComponent.TakeDamage(di);

                    }
                    i++;
                }

            }
            if (NetworkServer.active)
            {
                // One heat tick every baseDuration / heatToGain seconds, i.e. 3 / 30 = 0.1 s.
                // heatGained counts the ticks that OnExit subtracts from the total.
                if((baseDuration/heatToGain)<=base.fixedAge-heatTimeStamp)
                {
                    // The stamp is set to the current fixedAge, not advanced by one interval, so
                    // at most one stack is removed per FixedUpdate even after a long gap.
                    heatTimeStamp = base.fixedAge;
                    this.heatGained++;
                    // Because heatGained is incremented first, the final tick does not remove a
                    // stack.
                    if (heatToGain>heatGained)
                    {
                        if (base.characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat) > 0)
                        {
                            if (NetworkServer.active)
                            {

                                base.characterBody.RemoveBuff(MELTContentPackProvider.buffDefHeat);
                            }
                        }
                    }
                        
                   
                }
              
                
            }
            if (base.isAuthority)
            {
                if (base.characterBody)
                {
                   
                    // Forced on every authority tick, so the body counts as sprinting for the
                    // whole dash.
                    base.characterBody.isSprinting = true;
                }
                // The special skill can still be used mid-dash.
                if (base.skillLocator.special && base.inputBank.skill4.down)
                {
                    // Fires the special skill only if it is ready; the dash itself keeps running.
                    base.skillLocator.special.ExecuteIfReady();
                }
                if (base.inputBank.jump.down)
                {
                    // There is no return here, so steering and the attack still run for the rest
                    // of this tick.
                    this.outer.SetNextState(new MELTVentJump());
                }
                this.UpdateDirection();
                if (!inHitPause)
                {
                    if (base.characterDirection)
                    {
                        // Setting moveVector turns the body toward idealDirection, which
                        // GetIdealVelocity then reads back through characterDirection.forward.
                        base.characterDirection.moveVector = this.idealDirection;
                        if (this.characterMotor && !this.characterMotor.disableAirControlUntilCollision)
                        {
                            // Root motion moves the body by velocity times step, for example 14 ×
                            // 0.02 = 0.28 units per tick. Locked air control stops the dash from
                            // pushing the body.
                            this.characterMotor.rootMotion += this.GetIdealVelocity() * Time.fixedDeltaTime;
                        }
                    }
                    // For example, damageStat 12 with a 1.5 speed boost gives 12 × 3 = 36 per hit.
                    this.attack.damage = this.damageStat * (2f * this.GetDamageBoostFromSpeed());
                    // Returns true on any new hit. victimsStruck accumulates across ticks, so each
                    // target is hit only once per dash.
                    if (attack.Fire(victimsStruck))
                    {
                        base.PlayAnimation("Impact", "LightImpact");
                        Util.PlaySound(ToolbotDash.impactSoundString, base.gameObject);
                        this.inHitPause = true;
                        // The pause length, animation and recoil come from ToolbotDash's static
                        // values, not from this class's own static fields.
                        this.hitPauseTimer = ToolbotDash.hitPauseDuration;
                        base.AddRecoil(-0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, 0.5f * ToolbotDash.recoilAmplitude);
                        // Walks every victim struck so far, not only this tick's new hits. The
                        // first one at or above the mass threshold ends the dash.
                        for (int i = 0; i < this.victimsStruck.Count; i++)
                        {
                            // Mass comes from the CharacterMotor when there is one, otherwise from
                            // the Rigidbody. A victim with neither stays at 0 and never triggers
                            // the impact state.
                            float massOfVictim = 0.0f;
                            if (this.victimsStruck[i].healthComponent)
                            {
                                HealthComponent victimHealth = this.victimsStruck[i].healthComponent;
                                CharacterMotor victimMotor = victimHealth.GetComponent<CharacterMotor>();

                                if (victimMotor)
                                {
                                    massOfVictim = victimMotor.mass;
                                }
                                else
                                {
                                    Rigidbody victimRigidbody = victimHealth.GetComponent<Rigidbody>();
                                    if (victimRigidbody)
                                    {
                                        massOfVictim = victimRigidbody.mass;
                                    }
                                }
                                // Targets at or above the knockback mass threshold end the dash in
                                // an impact state.
                                if (massOfVictim >= ToolbotDash.massThresholdForKnockback)
                                {
                                   
                                    // Set before the state change so that OnExit keeps the heat
                                    // stacks that were not yet vented.
                                    this.interrupted=true;
                                    // The impact state receives the struck target, the heading,
                                    // the current speed boost and this dash's crit roll.
                                    this.outer.SetNextState(new ToolbotDashImpact
                                    {
                                        victimHealthComponent = victimHealth,
                                        idealDirection = this.idealDirection,
                                        damageBoostFromSpeed = this.GetDamageBoostFromSpeed(),
                                        isCrit = this.attack.isCrit
                                    });
                                    return;
                                }
                            }
                        }
                       return;
                    }
                }
                else
                {
                    // During hit pause the character is held still until the timer runs out.
                    base.characterMotor.velocity = Vector3.zero;
                    // While paused no root motion or attack is applied; the pause ends on the
                    // first tick where the timer goes below zero.
                    this.hitPauseTimer -= Time.fixedDeltaTime;
                    if (this.hitPauseTimer < 0f)
                    {
                        this.inHitPause = false;
                    }
                }
            }
            
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Only interruptions at Stun priority or higher can replace the dash.
            return InterruptPriority.Stun;
        }
        /// <summary>
        /// Set when Fire reports a new hit; while true, FixedUpdate holds the body still instead of
        /// moving and attacking.
        /// </summary>
        private bool inHitPause;

        /// <summary>
        /// Passed to every Fire call and filled with struck hurtboxes, so its contents last for the
        /// whole dash.
        /// </summary>
        private List<HurtBox> victimsStruck = new List<HurtBox>();
    }
}
