/*
 * Runs a timed dash that steers by move input and repeatedly fires an overlap attack through the
 * "Dash" hitbox group. It also builds up the heat buff at a fixed rate over the dash. The
 * authority does the movement, heat ticks and hits, and any peer can end the state once the
 * duration passes. On exit the dash's speed carries over as momentum, and any heat not yet granted
 * is topped up unless a heavy impact cut the dash short. When heat is at or above the overdrive
 * setting, heavy targets are pushed aside instead of stopping the dash.
 */
using EntityStates.Toolbot;
using EntityStates;
using R2API.Networking.Interfaces;
using R2API.Networking;
using RoR2;
using RoR2.Projectile;
using UnityEngine.Networking;
using System;
using System.Collections.Generic;
using UnityEngine;
using MELTComponents;
using MELTPlugin;


namespace EntityStates.MelTStates
{
    public class MelTDashOverclock : BaseCharacterMain
    {
        [SerializeField]
        public float baseDuration = 3f;
        [SerializeField]
        public float speedMultiplier = 3f;
        public static float chargeDamageCoefficient = 2f;
        public static float hitPauseDuration = 0.05f;
        public static float knockbackDamageCoefficient = 2f;
        public static float massThresholdForKnockback = 200f;
        public static float knockbackForce = 500f;
        public static string impactSoundString;
        [UnityEngine.SerializeField]
        public UnityEngine.GameObject startEffectPrefab;
        [UnityEngine.SerializeField]
        public UnityEngine.GameObject endEffectPrefab;
        /// <summary>
        /// Total heat one dash grants, split between per-tick grants in FixedUpdate and a top-up in
        /// OnExit.
        /// </summary>
        public static int heatToGain = 30;
        /// <summary>
        /// Heat ticks counted so far. It still counts ticks where no buff was added, so the OnExit
        /// top-up grants only heatToGain minus this value.
        /// </summary>
        public int heatGained = 0;
        public float heatTimeStamp = 0f;
        /// <summary>
        /// Set only when a heavy victim hands off to ToolbotDashImpact. It blocks the heat top-up
        /// in OnExit.
        /// </summary>
        public bool interrupted = false;
        /// <summary>
        /// Flips on each heat tick while at overdrive heat, so the attack's ignore list is cleared
        /// every second tick.
        /// </summary>
        public bool readyToReset = false;

        /// <summary>
        /// Reused on every fire, so it never holds more than one fire's victims.
        /// </summary>
        private List<HealthComponent> victimsStruck = new List<HealthComponent>();
        private float duration;
        private float hitPauseTimer;
        private Vector3 idealDirection;
        private OverlapAttack attack;
        private bool inHitPause;


