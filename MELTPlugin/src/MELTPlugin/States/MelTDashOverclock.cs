/*
 * Runs a timed charge as a character state. On entry it picks a flat heading, turns on wheel
 * trails, plays the dash animation and builds one overlap attack, and on the server it adds an
 * ArmorBoost buff until exit. On each fixed step the authority steers by move input, drives the
 * body forward by root motion and fires the attack, pausing briefly after hits. Meanwhile the
 * server adds one heat stack every baseDuration / heatToGain seconds. A heavy victim either ends
 * the charge in ToolbotDashImpact or, in overdrive, pushes the dasher instead. On exit the trails,
 * buff and animation are undone, and any heat not yet given is added at once unless the charge was
 * interrupted or the body is overheated.
 */
using EntityStates;
using EntityStates.Toolbot;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTPlugin.States
{
    /// <summary>
    /// Lasts until fixedAge reaches baseDuration, unless a heavy hit or a higher-priority state
    /// replaces it first.
    /// </summary>
    public class MelTDashOverclock : BaseCharacterMain
    {
        /// <summary>
        /// Sets both the charge length and the heat tick interval: 3 / 30 gives one tick per 0.1 s.
        /// </summary>
        [SerializeField]
        public float baseDuration = 3f;
        /// <summary>
        /// Multiplies the body's moveSpeed into the forward speed, so a moveSpeed of 7 drives the
        /// body at 17.5 units per second.
        /// </summary>
        [SerializeField]
        public float speedMultiplier = 2.5f;

        public static float chargeDamageCoefficient = 2f;
        public static float hitPauseDuration = 0.05f;
        public static float knockbackDamageCoefficient = 2f;
        public static float massThresholdForKnockback = 200f;
        public static float knockbackForce = 500f;
        private float duration;

        private Vector3 idealDirection;
        private OverlapAttack attack;
        public static string impactSoundString;
        /// <summary>
        /// Counts heat ticks so far, including ticks where overheat blocked the buff; OnExit adds
        /// heatToGain minus this count.
        /// </summary>
        public int heatGained = 0;
        public static int heatToGain = 30;
        /// <summary>
        /// fixedAge at the last heat tick; a new tick fires once fixedAge has moved a full interval
        /// past it.
        /// </summary>
        public float heatTimeStamp = 0f;
        /// <summary>
        /// Set only when the charge hands off to ToolbotDashImpact, and it stops OnExit from adding
        /// the leftover heat.
        /// </summary>
        public bool interrupted = false;
        /// <summary>
        /// Seconds left in the current hit pause; it is counted down only while inHitPause is true.
        /// </summary>
        private float hitPauseTimer = 0f;
        private bool inHitPause = false;
        private List<HurtBox> victimsStruck = new List<HurtBox>();

        [SerializeField]
        public GameObject startEffectPrefab;
        [SerializeField]
        public GameObject endEffectPrefab;

        /// <summary>
        /// Last seen grounded state, kept so trails are switched only when it flips.
        /// </summary>
        public bool onGround = true;
        /// <summary>
        /// Set only in OnEnter, and only if the body starts grounded with more than 70 heat stacks.
        /// It enables the second trails, periodic re-hits and self-knockback.
        /// </summary>
        public bool overdrive = false;
        /// <summary>
        /// Flips on every heat tick in overdrive, so the attack's hit list is cleared on every
        /// second tick.
        /// </summary>
        public bool readyToReset = false;

        public override void OnEnter()
        {
            base.OnEnter();
            onGround = isGrounded;

            if (onGround)
            {
                gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.R").gameObject.GetComponent<TrailRenderer>().emitting = true;
                gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.L").gameObject.GetComponent<TrailRenderer>().emitting = true;
                // With more than 70 heat stacks, for example 71, the charge runs in overdrive for
                // its whole length.
                if (this.characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat) > 70)
                {
                    overdrive = true;
                    gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = true;
                    gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = true;
                }
            }

            heatTimeStamp = 0f;

            duration = baseDuration;

            // The aim direction is flattened first, and UpdateDirection then replaces it with the
            // move input if that input is non-zero.
            if (isAuthority)
            {
                if (inputBank)
                {
                    idealDirection = inputBank.aimDirection;
                    idealDirection.y = 0f;
                }
                UpdateDirection();
            }

            if (modelLocator)
            {
                modelLocator.normalizeToFloor = true;
            }

            if (startEffectPrefab && characterBody)
            {
                EffectManager.SpawnEffect(startEffectPrefab, new EffectData
                {
                    origin = characterBody.corePosition
                }, false);
            }

            if (characterDirection)
            {
                characterDirection.forward = idealDirection;
            }

            Util.PlaySound(ToolbotDash.startSoundString, base.gameObject);

            this.PlayAnimation("Dash, Override", "Dash");
            this.modelAnimator.SetLayerWeight(this.modelAnimator.GetLayerIndex("Dash, Override"), 1f);
            this.modelAnimator.SetFloat("aimWeight", 0f);

            // The buff is added only on the server and removed in OnExit under the same check, so
            // each charge adds and removes one stack.
            if (NetworkServer.active)
            {
                characterBody.AddBuff(BuffCatalog.FindBuffIndex("ArmorBoost"));
            }

            HitBoxGroup hitBoxGroup = null;
            Transform modelTransform = this.GetModelTransform();
            if (modelTransform)
            {
                // Uses the model's HitBoxGroup named "Dash"; if none exists, the attack has a null
                // group.
                hitBoxGroup = Array.Find<HitBoxGroup>(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Dash");
            }

            this.attack = new OverlapAttack();
            this.attack.attacker = base.gameObject;
            this.attack.inflictor = base.gameObject;
            this.attack.teamIndex = base.GetTeam();
            this.attack.damage = 4f * this.damageStat;
            this.attack.hitEffectPrefab = ToolbotDash.impactEffectPrefab;
            this.attack.forceVector = (this.characterMotor.velocity + Vector3.up).normalized * 10000f;
            this.attack.pushAwayForce = 10f;
            this.attack.hitBoxGroup = hitBoxGroup;
            // Crit is rolled once here and shared by every hit of this charge and by a
            // ToolbotDashImpact handoff.
            this.attack.isCrit = base.RollCrit();
        }

        /// <summary>
        /// Turns off all four trails, including the overdrive pair, whichever were lit.
        /// </summary>
        public override void OnExit()
        {
            gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
            gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.L").gameObject.GetComponent<TrailRenderer>().emitting = false;
            gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
            gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = false;

            if (characterBody)
            {
                // Skips the end effect while the state machine is being destroyed.
                if (!outer.destroying && endEffectPrefab)
                {
                    EffectManager.SpawnEffect(endEffectPrefab, new EffectData
                    {
                        origin = characterBody.corePosition
                    }, false);
                }

                this.PlayAnimation("Dash, Override", "DashOut");
                this.modelAnimator.SetLayerWeight(this.modelAnimator.GetLayerIndex("Dash, Override"), 0f);

                if (NetworkServer.active)
                {
                    characterBody.RemoveBuff(BuffCatalog.FindBuffIndex("ArmorBoost"));
                }
            }

            // Adds one frame of ideal velocity to the body as real velocity, so the body keeps
            // momentum after the root-motion drive stops.
            if (characterMotor)
            {
                if (!characterMotor.disableAirControlUntilCollision)
                {
                    characterMotor.velocity += this.GetIdealVelocity();
                }
            }

            if (modelLocator)
            {
                modelLocator.normalizeToFloor = false;
            }

            Util.PlaySound(ToolbotDash.endSoundString, base.gameObject);
            this.modelAnimator.SetFloat("aimWeight", 1f);

            // Tops heat up to heatToGain. If 12 ticks ran, 30 − 12 = 18 stacks are added here.
            // Nothing is added if the charge was interrupted or the body has the overheat buff.
            if (heatToGain > heatGained)
            {
                if (NetworkServer.active)
                {
                    if (heatToGain > heatGained && !interrupted && !this.characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat))
                    {
                        for (int i = 0; i < heatToGain - heatGained; i++)
                        {
                            this.characterBody.AddBuff(MELTContentPackProvider.buffDefHeat);
                        }
                    }
                }
            }

            base.OnExit();
        }

        /// <summary>
        /// Returns the ratio of current to base move speed, floored at 1: 14 / 7 gives 2, and a
        /// slowed 5 / 7 gives 1, so slows never cut damage.
        /// </summary>
        private float GetDamageBoostFromSpeed()
        {
            return Mathf.Max(1f, characterBody.moveSpeed / characterBody.baseMoveSpeed);
        }

        /// <summary>
        /// Takes the horizontal part of the move input as the heading. Zero input keeps the
        /// previous heading, so the charge continues straight.
        /// </summary>
        private void UpdateDirection()
        {
            if (inputBank)
            {
                Vector2 vector = Util.Vector3XZToVector2XY(inputBank.moveVector);
                if (vector != Vector2.zero)
                {
                    vector.Normalize();
                    idealDirection = new Vector3(vector.x, 0f, vector.y).normalized;
                }
            }
        }

        /// <summary>
        /// Uses the body's facing rather than idealDirection, so the speed follows wherever
        /// characterDirection has turned.
        /// </summary>
        private Vector3 GetIdealVelocity()
        {
            return characterDirection.forward * characterBody.moveSpeed * speedMultiplier;
        }

        /// <summary>
        /// Trail toggling runs on every peer, while heat runs on the authority and the server, and
        /// movement and attacks run only on the authority.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Landing relights the wheel trails, and leaving the ground turns them off; the second
            // pair follows only in overdrive.
            if (onGround != isGrounded)
            {
                onGround = isGrounded;
                if (onGround)
                {
                    gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.R").gameObject.GetComponent<TrailRenderer>().emitting = true;
                    gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.L").gameObject.GetComponent<TrailRenderer>().emitting = true;
                    if (overdrive)
                    {
                        overdrive = true;
                        gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = true;
                        gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = true;
                    }
                }
                else
                {
                    gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
                    gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail.L").gameObject.GetComponent<TrailRenderer>().emitting = false;
                    if (overdrive)
                    {
                        overdrive = true;
                        gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
                        gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = false;
                    }
                }
            }

            // Once fixedAge reaches duration, the state returns to main, and no heat tick or
            // attack runs on that step.
            if (base.fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
            else
            {
                if (isAuthority || NetworkServer.active)
                {
                    // For example, with a 0.1 s interval, a tick at fixedAge 0.42 stamps 0.42, and
                    // the next one fires at 0.52 or later.
                    if (baseDuration / heatToGain <= base.fixedAge - heatTimeStamp)
                    {
                        heatTimeStamp = base.fixedAge;
                        heatGained++;
                        if (heatToGain > heatGained)
                        {
                            if (!this.characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat))
                            {
                                // Clearing the ignored list lets the same overlap attack hit
                                // earlier victims again, here every 0.2 s.
                                if (overdrive && isAuthority)
                                {
                                    readyToReset = !readyToReset;
                                    if (readyToReset)
                                    {
                                        attack.ResetIgnoredHealthComponents();
                                    }
                                }
                                if (NetworkServer.active)
                                {
                                    this.characterBody.AddBuff(MELTContentPackProvider.buffDefHeat);
                                }
                            }
                        }
                    }
                }

                if (isAuthority)
                {
                    if (characterBody)
                    {
                        characterBody.isSprinting = true;
                    }

                    // The special skill can fire from inside the charge while its key is held.
                    if (skillLocator.special && inputBank.skill4.down)
                    {
                        skillLocator.special.ExecuteIfReady();
                    }

                    UpdateDirection();

                    if (!inHitPause)
                    {
                        if (characterDirection)
                        {
                            characterDirection.moveVector = idealDirection;
                            if (characterMotor)
                            {
                                if (!characterMotor.disableAirControlUntilCollision)
                                {
                                    // Root motion moves the body by velocity × step length, so the
                                    // charge speed does not depend on the motor's own velocity.
                                    characterMotor.rootMotion += this.GetIdealVelocity() * Time.fixedDeltaTime;
                                }
                            }
                        }

                        // Damage is recomputed on every step from current speed. For example, a
                        // damageStat of 12 at double base speed gives 12 × 4 × 2 = 96.
                        this.attack.damage = this.damageStat * (4f * GetDamageBoostFromSpeed());
                        this.attack.forceVector = this.idealDirection;
                        // Holds only this fire's hits, so an earlier victim is not pushed again.
                        this.victimsStruck.Clear();
                        // Fire returns true when at least one new hurtbox was hit, and that starts
                        // a hit pause of ToolbotDash.hitPauseDuration.
                        if (this.attack.Fire(this.victimsStruck))
                        {
                            Util.PlaySound(ToolbotDash.impactSoundString, base.gameObject);
                            this.inHitPause = true;
                            this.hitPauseTimer = ToolbotDash.hitPauseDuration;
                            this.AddRecoil(-0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, 0.5f * ToolbotDash.recoilAmplitude);
                            this.PlayAnimation("Impact", "LightImpact");
                            for (int i = 0; i < this.victimsStruck.Count; i++)
                            {
                                float massOfVictim = 0f;
                                HurtBox hurtBox = this.victimsStruck[i];
                                if (hurtBox.healthComponent)
                                {
                                    CharacterMotor victimMotor = hurtBox.healthComponent.GetComponent<CharacterMotor>();
                                    if (victimMotor)
                                    {
                                        massOfVictim = victimMotor.mass;
                                    }
                                    else
                                    {
                                        Rigidbody victimRigidbody = hurtBox.healthComponent.GetComponent<Rigidbody>();
                                        if (victimRigidbody)
                                        {
                                            massOfVictim = victimRigidbody.mass;
                                        }
                                    }
                                    // A victim with neither a CharacterMotor nor a Rigidbody
                                    // counts as mass 0, so it never reaches the threshold.
                                    if (massOfVictim >= ToolbotDash.massThresholdForKnockback)
                                    {
                                        // The push goes to the dasher's own health component, with
                                        // no damage and no proc, along the charge direction. A
                                        // mass of 300 gives a force magnitude of 300 × 6.5 = 1950.
                                        if (overdrive)
                                        {
                                            DamageInfo info = new DamageInfo
                                            {
                                                damage = 0,
                                                procCoefficient = 0,
                                                force = attack.forceVector * massOfVictim * 6.5f,
                                                inflictor = base.gameObject,
                                                attacker = base.gameObject,
                                            };
                                            base.healthComponent.TakeDamageForce(info, false, false);
                                        }
                                        else
                                        {
                                            // Only the first heavy victim is handed off, and the
                                            // break stops the loop from queuing further states.
                                            this.interrupted = true;
                                            this.outer.SetNextState(new ToolbotDashImpact
                                            {
                                                victimHealthComponent = hurtBox.healthComponent,
                                                idealDirection = idealDirection,
                                                damageBoostFromSpeed = this.GetDamageBoostFromSpeed(),
                                                isCrit = attack.isCrit,
                                            });
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // During the pause, the body is held still and no attack fires until the
                        // timer runs out.
                        this.characterMotor.velocity = Vector3.zero;
                        this.hitPauseTimer -= Time.fixedDeltaTime;
                        if (this.hitPauseTimer <= 0f)
                        {
                            this.inHitPause = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only interrupts of Stun priority or higher can end the charge early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }
}
