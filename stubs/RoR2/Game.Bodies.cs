// Stand-in for the game's characters: bodies with buffs and stats, masters, inventories, health and damage, teams.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags] public enum BodyFlags { None = 0, ImmuneToExecutes = 1 }

        static readonly List<CharacterBody> instances = new List<CharacterBody>();
        public static IReadOnlyList<CharacterBody> readOnlyInstancesList { get { instances.RemoveAll(b => !b); return instances; } }

        public int bodyIndex = -1;
        public string baseNameToken, subtitleNameToken;
        public BodyFlags bodyFlags;
        public bool rootMotionInMainState, wasLucky, hideCrosshair, isChampion;
        public float mainRootSpeed;
        public float baseMaxHealth = 100f, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield;
        public float baseDamage = 12f, levelDamage, baseArmor, levelArmor, baseMoveSpeed = 7f, levelMoveSpeed;
        public float baseAcceleration = 80f, baseJumpPower = 15f, levelJumpPower, baseAttackSpeed = 1f, levelAttackSpeed;
        public float baseCrit = 1f, levelCrit, sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public GameObject crosshairPrefab, preferredPodPrefab;
        public Transform aimOriginTransform, overrideCoreTransform;
        public HullClassification hullClassification;
        public Texture portraitIcon;
        public Component currentVehicle;
        public uint skinIndex;
        public float bestFitRadius = 1f;
        public float outOfDangerStopwatch;

        // Stats, written by RecalculateStats and its hooks.
        public float level { get; set; } = 1f;
        public float maxHealth { get; set; }
        public float maxShield { get; set; }
        public float regen { get; set; }
        public float damage { get; set; }
        public float attackSpeed { get; set; }
        public float moveSpeed { get; set; }
        public float armor { get; set; }
        public float crit { get; set; }
        public float acceleration { get; set; }
        public float jumpPower { get; set; }
        public float spreadBloomAngle { get; private set; }
        public float aimTimer { get; private set; }
        public bool outOfDanger => outOfDangerStopwatch >= 7f;

        bool sprinting;
        public bool isSprinting { get => sprinting; set { if (sprinting == value) return; sprinting = value; if (statsReady) RecalculateStats(); } }
        bool statsReady;

        public CharacterMaster master { get; set; }
        public bool isPlayerControlled { get; set; }
        /// <summary>
        /// Always true in this stub, unlike the game, where only the client or server with
        /// authority over the body gets true.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public Inventory inventory => master ? master.inventory : GetComponent<Inventory>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public Vector3 corePosition => overrideCoreTransform ? overrideCoreTransform.position : transform.position;
        public Vector3 aimOrigin => aimOriginTransform ? aimOriginTransform.position : transform.position + Vector3.up;
        public HurtBox mainHurtBox
        {
            get
            {
                var model = modelLocator ? modelLocator.modelTransform : null;
                var group = model ? model.GetComponent<HurtBoxGroup>() : null;
                return group && group.mainHurtBox ? group.mainHurtBox : GetComponentInChildren<HurtBox>();
            }
        }

        // Buffs: a count per buff index, and timed stacks with their own timers.
        int[] buffs = new int[0];
        struct TimedBuff { public BuffIndex index; public float timer; }
        readonly List<TimedBuff> timedBuffs = new List<TimedBuff>();

        public int GetBuffCount(BuffIndex index) => index >= 0 && (int)index < buffs.Length ? buffs[(int)index] : 0;
        public int GetBuffCount(BuffDef def) => def ? GetBuffCount(def.buffIndex) : 0;
        public bool HasBuff(BuffIndex index) => GetBuffCount(index) > 0;
        public bool HasBuff(BuffDef def) => GetBuffCount(def) > 0;
        public void AddBuff(BuffDef def) { if (def) AddBuff(def.buffIndex); }
        public void RemoveBuff(BuffDef def) { if (def) RemoveBuff(def.buffIndex); }
        public void AddTimedBuff(BuffDef def, float duration) { if (def) AddTimedBuff(def.buffIndex, duration); }

        public void AddBuff(BuffIndex index)
        {
            if (index < 0) return;
            if ((int)index >= buffs.Length) Array.Resize(ref buffs, (int)index + 1);
            var def = BuffCatalog.GetBuffDef(index);
            if (buffs[(int)index] > 0 && def && !def.canStack) return;
            buffs[(int)index]++;
            if (statsReady) RecalculateStats();
        }

        public void RemoveBuff(BuffIndex index) => On.RoR2.CharacterBody.InvokeRemoveBuff(this, index);

        internal void RemoveBuffCore(BuffIndex index)
        {
            if (GetBuffCount(index) <= 0) return;
            buffs[(int)index]--;
            if (statsReady) RecalculateStats();
        }

        public void AddTimedBuff(BuffIndex index, float duration)
        {
            if (index < 0) return;
            var def = BuffCatalog.GetBuffDef(index);
            if (def && !def.canStack)
            {
                int i = timedBuffs.FindIndex(t => t.index == index);
                if (i >= 0) timedBuffs[i] = new TimedBuff { index = index, timer = Math.Max(timedBuffs[i].timer, duration) };
                else timedBuffs.Add(new TimedBuff { index = index, timer = duration });
                if (!HasBuff(index)) AddBuff(index);
                return;
            }
            timedBuffs.Add(new TimedBuff { index = index, timer = duration });
            AddBuff(index);
        }

        public void ClearTimedBuffs(BuffIndex index)
        {
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
                if (timedBuffs[i].index == index) { timedBuffs.RemoveAt(i); RemoveBuff(index); }
        }

        // Stand-in: remaining time of each timed stack of a buff (for status lines).
        public IEnumerable<float> GetTimedBuffTimers(BuffIndex index) { foreach (var t in timedBuffs) if (t.index == index) yield return t.timer; }
        // Stand-in: every buff the body has, with its count.
        public IEnumerable<KeyValuePair<BuffIndex, int>> activeBuffs { get { for (int i = 0; i < buffs.Length; i++) if (buffs[i] > 0) yield return new KeyValuePair<BuffIndex, int>((BuffIndex)i, buffs[i]); } }

        public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom = true)
        {
            if (canOnlyIncreaseBloom && value < spreadBloomAngle) return;
            spreadBloomAngle = value;
        }

        public void SetAimTimer(float duration) => aimTimer = duration;
        public bool RollCrit() => Util.CheckRoll(crit, master);

        public void RecalculateStats() => On.RoR2.CharacterBody.InvokeRecalculateStats(this);

        internal void RecalculateStatsCore()
        {
            float l = level - 1f;
            maxHealth = baseMaxHealth + levelMaxHealth * l;
            maxShield = baseMaxShield + levelMaxShield * l;
            regen = baseRegen + levelRegen * l;
            damage = baseDamage + levelDamage * l;
            attackSpeed = baseAttackSpeed + levelAttackSpeed * l;
            crit = baseCrit + levelCrit * l;
            armor = baseArmor + levelArmor * l;
            acceleration = baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * l;
            float move = baseMoveSpeed + levelMoveSpeed * l;
            // The game's own buffs that change stats here.
            if (HasBuff(BuffCatalog.armorBoost)) armor += 100f;
            if (HasBuff(BuffCatalog.slowed)) move *= 0.5f;
            if (HasBuff(BuffCatalog.crippled)) { move *= 0.5f; armor -= 20f; }
            moveSpeed = move * (isSprinting ? sprintingSpeedMultiplier : 1f);
            var hc = healthComponent;
            if (hc) hc.SetFull(maxHealth, maxShield);
        }

        void Awake()
        {
            instances.Add(this);
            var hc = healthComponent;
            if (hc && !hc.body) hc.body = this;
        }

        void Start()
        {
            statsReady = true;
            RecalculateStats();
            var hc = healthComponent;
            if (hc) { hc.health = hc.fullHealth; hc.shield = hc.fullShield; }
        }

        void FixedUpdate() => On.RoR2.CharacterBody.InvokeFixedUpdate(this);

        internal void FixedUpdateCore()
        {
            float dt = Time.fixedDeltaTime;
            outOfDangerStopwatch += dt;
            if (aimTimer > 0f) aimTimer -= dt;
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                if (i >= timedBuffs.Count) continue;
                var t = timedBuffs[i];
                t.timer -= dt;
                if (t.timer > 0f) { timedBuffs[i] = t; continue; }
                timedBuffs.RemoveAt(i);
                RemoveBuff(t.index);
            }
            var hc = healthComponent;
            if (hc && hc.alive)
            {
                if (regen > 0f) hc.health = Math.Min(hc.fullHealth, hc.health + regen * dt);
                if (outOfDanger && hc.shield < hc.fullShield) hc.shield = Math.Min(hc.fullShield, hc.shield + hc.fullShield * 0.5f * dt);
            }
        }

        public void OnDeathStart() => On.RoR2.CharacterBody.InvokeOnDeathStart(this);

        internal void OnDeathStartCore()
        {
            Console.WriteLine("[death] " + name);
            if (master) master.OnBodyDeath(this);
            Destroy(gameObject);
        }
    }

    public class CharacterMaster : MonoBehaviour
    {
        public GameObject bodyPrefab;
        public TeamIndex teamIndex = TeamIndex.Monster;
        public bool playerControlled;   // stand-in: a player's master
        GameObject bodyInstance;

        public Inventory inventory => GetComponent<Inventory>();
        public CharacterBody GetBody() => bodyInstance ? bodyInstance.GetComponent<CharacterBody>() : null;

        public CharacterBody SpawnBody(GameObject prefab, Vector3 position, Quaternion rotation)
        {
            if (!prefab) return null;
            var go = Instantiate(prefab, position, rotation);
            var body = go.GetComponent<CharacterBody>();
            bodyInstance = go;
            if (!body) return null;
            body.master = this;
            body.isPlayerControlled = playerControlled;
            var team = go.GetComponent<TeamComponent>();
            if (team) team.teamIndex = teamIndex;
            return body;
        }

        internal void OnBodyDeath(CharacterBody body) { if (bodyInstance == body.gameObject) bodyInstance = null; }

        // Stand-in entry: a live master (with an inventory) on the team, spawning the body prefab at the position.
        public static CharacterBody StandInSpawn(GameObject bodyPrefab, TeamIndex team, Vector3 position, bool playerControlled)
        {
            var go = new GameObject((bodyPrefab ? bodyPrefab.name : "Body") + "Master");
            go.AddComponent<Inventory>();
            var master = go.AddComponent<CharacterMaster>();
            master.bodyPrefab = bodyPrefab;
            master.teamIndex = team;
            master.playerControlled = playerControlled;
            return master.SpawnBody(bodyPrefab, position, Quaternion.identity);
        }
    }

    public enum ItemIndex { None = -1, ExtraLife, InvadingDoppelganger, Count = 12 }
    public enum EquipmentIndex { None = -1, AffixHaunted, FireBallDash, QuestVolatileBattery }

    public class Inventory : MonoBehaviour
    {
        readonly Dictionary<ItemIndex, int> items = new Dictionary<ItemIndex, int>();
        EquipmentIndex[] slots = { EquipmentIndex.None, EquipmentIndex.None };
        public byte activeEquipmentSlot { get; private set; }
        public EquipmentIndex currentEquipmentIndex => slots[activeEquipmentSlot];
        public IReadOnlyDictionary<ItemIndex, int> itemCounts => items;
        public EquipmentIndex GetEquipmentIndex(int slot) => slot < slots.Length ? slots[slot] : EquipmentIndex.None;

        public int GetItemCount(ItemIndex index) => items.TryGetValue(index, out int n) ? n : 0;
        public void GiveItem(ItemIndex index, int count = 1) { if (index != ItemIndex.None) items[index] = GetItemCount(index) + count; }
        // Random items other than the two special ones.
        public void GiveRandomItems(int count) { for (int i = 0; i < count; i++) GiveItem((ItemIndex)(2 + Util.rng.Next((int)ItemIndex.Count - 2))); }

        public void SetActiveEquipmentSlot(byte slot)
        {
            if (slot >= slots.Length) { int n = slots.Length; Array.Resize(ref slots, slot + 1); for (int i = n; i < slots.Length; i++) slots[i] = EquipmentIndex.None; }
            activeEquipmentSlot = slot;
        }

        public void SetEquipmentIndex(EquipmentIndex index) => slots[activeEquipmentSlot] = index;
    }

    [Flags]
    public enum DamageType
    {
        Generic = 0, NonLethal = 1 << 0, BypassArmor = 1 << 1, IgniteOnHit = 1 << 2, Freeze2s = 1 << 3,
        SlowOnHit = 1 << 4, CrippleOnHit = 1 << 5, BypassOneShotProtection = 1 << 6
    }

    public enum DamageColorIndex { Bleed, Item }

    public struct ProcChainMask { }

    public class DamageInfo
    {
        public float damage, procCoefficient = 1f;
        public bool crit, rejected;
        public GameObject attacker, inflictor;
        public Vector3 position, force;
        public ProcChainMask procChainMask;
        public DamageType damageType;
        public DamageColorIndex damageColorIndex;
    }

    public class HealthComponent : MonoBehaviour
    {
        public CharacterBody body;
        public float health = 100f, shield, barrier, magnetiCharge, globalDeathEventChanceCoefficient = 1f;
        public bool dontShowHealthbar;
        public float fullHealth { get; private set; } = 100f;
        public float fullShield { get; private set; }
        public bool alive => health > 0f;
        public float frozenTimer;                  // stand-in: time left frozen
        public bool isFrozen => frozenTimer > 0f;
        public DamageInfo lastDamage;              // stand-in: the last hit taken

        internal void SetFull(float maxHealth, float maxShield)
        {
            fullHealth = maxHealth; fullShield = maxShield;
            if (health > fullHealth) health = fullHealth;
            if (shield > fullShield) shield = fullShield;
        }

        void Awake() { if (!body) body = GetComponent<CharacterBody>(); }

        void FixedUpdate() { if (frozenTimer > 0f) frozenTimer -= Time.fixedDeltaTime; }

        public void TakeDamage(DamageInfo info)
        {
            if (info == null || info.rejected || !alive) return;
            lastDamage = info;
            // info.crit does not change the amount in this stub, unlike the game, where a critical
            // hit doubles the damage taken.
            float amount = info.damage;
            if ((info.damageType & DamageType.BypassArmor) == 0 && body)
                amount *= body.armor >= 0f ? 100f / (100f + body.armor) : 2f - 100f / (100f - body.armor);
            if (amount > 0f)
            {
                if (body) body.outOfDangerStopwatch = 0f;
                float taken = Math.Min(barrier, amount); barrier -= taken; amount -= taken;
                taken = Math.Min(shield, amount); shield -= taken; amount -= taken;
                health -= amount;
                if ((info.damageType & DamageType.NonLethal) != 0 && health < 1f) health = 1f;
            }
            if (info.force != Vector3.zero) ApplyForce(info.force, false);
            if ((info.damageType & DamageType.Freeze2s) != 0) frozenTimer = Math.Max(frozenTimer, 2f);
            if (body)
            {
                if ((info.damageType & DamageType.SlowOnHit) != 0) body.AddTimedBuff(BuffCatalog.slowed, 2f);
                if ((info.damageType & DamageType.CrippleOnHit) != 0) body.AddTimedBuff(BuffCatalog.crippled, 3f);
                if ((info.damageType & DamageType.IgniteOnHit) != 0) body.AddTimedBuff(BuffCatalog.burning, 4f);
            }
            if (health <= 0f) { health = 0f; if (body) body.OnDeathStart(); }
        }

        public void TakeDamageForce(DamageInfo info, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
            => ApplyForce(info.force, disableAirControlUntilCollision);

        void ApplyForce(Vector3 force, bool disableAirControl)
        {
            var motor = GetComponent<CharacterMotor>();
            if (motor) { motor.ApplyForce(force, true, disableAirControl); return; }
            var rb = GetComponent<Rigidbody>();
            if (rb && rb.mass > 0f) rb.velocity += force * (1f / rb.mass);
        }

        /// <summary>
        /// killerOverride, inflictorOverride and damageType are ignored in this stub, unlike the
        /// game, where they are reported as the attacker, inflictor and damage type of the death.
        /// </summary>
        public void Suicide(GameObject killerOverride = null, GameObject inflictorOverride = null, DamageType damageType = DamageType.Generic)
        {
            if (!alive) return;
            health = 0f; shield = 0f; barrier = 0f;
            if (body) body.OnDeathStart();
        }
    }

    public enum TeamIndex { None = -1, Neutral, Player, Monster }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.Neutral;
        public bool hideAllyCardDisplay;

        public static TeamIndex GetObjectTeam(GameObject go)
        {
            var team = go ? go.GetComponent<TeamComponent>() : null;
            return team ? team.teamIndex : TeamIndex.None;
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        public TeamIndex teamIndex = TeamIndex.None;
    }

    public class HurtBox : MonoBehaviour
    {
        public enum DamageModifier { Normal }
        public HealthComponent healthComponent;
        public bool isBullseye;
        public DamageModifier damageModifier;
        public HurtBoxGroup hurtBoxGroup;
        public int indexInGroup;
    }

    public class HurtBoxGroup : MonoBehaviour
    {
        public HurtBox[] hurtBoxes;
        public HurtBox mainHurtBox;
        public int bullseyeCount;
    }
}
