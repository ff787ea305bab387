/*
 * Runs the MEL-T body's per-frame behaviour. In Update, the grounded body with effective authority
 * can start one of three taunt states from configured keys. In FixedUpdate, the heat buff stack is
 * pinned, drained or turned into overheat, while the shield, high-heat and overheat visuals follow
 * health and buff state. SwitchSkills flips switchState and swaps the body between two skill sets,
 * trail colours, crosshairs and equipment slots. The static SkillDef fields are shared by every
 * instance and are filled from MELTSurvivor. characterBody and childLocator must be assigned
 * before Update and FixedUpdate run, since both read them directly.
 */
using R2API;
using RoR2;
using RoR2.Skills;
using UnityEngine;
using EntityStates;
using UnityEngine.Networking;

namespace MELTComponents
{
    public class MelTComponent : MonoBehaviour
    {

        public ChildLocator childLocator;
        /// <summary>
        /// Found lazily in Update by the custom name "Body" and cached; every taunt interrupt is
        /// sent to this machine.
        /// </summary>
        private EntityStateMachine mainEntityStateMachine;
        public CharacterBody characterBody;

        /// <summary>
        /// These are static, so one set of definitions serves every instance. meltPrimary maps to
        /// laserPrimary, and bombPrimary maps to laserBigPrimary, as the primary used while
        /// switchState is true.
        /// </summary>
        public static SkillDef meltPrimary;
        public static SkillDef laserPrimary;
        public static SkillDef mainSecondary;
        public static SkillDef altSecondary;
        public static SkillDef mainUtility;
        public static SkillDef altUtility;

        public static SkillDef bombPrimary;
        public static SkillDef laserBigPrimary;

        /// <summary>
        /// False means the main kit: red trail and no overrides. SwitchSkills toggles this before
        /// applying a kit, so true means the laser primary, altSecondary and altUtility are
        /// overridden in.
        /// </summary>
        public bool switchState = false;
        /// <summary>
        /// Flipped on every FixedUpdate while overheated, so heat drains by one stack every second
        /// tick.
        /// </summary>
        public bool decreaseHeat = false;

        public bool useChargePrimary = false;

        //shield animation stuff
        public bool shielded = true;

        /// <summary>
        /// Starts at -1 and is not changed in this class; the charge crosshair built in
        /// SwitchSkills gets a reference to this component.
        /// </summary>
        public float chargeFrac = -1;

        public void Awake()
        {
            // This overrides the field's true initializer, so the first FixedUpdate with shield or
            // barrier above zero turns the overlay on.
            shielded = false;
            // Each static is filled only while it is null, so later instances keep whatever
            // definitions an earlier one stored.
            if (meltPrimary == null)
            {
                meltPrimary = MELTPlugin.MELTSurvivor.primary1;
            }
            if (laserPrimary == null)
            {
                laserPrimary = MELTPlugin.MELTSurvivor.primary2;
            }
            if (bombPrimary == null)
            {
                bombPrimary = MELTPlugin.MELTSurvivor.primaryAlt1;
            }
            if (laserBigPrimary == null)
            {
                laserBigPrimary = MELTPlugin.MELTSurvivor.primaryAlt2;
            }
            if (mainSecondary == null)
            {
                mainSecondary = MELTPlugin.MELTSurvivor.secondary1;
            }
            if (altSecondary == null)
            {
                altSecondary = MELTPlugin.MELTSurvivor.secondary2;
            }
            if (mainUtility == null)
            {
                mainUtility = MELTPlugin.MELTSurvivor.utility1;
            }
            if (altUtility == null)
            {
                altUtility = MELTPlugin.MELTSurvivor.utility2;
            }
        }

