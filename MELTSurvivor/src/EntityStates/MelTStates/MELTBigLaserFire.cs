/*
 * Fires the charged beam once, on entry. It takes the charge fraction set by the charge state,
 * vents heat, casts one wide bullet along the aim ray, adds frost to bodies it hits and draws a
 * big tracer from the muzzle. On the host, heat and frost are changed directly. A client sends
 * HeatNetworkMessage or FrostNetworkMessage to the server instead. All of this runs in OnEnter,
 * and FixedUpdate hands back to the main state on the next tick.
 */
using System;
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
using MELTPlugin;
using EntityStates.Loader;


namespace EntityStates.MelTStates
{
    /// <summary>
    /// Fires one wide beam whose damage, radius, force, recoil and heat vented all scale with the
    /// charge fraction.
    /// </summary>
    public class MELTBigLaserFire : BaseSkillState
    {
        /// <summary>
        /// Set by the charge state that creates this state. Those states only hand over values from
        /// 0.15 to 1, since their timer is capped at chargeMax and a release below 0.15 is ignored.
        /// </summary>
        public float chargeFrac;
        public float recoilAmplitude = 10f;
        /// <summary>
        /// The number of heat stacks vented at full charge. The count is truncated, so chargeFrac
        /// 0.15 gives (int)4.5 = 4.
        /// </summary>
        public float maxHeatChange = 30f;
        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound(BaseChargeFist.endChargeLoopSFXString, base.gameObject);
            // Clears the held-charge value on the component, so no charge is shown once firing
            // starts.
            base.gameObject.GetComponent<MELTComponents.MelTComponent>().chargeFrac = 0f;
            PlayAnimation("Gesture, Additive", "FireBombExit");
            // Recoil ranges scale with charge. At chargeFrac 0.5 the first pair is -6.25 to -7.5
            // and the second is -1.25 to 1.25; at full charge they are -12.5 to -15 and -2.5 to
            // 2.5.
            base.AddRecoil(-1.25f * recoilAmplitude * chargeFrac, -1.5f * recoilAmplitude * chargeFrac, -0.25f * recoilAmplitude * chargeFrac, 0.25f * recoilAmplitude * chargeFrac);
            // Overdrive is read before the heat is vented, as a client reads it.
            bool overdrive = base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value;
            // Only the owning instance vents heat, so it happens once per shot. As host it removes
            // the stacks itself; as a client it asks the server.
            if (base.isAuthority)
            {
                if (NetworkServer.active)
                {
                    // Removes up to 30 × chargeFrac heat stacks, stopping early once none are
                    // left; at 0.5 charge that is up to 15.
                    for (int i = 0; i < (int)(maxHeatChange * chargeFrac); i++)
                    {
                        if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > 0)
                        {
                            base.characterBody.RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        }
                        else
                            break;
                    }
                }
                else
                {
                    new HeatNetworkMessage
                    {
                        // The negative amount tells the server to remove heat rather than add it.
                        heatAmount =-(int)(maxHeatChange * chargeFrac),
                        target = base.characterBody.gameObject
                    }.Send(NetworkDestination.Server);
                }
            }

            Ray aimRay = base.GetAimRay();

            float maxDistance = 1000f;
            // Re-reads the aim ray; the world raycast sets both the beam end point and the tracer
            // end point.
            aimRay = base.GetAimRay();
            Vector3 targetPoint = aimRay.origin + (aimRay.direction * maxDistance);
            RaycastHit hitInfo;
            // The mask includes entityPrecise as well as world and default, so the cast can end on
            // a character's hurtbox as well as on terrain. A miss leaves the point 1000 units
            // along the aim.
            if (Physics.Raycast(aimRay, out hitInfo, maxDistance, LayerIndex.world.mask | LayerIndex.defaultLayer.mask | LayerIndex.entityPrecise.mask))
            {
                targetPoint = hitInfo.point;
            }
            RoR2.Util.PlayScaledSound(EntityStates.GolemMonster.FireLaser.attackSoundString, base.gameObject, 2.5f);
            // One bullet with no spread, whose numbers scale with chargeFrac. At 0.5 it deals 12.5
            // × damageStat with 2000 force and a 4 unit radius. At the 0.15 minimum that is 3.75 ×
            // damageStat, 600 force and a 1.2 radius.
            BulletAttack bulletAttack = new BulletAttack()
            {
                owner = base.gameObject,
                weapon = base.gameObject,
                origin = aimRay.origin,
                aimVector = aimRay.direction,
                minSpread = 0f,
                maxSpread = 0f,
                bulletCount = 1,
                damage = damageStat*chargeFrac*25f,
                force = 4000 * chargeFrac,
                tracerEffectPrefab = MelTLaser.laserParticlesPrefab,
                muzzleName = "LaserMuzzle",
                hitEffectPrefab = MelTLaser.laserImpactPrefab,
                isCrit = Util.CheckRoll(base.critStat, base.characterBody.master),
                radius = 8 * chargeFrac,
                smartCollision = true,
                damageType = DamageType.SlowOnHit,
                procCoefficient = 1.5f
            };
            // A full charge gets a further 20% damage, so at full charge damage is 30 ×
            // damageStat.
            if (chargeFrac >= 1)
            {
                bulletAttack.damage *= 1.2f;
            }
            // Above overdrive the hit callback applies more frost stacks per target.
            if (overdrive)
            {
               
                // The frost delegate is placed in front of any callback the attack already holds,
                // so it runs first. With chained delegates, the last one's return value is the one
                // the attack receives.
                bulletAttack.hitCallback = new BulletAttack.HitCallback(OverdriveLaserHitDelegate) + bulletAttack.hitCallback;
            }else
                bulletAttack.hitCallback = new BulletAttack.HitCallback(LaserHitDelegate) + bulletAttack.hitCallback;
            bulletAttack.Fire();
            base.characterBody.RecalculateStats();

