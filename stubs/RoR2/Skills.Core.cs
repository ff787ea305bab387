// Stand-in for the game's skills: skill definitions and families, generic skill slots with stock, recharge and overrides, the skill locator.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName = "Weapon";
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public int baseMaxStock = 1;
        public float baseRechargeInterval = 1f;
        public int rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, fullRestockOnAssign = true;
        public bool isBullets, isCombatSkill = true, mustKeyPress, noSprint;
        public float shootDelay;
        public Sprite icon;
        public string skillName, skillNameToken, skillDescriptionToken;
        public string[] keywordTokens = Array.Empty<string>();
    }

    public class SkillFamily : ScriptableObject
    {
        [Serializable]
        public struct Variant
        {
            public SkillDef skillDef;
            public string unlockableName;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = Array.Empty<Variant>();
        public uint defaultVariantIndex;

        public SkillDef defaultSkillDef =>
            variants == null || variants.Length == 0 ? null : variants[defaultVariantIndex < variants.Length ? (int)defaultVariantIndex : 0].skillDef;
    }
}

namespace RoR2
{
    using RoR2.Skills;

    public enum SkillSlot { None = -1, Primary, Secondary, Utility, Special }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            /// <summary>
            /// In this stub the node keeps only its name, whereas the game's node also records its
            /// parent and joins that parent's children.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null) { this.name = name; }
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        [Serializable]
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken, skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;

        public SkillSlot FindSkillSlot(GenericSkill skill)
        {
            if (!skill) return SkillSlot.None;
            if (skill == primary) return SkillSlot.Primary;
            if (skill == secondary) return SkillSlot.Secondary;
            if (skill == utility) return SkillSlot.Utility;
            if (skill == special) return SkillSlot.Special;
            return SkillSlot.None;
        }
    }

    /// <summary>One skill slot: the current skill is the highest-priority override, else the base skill.</summary>
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority { Loadout, Replacement }

        [SerializeField] private SkillFamily _skillFamily;
        [SerializeField] private bool hideInCharacterSelect;
        public string skillName;

        public SkillFamily skillFamily => _skillFamily;
        public SkillDef baseSkill { get; private set; }
        public SkillDef skillDef { get; private set; }
        public int stock;
        public float rechargeStopwatch;
        /// <summary>
        /// Max stock here comes from the skill's base max stock alone, whereas the game also adds
        /// any bonus stock the character body grants.
        /// </summary>
        public int maxStock => skillDef ? Math.Max(skillDef.baseMaxStock, 1) : 1;

        struct Override { public object source; public SkillDef def; public SkillOverridePriority priority; }
        readonly List<Override> overrides = new List<Override>();
        EntityState lastActivatedState;

        void Awake()
        {
            if (!baseSkill && _skillFamily) baseSkill = _skillFamily.defaultSkillDef;
            RecalculateSkill();
        }

        void FixedUpdate()
        {
            // Recharge here always runs on the skill's base interval, whereas the game scales the
            // interval by the body's cooldown reductions.
            if (!skillDef || stock >= maxStock || skillDef.baseRechargeInterval < 0f) return;
            if (skillDef.beginSkillCooldownOnSkillEnd && lastActivatedState != null && lastActivatedState.outer
                && (lastActivatedState.outer.state == lastActivatedState || lastActivatedState.outer.nextState == lastActivatedState)) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= skillDef.baseRechargeInterval)
            {
                rechargeStopwatch -= skillDef.baseRechargeInterval;
                if (rechargeStopwatch < 0f || skillDef.baseRechargeInterval <= 0f) rechargeStopwatch = 0f;
                stock = Math.Min(stock + Math.Max(skillDef.rechargeStock, 1), maxStock);
            }
        }

        public bool IsReady() => skillDef && stock >= skillDef.requiredStock;

        public bool ExecuteIfReady()
        {
            if (!IsReady()) return false;
            var machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            if (!machine || !machine.CanInterruptState(skillDef.interruptPriority)) return false;
            var state = EntityStateCatalog.InstantiateState(skillDef.activationState);
            if (state == null) return false;
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            if (!machine.SetInterruptState(state, skillDef.interruptPriority)) return false;
            lastActivatedState = state;
            stock -= skillDef.stockToConsume;
            if (skillDef.noSprint)
            {
                var body = GetComponent<CharacterBody>();
                if (body) body.isSprinting = false;
            }
            return true;
        }

        public void SetBaseSkill(SkillDef newSkillDef)
        {
            baseSkill = newSkillDef;
            RecalculateSkill();
        }

        public void SetSkillInternal(SkillDef newSkillDef)
        {
            if (skillDef == newSkillDef) return;
            skillDef = newSkillDef;
            lastActivatedState = null;
            if (!newSkillDef) { stock = 0; return; }
            if (newSkillDef.fullRestockOnAssign) { stock = maxStock; rechargeStopwatch = 0f; }
            else stock = Math.Min(stock, maxStock);
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            foreach (var o in overrides) if (o.source == source && o.def == skillDef && o.priority == priority) return;
            overrides.Add(new Override { source = source, def = skillDef, priority = priority });
            RecalculateSkill();
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            overrides.RemoveAll(o => o.source == source && o.def == skillDef && o.priority == priority);
            RecalculateSkill();
        }

        void RecalculateSkill()
        {
            SkillDef target = baseSkill;
            int best = -1;
            foreach (var o in overrides) if ((int)o.priority >= best) { best = (int)o.priority; target = o.def; }
            SetSkillInternal(target);
        }
    }
}
