/*
 * Two primary-fire skill states share a heat buff stack count on the character. MelTWelder adds
 * heat on the server while it sweeps a short-range OverlapAttack hitbox; MelTLaser removes heat
 * while it fires pairs of hitscan rays. Each state fires only on the authority side and keeps
 * going while the primary skill button is held. Both compare the heat stack count with the
 * overdriveHeat config value to pick normal or enlarged effects, and the welder also swaps its
 * hitbox group at that point. The laser sends tracer and frost messages between client and server
 * so its effects reach both sides.
 */
using System;
using EntityStates;
using EntityStates.Mage.Weapon;
using EntityStates.Toolbot;
using RoR2;
using R2API.Networking;
using R2API.Networking.Interfaces;
using MELTPlugin;
using MELTComponents;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates.MelTStates
{
    public class MelTWelder : BaseSkillState
    {
        /// <summary>
        /// Ticks per second at attack speed 1. It also divides the per-tick damage, so damage per
        /// second at attack speed 1 equals damageCoefficient times damageStat.
        /// </summary>
        public static float baseFireFrequency = 4.5f;
        /// <summary>
        /// Heat stacks added per second while welding. The server adds one stack each time
        /// heatTimer reaches 1/heatPerSecond, which is every 0.1 s at 10.
        /// </summary>
        public static float heatPerSecond = 10;
        /// <summary>
        /// Ticks per second after attack speed. It is recomputed on every authority update, so
        /// attack speed changes apply during the state.
        /// </summary>
        public float fireFrequency;
        /// <summary>
        /// Built once in OnEnter and reused for every tick. Its hitbox group is swapped when heat
        /// crosses the overdrive threshold.
        /// </summary>
        private OverlapAttack attack;
        /// <summary>
        /// Result of the most recent OverlapAttack.Fire. It decides whether the impact sound plays
        /// for that tick.
        /// </summary>
        public bool hitOverlapLastTick;
        /// <summary>
        /// Unspent time since the last tick. The fire loop subtracts one interval per tick, so the
        /// remainder carries into the next update.
        /// </summary>
        public float fireAge;
        /// <summary>
        /// Whether the overheat buff was already present on entry. Only an overheat that begins
        /// during this state forces an exit.
        /// </summary>
        private bool startedOverheat = false;
        public float damageCoefficient = 3.5f;
        /// <summary>
        /// Which side of the overdrive threshold the particles and hitbox currently show, so each
        /// swap runs once per crossing. It starts false, so entering at or above the threshold
        /// swaps to the big setup on the first update.
        /// </summary>
        public bool isHighHeat = false;
        /// <summary>
        /// Time accumulated toward the next heat stack. It is reset to zero, not reduced, when a
        /// stack is added, so leftover time is dropped and at most one stack is added per update.
        /// </summary>
        public float heatTimer = 0;
        public override void OnEnter()
        {
            // Read before base.OnEnter so the flag reflects the buff state at the moment the skill
            // starts.
            startedOverheat = base.characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex);
            base.OnEnter();
            // Holds the aiming pose for 2 s. FixedUpdate refreshes it every step, so the pose
            // lasts as long as the state.
            base.characterBody.SetAimTimer(2f);
            if (gameObject.GetComponent<MELTComponents.MelTComponent>())
            {
                Transform childObj = gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WelderParticles");
                if (childObj)
                {
                    // The particle object may be inactive, so it is activated before Play is
                    // called.
                    if (!childObj.gameObject.activeSelf)
                        childObj.gameObject.SetActive(true);
                    childObj.gameObject.GetComponent<ParticleSystem>().Play();
                }
                    
                else
                    Debug.LogWarning("MELTPlugin - Failed to locate welder particle transform!");
            }
            else
                Debug.LogWarning("MELTPlugin - Failed to locate welder particles!");
            // Example: attackSpeed 1.5 gives 4.5 × 1.5 = 6.75 ticks per second.
            fireFrequency = baseFireFrequency * base.characterBody.attackSpeed;
            Transform modelTransform = base.GetModelTransform();
            PlayAnimation("Gesture, Additive", "FireWelderEnter");
            attack = new OverlapAttack();
            attack.attacker = gameObject;
            attack.inflictor = gameObject;
            attack.teamIndex = TeamComponent.GetObjectTeam(attack.attacker);
            // Per-tick damage does not scale with attack speed; only the tick rate does. Example:
            // damageStat 12 gives 3.5 × 12 / 4.5 ≈ 9.33 per tick, and at 4.5 ticks per second that
            // is about 42 per second.
            attack.damage = damageCoefficient * this.damageStat / baseFireFrequency;
            attack.damageType = DamageType.Freeze2s;
            attack.procCoefficient = 0.8f;
            if (FireBuzzsaw.impactEffectPrefab)
            {
                // Borrows the buzzsaw impact effect for hits when that prefab is loaded.
                this.attack.hitEffectPrefab = FireBuzzsaw.impactEffectPrefab;
            }
            if (modelTransform)
            {
                // Starts on the normal-size group, and FixedUpdate swaps to BuzzsawBig at high
                // heat. Array.Find returns null if no group has this name.
                this.attack.hitBoxGroup = Array.Find(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Buzzsaw");
            }
            // Provisional roll only; every tick rerolls the crit before firing.
            attack.isCrit = Util.CheckRoll(this.critStat, base.characterBody.master);
            Util.PlaySound(Flamethrower.startAttackSoundString, gameObject);
        }

        public override void OnExit()
        {
            Util.PlaySound(Flamethrower.endAttackSoundString, gameObject);
            this.PlayAnimation("Gesture, Additive", "FireWelderExit");
            // Emission is stopped rather than cleared, so particles already emitted finish. Both
            // systems are stopped because either one may be playing, depending on heat.
            if (gameObject.GetComponent<MELTComponents.MelTComponent>())
            {
                Transform childObj = gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WelderParticles");
                if (childObj)
                    childObj.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                else
                    Debug.LogWarning("MELTPlugin - Failed to locate welder particle transform!");
                childObj = gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("BigWelderParticles");
                if (childObj)
                    childObj.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                else
                    Debug.LogWarning("MELTPlugin - Failed to locate welder particle transform!");
            }
            else
                Debug.LogWarning("MELTPlugin - Failed to locate welder particles!");
            base.OnExit();
        }

        public override void FixedUpdate()
        {
            #region heat
            // Inside FixedUpdate, Unity reports the fixed step through Time.deltaTime.
            heatTimer += Time.deltaTime;
            // Only the server grants heat, and it grants none while overheated. The timer keeps
            // accumulating during overheat, so the first update after overheat ends adds a stack
            // at once.
            if (NetworkServer.active && heatTimer >= (1.0f/heatPerSecond) && !base.characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex))
            {
                heatTimer = 0;
                base.characterBody.AddBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                base.characterBody.RecalculateStats();
            }
            
            #endregion

            base.FixedUpdate();
            // Exits only when overheat appears during this state. If overheat was present at
            // entry, welding continues until the button is released. There is no return here, so
            // the rest of this update, including a fire tick, still runs.
            if (!startedOverheat && base.characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex))
            {
                outer.SetNextStateToMain();
            }
            // Heat dropped below the threshold, so the normal particles and the Buzzsaw hitbox
            // come back. Example with overdriveHeat at 50: 49 stacks takes this branch, and 50
            // stacks takes the branch below.
            if (isHighHeat && base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) < MELTPlugin.MELTSurvivor.overdriveHeat.Value)
            {
                isHighHeat = false;
                #region particles
                if (gameObject.GetComponent<MELTComponents.MelTComponent>())
                {
                    Transform childObj = gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WelderParticles");
                    if (childObj)
                    {
                        if (!childObj.gameObject.activeSelf)
                            childObj.gameObject.SetActive(true);
                        childObj.gameObject.GetComponent<ParticleSystem>().Play();
                    }
                    childObj = gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("BigWelderParticles");
                    if (childObj)
                        childObj.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                #endregion
                #region collider
                // Swapping the hitbox group changes the attack's reach for later ticks without
                // rebuilding the OverlapAttack.
                Transform modelTransform = base.GetModelTransform();
                if (modelTransform)
                {
                    this.attack.hitBoxGroup = Array.Find(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Buzzsaw");
                }
                #endregion
            }
            else if (!isHighHeat && base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) >= MELTPlugin.MELTSurvivor.overdriveHeat.Value)
            {
                // Heat reached or passed the threshold, so the big particles and the BuzzsawBig
                // hitbox take over.
                isHighHeat = true;
                #region particles
                if (gameObject.GetComponent<MELTComponents.MelTComponent>())
                {
                    Transform childObj = gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("BigWelderParticles");
                    if (childObj)
                    {
                        if (!childObj.gameObject.activeSelf)
                            childObj.gameObject.SetActive(true);
                        childObj.gameObject.GetComponent<ParticleSystem>().Play();
                    }
                    childObj = gameObject.GetComponent<MELTComponents.MelTComponent>().childLocator.FindChild("WelderParticles");
                    if (childObj)
                        childObj.gameObject.GetComponent<ParticleSystem>().Stop(false, ParticleSystemStopBehavior.StopEmitting);
                }
                #endregion
                #region collider
                Transform modelTransform = base.GetModelTransform();
                if (modelTransform)
                {
                    this.attack.hitBoxGroup = Array.Find(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "BuzzsawBig");
                }
                #endregion
            }
            // Refreshed every update so the aim pose never lapses while welding.
            base.characterBody.SetAimTimer(2.0f);
            // Only the authority runs attack ticks and reads input. Other copies handle only heat
            // and the particle and hitbox swaps.
            if (base.isAuthority)
            {
                this.fireAge += Time.deltaTime;
                // Recomputed every update, so a change to attack speed alters the tick interval
                // right away.
                this.fireFrequency = MelTWelder.baseFireFrequency * base.characterBody.attackSpeed;
                // Fires as many ticks as the accumulated time covers and keeps the remainder.
                // Example: attackSpeed 2 gives 9 ticks per second, one every 0.111 s, so a 0.02 s
                // step usually fires zero or one tick.
                while (this.fireAge >= 1f / this.fireFrequency)
                {
                    // Clears the record of targets already hit, so each tick can damage the same
                    // enemies again.
                    this.attack.ResetIgnoredHealthComponents();
                    attack.isCrit = base.characterBody.RollCrit();
                    // Damage is refreshed every tick, so changes to damageStat during the state
                    // apply.
                    attack.damage = damageCoefficient * this.damageStat / baseFireFrequency;
                    this.hitOverlapLastTick = this.attack.Fire(null);
                    if (this.hitOverlapLastTick)
                    {
                        Util.PlaySound(FireBuzzsaw.impactSoundString, gameObject);
                    }
                    this.fireAge -= 1f / this.fireFrequency;
                }
                // Checked after firing, so the last update still fires any tick that is due before
                // leaving.
                if (!base.inputBank.skill1.down)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }

        /// <summary>
        /// Another state needs at least PrioritySkill to interrupt this one.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
        
    }

    /// <summary>
    /// Continuous laser skill that fires two mirrored hitscan rays per shot, circling the aim
    /// direction, while the server removes heat stacks.
    /// </summary>
    public class MelTLaser : BaseSkillState
    {
        public static float recoil = 1f;
        /// <summary>
        /// Shots per second at attack speed 1. Each shot fires two rays.
        /// </summary>
        public static float baseFireFrequency = 3f;
        /// <summary>
        /// Each ray deals damageStat × damageCoefficient / damageFractionPerRay. With the value of
        /// 2, the two rays of one shot together deal damageCoefficient × damageStat. Example:
        /// damageStat 12 gives 7.2 per ray and 14.4 per shot.
        /// </summary>
        public static float damageCoefficient = 1.2f;
        public static float procCo = 0.3f;
        /// <summary>
        /// These prefab references are copied from MELTSurvivor when this type is first
        /// initialized. Later reassignment of the MELTSurvivor fields is not seen here.
        /// </summary>
        public static GameObject laserTracerPrefab = MELTSurvivor.laserTracerMain;
        public static GameObject laserTracerBigPrefab = MELTSurvivor.laserTracerMainBig;
        public static GameObject laserParticlesPrefab = MELTSurvivor.laserParticles;
        public static GameObject laserParticlesLightPrefab = MELTSurvivor.laserParticlesLight;
        public static GameObject laserImpactPrefab = MELTSurvivor.laserImpactParticles;
        public static GameObject laserImpactLightPrefab = MELTSurvivor.laserImpactParticlesLight;
        public float fireFrequency;
        /// <summary>
        /// Radius, in degrees, of the circle the two rays trace around the aim direction.
        /// </summary>
        public float laserAngle = 3.5f;
        public bool hitOverlapLastTick;
        public float fireAge;
        public static float damageFractionPerRay = 2.0f;
        /// <summary>
        /// Reused for both rays of a shot; each ray overwrites it with its own offset direction.
        /// </summary>
        private Ray modifiedAimRay;
        /// <summary>
        /// Fixed time accumulated toward the next shot. The interval is 1 / fireFrequency.
        /// </summary>
        private float updateTimer;
        private float rotationTimer;
        public float heatTimer = 0;
        /// <summary>
        /// Heat stacks removed per second on the server: one every 1/6 s.
        /// </summary>
        public float heatPerSecond = 6;
        /// <summary>
        /// Starts at 0.1, so the first shot uses the full effect prefabs. On the authority it
        /// chooses full or light effects in FireLaser. On other copies it paces the firing sound at
        /// one per 0.1 s.
        /// </summary>
        public float performanceTimer = 0.1f;
        public override void OnEnter()
        {
            base.OnEnter();
            base.characterBody.SetAimTimer(2.0f);
            PlayAnimation("Gesture, Additive", "FireWelderEnter");
            Transform modelTransform = base.GetModelTransform();
            fireFrequency = MelTLaser.baseFireFrequency * base.characterBody.attackSpeed;
            
            // The first shot fires on entry rather than after one interval.
            if (base.isAuthority)
            {
                FireLaser(modelTransform);
            }
        }
        public override void OnExit()
        {
            PlayAnimation("Gesture, Additive", "FireWelderExit");
            base.OnExit();
        }
        public override void FixedUpdate()
        {
            //heat
            heatTimer += Time.deltaTime;
            // Only the server removes heat, one stack each time the timer reaches 1/heatPerSecond
            // while a stack exists. The timer resets to zero, so at most one stack goes per
            // update.
            if (NetworkServer.active && heatTimer >= (1.0f / heatPerSecond) && base.characterBody.HasBuff(MELTPlugin.MELTSurvivor.heatBuffIndex))
            {
                heatTimer = 0;
                base.characterBody.RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                base.characterBody.RecalculateStats();
            }

            performanceTimer += Time.deltaTime;
            // Non-authority copies never run FireLaser, so they play the firing sound here every
            // 0.1 s instead.
            if (performanceTimer >= 0.1f && !base.isAuthority)
            {
                Util.PlayScaledSound("Play_mage_m2_iceSpear_shoot", base.gameObject, 2.5f);
                performanceTimer -= 0.1f;
            }
                
            // Sprinting is cancelled on every update while the laser is active.
            base.characterBody.isSprinting = false;
            base.characterBody.SetAimTimer(2.0f);
            updateTimer += Time.fixedDeltaTime;
            base.FixedUpdate();
            // At most one shot per update, and time beyond the interval carries over in
            // updateTimer. The button is checked only when a shot is due, so releasing it ends the
            // state at the next due shot.
            if (this.updateTimer >= 1f / this.fireFrequency && base.isAuthority)
            {
                if (!base.inputBank.skill1.down)
                {
                    this.outer.SetNextStateToMain();
                    return;
                }
                this.updateTimer -= 1f / this.fireFrequency;
                // Recomputed after the subtraction, so a new attack speed applies to the next
                // interval. Example: attackSpeed 1.5 gives 4.5 shots per second, about 0.222 s
                // apart.
                fireFrequency = MelTLaser.baseFireFrequency * base.characterBody.attackSpeed;
                Transform modelTransform = base.GetModelTransform();
                if (base.isAuthority)
                {
                    FireLaser(modelTransform);
                }
            }
        }
        /// <summary>
        /// Gives any hit body that has a HealthComponent a 10 s frost buff. AddTimedBuff is called
        /// directly only when NetworkServer.active; a client asks the server through
        /// FrostNetworkMessage. FireLaser places this callback before the default hit callback, and
        /// a multicast delegate returns the last callee's value, so this true does not decide the
        /// hit result.
        /// </summary>
        public bool LaserHitDelegate(ref BulletAttack.BulletHit hit)
        {
            if (hit.entityObject.GetComponent<RoR2.HealthComponent>() && hit.entityObject.GetComponent<RoR2.HealthComponent>().body)
            {
                if (NetworkServer.active)
                {
                    hit.entityObject.GetComponent<RoR2.HealthComponent>().body.AddTimedBuff(MELTSurvivor.frostBuffIndex, 10);
                }
                else
                {
                    new FrostNetworkMessage
                    {
                        frostAmount = 10,
                        target = hit.entityObject
                    }.Send(R2API.Networking.NetworkDestination.Server);
                }
            }
            return true;
        }
        /// <summary>
        /// Fires one shot as two rays on opposite sides of the aim direction. Each ray gets its own
        /// raycast, BulletAttack and custom tracer.
        /// </summary>
        public void FireLaser(Transform modelTransform)
        {
            PlayAnimation("Gesture, Additive", "FireWelderLoop");
            if (laserParticlesPrefab)
            {
                modifiedAimRay = GetAimRay();
                var maxDistanceT = 1000.0f;
                var laserEndT = modifiedAimRay.origin + modifiedAimRay.direction * maxDistanceT;
                modifiedAimRay = GetAimRay();
                // ApplySpread with zero spread adds only the bonus yaw and pitch, which places the
                // ray laserAngle degrees off aim on a circle that turns with Time.time. One full
                // turn takes 2 / configLaserSpeed seconds. Example: at Time.time 0 this ray is
                // offset 0 in yaw and -3.5 in pitch, and the second ray +3.5 in pitch.
                modifiedAimRay.direction = Util.ApplySpread(modifiedAimRay.direction, 0, 0, 1.0f, 1.0f, (-laserAngle) * Mathf.Sin(Time.time * Mathf.PI * MELTSurvivor.configLaserSpeed.Value), (-laserAngle) * Mathf.Cos(Time.time * Mathf.PI * MELTSurvivor.configLaserSpeed.Value));
                laserEndT = modifiedAimRay.origin + modifiedAimRay.direction * maxDistanceT;
                // Raycast against the world, default and entityPrecise layers out to 1000 units.
                // The hit supplies the tracer's end point.
                if (Physics.Raycast(modifiedAimRay, out var hit, maxDistanceT, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
                {
                    laserEndT = hit.point;
                }
                // Full effect prefabs are used when at least 0.1 s has built up in
                // performanceTimer, and light ones otherwise. The timer is reduced only at the end
                // of FireLaser, so both rays of a shot use the same set.
                if (performanceTimer >= 0.1f)
                {
                    Util.PlayScaledSound("Play_mage_m2_iceSpear_shoot", base.gameObject, 2.5f);
                    BulletAttack ba = new BulletAttack
                    {
                        owner = base.gameObject,
                        weapon = base.gameObject,
                        origin = modifiedAimRay.origin,
                        aimVector = modifiedAimRay.direction,
                        minSpread = 0f,
                        maxSpread = 0f,
                        bulletCount = 1U,
                        damage = this.damageStat * (damageCoefficient / damageFractionPerRay),
                        force = 10.0f / damageFractionPerRay,
                        tracerEffectPrefab = laserParticlesPrefab,
                        muzzleName = "LaserMuzzle",
                        hitEffectPrefab = laserImpactPrefab,
                        isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                        radius= 1f,
                        smartCollision = true,
                        damageType = RoR2.DamageType.SlowOnHit,
                        procCoefficient=0.6f,
                    };
                    // The frost callback is added only when heat is strictly above the threshold,
                    // whereas the welder switches at equal. It is placed before the default hit
                    // handling.
                    if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
                        ba.hitCallback = new BulletAttack.HitCallback(LaserHitDelegate) + ba.hitCallback;
                    ba.Fire();
                    base.characterBody.RecalculateStats();
                }
                else
                {
                    BulletAttack ba = new BulletAttack
                    {
                        owner = base.gameObject,
                        weapon = base.gameObject,
                        origin = modifiedAimRay.origin,
                        aimVector = modifiedAimRay.direction,
                        minSpread = 0f,
                        maxSpread = 0f,
                        bulletCount = 1U,
                        damage = this.damageStat * (damageCoefficient / damageFractionPerRay),
                        force = 10.0f / damageFractionPerRay,
                        tracerEffectPrefab = laserParticlesLightPrefab,
                        muzzleName = "LaserMuzzle",
                        hitEffectPrefab = laserImpactLightPrefab,
                        isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                        radius = 1f,
                        smartCollision = true,
                        damageType = RoR2.DamageType.SlowOnHit,
                        procCoefficient=0.6f
                    };
                    if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
                        ba.hitCallback = new BulletAttack.HitCallback(LaserHitDelegate) + ba.hitCallback;
                    ba.Fire();
                    base.characterBody.RecalculateStats();
                }
                // The custom tracer runs from the LaserMuzzle child to the raycast point, or to
                // 1000 units along the ray when nothing was hit.
                if (laserTracerPrefab)
                {
                    ModelLocator modelLocator = base.gameObject.GetComponent<ModelLocator>();
                    if (modelLocator && modelLocator.modelTransform)
                    {
                        ChildLocator childLocator = modelLocator.modelTransform.GetComponent<ChildLocator>();
                        if (childLocator)
                        {
                            Transform muzzle = childLocator.FindChild("LaserMuzzle");
                            if (muzzle)
                            {
                                
                                Vector3 startPos;
                                Vector3 endPos;

                                if (hit.collider != null)
                                {
                                    endPos = hit.point;
                                }
                                else
                                {
                                    Debug.LogWarning("MELTPlugin - Using Default Tracer Position!");
                                    endPos = modifiedAimRay.origin + modifiedAimRay.direction * maxDistanceT;
                                }

                                startPos = muzzle.position;
                                // The server spawns its own tracer and tells clients to draw one.
                                // A client spawns nothing here and sends the end points to the
                                // server with fromServer set to false.
                                if (NetworkServer.active)
                                {
                                    GameObject tracerObject;
                                    // The big prefab is used only if it exists, while the
                                    // message's big flag checks heat alone.
                                    if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value && laserTracerBigPrefab)
                                        tracerObject = UnityEngine.Object.Instantiate<GameObject>(laserTracerBigPrefab, muzzle.position, muzzle.rotation);
                                    else
                                        tracerObject = UnityEngine.Object.Instantiate<GameObject>(laserTracerPrefab, muzzle.position, muzzle.rotation);
                                    tracerObject.GetComponent<CustomTracer>().startPoint = startPos;
                                    tracerObject.GetComponent<CustomTracer>().endPoint = endPos;
                                    new LaserTracerNetworkMessage()
                                    {
                                        startPos = startPos,
                                        endPos = endPos,
                                        fromServer = true,
                                        big = base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value
                                    }.Send(R2API.Networking.NetworkDestination.Clients);
                                }
                                else
                                {
                                    new LaserTracerNetworkMessage()
                                    {
                                        startPos = startPos,
                                        endPos = endPos,
                                        fromServer = false,
                                        big = base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value
                                    }.Send(R2API.Networking.NetworkDestination.Server);
                                }
                            }

                        }
                    }
                }

                // Second ray: the same circle with the signs flipped, so it sits opposite the
                // first. It reuses hit, so the tracer below ends at this second raycast's point.
                modifiedAimRay = GetAimRay();
                modifiedAimRay.direction = Util.ApplySpread(modifiedAimRay.direction, 0, 0, 1.0f, 1.0f, (laserAngle) * Mathf.Sin(Time.time * Mathf.PI * MELTSurvivor.configLaserSpeed.Value), (laserAngle) * Mathf.Cos(Time.time * Mathf.PI * MELTSurvivor.configLaserSpeed.Value));
                laserEndT = modifiedAimRay.origin + modifiedAimRay.direction * maxDistanceT;
                if (Physics.Raycast(modifiedAimRay, out hit, maxDistanceT, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
                {
                    laserEndT = hit.point;
                }
                if (performanceTimer >= 0.1f)
                {
                    BulletAttack ba = new BulletAttack
                    {
                        owner = base.gameObject,
                        weapon = base.gameObject,
                        origin = modifiedAimRay.origin,
                        aimVector = modifiedAimRay.direction,
                        minSpread = 0f,
                        maxSpread = 0f,
                        bulletCount = 1U,
                        damage = this.damageStat * (damageCoefficient / damageFractionPerRay),
                        force = 10.0f / damageFractionPerRay,
                        tracerEffectPrefab = laserParticlesPrefab,
                        muzzleName = "LaserMuzzle",
                        hitEffectPrefab = laserImpactPrefab,
                        isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                        radius = 1f,
                        smartCollision = true,
                        damageType = RoR2.DamageType.SlowOnHit,
                        procCoefficient = 0.6f
                    };
                    if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
                        ba.hitCallback = new BulletAttack.HitCallback(LaserHitDelegate) + ba.hitCallback;
                    ba.Fire();
                    base.characterBody.RecalculateStats();
                }
                else
                {
                    BulletAttack ba = new BulletAttack
                    {
                        owner = base.gameObject,
                        weapon = base.gameObject,
                        origin = modifiedAimRay.origin,
                        aimVector = modifiedAimRay.direction,
                        minSpread = 0f,
                        maxSpread = 0f,
                        bulletCount = 1U,
                        damage = this.damageStat * (damageCoefficient / damageFractionPerRay),
                        force = 10.0f / damageFractionPerRay,
                        tracerEffectPrefab = laserParticlesLightPrefab,
                        muzzleName = "LaserMuzzle",
                        hitEffectPrefab = laserImpactLightPrefab,
                        isCrit = Util.CheckRoll(this.critStat, base.characterBody.master),
                        radius = 1f,
                        smartCollision = true,
                        damageType = RoR2.DamageType.SlowOnHit,
                        procCoefficient = 0.6f
                    };
                    if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
                        ba.hitCallback = new BulletAttack.HitCallback(LaserHitDelegate) + ba.hitCallback;
                    ba.Fire();
                    base.characterBody.RecalculateStats();
                }
                if (laserTracerPrefab)
                {
                    ModelLocator modelLocator = base.gameObject.GetComponent<ModelLocator>();
                    if (modelLocator && modelLocator.modelTransform)
                    {
                        ChildLocator childLocator = modelLocator.modelTransform.GetComponent<ChildLocator>();
                        if (childLocator)
                        {
                            Transform muzzle = childLocator.FindChild("LaserMuzzle");
                            if (muzzle)
                            {
                                Vector3 startPos;
                                Vector3 endPos;

                                if (hit.collider != null)
                                {
                                    endPos = hit.point;
                                }
                                else
                                {
                                    Debug.LogWarning("MELTPlugin - Using Default Tracer Position!");
                                    endPos = modifiedAimRay.origin + modifiedAimRay.direction * maxDistanceT;
                                }

                                startPos = muzzle.position;

                                if (NetworkServer.active)
                                {
                                    GameObject tracerObject;
                                    if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value && laserTracerBigPrefab)
                                        tracerObject = UnityEngine.Object.Instantiate<GameObject>(laserTracerBigPrefab, muzzle.position, muzzle.rotation);
                                    else
                                        tracerObject = UnityEngine.Object.Instantiate<GameObject>(laserTracerPrefab, muzzle.position, muzzle.rotation);
                                    tracerObject.GetComponent<CustomTracer>().startPoint = startPos;
                                    tracerObject.GetComponent<CustomTracer>().endPoint = endPos;
                                    new LaserTracerNetworkMessage()
                                    {
                                        startPos = startPos,
                                        endPos = endPos,
                                        fromServer = true,
                                        big = base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value
                                    }.Send(R2API.Networking.NetworkDestination.Clients);
                                }
                                else
                                {
                                    new LaserTracerNetworkMessage()
                                    {
                                        startPos = startPos,
                                        endPos = endPos,
                                        fromServer = false,
                                        big = base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value
                                    }.Send(R2API.Networking.NetworkDestination.Server);
                                }
                            }
                        }
                    }
                }
                // One 0.1 s slice is spent per FireLaser call that used the full effects;
                // light-effect calls leave the timer to build up.
                if (performanceTimer >= 0.1f)
                {
                    performanceTimer -= 0.1f;
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
