/*
 * Runs the held primary attack. It fires a freezing OverlapAttack at a rate scaled by attack
 * speed, and on the server it adds Heat buff stacks over time until Overheat appears. At 70 Heat
 * stacks the attack moves to a larger hitbox group and particle system, and it moves back below
 * 70. OnEnter starts particles and builds the attack, FixedUpdate adds heat and fires hits, and
 * OnExit stops both particle systems. The state returns to main when the key is released, or when
 * Overheat is gained after entering without it.
 */
using UnityEngine;
using EntityStates;
using UnityEngine.Networking;
using RoR2;
using System;
using EntityStates.Toolbot;

namespace MELTPlugin.States
{
    public class MelTWelder : EntityStates.BaseSkillState
    {
        /// <summary>
        /// Hits per second at attack speed 1.
        /// </summary>
        public static float baseFireFrequency = 4.5f;
        /// <summary>
        /// Heat stacks added per second; one stack every 0.1 s.
        /// </summary>
        public static float heatPerSecond = 10f;
        public float fireFrequency;

        /// <summary>
        /// Damage per second as a multiple of damageStat. Each hit deals 3.5 × damage / 4.5, and
        /// only the hit rate grows with attack speed. With damage 12, a hit deals about 9.33, or 42
        /// per second at attack speed 1 and 84 at attack speed 2.
        /// </summary>
        public float damageCoefficient = 3.5f;
        OverlapAttack attack;
        /// <summary>
        /// Records whether the latest Fire hit anything, which decides if the impact sound plays.
        /// </summary>
        public bool hitOverlapLastTick;
        /// <summary>
        /// Records whether Overheat was already present on entry, so it does not end the state at
        /// once.
        /// </summary>
        private bool startedOverheat = false;        

        /// <summary>
        /// Tracks which hitbox group and particles are active, so each switch happens only when the
        /// 70 stack line is crossed.
        /// </summary>
        public bool isHighHeat = false;
        public float heatTimer = 0f;

        /// <summary>
        /// Accumulates time between hits on the authority; whole intervals are spent in
        /// FixedUpdate.
        /// </summary>
        public float fireAge;
        public override void OnEnter()
        {
            // Read before base.OnEnter, as the overheat state on entry.
            startedOverheat = characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat);
            base.OnEnter();
            base.characterBody.SetAimTimer(2f);

            if (gameObject.GetComponent<MELTComponent>())
            {
                Transform particles = gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WelderParticles");
                if (particles)
                {
                    if (!particles.gameObject.activeSelf)
                        particles.gameObject.SetActive(true);

                    particles.gameObject.GetComponent<ParticleSystem>().Play();
                }
                else
                    UnityEngine.Debug.LogWarning("MELTPlugin - Failed to locate welder particle transform!");
            }
            else
                UnityEngine.Debug.LogWarning("MELTPlugin - Failed to locate welder particles!");
            this.fireFrequency = MelTWelder.baseFireFrequency * this.characterBody.attackSpeed;
            Transform modelTransform = base.GetModelTransform();
            
            base.PlayAnimation("Gesture, Additive", "FireWelderEnter");

            this.attack = new OverlapAttack();
            this.attack.attacker = base.gameObject;
            this.attack.inflictor = base.gameObject;
            this.attack.teamIndex = TeamComponent.GetObjectTeam(this.attack.attacker);
            // Per-hit damage, which FixedUpdate sets again before every hit.
            this.attack.damage = this.damageCoefficient * this.damageStat / MelTWelder.baseFireFrequency;
            this.attack.damageType = DamageType.Freeze2s;
            this.attack.procCoefficient = 0.8f;
            if (FireBuzzsaw.impactEffectPrefab)
            {
                this.attack.hitEffectPrefab = FireBuzzsaw.impactEffectPrefab;
            }
            if (modelTransform)
            {
                // Array.Find returns null when no group on the model has this name.
                this.attack.hitBoxGroup = Array.Find<HitBoxGroup>(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Buzzsaw");
            }
            // Rolled once here, then rolled again before every hit in FixedUpdate.
            this.attack.isCrit = Util.CheckRoll(this.critStat, base.characterBody.master);

            Util.PlaySound(EntityStates.Mage.Weapon.Flamethrower.startAttackSoundString, gameObject);
        }