        public override void OnEnter()
        {
            base.OnEnter();
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail.R").gameObject.GetComponent<TrailRenderer>().emitting = true;
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail.L").gameObject.GetComponent<TrailRenderer>().emitting = true;
            // The second pair of trails shows only while the heat stack count is above the
            // overdrive setting. FixedUpdate keeps this in step afterwards.
            if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
            {
                base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = true;
                base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = true;
            }

            heatTimeStamp = 0f;


            duration = this.baseDuration;
            if (isAuthority)
            {
                if (inputBank)
                {
                    // The aim is flattened to the horizontal plane. UpdateDirection then replaces
                    // it with move input if there is any, so a dash with no input goes where the
                    // player is looking.
                    this.idealDirection = inputBank.aimDirection;
                    this.idealDirection.y = 0f;
                }
                this.UpdateDirection();
            }
            if (modelLocator)
            {
                modelLocator.normalizeToFloor = true;
            }
            if (startEffectPrefab && characterBody)
            {
                EffectManager.SpawnEffect(this.startEffectPrefab, new EffectData
                {
                    origin = characterBody.corePosition
                }, false);
            }
            if (characterDirection)
            {
                characterDirection.forward = idealDirection;
            }
            Util.PlaySound(ToolbotDash.startSoundString, gameObject);

            PlayAnimation("Dash, Override", "Dash");
            modelAnimator.SetLayerWeight(modelAnimator.GetLayerIndex("Dash, Override"), 1f);
            modelAnimator.SetFloat("aimWeight", 0f);
            if (NetworkServer.active)
            {
                // Buffs are added and removed only on the server. OnExit removes this stack when
                // the dash ends.
                characterBody.AddBuff((BuffIndex)1);
            }
            HitBoxGroup dashAreaGroup = null;
            Transform modelTransform = GetModelTransform();
            if (modelTransform)
            {
                // The hitbox group stays null if the model has no group named "Dash".
                dashAreaGroup = Array.Find<HitBoxGroup>(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Dash");
            }

            this.attack = new OverlapAttack();
            this.attack.attacker = base.gameObject;
            this.attack.inflictor = base.gameObject;
            this.attack.teamIndex = base.GetTeam();
            // This is a starting value only. FixedUpdate recomputes damage and force before every
            // fire.
            this.attack.damage = 4f * this.damageStat;
            this.attack.hitEffectPrefab = ToolbotDash.impactEffectPrefab;
            this.attack.forceVector = (this.characterMotor.velocity + Vector3.up).normalized * 10000;
            this.attack.pushAwayForce = 10f;
            this.attack.hitBoxGroup = dashAreaGroup;
            // Crit is rolled once, so every hit of the dash, and the hand-off to
            // ToolbotDashImpact, share the same result.
            this.attack.isCrit = base.RollCrit();


        }

        public override void OnExit()
        {
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail.L").gameObject.GetComponent<TrailRenderer>().emitting = false;
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = false;

            if (characterBody)
            {
                // The end effect is skipped when the state machine itself is being destroyed.
                if (!this.outer.destroying)
                {
                    if (endEffectPrefab)
                    {
                        EffectManager.SpawnEffect(endEffectPrefab, new EffectData
                        {
                            origin = base.characterBody.corePosition
                        }, false);
                    }
                }
                PlayAnimation("Dash, Override", "DashOut");
                modelAnimator.SetLayerWeight(modelAnimator.GetLayerIndex("Dash, Override"), 0f);
                if (NetworkServer.active)
                {
                    characterBody.RemoveBuff((BuffIndex)1);
                }
            }
            // The dash velocity is added as exit momentum, unless air control is locked until
            // collision.
            if (characterMotor && !characterMotor.disableAirControlUntilCollision)
            {
                characterMotor.velocity += GetIdealVelocity();
            }
            if (modelLocator)
            {
                modelLocator.normalizeToFloor = false;
            }
            Util.PlaySound(ToolbotDash.endSoundString, gameObject);

            this.modelAnimator.SetFloat("aimWeight", 1f);

            // Top-up of missing heat. For example, if the dash ended with heatGained at 20, the
            // authority grants the remaining 10 stacks. This is skipped when the dash was
            // interrupted by a heavy impact or the body is overheated.
            if (heatToGain > heatGained)
            {
                if (base.isAuthority)
                {
                    if (heatToGain > heatGained && !interrupted && !base.characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex))
                    {
                        // A host adds the stacks directly. A client instead sends
                        // HeatNetworkMessage so that the server adds them.
                        if (NetworkServer.active)
                        {
                            for (int i = 0; i < heatToGain - heatGained; i++)
                            {
                                base.characterBody.AddBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                            }
                        }
                        else
                        {
                            new HeatNetworkMessage
                            {
                                heatAmount = heatToGain - heatGained,
                                target = base.characterBody.gameObject
                            }.Send(NetworkDestination.Server);
                        }
                    }
                }
            }
            base.OnExit();
        }

        /// <summary>
        /// Speed bonus to damage, floored at 1. With move speed 14 and base 7 it returns 2, which
        /// makes the hit 8× damageStat in FixedUpdate.
        /// </summary>
        private float GetDamageBoostFromSpeed()
        {
            return Mathf.Max(1f, characterBody.moveSpeed / characterBody.baseMoveSpeed);
        }


        /// <summary>
        /// Input is taken on the XZ plane only. With zero move input the previous direction is
        /// kept, so the dash keeps going straight.
        /// </summary>
        private void UpdateDirection()
        {
            if (inputBank)
            {
                Vector2 vector = Util.Vector3XZToVector2XY(inputBank.moveVector);
                if (vector != Vector2.zero)
                {
                    vector.Normalize();
                    this.idealDirection = new Vector3(vector.x, 0f, vector.y).normalized;
                }
            }
        }

