// Stand-in for the game's projectiles: controller and flight, damage, impact explosions, damage zones, ghosts, firing and the catalog.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2.Projectile
{
    /// <summary>Stand-in firing of projectiles: live copy, owner, team and damage set, then launched.</summary>
    public static class ProjectileManager
    {
        public const float gravity = 9.81f;

        public static GameObject Fire(GameObject prefab, Vector3 position, Vector3 velocity, GameObject owner, TeamIndex team, float damage, bool crit)
        {
            if (!prefab) return null;
            var go = UnityEngine.Object.Instantiate(prefab, position, Quaternion.identity);
            var pc = go.GetComponent<ProjectileController>() ?? go.AddComponent<ProjectileController>();
            pc.owner = owner;
            pc.teamIndex = team;
            var tf = go.GetComponent<TeamFilter>();
            if (tf) tf.teamIndex = team;
            var pd = go.GetComponent<ProjectileDamage>() ?? go.AddComponent<ProjectileDamage>();
            pd.damage = damage;
            pd.crit = crit;
            pc.Launch(velocity);
            return go;
        }

        /// <summary>The launch velocity with the given horizontal speed whose arc ends at target.</summary>
        public static Vector3 BallisticVelocity(Vector3 from, Vector3 target, float speed)
        {
            Vector3 d = target - from, flat = new Vector3(d.x, 0f, d.z);
            float h = MathF.Sqrt(flat.x * flat.x + flat.z * flat.z);
            if (speed <= 0f) speed = 1f;
            float t = Math.Max(h / speed, 0.1f);
            return (h > 0.001f ? flat.normalized * (h / t) : Vector3.zero) + Vector3.up * ((d.y + 0.5f * gravity * t * t) / t);
        }
    }

    /// <summary>Owner and team of a projectile; once launched it flies with its velocity (and gravity) until it strikes the ground or an enemy body.</summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner, ghostPrefab;
        public TeamIndex teamIndex;
        public Vector3 velocity;
        public bool launched, flying;
        ProjectileGhostController ghost;

        public void Launch(Vector3 initialVelocity)
        {
            launched = true;
            velocity = initialVelocity;
            flying = initialVelocity != Vector3.zero;
            if (ghostPrefab)
            {
                var g = UnityEngine.Object.Instantiate(ghostPrefab, transform.position, Quaternion.identity);
                ghost = g.GetComponent<ProjectileGhostController>() ?? g.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
        }

        /// <summary>
        /// Flight, gravity and hit checks are all done in the controller here, against the ground
        /// plane, the world layer and enemy hurt boxes, unlike the game, where movement belongs to
        /// separate projectile components or the rigidbody.
        /// </summary>
        void FixedUpdate()
        {
            if (!flying) return;
            float dt = Time.fixedDeltaTime;
            var rb = GetComponent<Rigidbody>();
            if (!rb || rb.useGravity) velocity = velocity + new Vector3(0f, -ProjectileManager.gravity * dt, 0f);
            Vector3 pos = transform.position, step = velocity * dt, next = pos + step;
            float len = step.magnitude;
            if (len > 0f && Physics.Raycast(new Ray(pos, step.normalized), out RaycastHit hit, len, LayerIndex.world.mask)) { Impact(hit.point); return; }
            if (next.y < 0f) { Impact(new Vector3(next.x, 0f, next.z)); return; }
            foreach (var hb in Targets.InSphere(next, 0.5f))
                if (Targets.CanHit(hb.healthComponent, teamIndex, owner)) { Impact(next); return; }
            transform.position = next;
            if (next.y < -1000f) Destroy(gameObject);
        }

        void Impact(Vector3 point)
        {
            flying = false;
            velocity = Vector3.zero;
            transform.position = point;
            foreach (var pie in GetComponents<ProjectileImpactExplosion>()) pie.OnImpact(point);
        }

        void OnDestroy() { if (ghost) Destroy(ghost.gameObject); }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage, force;
        public bool crit;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    /// <summary>On impact: a blast of blastRadius, childrenCount children fired at the impact point, then the projectile is gone.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public Vector3 bonusBlastForce;
        public bool fireChildren;
        public int childrenCount;
        public GameObject childrenProjectilePrefab;
        bool exploded;

        public void OnImpact(Vector3 point)
        {
            if (exploded) return;
            exploded = true;
            var pc = GetComponent<ProjectileController>();
            var pd = GetComponent<ProjectileDamage>();
            GameObject owner = pc ? pc.owner : null;
            TeamIndex team = pc ? pc.teamIndex : TeamIndex.None;
            float damage = pd ? pd.damage : 0f;
            bool crit = pd && pd.crit;
            if (blastRadius > 0f)
                new BlastAttack
                {
                    position = point, radius = blastRadius, falloffModel = falloffModel, attacker = owner, inflictor = gameObject,
                    teamIndex = team, baseDamage = damage, baseForce = pd ? pd.force : 0f, bonusForce = bonusBlastForce, crit = crit,
                    damageType = pd ? pd.damageType : default, damageColorIndex = pd ? pd.damageColorIndex : default,
                }.Fire();
            // Children start at the impact point with zero velocity and the parent's full damage,
            // unlike the game, which sends them off in spread directions with damage scaled by a
            // children coefficient.
            if (fireChildren && childrenProjectilePrefab)
                for (int i = 0; i < childrenCount; i++)
                    ProjectileManager.Fire(childrenProjectilePrefab, point, Vector3.zero, owner, team, damage, crit);
            Destroy(gameObject);
        }
    }

    /// <summary>A damage zone: its HitBoxGroup strikes fireFrequency times a second, forgets whom it struck resetFrequency times a second, for lifetime seconds.</summary>
    public class ProjectileDotZone : MonoBehaviour
    {
        public float fireFrequency = 1f, resetFrequency = 1f, damageCoefficient = 1f, lifetime = 5f;
        OverlapAttack attack;
        float age, fireTimer, resetTimer;

        void FixedUpdate()
        {
            var pc = GetComponent<ProjectileController>();
            if (!pc || !pc.launched) return;
            float dt = Time.fixedDeltaTime;
            if (attack == null)
            {
                var pd = GetComponent<ProjectileDamage>();
                attack = new OverlapAttack
                {
                    attacker = pc.owner, inflictor = gameObject, teamIndex = pc.teamIndex, hitBoxGroup = GetComponent<HitBoxGroup>(),
                    damage = (pd ? pd.damage : 0f) * damageCoefficient, isCrit = pd && pd.crit,
                    damageType = pd ? pd.damageType : default, damageColorIndex = pd ? pd.damageColorIndex : default,
                };
                fireTimer = fireFrequency > 0f ? 1f / fireFrequency : float.PositiveInfinity;
            }
            age += dt;
            if (age > lifetime) { Destroy(gameObject); return; }
            resetTimer += dt;
            if (resetFrequency > 0f && resetTimer >= 1f / resetFrequency) { resetTimer -= 1f / resetFrequency; attack.ResetIgnoredHealthComponents(); }
            fireTimer += dt;
            if (fireFrequency > 0f && fireTimer >= 1f / fireFrequency) { fireTimer -= 1f / fireFrequency; attack.Fire((List<HurtBox>)null); }
        }
    }

    /// <summary>The visible stand-in of a projectile: follows it and goes with it.</summary>
    public class ProjectileGhostController : MonoBehaviour
    {
        public Transform authorityTransform;

        /// <summary>
        /// Only the position is copied, so the ghost does not turn with the projectile, unlike the
        /// game, whose ghost follows rotation too.
        /// </summary>
        void Update()
        {
            if (!authorityTransform) { Destroy(gameObject); return; }
            transform.position = authorityTransform.position;
        }
    }

    public static class ProjectileCatalog
    {
        public static event Action<List<GameObject>> getAdditionalEntries;
        static readonly List<GameObject> prefabs = new List<GameObject>();
        public static IReadOnlyList<GameObject> projectilePrefabs => prefabs;

        /// <summary>Stand-in: called by content loading; adds the content packs' projectiles plus getAdditionalEntries.</summary>
        static void StandInLoad(RoR2.ContentManagement.ContentPack all)
        {
            var list = new List<GameObject>(all.projectilePrefabs);
            getAdditionalEntries?.Invoke(list);
            foreach (var p in list) if (p && !prefabs.Contains(p)) prefabs.Add(p);
        }
    }
}
