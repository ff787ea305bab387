/*
 * Channels a twin-ray laser while the primary skill is held. The authority fires once on entry and
 * then at a rate of 3 shots per second times attack speed. Each shot casts two bullet rays, offset
 * from the aim by opposite yaw and pitch values that rotate over time, so the rays circle on
 * opposite sides of the crosshair. Alongside this, the server drains heat stacks at heatPerSecond.
 * When heat is above 70, the second ray also applies frost through LaserHitDelegate. Releasing the
 * button ends the state, but this is checked only on fire ticks.
 */
using EntityStates;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTPlugin.States
{
    public class MelTLaser : BaseSkillState
    {
        public static float recoil = 1f;
        public static float baseFireFrequency = 3f;
        public static float damageCoefficient = 1.2f;
        public static float procCo = 0.3f;
        public float laserAngle = 3.5f;
        public float fireFrequency;
        /// <summary>
        /// Static initializers read the content pack values once, when the class is first
        /// initialized, and do not follow later changes.
        /// </summary>
        public static GameObject laserParticlesPrefab = MELTContentPackProvider.laserParticles;
        public static GameObject laserImpactPrefab = MELTContentPackProvider.laserImpactParticles;
        public bool hitOverlapLastTick;
        public float fireAge;
        /// <summary>
        /// Each ray deals damageCoefficient divided by this value, so both rays together give the
        /// full 1.2 times damage.
        /// </summary>
        public static float damageFractionPerRay = 2f;
        private Ray modifiedAimRay;
        /// <summary>
        /// Accumulates fixed time between shots, and the leftover time carries over from one shot
        /// to the next.
        /// </summary>
        private float updateTimer;
        private float rotationTimer;
        /// <summary>
        /// Time since the last heat stack was removed.
        /// </summary>
        public float heatTimer = 0.0f;
        public float heatPerSecond = 6.0f;
       
        public override void OnEnter()
        {
            base.OnEnter();
            base.characterBody.SetAimTimer(2f);
            //playAnim
            base.PlayAnimation("Gesture, Additive", "FireWelderEnter");
            Transform modelTransform = base.GetModelTransform();
            this.fireFrequency = baseFireFrequency * this.characterBody.attackSpeed;
           
            if (base.isAuthority)
            {
               FireLaser(modelTransform);
            }
        }
        public override void OnExit()
        {
            base.PlayAnimation("Gesture, Additive", "FireWelderExit");
            base.OnExit();
            
          
        }
        public override void FixedUpdate()
        {
            //// Background heat logic, remove one stack every 1 / heatPerSecond seconds
            
            heatTimer += Time.deltaTime;
            // At 6 stacks per second, the threshold is about 0.167 s. The timer resets only when a
            // stack is actually removed, so after a period with no heat, the next stack gained is
            // drained on the very next tick.
            if (NetworkServer.active && heatTimer >= (1.0f / heatPerSecond))
            {
                // Only run on the Server, and when the timer elapses
                if (base.characterBody.HasBuff(MELTContentPackProvider.buffDefHeat))
                {
                    // Only run if we have a stack
                    heatTimer = 0;
                    base.characterBody.RemoveBuff(MELTContentPackProvider.buffDefHeat);
                    // Stats are refreshed at once so the lower heat count takes effect without
                    // waiting.
                    base.characterBody.RecalculateStats();
                }
            }
          
            // Sprinting is cancelled on every tick so that it cannot interrupt the channel.
            this.characterBody.isSprinting = false;
            this.characterBody.SetAimTimer(2f);
            this.updateTimer += Time.fixedDeltaTime;
            base.FixedUpdate();
            
            // At attack speed 1, the fire interval is 1/3 s; only the authority fires or decides
            // to exit.
            if (this.updateTimer >= 1f / this.fireFrequency && base.isAuthority)
            { 
                // The button is checked only on fire ticks, so the laser can run for up to one
                // interval after release.
                if (base.inputBank.skill1.down==false)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
                // Subtracting the interval instead of zeroing keeps the overshoot, which keeps the
                // average fire rate steady.
                this.updateTimer -= 1f / this.fireFrequency;
              
               
                // The rate is re-read from the current attack speed, so changes apply from the
                // next interval.
                this.fireFrequency = baseFireFrequency * this.characterBody.attackSpeed;
                Transform modelTransform = base.GetModelTransform();
                FireLaser(modelTransform);
            }
        }
        /// <summary>
        /// Hit callback for the second ray. It applies the frost buff for 10 s to anything with a
        /// body; a client asks the server to apply it. Returning true leaves the rest of the hit
        /// processing to the callbacks chained after it.
        /// </summary>
        public bool LaserHitDelegate(ref BulletAttack.BulletHit hit)
        {
            
            if (hit.entityObject.GetComponent<HealthComponent>() && hit.entityObject.GetComponent<HealthComponent>().body)
            {
                if (NetworkServer.active)
                {
                    hit.entityObject.GetComponent<HealthComponent>().body.AddTimedBuff(MELTContentPackProvider.buffDefFrost, 10);

                }
                else
                {
                    new FrostNetworkMessage { target = hit.entityObject, duration = 10 }.Send(NetworkDestination.Server);
                }
                
            }
            return true;
        }
        public void FireLaser(Transform modelTransform)
        {
            // Play Animations
            base.PlayAnimation("Gesture, Additive", "FireWelderLoop");
            // With no tracer prefab, the shot fires nothing but still plays the loop animation.
            if (MELTContentPackProvider.laserTracerMain)
            {
               
                // Two side-to-side rays
                modifiedAimRay = this.GetAimRay();
                float maxDistance = 1000;
                Vector3 endPos = modifiedAimRay.origin + (modifiedAimRay.direction * maxDistance);
               
                modifiedAimRay = this.GetAimRay();
                // ApplySpread adds a bonus yaw of -3.5·sin(πt/2) and a bonus pitch of
                // -3.5·cos(πt/2), which rotates once every 4 seconds. At t = 0 the ray tilts 3.5
                // degrees in pitch; at t = 1 it tilts 3.5 degrees in yaw.
                modifiedAimRay.direction = Util.ApplySpread(modifiedAimRay.direction, 0f, 0f, 1f, 1f, -laserAngle * Mathf.Sin(Time.time * Mathf.PI * 0.5f), -laserAngle * Mathf.Cos(Time.time * Mathf.PI * 0.5f));
                endPos = modifiedAimRay.origin + (modifiedAimRay.direction * maxDistance);
                RaycastHit hitInfo;
                if (Physics.Raycast(modifiedAimRay, out hitInfo, maxDistance, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
                {
                    endPos = hitInfo.point;
                }
             
                // The sound's playback scales with 1.5 times attack speed.
                Util.PlayAttackSpeedSound("Play_mage_m2_iceSpear_shoot", this.gameObject, 1.5f * this.characterBody.attackSpeed);

                BulletAttack bulletAttack = new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = modifiedAimRay.origin,
                    aimVector = modifiedAimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0f,
                    bulletCount = 1U,
                    damage = this.damageStat * (damageCoefficient / damageFractionPerRay),
                    force = 10f / damageFractionPerRay,
                    tracerEffectPrefab = MELTContentPackProvider.laserTracerMain,
                    muzzleName = "LaserMuzzle",
                    hitEffectPrefab = laserImpactPrefab,
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                    radius = 1f,
                    smartCollision = true,
                    damageType = DamageType.SlowOnHit,
                    procCoefficient = 0.6f,

                };

                bulletAttack.Fire();
                this.characterBody.RecalculateStats();
               

                

                modifiedAimRay = this.GetAimRay();
                // The signs are flipped, so this ray mirrors the first through the aim direction.
                modifiedAimRay.direction = Util.ApplySpread(modifiedAimRay.direction, 0f, 0f, 1f, 1f, laserAngle * Mathf.Sin(Time.time * Mathf.PI * 0.5f), laserAngle * Mathf.Cos(Time.time * Mathf.PI * 0.5f));
                endPos = modifiedAimRay.origin + (modifiedAimRay.direction * maxDistance);
                
                if (Physics.Raycast(modifiedAimRay, out hitInfo, maxDistance, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
                {
                    endPos = hitInfo.point;
                }

                BulletAttack bulletAttack2 = new BulletAttack
                {
                    owner = base.gameObject,
                    weapon = base.gameObject,
                    origin = modifiedAimRay.origin,
                    aimVector = modifiedAimRay.direction,
                    minSpread = 0f,
                    maxSpread = 0f,
                    bulletCount = 1U,
                    damage = this.damageStat * (damageCoefficient / damageFractionPerRay),
                    force = 10f / damageFractionPerRay,
                    tracerEffectPrefab = MELTContentPackProvider.laserTracerMain,
                    muzzleName = "LaserMuzzle",
                    hitEffectPrefab = laserImpactPrefab,
                    isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                    radius = 1f,
                    smartCollision = true,
                    damageType = DamageType.SlowOnHit,
                    procCoefficient = 0.6f,

                };
                // Frost is added only above 70 heat stacks, so exactly 70 does not qualify.
                if (this.characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat)>70)
                {
                    // LaserHitDelegate is placed first in the combined delegate. The value the
                    // combined call returns comes from the default callback, which runs last.
                    bulletAttack2.hitCallback = new BulletAttack.HitCallback(this.LaserHitDelegate) + bulletAttack2.hitCallback;
                }
                bulletAttack2.Fire();
                this.characterBody.RecalculateStats();
            }
            
           


        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