        /// <summary>
        /// The speed follows the body's current facing, not idealDirection itself, so it tracks
        /// however characterDirection has turned toward the move vector.
        /// </summary>
        private Vector3 GetIdealVelocity()
        {
            return this.characterDirection.forward * this.characterBody.moveSpeed * this.speedMultiplier;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // The trail toggle runs every tick on every peer, so the second trails follow heat as
            // it crosses the overdrive setting.
            if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
            {
                base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = true;
                base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = true;
            }
            else
            {
                base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
                base.gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = false;
            }
            // Any peer ends the state when the duration passes. The authority-only work below runs
            // only while the dash is still going.
            if (base.fixedAge >= this.duration)
            {
                this.outer.SetNextStateToMain();
            }
            else if (base.isAuthority)
            {
                // One heat tick per baseDuration / heatToGain seconds. Measuring from the last
                // tick's timestamp, not from zero, keeps a late tick from shifting all the later
                // ones.
                if (baseDuration / heatToGain <= base.fixedAge - heatTimeStamp)
                {
                    heatTimeStamp = base.fixedAge;
                    heatGained += 1;
                    // After the increment, heat is added only while heatGained is under 30, so at
                    // most 29 stacks come from ticks and the rest from OnExit. No stack is added
                    // while overheated, but the tick still counts.
                    if (heatToGain > heatGained && !base.characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex))
                    {
                        // At or above overdrive heat, clearing the ignored list every other tick
                        // (about every 0.2 s) lets the same enemies be hit again during the dash.
                        if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) >= MELTPlugin.MELTSurvivor.overdriveHeat.Value)
                        {
                            this.readyToReset = !this.readyToReset;
                            if (this.readyToReset)
                            {
                                this.attack.ResetIgnoredHealthComponents();
                            }
                        }
                        if (NetworkServer.active)
                        {
                            base.characterBody.AddBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        }
                        else
                        {
                            new HeatNetworkMessage
                            {
                                heatAmount = 1,
                                target = base.characterBody.gameObject
                            }.Send(NetworkDestination.Server);
                        }


                    }


                }
                if (characterBody)
                {
                    characterBody.isSprinting = true;
                }
                // The special skill can fire during the dash while its key is held.
                if (skillLocator.special && inputBank.skill4.down)
                {
                    skillLocator.special.ExecuteIfReady();
                }
                this.UpdateDirection();
                if (!this.inHitPause)
                {
                    if (characterDirection)
                    {
                        this.characterDirection.moveVector = this.idealDirection;
                        if (characterMotor && !this.characterMotor.disableAirControlUntilCollision)
                        {
                            // Movement goes through rootMotion for this tick. It is skipped while
                            // air control is locked until collision.
                            this.characterMotor.rootMotion += this.GetIdealVelocity() * Time.fixedDeltaTime;
                        }
                    }
                    // Damage is 4× damageStat times the speed boost. The force points along the
                    // unit steering direction, and the knockback below scales it by mass.
                    this.attack.damage = damageStat * (4f * GetDamageBoostFromSpeed());
                    this.attack.forceVector = this.idealDirection;
                    // Holds only this fire's hits, so an earlier victim is not shoved again.
                    this.victimsStruck.Clear();
                    // Fire returns true when it hit something this call. That triggers a hit pause
                    // of ToolbotDash.hitPauseDuration, during which the dash stops and fires
                    // nothing.
                    if (this.attack.Fire(this.victimsStruck))
                    {
                        base.PlayAnimation("Impact", "LightImpact");
                        Util.PlaySound(EntityStates.Toolbot.ToolbotDash.impactSoundString, base.gameObject);
                        this.inHitPause = true;
                        this.hitPauseTimer = ToolbotDash.hitPauseDuration;
                        this.AddRecoil(-0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, 0.5f * ToolbotDash.recoilAmplitude);

                        for (int i = 0; i < this.victimsStruck.Count; i++)
                        {
                            // Mass comes from the victim's CharacterMotor, or else its Rigidbody.
                            // A victim with neither keeps 0, stays below the threshold and is
                            // never pushed.
                            float massOfVictim = 0f;
                            HealthComponent victimHealth = this.victimsStruck[i];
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

                            if (massOfVictim >= ToolbotDash.massThresholdForKnockback)
                            {
                                // Below overdrive heat, a heavy victim ends the dash and hands it
                                // to ToolbotDashImpact. The return stops the remaining victims
                                // from being processed.
                                if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) < MELTPlugin.MELTSurvivor.overdriveHeat.Value)
                                {
                                    this.interrupted = true;
                                    this.outer.SetNextState(new EntityStates.Toolbot.ToolbotDashImpact
                                    {
                                        victimHealthComponent = victimHealth,
                                        idealDirection = this.idealDirection,
                                        damageBoostFromSpeed = GetDamageBoostFromSpeed(),
                                        isCrit = attack.isCrit
                                    });
                                    return;
                                }
                                // At overdrive heat, heavy victims are shoved aside with no damage
                                // or proc. For a mass of 300 the force is 300 × 6.5 = 1950 along
                                // the dash direction.
                                victimHealth.TakeDamageForce(new DamageInfo
                                {
                                    damage = 0f,
                                    procCoefficient = 0f,
                                    force = (attack.forceVector * massOfVictim) * 6.5f,
                                    inflictor = base.gameObject,
                                    attacker = base.gameObject

                                }, false, false);
                            }
                        }
                    }
                }
                else
                {
                    // During hit pause the body is held still, and the pause ends on the first
                    // tick the timer goes below 0.
                    base.characterMotor.velocity = Vector3.zero;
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
            // Only Stun-priority or stronger states can interrupt the dash.
            return InterruptPriority.Stun;
        }
    }
}