            // The tracer is skipped when the big tracer prefab is not loaded, and also when the
            // model locator, its model transform or the muzzle child cannot be found.
            if (MelTLaser.laserTracerBigPrefab)
            {
                ModelLocator modelLocator = base.gameObject.GetComponent<ModelLocator>();
                if (modelLocator && modelLocator.modelTransform)
                {
                    Transform muzzle = modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("LaserMuzzle");
                    if (muzzle)
                    {

                        var startPos1 = muzzle.position;
                        Vector3 endPos1;
                        
                        // A missed raycast leaves hitInfo with no collider. The tracer then falls
                        // back to the point 1000 units along the aim and logs a warning.
                        if (hitInfo.collider != null)
                        {
                            endPos1 = hitInfo.point;
                        }
                        else
                        {
                            Debug.LogWarning("MELTPlugin - Using Default Tracer Position!");
                            endPos1 = aimRay.origin + (aimRay.direction * maxDistance);
                        }

                        startPos1 = muzzle.position;

                        // The host spawns its own tracer and tells clients; a client sends its
                        // tracer request to the server.
                        if (NetworkServer.active)
                        {
                             // On the host the tracer is spawned here with explicit start and end
                             // points. The same points then go to the clients, marked fromServer.
                             GameObject tracerObject = UnityEngine.Object.Instantiate(MelTLaser.laserTracerBigPrefab, muzzle.position, muzzle.rotation);
                            tracerObject.GetComponent<CustomTracer>().startPoint = startPos1;
                            tracerObject.GetComponent<CustomTracer>().endPoint = endPos1;
                            new LaserTracerNetworkMessage
                            {
                                startPos = startPos1,
                                endPos = endPos1,
                                fromServer = true,
                                big = true
                            }.Send(NetworkDestination.Clients);
                        }
                        else
                        {
                            // A client does not spawn the tracer here; it only sends the points to
                            // the server, marked fromServer false.
                            new LaserTracerNetworkMessage
                            {
                                startPos = startPos1,
                                endPos = endPos1,
                                fromServer = false,
                                big = true
                            }.Send(NetworkDestination.Server);
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Leaves on the first fixed tick, since the shot, the heat venting and the tracer all
        /// happened in OnEnter.
        /// </summary>
        public override void FixedUpdate()
        {
            base.FixedUpdate();



            this.outer.SetNextStateToMain();
        }


        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public bool LaserHitDelegate(ref BulletAttack.BulletHit hit)
        {
            // Only targets with a HealthComponent that has a body get frost. Other hits skip this
            // block and still return true.
            if (hit.entityObject.GetComponent<HealthComponent>() && hit.entityObject.GetComponent<HealthComponent>().body)
            {
                // Frost stacks are 8 × chargeFrac truncated but at least 1, and each lasts that
                // many seconds; at 0.5 charge, four 4-second stacks.
                int frostStacks = (int)(8f * chargeFrac);
                // The floor only matters below chargeFrac 0.125. At the 0.15 minimum the cast
                // already gives (int)1.2 = 1.
                if (frostStacks < 1)
                {
                    frostStacks = 1;
                }
                if (NetworkServer.active)
                {
                    // Each pass adds one timed stack whose duration equals the stack count, so the
                    // count and the duration rise together.
                    for (int i = 0; i < frostStacks; i++)
                        hit.entityObject.GetComponent<HealthComponent>().body.AddTimedBuff(MELTPlugin.MELTSurvivor.frostBuffIndex,frostStacks);
                }
                else
                {
                    // Off the server, the same stack count and target are sent to the server
                    // instead of being applied here.
                    new FrostNetworkMessage
                    {
                        frostAmount = frostStacks,
                        target = hit.entityObject
                    }.Send(NetworkDestination.Server);
                }

            }
            return true;
        }

        public bool OverdriveLaserHitDelegate(ref BulletAttack.BulletHit hit)
        {
            // Same flow as LaserHitDelegate with a larger multiplier. At chargeFrac 0.5 it gives
            // seven 7-second stacks, against four for the normal hit.
            if (hit.entityObject.GetComponent<HealthComponent>() && hit.entityObject.GetComponent<HealthComponent>().body)
            {
                // Overdrive variant: 15 × chargeFrac stacks, at least 1; at full charge, fifteen
                // 15-second stacks.
                int frostStacks = (int)(15f * chargeFrac);
                if (frostStacks < 1)
                {
                    frostStacks = 1;
                }
                if (NetworkServer.active)
                {
                    for (int i = 0; i < frostStacks; i++)
                        hit.entityObject.GetComponent<HealthComponent>().body.AddTimedBuff(MELTPlugin.MELTSurvivor.frostBuffIndex, frostStacks);
                }
                else
                {
                    new FrostNetworkMessage
                    {
                        frostAmount = frostStacks,
                        target = hit.entityObject
                    }.Send(NetworkDestination.Server);
                }

            }
            return true;
        }
    }
}
