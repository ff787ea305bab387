// Stand-in for the game's own entity states whose static values and instances the mod borrows.
using RoR2;
using UnityEngine;

namespace EntityStates.Toolbot
{
    /// <summary>
    /// Only the static values are real members here, so entering this state runs no dash, whereas
    /// the game's ToolbotDash moves the body forward and checks for impacts.
    /// </summary>
    public class ToolbotDash : BaseCharacterMain
    {
        public static string startSoundString = "Play_dash_start";
        public static string endSoundString = "Play_dash_end";
        public static string impactSoundString = "Play_dash_impact";
        public static GameObject impactEffectPrefab;
        public static float upwardForceMagnitude = 1000f;
        public static float awayForceMagnitude = 500f;
        public static float hitPauseDuration = 0.05f;
        public static float recoilAmplitude = 1f;
        public static float massThresholdForKnockback = 200f;
    }

    /// <summary>A dash that struck a heavy target: damages and pushes the victim, then returns to main.</summary>
    public class ToolbotDashImpact : BaseCharacterMain
    {
        public HealthComponent victimHealthComponent;
        public Vector3 idealDirection;
        public float damageBoostFromSpeed = 1f;
        public bool isCrit;
        const float damageCoefficient = 2f, knockbackForce = 500f, duration = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor) characterMotor.velocity = Vector3.zero;
            if (!victimHealthComponent) return;
            victimHealthComponent.TakeDamage(new DamageInfo
            {
                damage = damageCoefficient * damageStat * damageBoostFromSpeed,
                force = idealDirection * knockbackForce,
                attacker = gameObject,
                inflictor = gameObject,
                crit = isCrit,
                procCoefficient = 1f,
                position = victimHealthComponent.transform.position,
            });
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration) outer.SetNextStateToMain();
        }

        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }

    public class AimStunDrone : AimThrowableBase
    {
        public static string enterSoundString = "Play_aim_throw_enter";
        public static string exitSoundString = "Play_aim_throw_exit";
    }

    public class RecoverAimStunDrone : BaseState
    {
        public static GameObject muzzleEffectPrefab;
    }

    public class FireBuzzsaw : BaseSkillState
    {
        public static GameObject impactEffectPrefab;
        public static string impactSoundString = "Play_buzzsaw_impact";
    }
}

namespace EntityStates.Mage.Weapon
{
    public class Flamethrower : BaseSkillState
    {
        public static string startAttackSoundString = "Play_flamethrower_start";
        public static string endAttackSoundString = "Play_flamethrower_end";
    }
}

namespace EntityStates.GolemMonster
{
    public class FireLaser : BaseSkillState
    {
        public static string attackSoundString = "Play_laser_fire";
    }
}

namespace EntityStates.Loader
{
    public class BaseChargeFist : BaseSkillState
    {
        public static string enterSFXString = "Play_charge_enter";
        public static string endChargeLoopSFXString = "Play_charge_loop_end";
    }
}

namespace EntityStates.NullifierMonster
{
    public class DeathState : GenericCharacterDeath
    {
        public static GameObject deathPreExplosionVFX = Resources.Load<GameObject>("prefabs/effects/NullifierPreDeathVFX");
        public static GameObject deathExplosionEffect = Resources.Load<GameObject>("prefabs/effects/NullifierDeathExplosion");
    }
}

namespace EntityStates.TitanMonster
{
    public class DeathState : GenericCharacterDeath
    {
        public static float duration = 2f;
    }
}

namespace EntityStates.AI.Walker
{
    /// <summary>The AI machine's scanning state; the AI's decisions are made by its BaseAI.</summary>
    public class Wander : EntityState { }
}
