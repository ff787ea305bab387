// Stand-in for the game's monster AI (BaseAI, AISkillDriver) and navigation graph types.
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.CharacterAI
{
    public struct SkillDriverEvaluation
    {
        public AISkillDriver dominantSkillDriver;
        public CharacterBody target;
        public float separationSqrMagnitude;
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy }
        public enum MovementType { ChaseMoveTarget, StrafeMovetarget }
        public enum AimType { MoveDirection, AtMoveTarget }
        public enum ButtonPressType { Abstain, Hold, TapContinuous }

        public string customName;
        public SkillSlot skillSlot;
        public SkillDef requiredSkill;
        public bool requireSkillReady, selectionRequiresTargetLoS, ignoreNodeGraph, shouldSprint, shouldTapButton;
        public bool resetCurrentEnemyOnNextDriverSelection, noRepeat, requireEquipmentReady, selectionRequiresOnGround;
        public float minDistance, maxDistance = float.PositiveInfinity, moveInputScale = 1f, driverUpdateTimerOverride = -1f;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType;
        public ButtonPressType buttonPressType;
    }

    // Lives on a master: picks the nearest enemy body, chooses the first skill driver that applies, and drives its body's inputs.
    public class BaseAI : MonoBehaviour
    {
        public enum NavigationType { Mixed }

        public bool fullVision, neverRetaliateFriendlies, isHealer, drawAIPath;
        public float minDistanceFromEnemy, aimVectorDampTime, aimVectorMaxSpeed, enemyAttentionDuration;
        public NavigationType navigationType;
        public Navigation.MapNodeGroup.GraphType desiredSpawnNodeGraphType;
        public EntityStateMachine stateMachine;
        public SerializableEntityStateType scanState;
        public Vector3 desiredAimDirection;
        public SkillDriverEvaluation skillDriverEvaluation;
        public CharacterBody currentEnemy;
        float driverTimer;
        int tick;

        public CharacterMaster master => GetComponent<CharacterMaster>();
        public CharacterBody body => master ? master.GetBody() : null;

        public void FixedUpdate()
        {
            var self = body;
            if (!self) return;
            tick++;
            driverTimer -= Time.fixedDeltaTime;
            if (driverTimer <= 0f)
            {
                currentEnemy = FindNearestEnemy(self);
                skillDriverEvaluation = EvaluateSkillDrivers();
                var d = skillDriverEvaluation.dominantSkillDriver;
                driverTimer = d && d.driverUpdateTimerOverride >= 0f ? d.driverUpdateTimerOverride : 0.2f;
            }
            Drive(self, skillDriverEvaluation);
        }

        CharacterBody FindNearestEnemy(CharacterBody self)
        {
            CharacterBody best = null;
            float bestSqr = float.PositiveInfinity;
            var team = self.teamComponent ? self.teamComponent.teamIndex : TeamIndex.None;
            foreach (var other in CharacterBody.readOnlyInstancesList)
            {
                if (!other || other == self || !other.healthComponent || !other.healthComponent.alive) continue;
                if (other.teamComponent && other.teamComponent.teamIndex == team) continue;
                float sqr = (other.transform.position - self.transform.position).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = other; }
            }
            return best;
        }

        public SkillDriverEvaluation EvaluateSkillDrivers()
        {
            var self = body;
            var current = new SkillDriverEvaluation { target = currentEnemy, separationSqrMagnitude = float.PositiveInfinity };
            if (!self) return current;
            var hc = self.healthComponent;
            float healthFraction = hc && hc.fullHealth > 0f ? hc.health / hc.fullHealth : 1f;
            foreach (var driver in GetComponents<AISkillDriver>())
            {
                if (!driver) continue;
                var result = EvaluateSingleSkillDriver(in current, driver, healthFraction);
                if (result.HasValue) return result.Value;
            }
            return current;
        }

        protected virtual SkillDriverEvaluation? EvaluateSingleSkillDriver(in SkillDriverEvaluation currentSkillDriverEvaluation, AISkillDriver aiSkillDriver, float myHealthFraction)
        {
            // myHealthFraction is never read in this stub, so no driver is filtered by the body's
            // health. The game's skill drivers also carry user health fraction limits that are
            // checked here.
            var self = body;
            var target = currentSkillDriverEvaluation.target;
            if (!self || !target) return null;
            if (aiSkillDriver.noRepeat && skillDriverEvaluation.dominantSkillDriver == aiSkillDriver) return null;
            var skill = SkillIn(self, aiSkillDriver.skillSlot);
            if (aiSkillDriver.skillSlot != SkillSlot.None && !skill) return null;
            if (aiSkillDriver.requiredSkill && (!skill || skill.skillDef != aiSkillDriver.requiredSkill)) return null;
            if (aiSkillDriver.requireSkillReady && skill && !skill.IsReady()) return null;
            if (aiSkillDriver.requireEquipmentReady && (!self.inventory || self.inventory.currentEquipmentIndex == EquipmentIndex.None)) return null;
            if (aiSkillDriver.selectionRequiresOnGround && !(self.characterMotor && self.characterMotor.isGrounded)) return null;
            Vector3 between = target.transform.position - self.transform.position;
            float sqr = between.sqrMagnitude;
            if (sqr < aiSkillDriver.minDistance * aiSkillDriver.minDistance || sqr > aiSkillDriver.maxDistance * aiSkillDriver.maxDistance) return null;
            if (aiSkillDriver.selectionRequiresTargetLoS && sqr > 0f
                && Physics.Raycast(new Ray(self.corePosition, between), out var hit, Mathf.Sqrt(sqr), LayerIndex.world.mask)) return null;
            return new SkillDriverEvaluation { dominantSkillDriver = aiSkillDriver, target = target, separationSqrMagnitude = sqr };
        }

        static GenericSkill SkillIn(CharacterBody self, SkillSlot slot)
        {
            var locator = self.skillLocator;
            if (!locator) return null;
            switch (slot)
            {
                case SkillSlot.Primary: return locator.primary;
                case SkillSlot.Secondary: return locator.secondary;
                case SkillSlot.Utility: return locator.utility;
                case SkillSlot.Special: return locator.special;
                default: return null;
            }
        }

        void Drive(CharacterBody self, SkillDriverEvaluation evaluation)
        {
            var bank = self.GetComponent<InputBankTest>();
            if (!bank) return;
            var target = evaluation.target;
            var driver = target ? evaluation.dominantSkillDriver : null;
            bool press = driver && (driver.buttonPressType == AISkillDriver.ButtonPressType.Hold
                || (driver.buttonPressType == AISkillDriver.ButtonPressType.TapContinuous && tick % 2 == 0));
            SkillSlot slot = driver ? driver.skillSlot : SkillSlot.None;
            bank.skill1.PushState(press && slot == SkillSlot.Primary);
            bank.skill2.PushState(press && slot == SkillSlot.Secondary);
            bank.skill3.PushState(press && slot == SkillSlot.Utility);
            bank.skill4.PushState(press && slot == SkillSlot.Special);
            bank.sprint.PushState(driver && driver.shouldSprint);
            if (!driver) { bank.moveVector = Vector3.zero; return; }

            Vector3 toTarget = target.transform.position - self.transform.position;
            toTarget.y = 0f;
            Vector3 flat = toTarget.normalized;
            Vector3 move = Vector3.zero;
            // Chasing heads straight at the target across the flat. The game's AI instead follows
            // its node graph unless a driver sets ignoreNodeGraph.
            if (driver.movementType == AISkillDriver.MovementType.ChaseMoveTarget)
                move = toTarget.magnitude > minDistanceFromEnemy ? flat : Vector3.zero;
            else if (driver.movementType == AISkillDriver.MovementType.StrafeMovetarget)
                move = new Vector3(-flat.z, 0f, flat.x);
            bank.moveVector = move * driver.moveInputScale;
            Vector3 aim = driver.aimType == AISkillDriver.AimType.MoveDirection && move != Vector3.zero ? move : (target.corePosition - self.corePosition);
            if (aim != Vector3.zero) bank.aimDirection = desiredAimDirection = aim.normalized;
        }
    }
}

namespace RoR2.Navigation
{
    public class MapNodeGroup : MonoBehaviour
    {
        public enum GraphType { Ground }
    }
}
