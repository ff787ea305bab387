// Stand-in for the game's entity states: state machines, the base states, the main character state and the state catalog.
using System;
using System.Collections.Generic;
using System.Reflection;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Stun, Vehicle, Death }

    [Serializable]
    public struct SerializableEntityStateType
    {
        public string typeName;
        [NonSerialized] private Type cached;
        static readonly Dictionary<string, Type> resolved = new Dictionary<string, Type>();

        public SerializableEntityStateType(Type stateType) { cached = stateType; typeName = stateType?.FullName; }

        public Type stateType
        {
            get { return cached ?? Resolve(typeName); }
            // The setter stores the full name of any type given, whereas the game stores the
            // assembly-qualified name and only for EntityState subclasses.
            set { cached = value; typeName = value?.FullName; }
        }

        /// <summary>A state type by full name, or by a short name unique among the loaded assemblies' states.</summary>
        static Type Resolve(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (resolved)
            {
                if (resolved.TryGetValue(name, out var hit)) return hit;
                var matches = new List<Type>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                    foreach (var c in types)
                        if (c != null && (c.FullName == name || c.Name == name) && typeof(EntityState).IsAssignableFrom(c)) matches.Add(c);
                }
                var t = matches.Find(c => c.FullName == name) ?? (matches.Count == 1 ? matches[0] : null);
                if (t != null) resolved[name] = t;
                return t;
            }
        }

        public override string ToString() => stateType?.Name ?? typeName ?? "(none)";
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public static EntityState Instantiate(Type stateType) => EntityStateCatalog.InstantiateState(stateType);
        public static EntityState Instantiate(SerializableEntityStateType serializableStateType) => EntityStateCatalog.InstantiateState(serializableStateType);

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() { fixedAge += Time.fixedDeltaTime; }
        public virtual void Update() { age += Time.deltaTime; }
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        /// <summary>
        /// Every state counts as having authority in this stub, whereas the game answers from the
        /// object's network authority.
        /// </summary>
        public bool isAuthority => true;
        public T GetComponent<T>() where T : Component => outer ? outer.GetComponent<T>() : null;

        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public Transform GetModelTransform()
        {
            var ml = modelLocator;
            return ml ? ml.modelTransform : null;
        }

        public Animator GetModelAnimator()
        {
            var t = GetModelTransform();
            if (!t) return null;
            var a = t.GetComponent<Animator>();
            return a ? a : t.GetComponentInChildren<Animator>();
        }

        public ChildLocator GetModelChildLocator()
        {
            var t = GetModelTransform();
            return t ? t.GetComponent<ChildLocator>() : null;
        }

        public Ray GetAimRay()
        {
            var ib = inputBank;
            if (ib) return new Ray(ib.aimOrigin, ib.aimDirection);
            return new Ray(transform.position, transform.forward);
        }

        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;

        public void PlayAnimation(string layerName, string animationStateName)
        {
            var anim = GetModelAnimator();
            if (anim) anim.Play(animationStateName, anim.GetLayerIndex(layerName));
        }

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
            var anim = GetModelAnimator();
            if (!anim) return;
            // The rate here is one over the duration, whereas the game first plays the state,
            // reads its clip length and sets the rate to that length divided by the duration.
            if (!string.IsNullOrEmpty(playbackRateParam)) anim.SetFloat(playbackRateParam, duration > 0f ? 1f / duration : 1f);
            anim.Play(animationStateName, anim.GetLayerIndex(layerName));
        }

        /// <summary>
        /// The crossfade duration is ignored and the state starts at once, whereas the game
        /// crossfades into it over that time.
        /// </summary>
        public void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
            => PlayAnimation(layerName, animationStateName, playbackRateParam, duration);

        /// <summary>
        /// Recoil does nothing in this stub, whereas the game passes it on to the body's camera
        /// target parameters.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }

        public bool RollCrit() => characterBody && characterBody.RollCrit();
    }

    public class BaseState : EntityState
    {
        public float damageStat, critStat, attackSpeedStat = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            var body = characterBody;
            if (!body) return;
            damageStat = body.damage;
            critStat = body.crit;
            attackSpeedStat = body.attackSpeed;
        }
    }

    public class BaseSkillState : BaseState
    {
        /// <summary>The skill whose activation started this state (recorded by GenericSkill.ExecuteIfReady).</summary>
        public GenericSkill activatorSkillSlot;

        public bool IsKeyDownAuthority()
        {
            var sl = skillLocator; var ib = inputBank;
            if (!sl || !ib || !activatorSkillSlot) return false;
            switch (sl.FindSkillSlot(activatorSkillSlot))
            {
                case SkillSlot.Primary: return ib.skill1.down;
                case SkillSlot.Secondary: return ib.skill2.down;
                case SkillSlot.Utility: return ib.skill3.down;
                case SkillSlot.Special: return ib.skill4.down;
                default: return false;
            }
        }
    }

    public class BaseCharacterMain : BaseState
    {
        public Animator modelAnimator;

        public override void OnEnter()
        {
            base.OnEnter();
            modelAnimator = GetModelAnimator();
        }
    }

    /// <summary>The body's main state: moves and jumps from the input bank and executes the skills whose buttons are down.</summary>
    public class GenericCharacterMain : BaseCharacterMain
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            var ib = inputBank;
            if (!isAuthority || !ib || healthComponent && healthComponent.isFrozen) return;   // frozen: no moves, no skills
            Vector3 move = ib.moveVector;
            var motor = characterMotor; var body = characterBody;
            if (motor)
            {
                motor.moveDirection = move;
                // Jumping here only needs the button held while grounded and can repeat every
                // tick, whereas the game spends jumps from the body's max jump count and jumps on
                // the press.
                if (ib.jump.down && motor.isGrounded && body)
                {
                    var v = motor.velocity;
                    motor.velocity = new Vector3(v.x, body.jumpPower, v.z);
                }
            }
            Vector3 face = body && body.aimTimer > 0f ? new Vector3(ib.aimDirection.x, 0f, ib.aimDirection.z) : move;
            if (characterDirection && face != Vector3.zero) characterDirection.moveVector = face;
            if (body) body.isSprinting = ib.sprint.down && move != Vector3.zero;
            var sl = skillLocator;
            if (!sl) return;
            if (ib.skill1.down && sl.primary) sl.primary.ExecuteIfReady();
            if (ib.skill2.down && sl.secondary) sl.secondary.ExecuteIfReady();
            if (ib.skill3.down && sl.utility) sl.utility.ExecuteIfReady();
            if (ib.skill4.down && sl.special) sl.special.ExecuteIfReady();
        }

        public override void OnExit()
        {
            if (characterMotor) characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }
    }

    /// <summary>Main state of machines that only run skills (the "Weapon" machine).</summary>
    public class Idle : EntityState { }

    public class GenericCharacterDeath : BaseState
    {
        public static GameObject voidDeathEffect = Resources.Load<GameObject>("prefabs/effects/VoidDeathEffect");
        /// <summary>
        /// This stub state only blocks lower-priority interrupts, whereas the game's death state
        /// also plays the death animation and removes the body.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Death;
    }

    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 1f;
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Vehicle;
    }

    /// <summary>Aims while the skill button is held and throws projectilePrefab toward the aim point on release.</summary>
    public class AimThrowableBase : BaseSkillState
    {
        public float maxDistance, rayRadius, endpointVisualizerRadiusScale, baseMinimumDuration, projectileBaseSpeed, detonationRadius;
        public GameObject arcVisualizerPrefab, endpointVisualizerPrefab, projectilePrefab;
        public bool setFuse;
        float minimumThrowDuration;
        bool thrown;

        /// <summary>
        /// No arc or endpoint visualizer is created in this stub, unlike the game's aiming state,
        /// which shows both while the button is held.
        /// </summary>
        public override void OnEnter()
        {
            base.OnEnter();
            minimumThrowDuration = baseMinimumDuration / Math.Max(attackSpeedStat, 0.01f);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (thrown || !isAuthority || IsKeyDownAuthority() || fixedAge < minimumThrowDuration) return;
            thrown = true;
            FireProjectile();
            outer.SetNextStateToMain();
        }

        public Vector3 GetAimPoint()
        {
            Ray ray = GetAimRay();
            float dist = maxDistance > 0f ? maxDistance : 1000f;
            if (Physics.Raycast(ray, out RaycastHit hit, dist, LayerIndex.world.mask)) return hit.point;
            return ray.origin + ray.direction * dist;
        }

        public void FireProjectile()
        {
            if (!projectilePrefab) return;
            Ray ray = GetAimRay();
            Vector3 velocity = RoR2.Projectile.ProjectileManager.BallisticVelocity(ray.origin, GetAimPoint(), projectileBaseSpeed);
            RoR2.Projectile.ProjectileManager.Fire(projectilePrefab, ray.origin, velocity, gameObject, GetTeam(), damageStat, RollCrit());
        }
    }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state { get; private set; }
        public EntityState nextState { get; private set; }
        public bool destroying;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            if (!gameObject) return null;
            foreach (var m in gameObject.GetComponents<EntityStateMachine>()) if (m.customName == customName) return m;
            return null;
        }

        void Start()
        {
            if (state != null || nextState != null) return;
            var initial = EntityStateCatalog.InstantiateState(initialStateType) ?? NewMainState();
            SetState(initial);
        }

        void FixedUpdate()
        {
            if (nextState != null) SetState(nextState);
            state?.FixedUpdate();
        }

        void Update()
        {
            if (nextState != null) SetState(nextState);
            state?.Update();
        }

        void OnDestroy()
        {
            destroying = true;
            state?.OnExit();
            state = null;
        }

        EntityState NewMainState()
        {
            var s = EntityStateCatalog.InstantiateState(mainStateType);
            if (s != null) return s;
            return customName == "Body" ? new GenericCharacterMain() : new Idle();
        }

        public void SetNextState(EntityState newNextState)
        {
            if (newNextState == null) return;
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain() => SetNextState(NewMainState());

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            var current = nextState ?? state;
            return current == null || interruptPriority >= current.GetMinimumInterruptPriority();
        }

        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority)) return false;
            SetNextState(newNextState);
            return true;
        }

        /// <summary>Applies a state at once: the old state's OnExit, then the new state's OnEnter.</summary>
        public void SetState(EntityState newState)
        {
            if (newState == null) return;
            newState.outer = this;
            state?.OnExit();
            nextState = null;
            state = newState;
            newState.OnEnter();
        }
    }

    public static class EntityStateCatalog
    {
        /// <summary>Stand-in: the state types registered by content loading.</summary>
        public static readonly List<Type> stateTypes = new List<Type>();

        public static void Register(Type stateType)
        {
            if (stateType != null && !stateTypes.Contains(stateType)) stateTypes.Add(stateType);
        }

        /// <summary>Stand-in: called by content loading with every content pack's state types.</summary>
        static void StandInLoad(RoR2.ContentManagement.ContentPack all)
        {
            foreach (var t in all.entityStateTypes) Register(t);
        }

        public static EntityState InstantiateState(Type stateType)
        {
            if (stateType == null || !typeof(EntityState).IsAssignableFrom(stateType) || stateType.IsAbstract) return null;
            // Instances are built bare here, whereas the game's catalog also applies each state
            // type's configured field values to every new instance.
            return (EntityState)Activator.CreateInstance(stateType);
        }

        public static EntityState InstantiateState(SerializableEntityStateType serializableStateType) => InstantiateState(serializableStateType.stateType);
    }
}