        public override void OnExit()
        {
            Util.PlaySound(EntityStates.Mage.Weapon.Flamethrower.endAttackSoundString, gameObject);
            base.PlayAnimation("Gesture, Additive", "FireWelderExit");
            if (gameObject.GetComponent<MELTComponent>())
            {
                Transform particles = gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WelderParticles");
                if (particles)
                {
                    // StopEmitting lets particles already emitted finish instead of vanishing.
                    particles.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                else
                    UnityEngine.Debug.LogWarning("MELTPlugin - Failed to locate welder particle transform!");
                particles = gameObject.GetComponent<MELTComponent>().childLocator.FindChild("BigWelderParticles");
                if (particles)
                {
                    particles.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                else
                    UnityEngine.Debug.LogWarning("MELTPlugin - Failed to locate welder particle transform!");
            }
            else
                UnityEngine.Debug.LogWarning("MELTPlugin - Failed to locate welder particles!");
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            // The timer grows on every machine but is reset only in the server branch, so only the
            // server adds stacks. It resets to 0 rather than subtracting, so any remainder is
            // dropped and at most one stack is added per tick.
            heatTimer += Time.deltaTime;
            if (NetworkServer.active && heatTimer >= 1 / heatPerSecond && !characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat))
            {
                heatTimer = 0;
                characterBody.AddBuff(MELTContentPackProvider.buffDefHeat);
                characterBody.RecalculateStats();
            }

            base.FixedUpdate();
            // Overheat that appears during use ends the attack. Overheat present on entry does
            // not.
            if (!startedOverheat && characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat))
            {
                outer.SetNextStateToMain();
            }

            // The two branches switch between the normal and big hitbox and particles. The
            // isHighHeat flag makes each branch run once per crossing of 70 stacks, not every
            // tick.
            if (isHighHeat && characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat) < 70)
            {
                isHighHeat = false;

                if (gameObject.GetComponent<MELTComponent>())
                {
                    Transform particles = gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WelderParticles");
                    if (particles)
                    {
                        if (!particles.gameObject.activeSelf)
                            particles.gameObject.SetActive(true);

                        particles.gameObject.GetComponent<ParticleSystem>().Play();
                    }

                    particles = gameObject.GetComponent<MELTComponent>().childLocator.FindChild("BigWelderParticles");
                    if (particles)
                    {
                        particles.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
                Transform modelTransform = base.GetModelTransform();
                if (modelTransform)
                {

                    attack.hitBoxGroup = Array.Find<HitBoxGroup>(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Buzzsaw");
                }
            }
            else if(!isHighHeat && characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat) >= 70)
            {
                isHighHeat = true;

                if (gameObject.GetComponent<MELTComponent>())
                {
                    Transform particles = gameObject.GetComponent<MELTComponent>().childLocator.FindChild("BigWelderParticles");
                    if (particles)
                    {
                        if (!particles.gameObject.activeSelf)
                            particles.gameObject.SetActive(true);

                        particles.gameObject.GetComponent<ParticleSystem>().Play();
                    }
                    particles = gameObject.GetComponent<MELTComponent>().childLocator.FindChild("WelderParticles");
                    if (particles)
                    {
                        particles.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
                Transform modelTransform = base.GetModelTransform();
                if (modelTransform)
                {

                    attack.hitBoxGroup = Array.Find<HitBoxGroup>(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "BuzzsawBig");
                }
            }

            base.characterBody.SetAimTimer(2f);
            if (base.isAuthority)
            {
                this.fireAge += Time.deltaTime;
                this.fireFrequency = MelTWelder.baseFireFrequency * this.characterBody.attackSpeed;
                // Several hits can fire in one tick. At attack speed 2, frequency is 9 and the
                // interval about 0.111 s, so a fireAge of 0.25 fires two hits and leaves about
                // 0.028 s.
                while (this.fireAge >= 1f / this.fireFrequency)
                {
                    // Clears the targets this attack has already hit, so the same enemies can be
                    // hit again on every tick.
                    this.attack.ResetIgnoredHealthComponents();
                    this.attack.isCrit = base.characterBody.RollCrit();
                    this.attack.damage = this.damageCoefficient * this.damageStat / MelTWelder.baseFireFrequency;
                    this.hitOverlapLastTick = this.attack.Fire(null);
                    if (this.hitOverlapLastTick)
                    {
                        Util.PlaySound(FireBuzzsaw.impactSoundString, base.gameObject);
                    }
                    this.fireAge -= 1f / this.fireFrequency;
                }
                // Only the authority checks the input and ends the state.
                if (!base.inputBank.skill1.down)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }

        /// <summary>
        /// Skills of lower priority cannot interrupt the welder while it runs.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
