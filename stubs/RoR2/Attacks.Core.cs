// Stand-in for the game's attacks: hit boxes, overlap, bullet and blast attacks, and target searches.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHitSelf, NeverHitSelf }

    public class HitBox : MonoBehaviour { }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = Array.Empty<HitBox>();
    }

    /// <summary>
    /// An empty class in this stub, unlike the game's BullseyeSearch, which holds the filters for a
    /// target search and returns the targets it finds, so nothing can be set on it or run through
    /// it here.
    /// </summary>
    public class BullseyeSearch { }

    /// <summary>Shared target lookups: hurt boxes are colliders on the entityPrecise layer.</summary>
    internal static class Targets
    {
        /// <summary>Hurt boxes whose collider overlaps the sphere, each with a health component.</summary>
        internal static List<HurtBox> InSphere(Vector3 center, float radius, Func<Collider, bool> touches = null)
        {
            var result = new List<HurtBox>();
            foreach (var col in Physics.OverlapSphere(center, radius, LayerIndex.entityPrecise.mask))
            {
                var hb = col ? col.GetComponent<HurtBox>() : null;
                if (hb && hb.healthComponent && !result.Contains(hb) && (touches == null || touches(col))) result.Add(hb);
            }
            return result;
        }

        /// <summary>Hurt boxes whose collider touches the box of a HitBox: a unit cube in the HitBox transform's space.</summary>
        internal static List<HurtBox> InBox(Transform box) => InSphere(box.position, box.lossyScale.magnitude * 0.5f, col =>
        {
            Vector3 p = box.position;
            for (int i = 0; i < 4; i++)
            {
                Vector3 onCollider = col.ClosestPoint(p), l = box.InverseTransformPoint(onCollider);
                p = box.TransformPoint(new Vector3(Mathf.Clamp(l.x, -0.5f, 0.5f), Mathf.Clamp(l.y, -0.5f, 0.5f), Mathf.Clamp(l.z, -0.5f, 0.5f)));
                if ((p - onCollider).sqrMagnitude < 1e-4f) return true;
            }
            return false;
        });

        /// <summary>True if the victim may be hurt by an attack of this team from this attacker.</summary>
        internal static bool CanHit(HealthComponent victim, TeamIndex team, GameObject attacker, bool hitSelf = false)
        {
            if (!victim) return false;
            if (attacker && victim.gameObject == attacker) return hitSelf;
            return team == TeamIndex.None || TeamComponent.GetObjectTeam(victim.gameObject) != team;
        }
    }

    /// <summary>Hits what the boxes of a HitBoxGroup overlap; each health component once until the ignore list is reset.</summary>
    public class OverlapAttack
    {
        public GameObject attacker, inflictor, hitEffectPrefab;
        public TeamIndex teamIndex;
        public float damage = 1f, procCoefficient = 1f, pushAwayForce;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public Vector3 forceVector;
        public HitBoxGroup hitBoxGroup;
        public AttackerFiltering attackerFiltering = AttackerFiltering.NeverHitSelf;
        public bool isCrit;
        public Vector3 lastFireAverageHitPosition;
        readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        public void ResetIgnoredHealthComponents() => ignoredHealthComponentList.Clear();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup || hitBoxGroup.hitBoxes == null) return false;
            var victims = new List<HurtBox>();
            foreach (var box in hitBoxGroup.hitBoxes)
            {
                if (!box || !box.gameObject.activeInHierarchy) continue;
                foreach (var hb in Targets.InBox(box.transform))
                {
                    var hc = hb.healthComponent;
                    if (ignoredHealthComponentList.Contains(hc) || victims.Exists(v => v.healthComponent == hc)) continue;
                    if (!Targets.CanHit(hc, teamIndex, attacker, attackerFiltering == AttackerFiltering.AlwaysHitSelf)) continue;
                    victims.Add(hb);
                }
            }
            if (victims.Count == 0) return false;
            Vector3 sum = Vector3.zero;
            foreach (var hb in victims)
            {
                var hc = hb.healthComponent;
                Vector3 pos = hb.transform.position;
                sum += pos;
                ignoredHealthComponentList.Add(hc);
                Vector3 away = attacker ? (pos - attacker.transform.position).normalized : Vector3.zero;
                hc.TakeDamage(new DamageInfo
                {
                    damage = damage, crit = isCrit, attacker = attacker, inflictor = inflictor,
                    force = forceVector + away * pushAwayForce, position = pos,
                    procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex,
                });
                if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = pos }, true);
                hitResults?.Add(hb);
            }
            lastFireAverageHitPosition = sum * (1f / victims.Count);
            return true;
        }
    }

    public static class OverlapAttackExtensions
    {
        /// <summary>The form that reports the struck health components (the list form with hurt boxes is the instance method).</summary>
        public static bool Fire(this OverlapAttack attack, List<HealthComponent> hitResults)
        {
            var hurtBoxes = new List<HurtBox>();
            bool hit = attack.Fire(hurtBoxes);
            if (hitResults != null) foreach (var hb in hurtBoxes) if (!hitResults.Contains(hb.healthComponent)) hitResults.Add(hb.healthComponent);
            return hit;
        }
    }

    /// <summary>A ray with a radius that stops at the first enemy body or at the ground.</summary>
    public class BulletAttack
    {
        public struct BulletHit
        {
            public GameObject entityObject;
            public HurtBox hitHurtBox;
            public Vector3 point, direction;
            public float distance;
        }

        public delegate bool HitCallback(ref BulletHit hitInfo);

        public GameObject owner, weapon, tracerEffectPrefab, hitEffectPrefab;
        public Vector3 origin, aimVector;
        public float minSpread, maxSpread, damage = 1f, force, radius, procCoefficient = 1f, maxDistance = 1000f;
        public uint bulletCount = 1;
        public string muzzleName;
        public bool isCrit, smartCollision;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public HitCallback hitCallback;

        public BulletAttack() { hitCallback = DefaultHitCallback; }

        /// <summary>Deals the bullet's damage to what it struck.</summary>
        public bool DefaultHitCallback(ref BulletHit hit)
        {
            var hc = hit.hitHurtBox ? hit.hitHurtBox.healthComponent : (hit.entityObject ? hit.entityObject.GetComponent<HealthComponent>() : null);
            if (hc) hc.TakeDamage(new DamageInfo
            {
                damage = damage, crit = isCrit, attacker = owner, inflictor = weapon, force = hit.direction * force,
                position = hit.point, procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex,
            });
            if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = hit.point }, true);
            return false;
        }

        public void Fire()
        {
            // Every bullet here flies straight along aimVector, because minSpread and maxSpread
            // are never read, unlike the game, where each bullet is turned by a random spread
            // between them.
            for (uint i = 0; i < Math.Max(bulletCount, 1u); i++) FireSingle(aimVector.normalized);
        }

        void FireSingle(Vector3 dir)
        {
            var team = owner ? TeamComponent.GetObjectTeam(owner) : TeamIndex.None;
            var ray = new Ray(origin, dir);
            var hit = new BulletHit { direction = dir, distance = maxDistance, point = origin + dir * maxDistance };
            if (Physics.Raycast(ray, out RaycastHit ground, maxDistance, LayerIndex.world.mask | LayerIndex.defaultLayer.mask))
            {
                hit.distance = (ground.point - origin).magnitude;
                hit.point = ground.point;
                hit.entityObject = ground.collider ? ground.collider.gameObject : null;
            }
            float probe = Math.Max(radius, 0.05f);
            foreach (var hb in Targets.InSphere(origin + dir * (hit.distance * 0.5f), hit.distance * 0.5f + probe))
            {
                if (!Targets.CanHit(hb.healthComponent, team, owner)) continue;
                var col = hb.GetComponent<Collider>();
                if (!col) continue;
                Vector3 onRay = origin + dir * Math.Max(Vector3.Dot(hb.transform.position - origin, dir), 0f), onCollider = onRay;
                for (int i = 0; i < 4; i++)
                {
                    onCollider = col.ClosestPoint(onRay);
                    onRay = origin + dir * Math.Max(Vector3.Dot(onCollider - origin, dir), 0f);
                }
                float t = Vector3.Dot(onRay - origin, dir);
                if ((onCollider - onRay).magnitude > probe || t > hit.distance) continue;
                hit = new BulletHit { direction = dir, distance = t, point = onCollider, hitHurtBox = hb, entityObject = hb.healthComponent.gameObject };
            }
            if (hit.entityObject && hitCallback != null) hitCallback(ref hit);
            if (tracerEffectPrefab) EffectManager.SpawnEffect(tracerEffectPrefab, new EffectData { origin = hit.point, start = MuzzlePosition() }, true);
        }

        Vector3 MuzzlePosition()
        {
            var ml = owner ? owner.GetComponent<ModelLocator>() : null;
            var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            var muzzle = cl && !string.IsNullOrEmpty(muzzleName) ? cl.FindChild(muzzleName) : null;
            return muzzle ? muzzle.position : origin;
        }
    }

    /// <summary>Damages every enemy body within radius, scaled by the falloff model; Fire returns the number struck.</summary>
    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public GameObject attacker, inflictor;
        public Vector3 position, bonusForce;
        public float radius, baseDamage, baseForce, procCoefficient = 1f;
        public TeamIndex teamIndex;
        public AttackerFiltering attackerFiltering;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
        public bool crit;

        public int Fire()
        {
            var struck = new List<HealthComponent>();
            foreach (var hb in Targets.InSphere(position, radius))
            {
                var hc = hb.healthComponent;
                if (struck.Contains(hc) || !Targets.CanHit(hc, teamIndex, attacker, attackerFiltering == AttackerFiltering.AlwaysHitSelf)) continue;
                struck.Add(hc);
                Vector3 pos = hb.transform.position, offset = pos - position;
                float falloff = falloffModel == FalloffModel.Linear && radius > 0f ? Mathf.Clamp01(1f - offset.magnitude / radius) : 1f;
                hc.TakeDamage(new DamageInfo
                {
                    damage = baseDamage * falloff, crit = crit, attacker = attacker, inflictor = inflictor,
                    force = offset.normalized * (baseForce * falloff) + bonusForce, position = pos,
                    procCoefficient = procCoefficient, damageType = damageType, damageColorIndex = damageColorIndex,
                });
            }
            return struck.Count;
        }
    }
}

namespace RoR2.Orbs
{
    public class BounceOrb
    {
        /// <summary>Fills dest with one hurt box per enemy of teamIndex within range (nearest first), skipping and then adding to exclusion.</summary>
        public static void SearchForTargets(BullseyeSearch search, TeamIndex teamIndex, Vector3 position, float range, int maxTargets, List<HurtBox> dest, List<HealthComponent> exclusion)
        {
            // The search argument is ignored in this stub, which does its own sphere lookup
            // instead, unlike the game, where the given BullseyeSearch is set up and run to find
            // the targets.
            var found = Targets.InSphere(position, range);
            found.Sort((a, b) => (a.transform.position - position).sqrMagnitude.CompareTo((b.transform.position - position).sqrMagnitude));
            int added = 0;
            foreach (var hb in found)
            {
                if (added >= maxTargets) break;
                var hc = hb.healthComponent;
                if (exclusion != null && exclusion.Contains(hc)) continue;
                if (teamIndex != TeamIndex.None && TeamComponent.GetObjectTeam(hc.gameObject) == teamIndex) continue;
                dest?.Add(hb);
                exclusion?.Add(hc);
                added++;
            }
        }
    }
}