        public void Update()
        {
            // Taunt keys are read only on the instance with effective authority and only while
            // grounded; a press made in the air is dropped, not queued.
            if (characterBody.hasEffectiveAuthority && characterBody.characterMotor.isGrounded)
            {
                if (!mainEntityStateMachine)
                {
                    // Looked up once and then cached; the ! test uses Unity's null check, so a
                    // destroyed machine is searched for again.
                    mainEntityStateMachine = EntityStateMachine.FindByCustomName(characterBody.gameObject, "Body");
                }
                if (Input.GetKeyDown(MELTPlugin.MELTSurvivor.pointDownKeybind.Value))
                {
                    // Each key builds a new state instance and hands it to the machine as an
                    // interrupt at Skill priority.
                    mainEntityStateMachine.SetInterruptState(EntityState.Instantiate(new SerializableEntityStateType(typeof(EntityStates.MelTTaunts.PointDown))), InterruptPriority.Skill);
                }
                if (Input.GetKeyDown(MELTPlugin.MELTSurvivor.sitKeybind.Value))
                {
                    mainEntityStateMachine.SetInterruptState(EntityState.Instantiate(new SerializableEntityStateType(typeof(EntityStates.MelTTaunts.Sit))), InterruptPriority.Skill);
                }
                if (Input.GetKeyDown(MELTPlugin.MELTSurvivor.thonkKeybind.Value))
                {
                    mainEntityStateMachine.SetInterruptState(EntityState.Instantiate(new SerializableEntityStateType(typeof(EntityStates.MelTTaunts.Thonk))), InterruptPriority.Skill);
                }
            }
        }

        public void FixedUpdate()
        {
            // The overlay is only touched while the MainModel child is active; a hidden model
            // leaves shielded unchanged.
            if (characterBody.healthComponent && childLocator && childLocator.FindChild("MainModel").gameObject.activeSelf)
            {
                //visible shields check
                if (MELTPlugin.MELTSurvivor.disableShieldOverlay.Value || (shielded && (characterBody.healthComponent.shield <= 0 && characterBody.healthComponent.barrier <= 0)))
                {
                    // The overlay goes off when the config disables it, or when it was on and both
                    // shield and barrier have reached zero. The shielded flag keeps SetActive from
                    // running on every tick.
                    childLocator.FindChild("Shielding").gameObject.SetActive(false);
                    shielded = false;
                }
                else if (!shielded && (characterBody.healthComponent.shield > 0 || characterBody.healthComponent.barrier > 0))
                {
                    // Shown again once shield or barrier rises above zero, unless the config
                    // disables it, which the branch above catches first.
                    childLocator.FindChild("Shielding").gameObject.SetActive(true);
                    shielded = true;
                }
            }
            // Local copy of the heat stack count. The scepter loops keep it in step with each buff
            // they add or remove, so the checks below see the new total.
            var heatCount = characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex);
            // With the scepter buff and no overheat, heat is pinned to exactly 75 stacks each
            // tick: 90 stacks lose 15, and 40 stacks gain 35. Once overheated, the pin stops and
            // the drain below runs instead.
            if (characterBody.HasBuff(MELTPlugin.MELTSurvivor.scepterBuffIndex))
            {
                if (!characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex))
                {
                    while (heatCount > 75)
                    {
                        characterBody.RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        heatCount--;
                    }
                    while (heatCount < 75)
                    {
                        characterBody.AddBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        heatCount++;
                    }
                }
            }

            // High-heat particles start at 30 stacks below maxHeat. With maxHeat at 100 they play
            // from 70 stacks, so the scepter's 75 keeps them on.
            if (heatCount >= MELTPlugin.MELTSurvivor.maxHeat.Value - 30)
            {
                if (childLocator.FindChild("HighHeatParticle"))
                {
                    if (!childLocator.FindChild("HighHeatParticle").gameObject.activeSelf)
                    {
                        childLocator.FindChild("HighHeatParticle").gameObject.SetActive(true);
                    }
                    // Play and its sound fire only on the tick emission starts, not on every tick
                    // above the threshold.
                    if (!childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting)
                    {
                        childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().Play(true);
                        Util.PlayScaledSound("Play_mage_m1_shoot", base.gameObject, 2f); //pew pew sounds!!!!!
                    }
                }
            }
            else
            {
                if (childLocator.FindChild("HighHeatParticle"))
                {
                    // The cooling sound plays once, on the tick heat drops below the threshold
                    // while particles are still emitting. StopEmitting lets live particles finish.
                    if (childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting)
                    {
                        Util.PlayScaledSound("Play_mage_m2_iceSpear_shoot", base.gameObject, 1.5f);
                        childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
                    }
                }
            }

            if (characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex))
            {
                if (!childLocator.FindChild("OverheatParticle").gameObject.activeSelf)
                {
                    childLocator.FindChild("OverheatParticle").gameObject.SetActive(true);
                }
                if (childLocator.FindChild("OverheatParticle"))
                {
                    if (!childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting)
                    {
                        childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().Play(true);
                    }
                }
                // While heat remains, decreaseHeat flips each tick and a stack is removed only
                // when it flips to false, so 10 stacks take 20 fixed ticks. Each removal also adds
                // another timed overheat buff of overheatTimer.Value.
                if (heatCount > 0)
                {
                    decreaseHeat = !decreaseHeat;
                    if (!decreaseHeat)
                    {
                        characterBody.RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        characterBody.AddTimedBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex, MELTPlugin.MELTSurvivor.overheatTimer.Value);
                    }
                }
            }
            else
            {
                // Reaching maxHeat without overheat removes one stack and adds the timed overheat
                // buff, so the next tick takes the draining branch above.
                if (heatCount >= MELTPlugin.MELTSurvivor.maxHeat.Value)
                {
                    characterBody.RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                    characterBody.AddTimedBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex, MELTPlugin.MELTSurvivor.overheatTimer.Value);
                }
                else
                {
                    if (childLocator.FindChild("OverheatParticle"))
                    {
                        if (childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting)
                        {
                            childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
                        }
                    }
                }
            }
            // Bloom is the heat count over maxHeat, minus 0.3, counted fresh after this tick's
            // changes. With maxHeat at 100, 80 stacks give 0.5 and 0 stacks give -0.3.
            characterBody.SetSpreadBloom((float)characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) / MELTPlugin.MELTSurvivor.maxHeat.Value - 0.3f, false);
        }

        /// <summary>
        /// Repeats Awake's fill-in of any static definition still null, so the comparisons below
        /// use MELTSurvivor's current ones. It then toggles switchState and applies the kit that
        /// switchState now names.
        /// </summary>
        public void SwitchSkills()
        {
            if (meltPrimary == null)
            {
                meltPrimary = MELTPlugin.MELTSurvivor.primary1;
            }
            if (laserPrimary == null)
            {
                laserPrimary = MELTPlugin.MELTSurvivor.primary2;
            }
            if (bombPrimary == null)
            {
                bombPrimary = MELTPlugin.MELTSurvivor.primaryAlt1;
            }
            if (laserBigPrimary == null)
            {
                laserBigPrimary = MELTPlugin.MELTSurvivor.primaryAlt2;
            }
            if (mainSecondary == null)
            {
                mainSecondary = MELTPlugin.MELTSurvivor.secondary1;
            }
            if (altSecondary == null)
            {
                altSecondary = MELTPlugin.MELTSurvivor.secondary2;
            }
            if (mainUtility == null)
            {
                mainUtility = MELTPlugin.MELTSurvivor.utility1;
            }
            if (altUtility == null)
            {
                altUtility = MELTPlugin.MELTSurvivor.utility2;
            }
            switchState = !switchState;
            if (characterBody)
            {
                // The equipment slot changes only on the server: slot 0 when switchState is true,
                // slot 1 when it is false.
                if (characterBody.inventory && NetworkServer.active)
                {
                    if (switchState)
                    {
                        characterBody.inventory.SetActiveEquipmentSlot(0);
                    }
                    else
                    {
                        characterBody.inventory.SetActiveEquipmentSlot(1);
                    }
                }

                if (!switchState)
                {
                    // Back to the main kit: red trail and particles on, blue off.
                    childLocator.FindChild("RedTrail").gameObject.GetComponent<TrailRenderer>().emitting = true;
                    childLocator.FindChild("BlueTrail").gameObject.GetComponent<TrailRenderer>().emitting = false;
                    childLocator.FindChild("RedTrail").gameObject.GetComponent<ParticleSystem>().Play(true);
                    childLocator.FindChild("BlueTrail").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);

                    // skillDef is the current, possibly overridden, definition, so each pair is
                    // matched by either member. A primary in neither pair is left alone.
                    if (characterBody.skillLocator.primary.skillDef == meltPrimary || characterBody.skillLocator.primary.skillDef == laserPrimary)
                    {
                        characterBody.skillLocator.primary.UnsetSkillOverride(characterBody.skillLocator.primary, laserPrimary, GenericSkill.SkillOverridePriority.Replacement);
                    }
                    else if (characterBody.skillLocator.primary.skillDef == bombPrimary || characterBody.skillLocator.primary.skillDef == laserBigPrimary)
                    {
                        characterBody.skillLocator.primary.UnsetSkillOverride(characterBody.skillLocator.primary, laserBigPrimary, GenericSkill.SkillOverridePriority.Replacement);
                    }

                    //swap back secondary/utility
                    var skillLocatorComponent = base.gameObject.GetComponent<SkillLocator>();
                    // Stock and recharge time are saved and written back around each override
                    // change, so the slot keeps its charges and cooldown progress across the swap.
                    float timerHolder = skillLocatorComponent.secondary.rechargeStopwatch;
                    int stockHolder = skillLocatorComponent.secondary.stock;
                    // Secondary and utility use Loadout priority and the primary uses Replacement;
                    // each Unset here names the same definition and priority as its matching Set
                    // below.
                    characterBody.skillLocator.secondary.UnsetSkillOverride(characterBody.skillLocator.secondary, altSecondary, GenericSkill.SkillOverridePriority.Loadout);
                    skillLocatorComponent.secondary.stock = stockHolder;
                    skillLocatorComponent.secondary.rechargeStopwatch = timerHolder;

                    timerHolder = skillLocatorComponent.utility.rechargeStopwatch;
                    stockHolder = skillLocatorComponent.utility.stock;
                    characterBody.skillLocator.utility.UnsetSkillOverride(characterBody.skillLocator.utility, altUtility, GenericSkill.SkillOverridePriority.Loadout);
                    skillLocatorComponent.utility.stock = stockHolder;
                    skillLocatorComponent.utility.rechargeStopwatch = timerHolder;
                }
                else
                {
                    // Switching to the alternate kit: blue trail and particles on, red off.
                    childLocator.FindChild("BlueTrail").gameObject.GetComponent<TrailRenderer>().emitting = true;
                    childLocator.FindChild("RedTrail").gameObject.GetComponent<TrailRenderer>().emitting = false;
                    childLocator.FindChild("BlueTrail").gameObject.GetComponent<ParticleSystem>().Play(true);
                    childLocator.FindChild("RedTrail").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);

                    // The crosshair instance of an earlier switch goes; the body's own prefab stays.
                    if (characterBody.crosshairPrefab != MELTPlugin.MELTSurvivor.laserCrosshair)
                    {
                        UnityEngine.Object.Destroy(characterBody.crosshairPrefab);
                    }
                    // Same pair matching as in the main branch; a primary from the melt pair gets
                    // a plain copy of the laser crosshair.
                    if (characterBody.skillLocator.primary.skillDef == meltPrimary || characterBody.skillLocator.primary.skillDef == laserPrimary)
                    {
                        characterBody.skillLocator.primary.SetSkillOverride(characterBody.skillLocator.primary, laserPrimary, GenericSkill.SkillOverridePriority.Replacement);
                        characterBody.crosshairPrefab = UnityEngine.Object.Instantiate(MELTPlugin.MELTSurvivor.laserCrosshair);
                    }
                    else if (characterBody.skillLocator.primary.skillDef == bombPrimary || characterBody.skillLocator.primary.skillDef == laserBigPrimary)
                    {
                        characterBody.skillLocator.primary.SetSkillOverride(characterBody.skillLocator.primary, laserBigPrimary, GenericSkill.SkillOverridePriority.Replacement);
                        GameObject prefab;
                        // The copied charge crosshair gets this component as its rotator's target
                        // before it becomes the body's crosshair.
                        prefab = UnityEngine.Object.Instantiate(MELTPlugin.MELTSurvivor.chargeCrosshair);
                        prefab.GetComponent<MELTChargeRotator>().target = this;
                        characterBody.crosshairPrefab = prefab;
                    }

                    //swap secondary/utility
                    var skillLocatorComponent = base.gameObject.GetComponent<SkillLocator>();
                    // Same save and restore of stock and recharge time as in the main branch.
                    float timerHolder = skillLocatorComponent.secondary.rechargeStopwatch;
                    int stockHolder = skillLocatorComponent.secondary.stock;
                    characterBody.skillLocator.secondary.SetSkillOverride(characterBody.skillLocator.secondary, altSecondary, GenericSkill.SkillOverridePriority.Loadout);
                    skillLocatorComponent.secondary.stock = stockHolder;
                    skillLocatorComponent.secondary.rechargeStopwatch = timerHolder;

                    timerHolder = skillLocatorComponent.utility.rechargeStopwatch;
                    stockHolder = skillLocatorComponent.utility.stock;
                    characterBody.skillLocator.utility.SetSkillOverride(characterBody.skillLocator.utility, altUtility, GenericSkill.SkillOverridePriority.Loadout);
                    skillLocatorComponent.utility.stock = stockHolder;
                    skillLocatorComponent.utility.rechargeStopwatch = timerHolder;
                }
            }
        }

    }
}
