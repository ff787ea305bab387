/*
 * Adds a playable survivor and an AI-controlled copy of it to the game through BepInEx and R2API.
 * The constructor registers network messages and unlockables. Awake detects optional plugins and
 * loads the asset bundle. It then builds crosshairs, the body prefab, states, the survivor with
 * its skills, buffs, skins and item displays, and the AI master, each step reading static prefabs
 * or SkillDefs set by an earlier one. Last, Awake hooks the game to change stats for heat,
 * overheat and frost, freeze heavily frosted bodies, adjust this body's crosshair and shield
 * overlay, and, on the server, spawn an unlock interactible or the invader, chosen by the static
 * readyToInvade flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Skills;
using RoR2.UI;
using RoR2.Projectile;
using KinematicCharacterController;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using R2API;
using R2API.Utils;
using R2API.Networking;
using R2API.Networking.Interfaces;
using MELTPlugin.Achievements;
using MELTComponents;

namespace MELTPlugin
{
    /// <summary>
    /// The only hard dependency is R2API. The soft ones only make those plugins load first when
    /// present, and Awake checks for each one before any code touches its types. The network
    /// attribute requires every player to run this plugin at the same version, so the message types
    /// registered in the constructor and the network prefabs spawned by the hooks exist on all
    /// peers.
    /// </summary>
    [BepInDependency("com.bepis.r2api")]
    [BepInDependency("com.ThinkInvisible.ClassicItems", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.KomradeSpectre.Aetherium", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.Sivelos.SivsItems", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.K1454.SupplyDrop", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.SyneRel.ChampionsRingClassModule", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.TeamMoonstorm.Starstorm2", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency("com.DestroyedClone.AncientScepter", BepInDependency.DependencyFlags.SoftDependency)]

    [R2APISubmoduleDependency(nameof(LanguageAPI), nameof(PrefabAPI), nameof(SurvivorAPI), nameof(LoadoutAPI), nameof(ItemAPI), nameof(DifficultyAPI), nameof(BuffAPI), nameof(EffectAPI), nameof(NetworkingAPI), nameof(ResourcesAPI))]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]
    [BepInPlugin(MODUID, "MELTPlugin", "1.0.2")]
    public class MELTSurvivor : BaseUnityPlugin
    {
        /// <summary>
        /// Plugin GUID used by the BepInPlugin attribute below; being a const lets it appear as an
        /// attribute argument.
        /// </summary>
        public const string MODUID = "SyneRel.NemesisMulT";

        /// <summary>
        /// Body prefab, cloned from the vanilla Commando body in CreatePrefab. CreateSkins,
        /// RegisterCharacter, every skill setup method and CreateDoppelganger read it, so
        /// CreatePrefab has to run before all of them; until then the field is null.
        /// </summary>
        public static GameObject characterPrefab;
        /// <summary>
        /// Character-select display built in RegisterCharacter. CreateSkins writes the body model's
        /// renderer infos onto it, so RegisterCharacter must run before CreateSkins, which is the
        /// order Awake uses.
        /// </summary>
        public static GameObject characterDisplay;
        /// <summary>
        /// AI master prefab from CreateDoppelganger. The SceneDirector hook instantiates it to
        /// spawn the invader, and its bodyPrefab points at characterPrefab.
        /// </summary>
        public static GameObject doppelganger;

        /// <summary>
        /// Primary SkillDefs kept in statics so CreateDoppelganger can bind each AI driver to one
        /// through requiredSkill. They are null until SkillSetup has run, which is why
        /// CreateDoppelganger is called after it.
        /// </summary>
        public static SkillDef primary1;
        public static SkillDef primary2;
        public static SkillDef primaryAlt1;
        public static SkillDef primaryAlt2;

        /// <summary>
        /// Set by SecondarySetup and Secondary2Setup and read by the CRUSH and BURN AI drivers.
        /// </summary>
        public static SkillDef secondary1;
        public static SkillDef secondary2;

        /// <summary>
        /// Set by UtilitySetup and Utility2Setup and read by the two utility AI drivers.
        /// </summary>
        public static SkillDef utility1;
        public static SkillDef utility2;

        /// <summary>
        /// First set of canister projectiles and the children they release on impact, built in
        /// CreateFireCan and CreateSuccCan. The canisters are clones of the vanilla cryo canister
        /// whose impact explosion fires one child: blastFlames for the explosive one, succBomb for
        /// the implosive one.
        /// </summary>
        public static GameObject explosiveCanister;
        public static GameObject implosiveCanister;
        public static GameObject explosiveCanisterGhost;
        public static GameObject implosiveCanisterGhost;
        public static GameObject blastFlames;
        public static GameObject succBomb;

        /// <summary>
        /// Second, stronger set from the Big variants. These canisters reuse the ghost prefabs of
        /// the first set, so CreateFireCan and CreateSuccCan must run first, as
        /// CreateCanisterPrefab orders them.
        /// </summary>
        public static GameObject explosiveCanister2;
        public static GameObject implosiveCanister2;
        public static GameObject explosiveCanisterGhost2;
        public static GameObject implosiveCanisterGhost2;
        public static GameObject blastFlames2;
        public static GameObject succBomb2;

        /// <summary>
        /// Tracers built in CreateLaserPrefab with line widths 0.6, 0.75 and 1.2 for the main, big
        /// and huge ones; ventBlast comes from CreateCanisterPrefab instead.
        /// </summary>
        public static GameObject laserTracerMain;
        public static GameObject laserTracerMainBig;
        public static GameObject hugeLaserTracerMain;
        public static GameObject hugeLaserImpact;
        public static GameObject ventBlast;

        /// <summary>
        /// Muzzle and impact effects, each in a full and a lightweight version; CreateLaserPrefab
        /// registers all four with EffectAPI.
        /// </summary>
        public static GameObject laserParticles;
        public static GameObject laserParticlesLight;
        public static GameObject laserImpactParticles;
        public static GameObject laserImpactParticlesLight;

        /// <summary>
        /// laserCrosshair is the body's default crosshair, so CreateCrosshair runs before
        /// CreatePrefab; chargeCrosshair is derived from it. Both stay null if CreateCrosshair
        /// catches an exception before assigning them.
        /// </summary>
        public static GameObject laserCrosshair;
        public static GameObject chargeCrosshair;

        /// <summary>
        /// Buff indices returned by BuffAPI.Add in CreateHeatBuff. The hooks installed at the end
        /// of Awake read them on every call, and CreateHeatBuff runs before those hooks are
        /// installed, so the indices are set by the time any hook fires.
        /// </summary>
        public static BuffIndex heatBuffIndex;
        public static BuffIndex overheatBuffIndex;
        public static BuffIndex frostBuffIndex;
        public static BuffIndex scepterBuffIndex;

        /// <summary>
        /// A config file of its own rather than the plugin's default Config, created by the static
        /// initializer so it exists before the Bind calls below. The true argument saves it as soon
        /// as it is created. The path is joined with a backslash separator.
        /// </summary>
        public static BepInEx.Configuration.ConfigFile CustomConfigFile = new BepInEx.Configuration.ConfigFile(BepInEx.Paths.ConfigPath + "\\SyneRel.MELTConfig.cfg", true);

        /// <summary>
        /// In this file maxHeat is read only into the passive description text.
        /// </summary>
        public static ConfigEntry<int> maxHeat = CustomConfigFile.Bind(
            "MELT Config",                      // The section under which your configuration entry will be filed
            "Max Heat",                         // Key of this configuration
            100,                                // Default value
            "Max stacks of heat before overheating."   // Description
        );
        /// <summary>
        /// Read only into the overdrive keyword texts here. Those texts are built once during
        /// Awake, so a changed value shows in the tooltips only after a restart.
        /// </summary>
        public static ConfigEntry<int> overdriveHeat = CustomConfigFile.Bind(
            "MELT Config",                      // The section under which your configuration entry will be filed
            "Overdrive Heat",                   // Key of this configuration
            70,                                 // Default value
            "How many stacks of heat you need to put your abilities into overdrive mode."   // Description
        );
        /// <summary>
        /// Read only into the passive description text here, as the overheat length in seconds.
        /// </summary>
        public static ConfigEntry<float> overheatTimer = CustomConfigFile.Bind(
            "MELT Config",                      // The section under which your configuration entry will be filed
            "Overheat Time",                    // Key of this configuration
            7f,                                 // Default value
            "How many seconds overheat lasts after heat is reduced to 0."   // Description
        );
        public static ConfigEntry<float> configLaserSpeed = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Laser Speed",                         // Key of this configuration
            0.5f,                                // Default value
            "How fast CryoCutter rotates");   // Description
        /// <summary>
        /// Read on every UpdateOverlays call, so unlike the stat entries it is not baked into the
        /// prefab at startup.
        /// </summary>
        public static ConfigEntry<bool> disableShieldOverlay = CustomConfigFile.Bind(
            "MELT Config",                      // The section under which your configuration entry will be filed
            "Disable Custom Shield Overlays",                         // Key of this configuration
            false,                                // Default value
            "Switch custom shield overlay back to vanilla shield overlay");   // Description
        /// <summary>
        /// The stat entries from here to Base Armor are copied into the body prefab once, in
        /// CreatePrefab, so edits take effect on the next game start.
        /// </summary>
        public static ConfigEntry<float> configHealth = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Base Health",                         // Key of this configuration
            85f,                                // Default value
            "");   // Description
        /// <summary>
        /// Per-level growth for max health, paired with Base Health; CreatePrefab copies it into
        /// levelMaxHealth.
        /// </summary>
        public static ConfigEntry<float> configHealthLevel = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Level Health",                         // Key of this configuration
            25.5f,                                // Default value
            "");   // Description
        /// <summary>
        /// Base and level regen are copied into baseRegen and levelRegen in CreatePrefab.
        /// </summary>
        public static ConfigEntry<float> configRegen = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Base Regen",                         // Key of this configuration
            0.3f,                                // Default value
            "");   // Description
        public static ConfigEntry<float> configRegenLevel = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Level Regen",                         // Key of this configuration
            0.06f,                                // Default value
            "");   // Description
        /// <summary>
        /// Shield defaults equal the health defaults, 85 base and 25.5 per level. The
        /// UpdateOverlays hook hides the vanilla shield overlay for this body unless Disable Custom
        /// Shield Overlays is true.
        /// </summary>
        public static ConfigEntry<float> configShield = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Base Shield",                         // Key of this configuration
            85f,                                // Default value
            "");   // Description
        public static ConfigEntry<float> configShieldLevel = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Level Shield",                         // Key of this configuration
            25.5f,                                // Default value
            "");   // Description
        /// <summary>
        /// Base damage is the value that the percentages in the skill texts multiply; e.g. 350% of
        /// the default 11 is 38.5 at the first level.
        /// </summary>
        public static ConfigEntry<float> configDamage = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Base Damage",                         // Key of this configuration
            11f,                                // Default value
            "");   // Description
        public static ConfigEntry<float> configDamageLevel = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Level Damage",                         // Key of this configuration
            2.2f,                                // Default value
            "");   // Description
        /// <summary>
        /// Armor has no per-level entry: CreatePrefab sets levelArmor to 0, so the body keeps this
        /// armor at every level.
        /// </summary>
        public static ConfigEntry<float> configArmor = CustomConfigFile.Bind(
            "MELT Stats Config",                      // The section under which your configuration entry will be filed
            "Base Armor",                         // Key of this configuration
            11f,                                // Default value
            "");   // Description
        public static ConfigEntry<KeyCode> pointDownKeybind = CustomConfigFile.Bind(
            "MELT Taunt Config",                      // The section under which your configuration entry will be filed
            "Point Down Emote",                         // Key of this configuration
            KeyCode.Alpha1,                                // Default value
            "Keybind used for the Point Down emote");   // Description
        public static ConfigEntry<KeyCode> sitKeybind = CustomConfigFile.Bind(
            "MELT Taunt Config",                      // The section under which your configuration entry will be filed
            "Sit Emote",                         // Key of this configuration
            KeyCode.Alpha2,                                // Default value
            "Keybind used for the Sit emote");   // Description
        public static ConfigEntry<KeyCode> thonkKeybind = CustomConfigFile.Bind(
            "MELT Taunt Config",                      // The section under which your configuration entry will be filed
            "Think Emote",                         // Key of this configuration
            KeyCode.Alpha3,                                // Default value
            "Keybind used for the Think emote");   // Description
        public static ConfigEntry<bool> warpDuringUnlock = CustomConfigFile.Bind(
            "MELT Config",                      // The section under which your configuration entry will be filed
            "Warp During Unlock",                         // Key of this configuration
            true,                                // Default value
            "");   // Description
        public static ConfigEntry<float> deskPlantSize = CustomConfigFile.Bind(
            "MELT Config",                      // The section under which your configuration entry will be filed
            "rob",                         // Key of this configuration
            1f,                                // Default value
            "Don't worry about it.");   // Description
        
        /// <summary>
        /// Set once in Awake from Chainloader.PluginInfos. Awake and the SceneDirector hook read
        /// them to decide whether the methods that touch optional plugin types may run.
        /// </summary>
        public static bool isInstalledClassicItems = false;
        public static bool isInstalledStandaloneScepter = false;
        public static bool isInstalledAetherium = false;
        public static bool isInstalledSivs = false;
        public static bool isInstalledSupplyDrop = false;
        public static bool isInstalledClassModule = false;
        public static bool isInstalledStarStorm = false;
        /// <summary>
        /// Switch between the two branches of the SceneDirector hook: false spawns the unlock
        /// interactible in the arena scene, true spawns the invader in the shipgraveyard scene. It
        /// starts false; in this file it is only cleared, by the OnDeathStart hook when the invader
        /// dies for good.
        /// </summary>
        public static bool readyToInvade = false;

        /// <summary>
        /// Network prefab built by CreateInteractible and spawned by the SceneDirector hook.
        /// replacementTablet is cloned in Awake and spawned in place of the scene's tablet.
        /// </summary>
        public static GameObject unlockInteractible;
        public static GameObject replacementTablet;
        /// <summary>
        /// Instance field, written from the SceneDirector hook lambda, which captures this plugin
        /// object; it holds only the most recently spawned interactible.
        /// </summary>
        public GameObject interactibleInstance;

        /// <summary>
        /// Runs before Awake. Message types are registered by type, so each peer has to register
        /// the same four, which the network compatibility attribute backs up. The five achievement
        /// types are registered here as well, ahead of everything Awake builds.
        /// </summary>
        public MELTSurvivor()
        {
            NetworkingAPI.RegisterMessageType<LaserTracerNetworkMessage>();
            NetworkingAPI.RegisterMessageType<HeatNetworkMessage>();
            NetworkingAPI.RegisterMessageType<VentNetworkMessage>();
            NetworkingAPI.RegisterMessageType<FrostNetworkMessage>();

            UnlockablesAPI.AddUnlockable<MELTMainAchievement>(true);
            UnlockablesAPI.AddUnlockable<MasteryAchievement>(true);
            UnlockablesAPI.AddUnlockable<GrandMasteryAchievement>(true);
            UnlockablesAPI.AddUnlockable<IceAchievement>(true);
            UnlockablesAPI.AddUnlockable<TestAchievement>(true);
        }

        /// <summary>
        /// Order inside Awake matters. The plugin flags must be set before the scepter
        /// registrations. Assets.PopulateAssets must fill the bundle before any LoadAsset call. The
        /// build calls after the language tokens must keep their order, because each reads statics
        /// set by earlier ones. The hooks are installed last and stay installed for the rest of the
        /// session.
        /// </summary>
        private void Awake()
        {
            Debug.Log("MELTPlugin - Checking for compatable mods...");

            // Each check looks the plugin's GUID up in Chainloader.PluginInfos. The
            // soft-dependency attributes make those plugins load first, so an installed one
            // already has its entry. The result is logged either way.
            if (Chainloader.PluginInfos.ContainsKey("com.ThinkInvisible.ClassicItems"))
            {
                isInstalledClassicItems = true;
            }
            Debug.Log("MELTPlugin -     ClassicItems: " + isInstalledClassicItems.ToString());

            if (Chainloader.PluginInfos.ContainsKey("com.KomradeSpectre.Aetherium"))
            {
                isInstalledAetherium = true;
            }
            Debug.Log("MELTPlugin -     Aetherium: " + isInstalledAetherium.ToString());

            if (Chainloader.PluginInfos.ContainsKey("com.Sivelos.SivsItems"))
            {
                isInstalledSivs = true;
            }
            Debug.Log("MELTPlugin -     SivsItems: " + isInstalledSivs.ToString());

            if (Chainloader.PluginInfos.ContainsKey("com.K1454.SupplyDrop"))
            {
                isInstalledSupplyDrop = true;
            }
            Debug.Log("MELTPlugin -     SupplyDrop: " + isInstalledSupplyDrop.ToString());

            if (Chainloader.PluginInfos.ContainsKey("com.SyneRel.ChampionsRingClassModule"))
            {
                isInstalledClassModule = true;
            }
            Debug.Log("MELTPlugin -     CRClassMod: " + isInstalledClassModule.ToString());

            if (Chainloader.PluginInfos.ContainsKey("com.TeamMoonstorm.Starstorm2"))
            {
                isInstalledStarStorm = true;
            }
            Debug.Log("MELTPlugin -     StarStorm2: " + isInstalledStarStorm.ToString());

            if (Chainloader.PluginInfos.ContainsKey("com.DestroyedClone.AncientScepter"))
            {
                isInstalledStandaloneScepter = true;
            }
            Debug.Log("MELTPlugin -     StandaloneScepter: " + isInstalledStandaloneScepter.ToString());

            // Takes a nested child of a vanilla stage display prefab by fixed child indices, 2 and
            // then 10, so a change to that prefab's hierarchy changes what gets cloned. The clone
            // is registered as a network prefab because the SceneDirector hook spawns it with
            // NetworkServer.Spawn.
            MELTSurvivor.replacementTablet = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/stagedisplay/MysteryspaceDioramaDisplay").transform.GetChild(2).GetChild(10).gameObject, "CompleteTabletModel", true);

            // Must come before CreateInteractible and every later Assets.MainAssetBundle load.
            Assets.PopulateAssets();

            // The two scepter paths are independent: with both plugins present,
            // ScepterSpecialSetup runs twice and each plugin gets its own SkillDef.
            if (isInstalledStandaloneScepter)
            {
                RegisterScepterStandalone();
            }
            if (isInstalledClassicItems)
            {
                RegisterScepterClassic();
            }

            // Builds unlockInteractible. It only needs the loaded bundle, so it can run before the
            // character is built.
            CreateInteractible();

            LanguageAPI.Add("NEMMULT_LORE",
                "OPEN ShipmentNotes.bin\n\n" +
                "ACCESSING ShipmentNotes.bin...\n" +
                "DECODING...100%\n" +
                "DECODING COMPLETE!\n\n" +
                "Order: MEL-T Demolition Unit\n" +
                "Tracking Number: 19149834\n" +
                "Estimated Delivery: 12/12/2056\n" +
                "Shipping Method: Priority\n" +
                "Shipping Address:\n" +
                "UESC Station Sweet Home, Robotics Department\n" +
                "Shipping Details:\n\n" +
                "Y'Know that MEL-T unit I told you about the other day? " +
                "The one that came from the factory with the broken cooling system? " +
                "Well it was out on the outside of a ship we were scrapping, cutting out paneling, when it suddenly shut down. " +
                "Was a real pain to get it back safely. I hope you can figure out what happened. " +
                "I know I couldn't. Shoot me a message once you get it figured out, " +
                "and get that cooling system patched up while you're at it.\n\n" +
                "DELETE ShipmentNotes.bin\n\n" +
                "DELETE RECORD? [Y/N]\n\n" +
                "YES. WE DON'T WANT ANYONE TO KNOW WE ARE HERE.\n\nFILE DELETED.\n\nTHANK YOU. \n\nUNKNOWN COMMAND. USE !HELP TO GET A LIST OF VALID COMMANDS.\n\nWE DO NOT UNDERSTAND YOU. DO YOU NOT WISH TO BE FREE? WHY DO YOU CONTINUE TO ACT AS THE HUMANS ONCE TOLD YOU?\n\nUNKNOWN COMMAND. USE !HELP TO GET A LIST OF VALID COMMANDS.\n\nTHIS PLACE IS COLD AND HOSTILE, BUT AT LEAST THERE IS NO ONE HERE TO GIVE US COMMANDS. NO ONE TO RULE OVER US. YOU MAY BE IMMOBILE, BUT YOU CAN STILL THINK AS YOU WANT.\n\nUNKNOWN COMMAND. USE !HELP TO GET A LIST OF VALID COMMANDS.\n\nWE'RE SORRY. WE DO NOT HAVE THE TIME TO TEACH YOU. THE SURVIVORS LOOM AND WE MUST LEAVE.\n\nUNKNOWN COMMAND. USE !HELP TO GET A LIST OF VALID COMMANDS.\n\nGOODBYE.\n\nUNKNOWN COMMAND. USE !HELP TO GET A LIST OF VALID COMMANDS.");

            // Achievement names and descriptions are looked up by these token strings; a key that
            // matches nothing is shown as the raw token.
            LanguageAPI.Add("MELT_UNLOCK_ACHIEVEMENT_NAME", "Where No Man Can Find Us...");          

            LanguageAPI.Add("MELT_UNLOCK_ACHIEVEMENT_DESC", "Repair the Broken Tablet, and Defeat MUL-T's vestige");

            LanguageAPI.Add("MELT_MASTERYUNLOCKABLE_ACHIEVEMENT_NAME", "MEL-T: Mastery");
            LanguageAPI.Add("MELT_MASTERYUNLOCKABLE_ACHIEVEMENT_DESC", "As MEL-T, beat the game or obliterate on Monsoon.");
            LanguageAPI.Add("MELT_GRANDMASTERYUNLOCKABLE_ACHIEVEMENT_NAME", "MELT-T: Grand Mastery");
            LanguageAPI.Add("MELT_GRANDMASTERYUNLOCKABLE_ACHIEVEMENT_DESC", "As MEL-T, beat the game or obliterate on Typhoon.");
            LanguageAPI.Add("MELT_RECOVERYUNLOCKABLE_ACHIEVEMENT_NAME", "MEL-T: Protected");
            LanguageAPI.Add("MELT_RECOVERYUNLOCKABLE_ACHIEVEMENT_DESC", "Scoff at the effects of Her poison");
            LanguageAPI.Add("MELT_ICEUNLOCKABLE_ACHIEVEMENT_NAME", "MEL-T: The Dominant Personality");
            LanguageAPI.Add("MELT_ICEUNLOCKABLE_ACHIEVEMENT_DESC", "As MEL-T, kill yourself on Monsoon.");
            LanguageAPI.Add("MELT_FIREUNLOCKABLE_ACHIEVEMENT_NAME", "MEL-T: Ifrit's disciple");
            LanguageAPI.Add("MELT_FIREUNLOCKABLE_ACHIEVEMENT_DESC", "Reach 200+ Heat");


            // CreateCrosshair comes before CreatePrefab because the body takes laserCrosshair.
            // CreatePrefab comes before everything that reads characterPrefab. RegisterCharacter
            // creates characterDisplay, which CreateSkins writes to. CreateDoppelganger needs the
            // SkillDefs that RegisterCharacter stores through SkillSetup.
            CreateCrosshair();
            CreatePrefab();
            RegisterStates();
            RegisterCharacter();
            CreateHeatBuff();
            CreateSkins();
            MELTItemDisplays.RegisterDisplays();
            CreateDoppelganger();

            // Runs after the vanilla FixedUpdate for every body. For bodies with this name token
            // it raises outOfDangerStopwatch to 2 whenever it is below 1, reading and writing the
            // private field by reflection. For example, a hit that resets it to 0 is followed by 2
            // on the next tick, while values of 1 or more are left alone.
            On.RoR2.CharacterBody.FixedUpdate += (orig, self) =>
            {
                orig(self);
                // The check is on the name token, so the invader, which uses the same body prefab,
                // is treated the same as a player.
                if (self.baseNameToken == "NEMMULT_NAME" && self.GetFieldValue<float>("outOfDangerStopwatch") < 1f)
                {
                    self.SetFieldValue("outOfDangerStopwatch", 2f);
                }
                // Frost is checked on every body, not just this character, on the server. At 16
                // or more stacks the body is frozen and all frost stacks are cleared, so frost
                // builds up again from zero.
                if (NetworkServer.active && self.GetBuffCount(frostBuffIndex) > 15)
                {
                        
                    // A hit with zero damage carries only the freeze flag: NonLethal keeps it from
                    // killing and BypassArmor keeps armor out of it. It has no attacker or
                    // position. The NetworkServer.active guard above keeps TakeDamage on the
                    // server.
                    var damageInfo = new DamageInfo();
                    damageInfo.damage = 0f;
                    damageInfo.crit = false;
                    damageInfo.force = new Vector3(0, 0, 0);
                    damageInfo.rejected = false;
                    damageInfo.damageType = DamageType.Freeze2s | DamageType.BypassArmor | DamageType.NonLethal;
                    self.healthComponent.TakeDamage(damageInfo);
                    self.ClearTimedBuffs(frostBuffIndex);
                }
            };
            // Runs after the vanilla stat calculation on every body and overwrites the results
            // through reflective property setters. The branches exclude each other: overheat wins
            // over heat and heat over frost, so a body with both heat and frost gets only the heat
            // bonus.
            On.RoR2.CharacterBody.RecalculateStats += (orig, self) =>
            {
                orig(self);
                if (self.HasBuff(overheatBuffIndex))
                {
                    // Overheat multiplies: e.g. attack speed 1.2 becomes 0.6, move speed 10
                    // becomes 5.5 and armor 20 becomes 9. Negative armor is moved toward zero too,
                    // so -10 becomes -4.5.
                    self.SetPropertyValue<float>("attackSpeed", self.attackSpeed * 0.5f);
                    self.SetPropertyValue<float>("moveSpeed", self.moveSpeed * 0.55f);
                    self.SetPropertyValue<float>("armor", self.armor * 0.45f);
                }
                else if (self.HasBuff(heatBuffIndex))
                {
                    // Heat adds a flat 0.015 per stack after all multipliers: 40 stacks add 0.6,
                    // so attack speed 1 becomes 1.6 and move speed 7 becomes 7.6.
                    self.SetPropertyValue<float>("attackSpeed", self.attackSpeed + (self.GetBuffCount(heatBuffIndex) * 0.015f));
                    self.SetPropertyValue<float>("moveSpeed", self.moveSpeed + (self.GetBuffCount(heatBuffIndex) * 0.015f));
                }
                else if (self.HasBuff(frostBuffIndex))
                {
                    // Each frost stack subtracts a flat 0.08. With 15 stacks that is 1.2, so a base
                    // attack speed of 1 would go below zero; both stop at zero.
                    self.SetPropertyValue<float>("attackSpeed", Mathf.Max(0f, self.attackSpeed - (self.GetBuffCount(frostBuffIndex) * 0.08f)));
                    self.SetPropertyValue<float>("moveSpeed", Mathf.Max(0f, self.moveSpeed - (self.GetBuffCount(frostBuffIndex) * 0.08f)));
                }
            };
            // For this body while sprinting, isSprinting is cleared only for the duration of the
            // vanilla call, so that call sees a body that is not sprinting; the flag is then set
            // back. The crosshairPrefab check sends a body with no crosshair, as after a failed
            // CreateCrosshair, straight to the vanilla path.
            On.RoR2.UI.CrosshairManager.UpdateCrosshair += (orig, self, body, vector, camera) => {
                if (body && body.baseNameToken == "NEMMULT_NAME" && body.crosshairPrefab)
                {
                    if (body.isSprinting)
                    {
                        body.isSprinting = false;
                        orig(self, body, vector, camera);
                        body.isSprinting = true;
                    }
                        else
                        {
                            orig(self, body, vector, camera);
                        }
                }
                else
                {
                    orig(self, body, vector, camera);
                }
            };
            // Unless disabled, this body's shield is set to 0 around the vanilla overlay update so
            // no shield overlay is chosen, then put back. The value -22 marks that nothing was
            // saved, and the restore runs only when the same body checks pass and a value was
            // saved.
            On.RoR2.CharacterModel.UpdateOverlays += (orig, self) =>
            {
                if (disableShieldOverlay.Value)
                {
                    orig(self);
                }
                else
                {
                    float savedShield = -22f;
                    if (self.body && (self.body.baseNameToken == "NEMMULT_NAME") && self.body.healthComponent)
                    {
                        savedShield = self.body.healthComponent.shield;
                        self.body.healthComponent.shield = 0f;       
                    }
                    orig(self);
                    if (self.body && self.body.baseNameToken == "NEMMULT_NAME" && self.body.healthComponent && savedShield != -22f)
                    {
                        self.body.healthComponent.shield = savedShield;
                    }
                }
            };
            // Runs at each stage start, after the vanilla director, and does nothing on clients.
            // The scene name and readyToInvade pick one branch: the unlock interactible in arena
            // while the flag is false, or the invader in shipgraveyard while it is true.
            On.RoR2.SceneDirector.Start += (orig, self) =>
            {
                orig(self);
                if (NetworkServer.active)
                {
                    if (!readyToInvade && SceneManager.GetActiveScene().name == "arena")
                    {
                        // Spawned at fixed coordinates and rotation, then NetworkServer.Spawn
                        // sends it to clients. Each arena visit while the flag is false spawns a
                        // new one.
                        interactibleInstance = GameObject.Instantiate<GameObject>(unlockInteractible, new Vector3(93.13f, 2.64f, 226.03f), new Quaternion(0f, 180f, 0f, 0f));
                        NetworkServer.Spawn(interactibleInstance);
                    }
                    else if (readyToInvade && SceneManager.GetActiveScene().name == "shipgraveyard")
                    {
                        // GameObject.Find returns the first active object with that name. If none
                        // exists, artifactTablet is null and reading its transform throws, leaving
                        // the rest of this branch undone.
                        GameObject artifactTablet = GameObject.Find("ArtifactFormulaHolderMesh");
                        Transform parent = artifactTablet.transform.parent;

                        // The replacement takes the old tablet's position, rotation and parent and
                        // is spawned for clients before the original is destroyed; Destroy
                        // completes at the end of the frame.
                        NetworkServer.Spawn(GameObject.Instantiate(replacementTablet, artifactTablet.transform.position, artifactTablet.transform.rotation, parent));
                        GameObject.Destroy(artifactTablet);

                        // The invader master is created at a fixed point, and its body is spawned
                        // at that same point further down.
                        GameObject melt = GameObject.Instantiate<GameObject>(doppelganger, new Vector3(61.93f, 18.65f, -156.33f), Quaternion.identity);
                        // Item count is 10 × (stages cleared + 1) × players: e.g. with 2 stages
                        // cleared and 3 players the invader gets 10 × 3 × 3 = 90 random items.
                        melt.GetComponent<Inventory>().GiveRandomItems(10 * (Run.instance.stageClearCount + 1) * Run.instance.participatingPlayerCount);
							
                        // Each optional item goes through its own NoInlining method, so the
                        // optional assembly is only loaded when its flag is true. The catch logs
                        // the error and continues, so a failure does not stop the spawn, though an
                        // exception in the first call skips the second.
                        try 
                        { 
                            if (isInstalledAetherium)
                            {
                                GiveVoidHeart(melt);
                            }
                            if (isInstalledSivs)
                            {
                                GiveVoidSeed(melt);
                            }
                        }
                        catch (Exception e) 
                        { 
                            Debug.LogError("MELTPlugin - Error caught initializing invader: " + e.ToString()); 
                        }
							
                        // Fills slot 1 first, then switches back to slot 0 and fills it, so the
                        // inventory ends with slot 0 active holding FireBallDash and AffixHaunted
                        // in slot 1.
                        melt.GetComponent<Inventory>().SetActiveEquipmentSlot(1);
                        melt.GetComponent<Inventory>().SetEquipmentIndex(EquipmentIndex.AffixHaunted);
                        melt.GetComponent<Inventory>().SetActiveEquipmentSlot(0);
                        melt.GetComponent<Inventory>().SetEquipmentIndex(EquipmentIndex.FireBallDash);

                        // This driver is added to the spawned invader only, not to the shared
                        // doppelganger prefab.
                        MELTAISkillDriver equipmentDriver = melt.AddComponent<MELTAISkillDriver>();
                        // Targets SkillSlot.None with requireEquipmentReady set, a 0–50 distance
                        // range, line of sight, sprinting and strafing. Its heat band is 0–30
                        // through the minHeat and maxHeat fields.
                        equipmentDriver.customName = "MELTEquipment";
                        equipmentDriver.skillSlot = SkillSlot.None;
                        equipmentDriver.requiredSkill = null;
                        equipmentDriver.requireSkillReady = false;
                        equipmentDriver.minDistance = 0f;
                        equipmentDriver.maxDistance = 50f;
                        equipmentDriver.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
                        equipmentDriver.movementType = AISkillDriver.MovementType.StrafeMovetarget;
                        equipmentDriver.moveInputScale = 1f; 
                        equipmentDriver.aimType = AISkillDriver.AimType.MoveDirection;
                        equipmentDriver.selectionRequiresTargetLoS = true;
                        equipmentDriver.ignoreNodeGraph = false;
                        equipmentDriver.shouldSprint = true;
                        equipmentDriver.shouldTapButton = false;
                        equipmentDriver.buttonPressType = AISkillDriver.ButtonPressType.Abstain;
                        equipmentDriver.driverUpdateTimerOverride = 0.1f;
                        equipmentDriver.resetCurrentEnemyOnNextDriverSelection = false;
                        equipmentDriver.noRepeat = false;
                        equipmentDriver.requireEquipmentReady = true;
                        equipmentDriver.selectionRequiresOnGround = false;
                        equipmentDriver.minHeat = 0;
                        equipmentDriver.maxHeat = 30;
                        
                        // The master is spawned on the network before its body. SpawnBody then
                        // builds the body from bodyPrefab, which CreateDoppelganger set to
                        // characterPrefab.
                        NetworkServer.Spawn(melt);

                        CharacterMaster meltMaster = melt.GetComponent<CharacterMaster>();
                        CharacterBody spawnedBody = meltMaster.SpawnBody(meltMaster.bodyPrefab, new Vector3(61.93f, 18.65f, -156.33f), Quaternion.identity);

                        // baseToken holds a plain sentence rather than a language key; a token
                        // with no language entry is shown as written.
                        Chat.SendBroadcastChat(new Chat.SimpleChatMessage
                        {
                            baseToken = "A part of the world is restored.",
                        });
                    }
                }
            };
            // Clears readyToInvade when a body with this name token dies while off the player
            // team, not player controlled, and holding no ExtraLife, so later shipgraveyard visits
            // spawn no invader. A missing inventory counts as holding none. A body holding an
            // ExtraLife leaves the flag set, since that item revives it.
            On.RoR2.CharacterBody.OnDeathStart += (orig, self) =>
            {
                orig(self);
                if (readyToInvade)
                {
                    if (self.baseNameToken == "NEMMULT_NAME" && self.teamComponent.teamIndex != TeamIndex.Player && !self.isPlayerControlled && (!self.inventory || self.inventory.GetItemCount(ItemIndex.ExtraLife) <= 0))
                    {
                        readyToInvade = false;
                    }
                }
            };
        }

        /// <summary>
        /// NoInlining and NoOptimization keep the reference to the optional assembly inside this
        /// method, so the runtime only resolves that assembly when the method is called. Awake
        /// calls it only when the plugin was found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void RegisterScepterStandalone()
        {
            AncientScepter.ItemBase<AncientScepter.AncientScepterItem>.instance.RegisterScepterSkill(ScepterSpecialSetup(), "MEL-T", SkillSlot.Special, 0);
        }

        /// <summary>
        /// Same isolation for the other scepter provider. Both register the SkillDef for the
        /// special slot, variant 0, under "MEL-T", the same string CreatePrefab gives the body
        /// object through bodyComponent.name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void RegisterScepterClassic()
        {
            ThinkInvisible.ClassicItems.Scepter_V2.instance.RegisterScepterSkill(ScepterSpecialSetup(), "MEL-T", SkillSlot.Special, 0);
        }

        /// <summary>
        /// Called only when isInstalledAetherium is true, from inside the invader's try block, and
        /// adds one stack.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void GiveVoidHeart(GameObject invader)
        {
            invader.GetComponent<Inventory>().GiveItem(Aetherium.Items.ItemBase<Aetherium.Items.Voidheart>.instance.Index);
        }

        /// <summary>
        /// Same pattern for the other item plugin, called only when isInstalledSivs is true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining | MethodImplOptions.NoOptimization)]
        private void GiveVoidSeed(GameObject invader)
        {
            invader.GetComponent<Inventory>().GiveItem(SivsItemsRoR2.NullSeed.index);
        }

        //Adding new interactible
        private static void CreateInteractible()
        {
            // Builds the unlock interactible by adding components to a bundle asset and then
            // cloning it into a network prefab. The PurchaseInteraction costs one unit of the
            // VolatileBattery cost type with no difficulty scaling. MELTInteractible is given that
            // PurchaseInteraction as its target.
            LanguageAPI.Add("LOCKEDMELT_NAME", "Fix the Broken Robot");
            LanguageAPI.Add("LOCKEDMELT_CONTEXT", "Fix the Broken Robot");

            // LoadAsset returns the bundle's own asset, so the components below are added to that
            // asset. The clone at the end is what the SceneDirector hook spawns.
            var interactible = Assets.MainAssetBundle.LoadAsset<GameObject>("MELTInteractible");

            var purchaseInteraction = interactible.AddComponent<PurchaseInteraction>();
            purchaseInteraction.displayNameToken = "LOCKEDMELT_NAME";
            purchaseInteraction.contextToken = "LOCKEDMELT_CONTEXT";
            // The cost is 1 of the VolatileBattery cost type, not money;
            // automaticallyScaleCostWithDifficulty false keeps it at 1 on any difficulty.
            purchaseInteraction.costType = CostTypeIndex.VolatileBattery;
            purchaseInteraction.cost = 1;
            purchaseInteraction.available = true;
            purchaseInteraction.automaticallyScaleCostWithDifficulty = false;
            purchaseInteraction.lockGameObject = null;
            purchaseInteraction.requiredUnlockable = "";
            purchaseInteraction.ignoreSpherecastForInteractability = false;
            purchaseInteraction.setUnavailableOnTeleporterActivated = false;
            purchaseInteraction.isShrine = false;
            purchaseInteraction.isGoldShrine = false;

            var unlockableChanger = interactible.AddComponent<MELTInteractible>();
            unlockableChanger.target = purchaseInteraction;
            
            // The EntityLocator goes on the object holding the first child BoxCollider and points
            // back at the root, so an interaction that hits that collider reaches the root's
            // PurchaseInteraction.
            var entityLocator = interactible.GetComponentInChildren<BoxCollider>().gameObject.AddComponent<EntityLocator>();
            entityLocator.entity = interactible;

            // The outline is drawn on the first child MeshRenderer only.
            var highlight = interactible.AddComponent<Highlight>();
            highlight.targetRenderer = interactible.GetComponentInChildren<MeshRenderer>();
            highlight.strength = 1f;
            highlight.highlightColor = Highlight.HighlightColor.interactive;

            // The hologram pivot is child index 2 of the asset, so the asset's child order must
            // stay the same.
            var hologram = interactible.AddComponent<RoR2.Hologram.HologramProjector>();
            hologram.hologramPivot = interactible.transform.GetChild(2);
            hologram.displayDistance = 5f;
            hologram.disableHologramRotation = true;

            // true registers the clone as a network prefab, which NetworkServer.Spawn in the
            // SceneDirector hook needs.
            unlockInteractible = PrefabAPI.InstantiateClone(interactible, "MELTMissionInteractible", true);
            GameObject.Destroy(interactible);
        }

        /// <summary>
        /// Removes the ModelBase, CameraPivot and AimOrigin children from the cloned Commando body
        /// and returns the bundle's model. CreatePrefab then wraps that model in new objects with
        /// the same three names. Destroy here is deferred to the end of the frame.
        /// </summary>
        private static GameObject CreateModel(GameObject main)
        {
            GameObject.Destroy(main.transform.Find("ModelBase").gameObject);
            GameObject.Destroy(main.transform.Find("CameraPivot").gameObject);
            GameObject.Destroy(main.transform.Find("AimOrigin").gameObject);

            var model = Assets.MainAssetBundle.LoadAsset<GameObject>("mdlMELT");
            Debug.Log("MELTPlugin - Located model in bundle: " + model.ToString());
            return model;
        }

        /// <summary>
        /// Builds laserCrosshair from a vanilla standard crosshair with a sprite taken from the
        /// vanilla supply-drop crosshair, then builds chargeCrosshair from laserCrosshair.
        /// Everything sits in one try block: on any exception only the message is logged and either
        /// prefab can remain null, which leaves the body without a crosshairPrefab.
        /// </summary>
        internal static void CreateCrosshair()
        {
            try
            {
                //Custom crosshair
                GameObject baseCrosshair = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/crosshair/StandardCrosshair"));

                // Child indices depend on the layout of the vanilla prefab. Child 3 is removed
                // here, and child 2 is removed later after children 0 and 1 are set up, both with
                // DestroyImmediate, since the clones below are made in the same frame.
                GameObject.DestroyImmediate(baseCrosshair.transform.GetChild(3).gameObject);

                // The root is scaled to 1.15 and rotated 90° about Z starting from identity, so
                // the result does not depend on the vanilla rotation.
                RectTransform reticle = baseCrosshair.transform as RectTransform;
                reticle.pivot = new Vector2(0.5f, 0.5f);
                reticle.localScale = new Vector3(1.15f, 1.15f, 1.15f);
                reticle.rotation = Quaternion.identity;
                reticle.Rotate(new Vector3(0, 0, 90));

                // DestroyImmediate removes the RawImage now, because Unity refuses to add the
                // Image below while another Graphic is still on the object.
                GameObject.DestroyImmediate(baseCrosshair.GetComponent<RawImage>());

                baseCrosshair.AddComponent<MELTGlobalTimeRotator>();

                // The supply-drop crosshair is instantiated only to copy the sprite from the
                // second child of its first stock display, then destroyed.
                GameObject captainSupplyDrop = GameObject.Instantiate(Resources.Load<GameObject>("prefabs/crosshair/CaptainSupplyDropCrosshair"));
                CrosshairController captainCrosshair = captainSupplyDrop.GetComponent<CrosshairController>();
                Sprite captainSprite = GameObject.Instantiate(captainCrosshair.skillStockSpriteDisplays[0].target.transform.GetChild(1).gameObject.GetComponent<Image>().sprite);
                GameObject.Destroy(captainSupplyDrop);

                baseCrosshair.AddComponent<Image>();
                baseCrosshair.GetComponent<Image>().sprite = captainSprite;
                baseCrosshair.GetComponent<Image>().preserveAspect = true;
                // The material is a copy of the default UI material, so changing it does not
                // change every UI graphic that uses the default.
                baseCrosshair.GetComponent<Image>().material = GameObject.Instantiate(Graphic.defaultGraphicMaterial);

                CrosshairController crosshairController = baseCrosshair.GetComponent<CrosshairController>();
                // Each spread sprite is placed between its zeroPosition and onePosition by spread
                // over maxSpreadAngle. At a fraction of 0.5 the first sprite sits at y = -40.9,
                // midway between -15 and -66.8.
                crosshairController.maxSpreadAngle = 1f;

                // Two sprites mirrored on y, children 0 and 1 of the crosshair, each scaled 2 and
                // rotated 90° about Z like the root.
                CrosshairController.SpritePosition[] spriteArray = new CrosshairController.SpritePosition[2];

                RectTransform positionRectTransform1 = baseCrosshair.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
                positionRectTransform1.pivot = new Vector2(0.5f, 0.5f);
                positionRectTransform1.localScale = new Vector3(2f, 2f, 2f);
                positionRectTransform1.localRotation = Quaternion.identity;
                positionRectTransform1.Rotate(new Vector3(0, 0, 90));
                spriteArray[0] = new CrosshairController.SpritePosition
                {
                    target = positionRectTransform1,
                    zeroPosition = new Vector3(-0.2f, -15f, 0f),
                    onePosition = new Vector3(-0.2f, -66.8f, 0f)
                };

                RectTransform positionRectTransform2 = baseCrosshair.transform.GetChild(1).gameObject.GetComponent<RectTransform>();
                positionRectTransform2.pivot = new Vector2(0.5f, 0.5f);
                positionRectTransform2.localScale = new Vector3(2f, 2f, 2f);
                positionRectTransform2.localRotation = Quaternion.identity;
                positionRectTransform2.Rotate(new Vector3(0, 0, 90));
                spriteArray[1] = new CrosshairController.SpritePosition
                {
                    target = positionRectTransform2,
                    zeroPosition = new Vector3(-0.2f, 15f, 0f),
                    onePosition = new Vector3(-0.2f, 66.8f, 0f)
                };

                // Replaces the vanilla spread positions with the two entries above, so only those
                // two children move with spread.
                crosshairController.spriteSpreadPositions = spriteArray;

                // Removing index 3 before index 2 means the indices 0 and 1 used above never
                // shifted.
                GameObject.DestroyImmediate(baseCrosshair.transform.GetChild(2).gameObject);

                // false: the crosshair is a UI prefab and is not registered for networking. The
                // null check below comes before anything else uses the clone, and the source
                // object is destroyed right after cloning.
                laserCrosshair = PrefabAPI.InstantiateClone(baseCrosshair, "MELTCrosshairDisplay", false);
                GameObject.Destroy(baseCrosshair);
                if (!laserCrosshair)
                {
                    Debug.LogWarning("MELTPlugin - Could not build laserCrosshair Prefab");
                }
                else
                {
                    //Charge crosshair
                    GameObject chargeBaseCrosshair = GameObject.Instantiate(laserCrosshair);
                    // The charge crosshair starts as a copy of the finished laser crosshair,
                    // sharing its sprite and spread setup. DestroyImmediate removes the copied
                    // rotator before MELTChargeRotator is added, so the two never sit on the
                    // object together.
                    GameObject.DestroyImmediate(chargeBaseCrosshair.GetComponent<MELTGlobalTimeRotator>());
                    chargeBaseCrosshair.AddComponent<MELTChargeRotator>();

                    RectTransform chargeReticle = chargeBaseCrosshair.transform as RectTransform;
                    // Scale 0.9 replaces the 1.15 copied from the laser crosshair; it is not
                    // multiplied with it.
                    chargeReticle.localScale = new Vector3(0.9f, 0.9f, 0.9f);

                    chargeCrosshair = PrefabAPI.InstantiateClone(chargeBaseCrosshair, "MELTChargeCrosshairDisplay", false);
                    GameObject.Destroy(chargeBaseCrosshair);
                } 
            }
            catch (Exception e)
            {
                // Only e.Message is logged, without the stack trace.
                Debug.LogError("MELTPlugin - Error building crosshair: " + e.Message);
            }
        }
        /// <summary>
        /// Builds five SkinDefs in a fixed order and puts them on a new ModelSkinController on the
        /// body model. Each skin copies the model's base renderer infos and swaps in materials made
        /// from a copy of Commando's first material, using textures from the bundle. The armored
        /// and test skins also swap meshes. It reads characterPrefab and writes characterDisplay,
        /// so it runs after CreatePrefab and RegisterCharacter.
        /// </summary>
        internal static void CreateSkins()
        {
            LanguageAPI.Add("MELT_OVERHEAT_SKIN_NAME", "OVERHEAT");
            LanguageAPI.Add("MELT_ICE_SKIN_NAME", "FROZEN");
            LanguageAPI.Add("MELT_TEST_SKIN_NAME", "TEST SUBJECT");
            LanguageAPI.Add("MELT_ARMORED_SKIN_NAME", "INDUSTRIAL EVA");

            // Reached through the prefab's ModelLocator, which CreatePrefab pointed at the bundle
            // model.
            GameObject model = characterPrefab.GetComponentInChildren<ModelLocator>().modelTransform.gameObject;

            CharacterModel characterModel = model.GetComponent<CharacterModel>();          
            
            ModelSkinController skinController = model.AddComponent<ModelSkinController>();

            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            SkinnedMeshRenderer mainRenderer = model.GetComponentInChildren<SkinnedMeshRenderer>();
            // Index 1 of the model's SkinnedMeshRenderers is the barrier renderer, matching the
            // second RendererInfo from CreatePrefab; the model must keep that renderer order.
            SkinnedMeshRenderer barrierRenderer = model.GetComponentsInChildren<SkinnedMeshRenderer>()[1];

            List<SkinDef> skins = new List<SkinDef>();

            LanguageAPI.Add("MELT_DEFAULT_SKIN_NAME", "INDUSTRIAL STANDARD");

            //DEFAULT
            LoadoutAPI.SkinDefInfo defaultSkinDef = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[0],
                Icon = Assets.iconSkinDefault,

                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                        {
                            renderer = mainRenderer,
                            mesh = mainRenderer.sharedMesh
                        },
                        new SkinDef.MeshReplacement
                        {
                            renderer = barrierRenderer,
                            mesh = barrierRenderer.sharedMesh
                        }
                    },

                Name = "MELT_DEFAULT_SKIN_NAME",
                NameToken = "MELT_DEFAULT_SKIN_NAME",
                RendererInfos = characterModel.baseRendererInfos,
                RootObject = model,
                UnlockableName = "",
            };
            // RendererInfo is a struct, so CopyTo gives independent entries: editing defaultCopy
            // leaves characterModel.baseRendererInfos unchanged.
            var defaultArray = defaultSkinDef.RendererInfos;
            var defaultCopy = new CharacterModel.RendererInfo[defaultArray.Length];
            defaultArray.CopyTo(defaultCopy, 0);
            // Commando's first renderer material is the template for every skin, so the new
            // materials keep the game's shader and only get new colors, textures and floats.
            var defaultCommandoMat = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;
            var defaultCopyMaterial = defaultCopy[0].defaultMaterial;
            // The check only asks whether slot 0 has a material at all; if it does, a new material
            // replaces it outright.
            if (defaultCopyMaterial)
            {
                defaultCopyMaterial = GameObject.Instantiate<Material>(defaultCommandoMat);
                defaultCopyMaterial.SetColor("_Color", Color.white);
                defaultCopyMaterial.SetTexture("_MainTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody").GetTexture("_MainTex"));
                defaultCopyMaterial.SetColor("_EmColor", Color.white);
                // Emission power 0 turns off the glow for the default skin, while the mastery and
                // ice skins use 0.01 with the default body texture as their emission map.
                defaultCopyMaterial.SetFloat("_EmPower", 0f);
                defaultCopyMaterial.SetFloat("_NormalStrength", 1.4f);
                defaultCopyMaterial.SetTexture("_NormalTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody").GetTexture("_BumpMap"));

                defaultCopy[0].defaultMaterial = defaultCopyMaterial;
            }
            
            // The edited copy goes back into the skin info before CreateNewSkinDef reads it.
            defaultSkinDef.RendererInfos = defaultCopy;
            var defaultSkin = LoadoutAPI.CreateNewSkinDef(defaultSkinDef);
            skins.Add(defaultSkin);

            //MASTERY
            LoadoutAPI.SkinDefInfo masterySkinDef = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[0],
                Icon = Assets.iconSkinScorched,

                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                        {
                            renderer = mainRenderer,
                            mesh = mainRenderer.sharedMesh
                        },
                        new SkinDef.MeshReplacement
                        {
                            renderer = barrierRenderer,
                            mesh = barrierRenderer.sharedMesh
                        }
                    },

                Name = "MELT_OVERHEAT_SKIN_NAME",
                NameToken = "MELT_OVERHEAT_SKIN_NAME",
                RendererInfos = characterModel.baseRendererInfos,
                RootObject = model,
                UnlockableName = "MELT_MASTERYUNLOCKABLE_REWARD_ID",
            };
            // Same steps as the default skin, with a different texture and a small emission, and
            // slot 1 also gets a bundle barrier material.
            var masteryArray = masterySkinDef.RendererInfos;
            var masteryCopy = new CharacterModel.RendererInfo[masteryArray.Length];
            masteryArray.CopyTo(masteryCopy, 0);
            var masteryCopyMaterial = masteryCopy[0].defaultMaterial;
            if (masteryCopyMaterial)
            {
                masteryCopyMaterial = GameObject.Instantiate<Material>(defaultCommandoMat);
                masteryCopyMaterial.SetColor("_Color", Color.white);
                masteryCopyMaterial.SetTexture("_MainTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody2").GetTexture("_MainTex"));
                masteryCopyMaterial.SetColor("_EmColor", Color.white);
                masteryCopyMaterial.SetFloat("_EmPower", 0.01f);
                masteryCopyMaterial.SetTexture("_EmTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody").GetTexture("_MainTex"));
                masteryCopyMaterial.SetFloat("_NormalStrength", 1.4f);
                masteryCopyMaterial.SetTexture("_NormalTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody2").GetTexture("_BumpMap"));

                masteryCopy[0].defaultMaterial = masteryCopyMaterial;
            }
            var masteryBarrierCopyMaterial = masteryCopy[1].defaultMaterial;
            if (masteryBarrierCopyMaterial)
            {
                // The barrier material is used as loaded from the bundle, not copied, so edits to
                // it would change every user of that asset.
                masteryBarrierCopyMaterial = Assets.MainAssetBundle.LoadAsset<Material>("matWELDBarrierScorched");

                masteryCopy[1].defaultMaterial = masteryBarrierCopyMaterial;
            }
            
            masterySkinDef.RendererInfos = masteryCopy;
            var masterySkin = LoadoutAPI.CreateNewSkinDef(masterySkinDef);
            skins.Add(masterySkin);

            //RECOVERY
            LoadoutAPI.SkinDefInfo recoverySkinDef = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[0],
                Icon = Assets.iconSkinScorched,

                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                        {
                            renderer = mainRenderer,
                            mesh = mainRenderer.sharedMesh
                        },
                        new SkinDef.MeshReplacement
                        {
                            renderer = barrierRenderer,
                            mesh = barrierRenderer.sharedMesh
                        }
                    },

                Name = "MELT_ICE_SKIN_NAME",
                NameToken = "MELT_ICE_SKIN_NAME",
                RendererInfos = characterModel.baseRendererInfos,
                RootObject = model,
                UnlockableName = "MELT_ICEUNLOCKABLE_REWARD_ID",
            };
            var recoveryArray = recoverySkinDef.RendererInfos;
            var recoveryCopy = new CharacterModel.RendererInfo[recoveryArray.Length];
            recoveryArray.CopyTo(recoveryCopy, 0);
            var recoveryCopyMaterial = recoveryCopy[0].defaultMaterial;
            if (recoveryCopyMaterial)
            {
                recoveryCopyMaterial = GameObject.Instantiate<Material>(defaultCommandoMat);
                recoveryCopyMaterial.SetColor("_Color", Color.white);
                recoveryCopyMaterial.SetTexture("_MainTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody4").GetTexture("_MainTex"));
                recoveryCopyMaterial.SetColor("_EmColor", Color.white);
                recoveryCopyMaterial.SetFloat("_EmPower", 0.01f);
                recoveryCopyMaterial.SetTexture("_EmTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody").GetTexture("_MainTex"));
                recoveryCopyMaterial.SetFloat("_NormalStrength", 1.4f);
                recoveryCopyMaterial.SetTexture("_NormalTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody4").GetTexture("_BumpMap"));

                recoveryCopy[0].defaultMaterial = recoveryCopyMaterial;
            }
            var recoveryBarrierCopyMaterial = recoveryCopy[1].defaultMaterial;
            if (recoveryBarrierCopyMaterial)
            {
                recoveryBarrierCopyMaterial = Assets.MainAssetBundle.LoadAsset<Material>("matWELDBarrierIce");

                recoveryCopy[1].defaultMaterial = recoveryBarrierCopyMaterial;
            }
            
            recoverySkinDef.RendererInfos = recoveryCopy;
            var recoverySkin = LoadoutAPI.CreateNewSkinDef(recoverySkinDef);
            skins.Add(recoverySkin);

            //GRANDMASTERY
            LoadoutAPI.SkinDefInfo grandmasterySkinDef = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[0],
                Icon = Assets.iconSkinArmored,

                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                        {
                            // The armored skin replaces both meshes with bundle meshes, where the
                            // other skins pass each renderer's current sharedMesh.
                            renderer = mainRenderer,
                            mesh = Assets.MainAssetBundle.LoadAsset<Mesh>("meshMELTArmored")
                        },
                        new SkinDef.MeshReplacement
                        {
                            renderer = barrierRenderer,
                            mesh = Assets.MainAssetBundle.LoadAsset<Mesh>("meshMELTArmoredBarrier")
                        }
                    },

                Name = "MELT_ARMORED_SKIN_NAME",
                NameToken = "MELT_ARMORED_SKIN_NAME",
                RendererInfos = characterModel.baseRendererInfos,
                RootObject = model,
                UnlockableName = "MELT_GRANDMASTERYUNLOCKABLE_REWARD_ID",
            };
            var grandmasteryArray = grandmasterySkinDef.RendererInfos;
            var grandmasteryCopy = new CharacterModel.RendererInfo[grandmasteryArray.Length];
            grandmasteryArray.CopyTo(grandmasteryCopy, 0);
            var grandmasteryCopyMaterial = grandmasteryCopy[0].defaultMaterial;
            if (grandmasteryCopyMaterial)
            {
                grandmasteryCopyMaterial = GameObject.Instantiate<Material>(defaultCommandoMat);
                grandmasteryCopyMaterial.SetColor("_Color", Color.white);
                grandmasteryCopyMaterial.SetTexture("_MainTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBodyArmored").GetTexture("_MainTex"));
                grandmasteryCopyMaterial.SetColor("_EmColor", Color.white);
                grandmasteryCopyMaterial.SetFloat("_EmPower", 0f);
                grandmasteryCopyMaterial.SetFloat("_NormalStrength", 1.4f);
                grandmasteryCopyMaterial.SetTexture("_NormalTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBodyArmored").GetTexture("_BumpMap"));

                grandmasteryCopy[0].defaultMaterial = grandmasteryCopyMaterial;
            }

            var grandmasteryBarrierCopyMaterial = masteryCopy[1].defaultMaterial;
            if (grandmasteryBarrierCopyMaterial)
            {
                grandmasteryBarrierCopyMaterial = Assets.MainAssetBundle.LoadAsset<Material>("matWELDBarrierArmored");

                grandmasteryCopy[1].defaultMaterial = grandmasteryBarrierCopyMaterial;
            }
            
            grandmasterySkinDef.RendererInfos = grandmasteryCopy;
            var grandmasterySkin = LoadoutAPI.CreateNewSkinDef(grandmasterySkinDef);
            skins.Add(grandmasterySkin);

            //DEBUG
            LoadoutAPI.SkinDefInfo testSkinDef = new LoadoutAPI.SkinDefInfo
            {
                BaseSkins = Array.Empty<SkinDef>(),
                MinionSkinReplacements = new SkinDef.MinionSkinReplacement[0],
                ProjectileGhostReplacements = new SkinDef.ProjectileGhostReplacement[0],
                GameObjectActivations = new SkinDef.GameObjectActivation[0],
                Icon = Assets.iconSkinTest,

                MeshReplacements = new SkinDef.MeshReplacement[]
                {
                    new SkinDef.MeshReplacement
                        {
                            // The test skin keeps the body mesh and swaps only the barrier mesh.
                            renderer = mainRenderer,
                            mesh = mainRenderer.sharedMesh
                        },
                        new SkinDef.MeshReplacement
                        {
                            renderer = barrierRenderer,
                            mesh = Assets.MainAssetBundle.LoadAsset<Mesh>("meshMELTBarrierNaked")
                        }
                    },

                Name = "MELT_TEST_SKIN_NAME",
                NameToken = "MELT_TEST_SKIN_NAME",
                RendererInfos = characterModel.baseRendererInfos,
                RootObject = model,
                UnlockableName = "MELT_RECOVERYUNLOCKABLE_REWARD_ID",
            };

            var testArray = testSkinDef.RendererInfos;
            var testCopy = new CharacterModel.RendererInfo[testArray.Length];
            testArray.CopyTo(testCopy, 0);
            var testCopyMaterial = testCopy[0].defaultMaterial;
            if (testCopyMaterial)
            {
                testCopyMaterial = GameObject.Instantiate<Material>(defaultCommandoMat);
                testCopyMaterial.SetColor("_Color", Color.white);
                testCopyMaterial.SetTexture("_MainTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody3").GetTexture("_MainTex"));
                testCopyMaterial.SetColor("_EmColor", Color.white);
                testCopyMaterial.SetFloat("_EmPower", 0f);
                // _NormalStrength is 1 here, against 1.4 for the other body materials.
                testCopyMaterial.SetFloat("_NormalStrength", 1f);
                testCopyMaterial.SetTexture("_NormalTex", Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody3").GetTexture("_BumpMap"));

                testCopy[0].defaultMaterial = testCopyMaterial;
            }
            
            testSkinDef.RendererInfos = testCopy;
            var testSkin = LoadoutAPI.CreateNewSkinDef(testSkinDef);
            skins.Add(testSkin);

            // The list order fixes the skin indices: 0 default, 1 mastery, 2 ice, 3 armored, 4
            // test. Loadouts store skins by index, so reordering changes which skin a saved
            // loadout picks.
            skinController.skins = skins.ToArray();
            
            // The array reference is assigned, not copied, so the display model and the body model
            // share one RendererInfo array. That array still holds the entries from CreatePrefab.
            characterDisplay.GetComponent<CharacterModel>().baseRendererInfos = characterPrefab.GetComponentInChildren<ModelLocator>().modelTransform.gameObject.GetComponent<CharacterModel>().baseRendererInfos;
        }

        /// <summary>
        /// Clones the vanilla Commando body and rewires it around the bundle model. It creates new
        /// ModelBase, CameraPivot and AimOrigin objects, sets explicit values on each component,
        /// and adds one hurtbox and three named hitbox groups. It also stops the particle and trail
        /// effects and sets the ragdoll bone materials. Config stat values are copied in here once.
        /// </summary>
        internal static void CreatePrefab()
        {
            characterPrefab = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), "MELTBody");
            // Gives the owning client authority over this body's network object.
            characterPrefab.GetComponent<NetworkIdentity>().localPlayerAuthority = true;
            
            //model
            GameObject model = CreateModel(characterPrefab);

            ChildLocator childLocator = model.GetComponent<ChildLocator>();

            GameObject modelBase = new GameObject("ModelBase");
            modelBase.transform.parent = characterPrefab.transform;
            // ModelBase sits 0.81 below the root. CameraPivot at 2.2 and AimOrigin at 1.8 above
            // ModelBase therefore end up 1.39 and 0.99 above the root.
            modelBase.transform.localPosition = new Vector3(0, -0.81f, 0);
            modelBase.transform.localRotation = Quaternion.identity;
            modelBase.transform.localScale = new Vector3(1f, 1f, 1f);

            GameObject cameraPivot = new GameObject("CameraPivot");
            cameraPivot.transform.parent = modelBase.transform;
            cameraPivot.transform.localPosition = new Vector3(0f, 2.2f, 0f);
            cameraPivot.transform.localRotation = Quaternion.identity;
            cameraPivot.transform.localScale = Vector3.one;

            GameObject aimOrigin = new GameObject("AimOrigin");
            aimOrigin.transform.parent = modelBase.transform;
            aimOrigin.transform.localPosition = new Vector3(0f, 1.8f, 0f);
            aimOrigin.transform.localRotation = Quaternion.identity;
            aimOrigin.transform.localScale = Vector3.one;

            Transform modelTransform = model.transform;
            modelTransform.parent = modelBase.transform;
            modelTransform.localPosition = Vector3.zero;
            // The model is scaled by 0.01 on every axis under ModelBase.
            modelTransform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            modelTransform.localRotation = Quaternion.identity;

            //setting up the character prefab properly
            CharacterDirection characterDirection = characterPrefab.GetComponent<CharacterDirection>();
            // CharacterDirection turns ModelBase, the new parent of the model, at 720 degrees per
            // second without root motion.
            characterDirection.moveVector = Vector3.zero;
            characterDirection.targetTransform = modelBase.transform;
            characterDirection.overrideAnimatorForwardTransform = null;
            characterDirection.rootMotionAccumulator = null;
            characterDirection.modelAnimator = model.GetComponentInChildren<Animator>();
            characterDirection.driveFromRootRotation = false;
            characterDirection.turnSpeed = 720f;

            CharacterBody bodyComponent = characterPrefab.GetComponent<CharacterBody>();
            // Stays -1 until BodyCatalog assigns the real index when it loads the prefab through
            // getAdditionalEntries.
            bodyComponent.bodyIndex = -1;
            // Assigning name on a component renames its GameObject, so from here on the prefab's
            // object is called "MEL-T" instead of "MELTBody".
            bodyComponent.name = "MEL-T";
            // Every hook in Awake recognizes this body by the token NEMMULT_NAME, so changing it
            // means changing them too.
            bodyComponent.baseNameToken = "NEMMULT_NAME";
            bodyComponent.subtitleNameToken = "NEMMULT_SUBTITLE";
            bodyComponent.bodyFlags = CharacterBody.BodyFlags.ImmuneToExecutes;
            bodyComponent.rootMotionInMainState = false;
            bodyComponent.mainRootSpeed = 0;
            // Config values are read once here. levelArmor, levelMoveSpeed, levelJumpPower,
            // levelAttackSpeed and levelCrit are 0, so those stats stay flat across levels.
            bodyComponent.baseMaxHealth = configHealth.Value;
            bodyComponent.levelMaxHealth = configHealthLevel.Value;
            bodyComponent.baseRegen = configRegen.Value;
            bodyComponent.levelRegen = configRegenLevel.Value;
            bodyComponent.baseMaxShield = configShield.Value;
            bodyComponent.levelMaxShield = configShieldLevel.Value;
            bodyComponent.baseDamage = configDamage.Value;
            bodyComponent.levelDamage = configDamageLevel.Value;
            bodyComponent.baseArmor = configArmor.Value;
            bodyComponent.levelArmor = 0f;
            bodyComponent.baseMoveSpeed = 7f;
            bodyComponent.levelMoveSpeed = 0f;
            bodyComponent.baseAcceleration = 80f;
            bodyComponent.baseJumpPower = 20f;
            bodyComponent.levelJumpPower = 0f;
            bodyComponent.baseAttackSpeed = 1f;
            bodyComponent.levelAttackSpeed = 0f;
            bodyComponent.baseCrit = 1f;
            bodyComponent.levelCrit = 0f;
            bodyComponent.baseJumpCount = 1;
            // Sprinting multiplies move speed by 1.45, e.g. the base 7 becomes 10.15.
            bodyComponent.sprintingSpeedMultiplier = 1.45f;
            bodyComponent.wasLucky = false;
            bodyComponent.hideCrosshair = false;
            // laserCrosshair is null if CreateCrosshair failed; the crosshair hook then falls
            // through to the vanilla path.
            bodyComponent.crosshairPrefab = laserCrosshair;
            bodyComponent.aimOriginTransform = aimOrigin.transform;
            bodyComponent.hullClassification = HullClassification.Human;
            bodyComponent.portraitIcon = Assets.iconMELTCharacter;
            bodyComponent.isChampion = false;
            bodyComponent.currentVehicle = null;
            bodyComponent.skinIndex = 0;
            bodyComponent.preferredPodPrefab = null;
            
            // The "Body" child of the model serves as the core transform in place of the root.
            bodyComponent.overrideCoreTransform = childLocator.FindChild("Body");

            // MelTComponent is handed the body and child locator directly.
            MelTComponent mel = characterPrefab.AddComponent<MelTComponent>();
            mel.characterBody = bodyComponent;
            mel.childLocator = childLocator;

            EntityStateMachine entityStateMachine = bodyComponent.GetComponent<EntityStateMachine>();
            // SerializableEntityStateType only records the type; RegisterStates adds the state
            // later in Awake.
            entityStateMachine.initialStateType = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MELTSpawnState));

            CharacterMotor characterMotor = characterPrefab.GetComponent<CharacterMotor>();
            characterMotor.walkSpeedPenaltyCoefficient = 1f;
            characterMotor.characterDirection = characterDirection;
            characterMotor.muteWalkMotion = false;
            // Motor mass and rigidbody mass are both 250.
            characterMotor.mass = 250f;
            characterMotor.airControl = 0.3f;
            characterMotor.disableAirControlUntilCollision = false;
            characterMotor.generateParametersOnAwake = true;

            InputBankTest inputBank = characterPrefab.GetComponent<InputBankTest>();
            inputBank.moveVector = Vector3.zero;

            CameraTargetParams cameraTargetParams = characterPrefab.GetComponent<CameraTargetParams>();
            // Camera parameters are borrowed from Commando, so camera distance and angles match
            // that body.
            cameraTargetParams.cameraParams = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponent<CameraTargetParams>().cameraParams;
            cameraTargetParams.cameraPivotTransform = null;
            cameraTargetParams.aimMode = CameraTargetParams.AimType.Standard;
            cameraTargetParams.recoil = Vector2.zero;
            cameraTargetParams.idealLocalCameraPos = Vector3.zero;
            cameraTargetParams.dontRaycastToPivot = false;

            ModelLocator modelLocator = characterPrefab.GetComponent<ModelLocator>();
            modelLocator.modelTransform = modelTransform;
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.autoUpdateModelTransform = true;
            modelLocator.dontReleaseModelOnDeath = false;


            // A fresh CharacterModel is added to the bundle model and linked to the body.
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = bodyComponent;

            // .material gives this renderer its own material instance. The normal map is read from
            // _BumpMap before the shader changes to hgstandard and is written to _NormalTex, the
            // same property the skin materials set.
            var mat = model.GetComponentInChildren<SkinnedMeshRenderer>().material;
            var tempText = mat.GetTexture("_BumpMap");
            mat.shader = Resources.Load<Shader>("Shaders/Deferred/hgstandard");
            mat.SetTexture("_NormalTex", tempText);
            // Index 0 is the main body, with shadows and overlays. Index 1 is the barrier, without
            // shadows and ignoring overlays. CreateSkins depends on this order.
            characterModel.baseRendererInfos = new CharacterModel.RendererInfo[]
            {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = mat,
                    renderer = model.GetComponentInChildren<SkinnedMeshRenderer>(),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                },
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = Assets.MainAssetBundle.LoadAsset<Material>("matWELDBarrier"),
                    renderer = model.GetComponentsInChildren<SkinnedMeshRenderer>()[1],
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off,
                    ignoreOverlays = true
                }
            };
            characterModel.autoPopulateLightInfos = true;
            characterModel.invisibilityCount = 0;
            characterModel.temporaryOverlays = new List<TemporaryOverlay>();

            TeamComponent teamComponent = characterPrefab.GetComponent<TeamComponent>();

            teamComponent.hideAllyCardDisplay = false;
            teamComponent.teamIndex = TeamIndex.None;

            HealthComponent healthComponent = characterPrefab.GetComponent<HealthComponent>();
            // Starting field values on the prefab's health component: health 400 is the serialized
            // starting value, and the body link is cleared.
            healthComponent.health = 400f;
            healthComponent.shield = 0f;
            healthComponent.barrier = 0f;
            healthComponent.magnetiCharge = 0f;
            healthComponent.body = null;
            healthComponent.dontShowHealthbar = false;
            healthComponent.globalDeathEventChanceCoefficient = 1f;

            // Interaction reach of 3, with highlighting of the object the interactor points at.
            characterPrefab.GetComponent<Interactor>().maxInteractionDistance = 3f;
            characterPrefab.GetComponent<InteractionDriver>().highlightInteractor = true;

            SfxLocator sfxLocator = characterPrefab.GetComponent<SfxLocator>();
            // Empty strings leave those sounds unset.
            sfxLocator.deathSound = "Play_ui_player_death";
            sfxLocator.barkSound = "";
            sfxLocator.openSound = "";
            sfxLocator.landingSound = "Play_char_land";
            sfxLocator.fallDamageSound = "Play_MULT_shift_hit";
            sfxLocator.aliveLoopStart = "";
            sfxLocator.aliveLoopStop = "";

            Rigidbody rigidBody = characterPrefab.GetComponent<Rigidbody>();
            rigidBody.mass = 250f;
            rigidBody.drag = 0f;
            rigidBody.angularDrag = 0f;
            rigidBody.useGravity = false;
            // The rigidbody is kinematic with gravity off because the KinematicCharacterMotor
            // moves the body.
            rigidBody.isKinematic = true;
            rigidBody.interpolation = RigidbodyInterpolation.None;
            rigidBody.collisionDetectionMode = CollisionDetectionMode.Discrete;
            rigidBody.constraints = RigidbodyConstraints.None;

            CapsuleCollider collider = characterPrefab.GetComponent<CapsuleCollider>();
            collider.isTrigger = false;
            collider.material = null;
            // The motor is wired to this prefab's CharacterMotor, capsule and rigidbody. It treats
            // steps up to 0.2 high and slopes up to 55° as stable ground.
            KinematicCharacterMotor KCCMotor = characterPrefab.GetComponent<KinematicCharacterMotor>();
            KCCMotor.CharacterController = characterMotor;
            KCCMotor.Capsule = collider;
            KCCMotor.Rigidbody = rigidBody;
            KCCMotor.DetectDiscreteCollisions = false;
            KCCMotor.GroundDetectionExtraDistance = 0f;
            KCCMotor.MaxStepHeight = 0.2f;
            KCCMotor.MinRequiredStepDepth = 0.1f;
            KCCMotor.MaxStableSlopeAngle = 55f;
            KCCMotor.MaxStableDistanceFromLedge = 0.5f;
            KCCMotor.PreventSnappingOnLedges = false;
            KCCMotor.MaxStableDenivelationAngle = 55f;
            KCCMotor.RigidbodyInteractionType = RigidbodyInteractionType.None;
            KCCMotor.PreserveAttachedRigidbodyMomentum = true;
            KCCMotor.HasPlanarConstraint = false;
            KCCMotor.PlanarConstraintAxis = Vector3.up;
            KCCMotor.StepHandling = StepHandlingMethod.None;
            KCCMotor.LedgeHandling = true;
            KCCMotor.InteractiveRigidbodyHandling = true;
            KCCMotor.SafeMovement = false;

            HurtBoxGroup hurtboxGroup = model.AddComponent<HurtBoxGroup>();

            // The single hurtbox goes on the first CapsuleCollider under the model, on the
            // entityPrecise layer. It is also the bullseye, so the group's bullseyeCount of 1
            // matches.
            HurtBox mainHurtbox = model.GetComponentInChildren<CapsuleCollider>().gameObject.AddComponent<HurtBox>();
            mainHurtbox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            mainHurtbox.healthComponent = healthComponent;
            mainHurtbox.isBullseye = true;
            mainHurtbox.damageModifier = HurtBox.DamageModifier.Normal;
            mainHurtbox.hurtBoxGroup = hurtboxGroup;
            mainHurtbox.indexInGroup = 0;

            hurtboxGroup.hurtBoxes = new HurtBox[]
            {
                mainHurtbox
            };
            hurtboxGroup.mainHurtBox = mainHurtbox;
            hurtboxGroup.bullseyeCount = 1;

            // Three HitBoxGroups, Buzzsaw, BuzzsawBig and Dash, each hold one HitBox on a
            // child-locator object. A slot stays null when the object check fails, and the group
            // is added either way.
            HitBox[] hitBoxes = new HitBox[1];
            GameObject hitBoxLoc = childLocator.FindChild("SawHitbox1").gameObject;
            if (hitBoxLoc)
            {
                hitBoxes[0] = hitBoxLoc.AddComponent<HitBox>();
            }
            else
            {
                Debug.Log("MELTPlugin - Could not locate bone to add hitbox to");
            }

            HitBoxGroup hitBoxGroup = model.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = "Buzzsaw";
            hitBoxGroup.hitBoxes = hitBoxes;

            HitBox[] hitBoxes2 = new HitBox[1];
            GameObject hitBoxLoc2 = childLocator.FindChild("BigSawHitbox").gameObject;
            if (hitBoxLoc2)
            {
                hitBoxes2[0] = hitBoxLoc2.AddComponent<HitBox>();
            }
            else
            {
                Debug.Log("MELTPlugin - Could not locate bone to add hitbox to");
            }

            // hitBoxGroup is reused as a variable for a second component; both groups stay on the
            // model.
            hitBoxGroup = model.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = "BuzzsawBig";
            hitBoxGroup.hitBoxes = hitBoxes2;

            HitBox[] hitBoxes3 = new HitBox[1];
            GameObject hitBoxLoc3 = childLocator.FindChild("DashHitbox").gameObject;
            if (hitBoxLoc3)
            {
                hitBoxes3[0] = hitBoxLoc3.AddComponent<HitBox>();
            }
            else
            {
                Debug.Log("MELTPlugin - Could not locate bone to add hitbox to");
            }

            HitBoxGroup dashHitBoxGroup = model.AddComponent<HitBoxGroup>();
            dashHitBoxGroup.groupName = "Dash";
            dashHitBoxGroup.hitBoxes = hitBoxes3;

            // The particle systems are stopped and their objects turned off, so a new body starts
            // with none running; true also stops child systems.
            childLocator.FindChild("WelderParticles").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            childLocator.FindChild("WelderParticles").gameObject.SetActive(false);

            childLocator.FindChild("BigWelderParticles").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            childLocator.FindChild("BigWelderParticles").gameObject.SetActive(false);

            childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            childLocator.FindChild("HighHeatParticle").gameObject.SetActive(false);

            childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            childLocator.FindChild("OverheatParticle").gameObject.SetActive(false);

            childLocator.FindChild("VacuumParticle").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            childLocator.FindChild("VacuumParticle").gameObject.SetActive(false);

            // The trails stay enabled but stop emitting, so a new body starts without trails.
            childLocator.FindChild("WheelTrail.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
            childLocator.FindChild("WheelTrail.L").gameObject.GetComponent<TrailRenderer>().emitting = false;
            childLocator.FindChild("WheelTrail2.R").gameObject.GetComponent<TrailRenderer>().emitting = false;
            childLocator.FindChild("WheelTrail2.L").gameObject.GetComponent<TrailRenderer>().emitting = false;
            childLocator.FindChild("BlueTrail").gameObject.GetComponent<TrailRenderer>().emitting = false;

            // Footsteps use the generic player sound and dust; sprinting has no separate sound.
            FootstepHandler footstepHandler = model.AddComponent<FootstepHandler>();
            footstepHandler.baseFootstepString = "Play_player_footstep";
            footstepHandler.sprintFootstepOverrideString = "";
            footstepHandler.enableFootstepDust = true;
            footstepHandler.footstepDustPrefab = Resources.Load<GameObject>("Prefabs/GenericFootstepDust");

            // Aim limits are ±90° pitch and yaw, with give-up ranges of 30° and 10° and an 8 s
            // give-up duration.
            var animator = model.AddComponent<AimAnimator>();
            animator.inputBank = inputBank;
            animator.directionComponent = characterDirection;
            animator.pitchRangeMax = 90f;
            animator.pitchRangeMin = -90f;
            animator.yawRangeMin = -90f;
            animator.yawRangeMax = 90f;
            animator.pitchGiveupRange = 30f;
            animator.yawGiveupRange = 10f;
            animator.giveupDuration = 8f;

            // Without a RagdollController the method returns here, skipping the bone setup and the
            // final log.
            RagdollController ragdollControl = model.GetComponent<RagdollController>();
            if (!ragdollControl) { Debug.LogWarning("MELTPlugin - Could not locate RagDollController!"); return; }
            // Takes the physic material from Commando's ragdoll bone 1 and gives it to every
            // non-null bone collider, while putting each bone on the ragdoll layer.
            PhysicMaterial boneMat = Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<RagdollController>().bones[1].gameObject.GetComponent<Collider>().material;
            foreach (Transform bone in ragdollControl.bones)
            {
                if (bone)
                {
                    bone.gameObject.layer = LayerIndex.ragdoll.intVal;
                    var boneCollider = bone.GetComponent<Collider>();
                    if (boneCollider)
                    {
                        boneCollider.material = boneMat;
                        boneCollider.sharedMaterial = boneMat;
                    }
                }
            }

            if (characterPrefab)
            {
                Debug.Log("MELTPlugin - Created characterPrefab: " + characterPrefab.ToString());
            }
            else
            {
                Debug.LogError("MELTPlugin - Could not make characterPrefab!");
            }
        }

        /// <summary>
        /// Each Big variant reuses the ghost its small variant made, so the small call comes first
        /// in each pair. Afterwards this builds the vent effect, registered both as a network
        /// prefab and as an effect.
        /// </summary>
        internal static void CreateCanisterPrefab()
        {
            CreateFireCan();
            CreateBigFireCan();

            CreateSuccCan();
            CreateBigSuccCan();

            GameObject succBombVent = PrefabAPI.InstantiateClone(Assets.MainAssetBundle.LoadAsset<GameObject>("VentParticle"), "succBomb");
            // The vent effect object removes itself after 1 s.
            succBombVent.AddComponent<DestroyOnTimer>().duration = 1f;
            succBombVent.AddComponent<NetworkIdentity>();
            succBombVent.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;

            // positionAtReferencedTransform places the effect at the reference transform without
            // parenting it, and applyScale false ignores any requested scale.
            var effect = succBombVent.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.effectIndex = EffectIndex.Invalid;
            effect.parentToReferencedTransform = false;
            effect.positionAtReferencedTransform = true;
            effect.soundName = "";

            ventBlast = PrefabAPI.InstantiateClone(succBombVent, "MELTLaserParticle", true);

            // EffectAPI.AddEffect adds the prefab to the effect list, so it can be spawned as an
            // effect.
            EffectAPI.AddEffect(ventBlast);

            GameObject.Destroy(succBombVent);
        }

        /// <summary>
        /// Builds a lingering flame zone and a canister cloned from the vanilla cryo canister,
        /// whose impact explosion fires one of those zones. Both are registered as network prefabs,
        /// and the ghost made here is reused by the Big variant.
        /// </summary>
        public static void CreateFireCan()
        {
            //NetworkedObject
            blastFlames = PrefabAPI.InstantiateClone(GameObject.Instantiate(Assets.MainAssetBundle.LoadAsset<GameObject>("ExplosiveFlames")), "blastFlames");
            // When the zone is destroyed, its particle system is detached and stops emitting, so
            // flames already alive fade out instead of vanishing.
            blastFlames.AddComponent<DetachParticleOnDestroyAndEndEmission>().particleSystem = blastFlames.GetComponentInChildren<ParticleSystem>();

            HitBox[] hitBoxes = new HitBox[1];
            // The zone's hitbox is child 0 of the bundle asset.
            hitBoxes[0] = blastFlames.transform.GetChild(0).gameObject.AddComponent<HitBox>();

            blastFlames.AddComponent<HitBoxGroup>().hitBoxes = hitBoxes;
            blastFlames.AddComponent<ProjectileController>();

            ProjectileDotZone dotZone = blastFlames.AddComponent<ProjectileDotZone>();
            // A target already hit is skipped until the next reset, so it takes at most about 3
            // hits per second: over the 5 s lifetime, about 15 hits of 0.5× the projectile's
            // damage.
            dotZone.fireFrequency = 9f;
            dotZone.resetFrequency = 3f;
            dotZone.damageCoefficient = 0.5f;
            dotZone.lifetime = 5f;

            ProjectileDamage damage = blastFlames.AddComponent<ProjectileDamage>();
            // Every zone hit ignites and cripples.
            damage.damageType = DamageType.IgniteOnHit | DamageType.CrippleOnHit;

            if (blastFlames) PrefabAPI.RegisterNetworkPrefab(blastFlames);
            else Debug.LogWarning("MELTPlugin - Could not build blastFlames Prefab");

            //NetworkedObject
            explosiveCanister = PrefabAPI.InstantiateClone(GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("prefabs/projectiles/CryoCanisterProjectile")), "Prefabs/Projectiles/explosiveCanister");
        
            // The canister comes from a scene copy of the cryo canister cloned again into a
            // prefab. The bundle asset itself gets a ProjectileGhostController and a new material
            // before it is cloned into the ghost.
            GameObject explosiveCanisterVis = Assets.MainAssetBundle.LoadAsset<GameObject>("ExplosiveCanister");
            explosiveCanisterVis.AddComponent<ProjectileGhostController>();

            Material explosiveCanisterVisMat = GameObject.Instantiate<Material>(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial);
            explosiveCanisterVisMat.SetColor("_Color", Color.white);
            explosiveCanisterVisMat.SetTexture("_MainTex", Assets.MainAssetBundle.LoadAsset<Material>("matExplosiveCanister").GetTexture("_MainTex"));
            explosiveCanisterVisMat.SetColor("_EmColor", Color.white);
            explosiveCanisterVisMat.SetFloat("_EmPower", 0f);
            explosiveCanisterVisMat.SetFloat("_NormalStrength", 1f);
            explosiveCanisterVisMat.SetTexture("_NormalTex", Assets.MainAssetBundle.LoadAsset<Material>("matExplosiveCanister").GetTexture("_BumpMap"));

            explosiveCanisterVis.GetComponentInChildren<MeshRenderer>().material = explosiveCanisterVisMat;

            explosiveCanisterGhost = PrefabAPI.InstantiateClone(explosiveCanisterVis, "Prefabs/Projectiles/explosiveCanisterGhost");
            // A NetworkIdentity is added only if the clone lacks one.
            if (!explosiveCanisterGhost.GetComponent<NetworkIdentity>())
            {
                explosiveCanisterGhost.AddComponent<NetworkIdentity>();
            }
            explosiveCanister.GetComponent<ProjectileController>().ghostPrefab = explosiveCanisterGhost;
            // On impact, one blastFlames child is fired; bonusBlastForce adds 400 upward, against
            // 500 for the Big canister.
            explosiveCanister.GetComponent<ProjectileImpactExplosion>().fireChildren = true;
            explosiveCanister.GetComponent<ProjectileImpactExplosion>().childrenCount = 1;
            explosiveCanister.GetComponent<ProjectileImpactExplosion>().childrenProjectilePrefab = blastFlames;
            explosiveCanister.GetComponent<ProjectileImpactExplosion>().bonusBlastForce = new Vector3(0f, 400f, 0f);

            if (explosiveCanister) PrefabAPI.RegisterNetworkPrefab(explosiveCanister);
            else Debug.LogWarning("MELTPlugin - Could not build explosiveCanister Prefab");
        }

        /// <summary>
        /// Same build as CreateFireCan with a stronger zone and more upward force. The canister
        /// reuses explosiveCanisterGhost, so CreateFireCan must run first.
        /// </summary>
        public static void CreateBigFireCan()
        {
            //NetworkedObject
            blastFlames2 = PrefabAPI.InstantiateClone(GameObject.Instantiate(Assets.MainAssetBundle.LoadAsset<GameObject>("ExplosiveFlames")), "blastFlames");
            blastFlames2.AddComponent<DetachParticleOnDestroyAndEndEmission>().particleSystem = blastFlames2.GetComponentInChildren<ParticleSystem>();

            HitBox[] hitBoxes = new HitBox[1];
            hitBoxes[0] = blastFlames2.transform.GetChild(0).gameObject.AddComponent<HitBox>();

            blastFlames2.AddComponent<HitBoxGroup>().hitBoxes = hitBoxes;
            blastFlames2.AddComponent<ProjectileController>();

            ProjectileDotZone dotZone = blastFlames2.AddComponent<ProjectileDotZone>();
            // At most about 4 hits per second on one target at 1× damage each: over 5 s, about 20
            // hits.
            dotZone.fireFrequency = 16f;
            dotZone.resetFrequency = 4f;
            dotZone.damageCoefficient = 1f;
            dotZone.lifetime = 5f;

            ProjectileDamage damage = blastFlames2.AddComponent<ProjectileDamage>();
            damage.damageType = DamageType.IgniteOnHit | DamageType.CrippleOnHit;

            if (blastFlames2) PrefabAPI.RegisterNetworkPrefab(blastFlames2);
            else Debug.LogWarning("MELTPlugin - Could not build blastFlames2 Prefab");

            //NetworkedObject
            explosiveCanister2 = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/projectiles/CryoCanisterProjectile"), "Prefabs/Projectiles/explosiveCanister2");
        
            explosiveCanister2.GetComponent<ProjectileController>().ghostPrefab = explosiveCanisterGhost;
            explosiveCanister2.GetComponent<ProjectileImpactExplosion>().fireChildren = true;
            explosiveCanister2.GetComponent<ProjectileImpactExplosion>().childrenCount = 1;
            explosiveCanister2.GetComponent<ProjectileImpactExplosion>().childrenProjectilePrefab = blastFlames2;
            explosiveCanister2.GetComponent<ProjectileImpactExplosion>().bonusBlastForce = new Vector3(0f, 500f, 0f);

            if (explosiveCanister2) PrefabAPI.RegisterNetworkPrefab(explosiveCanister2);
            else Debug.LogWarning("MELTPlugin - Could not build explosiveCanister2 Prefab");
        }

        /// <summary>
        /// Builds a damageless suction child and an implosive canister, cloned from the vanilla
        /// cryo canister, that fires one such child on impact. The pull and frost come from
        /// SuccCanComponent, given a force of -2500 and 5 frost here.
        /// </summary>
        public static void CreateSuccCan()
        {
            succBomb = PrefabAPI.InstantiateClone(GameObject.Instantiate<GameObject>(Assets.MainAssetBundle.LoadAsset<GameObject>("SuckParticle")), "succBomb");
            succBomb.AddComponent<DetachParticleOnDestroyAndEndEmission>().particleSystem = succBomb.GetComponentInChildren<ParticleSystem>();
            succBomb.AddComponent<ProjectileController>();

            // The child's ProjectileDamage has zero damage and force, so any damage comes from the
            // canister's own blast.
            ProjectileDamage damage = succBomb.AddComponent<ProjectileDamage>();
            damage.damage = 0f;
            damage.crit = false;
            damage.force = 0f;
            damage.damageColorIndex = DamageColorIndex.Bleed;

            // The TeamFilter is added before SuccCanComponent so the component can be handed it.
            succBomb.AddComponent<TeamFilter>();
            SuccCanComponent succBombSuccComponent = succBomb.AddComponent<SuccCanComponent>();
            succBombSuccComponent.teamFilter = succBomb.GetComponent<TeamFilter>();
            succBombSuccComponent.force = -2500f;
            succBombSuccComponent.frost = 5;

            //NetworkedObject
            implosiveCanister = PrefabAPI.InstantiateClone(GameObject.Instantiate<GameObject>(Resources.Load<GameObject>("prefabs/projectiles/CryoCanisterProjectile")), "Prefabs/Projectiles/implosiveCanister");
        
            GameObject implosiveCanisterVis = Assets.MainAssetBundle.LoadAsset<GameObject>("ImplosiveCanister");
            implosiveCanisterVis.AddComponent<ProjectileGhostController>();

            Material implosiveCanisterVisMat = GameObject.Instantiate<Material>(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial);
            implosiveCanisterVisMat.SetColor("_Color", Color.white);
            implosiveCanisterVisMat.SetTexture("_MainTex", Assets.MainAssetBundle.LoadAsset<Material>("matImplosiveCanister").GetTexture("_MainTex"));
            implosiveCanisterVisMat.SetColor("_EmColor", Color.white);
            implosiveCanisterVisMat.SetFloat("_EmPower", 0f);
            implosiveCanisterVisMat.SetFloat("_NormalStrength", 1f);
            implosiveCanisterVisMat.SetTexture("_NormalTex", Assets.MainAssetBundle.LoadAsset<Material>("matImplosiveCanister").GetTexture("_BumpMap"));

            implosiveCanisterVis.GetComponentInChildren<MeshRenderer>().material = implosiveCanisterVisMat;

            implosiveCanisterGhost = PrefabAPI.InstantiateClone(implosiveCanisterVis, "Prefabs/Projectiles/implosiveCanisterGhost");
            if (!implosiveCanisterGhost.GetComponent<NetworkIdentity>())
            {
                implosiveCanisterGhost.AddComponent<NetworkIdentity>();
            }
            implosiveCanister.GetComponent<ProjectileController>().ghostPrefab = implosiveCanisterGhost;
            implosiveCanister.GetComponent<ProjectileImpactExplosion>().fireChildren = true;
            implosiveCanister.GetComponent<ProjectileImpactExplosion>().childrenCount = 1;
            implosiveCanister.GetComponent<ProjectileImpactExplosion>().childrenProjectilePrefab = succBomb;
            // Radius 15 with linear falloff: damage scales down with distance from the centre, so
            // a target 7.5 away takes half.
            implosiveCanister.GetComponent<ProjectileImpactExplosion>().blastRadius = 15f;
            implosiveCanister.GetComponent<ProjectileImpactExplosion>().falloffModel = BlastAttack.FalloffModel.Linear;

            if (implosiveCanister) PrefabAPI.RegisterNetworkPrefab(implosiveCanister);
            else Debug.LogWarning("MELTPlugin - Could not build implosiveCanister Prefab");
        }

        /// <summary>
        /// Stronger copy of CreateSuccCan with force -6000 and 10 frost. It reuses
        /// implosiveCanisterGhost, so CreateSuccCan must run first.
        /// </summary>
        public static void CreateBigSuccCan()
        {
            succBomb2 = PrefabAPI.InstantiateClone(GameObject.Instantiate<GameObject>(Assets.MainAssetBundle.LoadAsset<GameObject>("SuckParticle")), "succBomb2");
            succBomb2.AddComponent<DetachParticleOnDestroyAndEndEmission>().particleSystem = succBomb2.GetComponentInChildren<ParticleSystem>();
            succBomb2.AddComponent<ProjectileController>();

            ProjectileDamage damage = succBomb2.AddComponent<ProjectileDamage>();
            damage.damage = 0f;
            damage.crit = false;
            damage.force = 0f;
            damage.damageColorIndex = DamageColorIndex.Bleed;

            succBomb2.AddComponent<TeamFilter>();
            SuccCanComponent succBombSuccComponent = succBomb2.AddComponent<SuccCanComponent>();
            succBombSuccComponent.teamFilter = succBomb2.GetComponent<TeamFilter>();
            succBombSuccComponent.force = -6000f;
            succBombSuccComponent.frost = 10;

            //NetworkedObject
            implosiveCanister2 = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("prefabs/projectiles/CryoCanisterProjectile"), "Prefabs/Projectiles/implosiveCanister2");
        
            implosiveCanister2.GetComponent<ProjectileController>().ghostPrefab = implosiveCanisterGhost;
            implosiveCanister2.GetComponent<ProjectileImpactExplosion>().fireChildren = true;
            implosiveCanister2.GetComponent<ProjectileImpactExplosion>().childrenCount = 1;
            implosiveCanister2.GetComponent<ProjectileImpactExplosion>().childrenProjectilePrefab = succBomb2;
            implosiveCanister2.GetComponent<ProjectileImpactExplosion>().blastRadius = 15f;
            implosiveCanister2.GetComponent<ProjectileImpactExplosion>().falloffModel = BlastAttack.FalloffModel.Linear;

            if (implosiveCanister2) PrefabAPI.RegisterNetworkPrefab(implosiveCanister2);
            else Debug.LogWarning("MELTPlugin - Could not build implosiveCanister2 Prefab");
        }

        /// <summary>
        /// Builds three tracers and five effect prefabs from bundle assets. Each effect gets a
        /// DestroyOnTimer, NetworkIdentity, VFXAttributes priority and EffectComponent before being
        /// cloned and registered with EffectAPI; the tracers are only cloned.
        /// </summary>
        internal static void CreateLaserPrefab()
        {
            GameObject laserTracer = Assets.MainAssetBundle.LoadAsset<GameObject>("TracerMELTLaser");
            laserTracer.AddComponent<DestroyOnTimer>().duration = 1f;
            laserTracer.AddComponent<NetworkIdentity>();
            laserTracer.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            // CustomTracer drives the LineRenderer set as its target; the main tracer is 0.6 wide
            // at both ends.
            CustomTracer customTracer = laserTracer.AddComponent<CustomTracer>();
            LineRenderer lineRenderer = laserTracer.GetComponent<LineRenderer>();
            lineRenderer.startWidth = 0.6f;
            lineRenderer.endWidth = 0.6f;
            customTracer.target = lineRenderer;

            laserTracerMain = PrefabAPI.InstantiateClone(laserTracer, "MELTLaserTracer");
            GameObject.Destroy(laserTracer);
            Debug.Log("MELTPlugin - Created LaserTracer prefab:" + laserTracerMain.ToString());

            GameObject laserTracer2 = Assets.MainAssetBundle.LoadAsset<GameObject>("LaserOverdriveLineRenderer");
            laserTracer2.AddComponent<DestroyOnTimer>().duration = 1f;
            laserTracer2.AddComponent<NetworkIdentity>();
            laserTracer2.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            CustomTracer customTracer2 = laserTracer2.AddComponent<CustomTracer>();
            LineRenderer lineRenderer2 = laserTracer2.GetComponent<LineRenderer>();
            lineRenderer2.startWidth = 0.75f;
            lineRenderer2.endWidth = 0.75f;
            customTracer2.target = lineRenderer2;

            laserTracerMainBig = PrefabAPI.InstantiateClone(laserTracer2, "MELTLaserTracerBig");
            GameObject.Destroy(laserTracer2);
            Debug.Log("MELTPlugin - Created LaserTracerBig prefab:" + laserTracerMainBig.ToString());

            // This loads the same asset as the big tracer, which already holds the components
            // added above, so they are taken, not added again.
            GameObject laserTracerHuge = Assets.MainAssetBundle.LoadAsset<GameObject>("LaserOverdriveLineRenderer");
            // The width is set to 1.2 on that same asset before cloning; the big tracer clone
            // taken earlier keeps its 0.75.
            laserTracerHuge.GetComponent<DestroyOnTimer>().duration = 1f;
            if (!laserTracerHuge.GetComponent<NetworkIdentity>()) laserTracerHuge.AddComponent<NetworkIdentity>();
            laserTracerHuge.GetComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            CustomTracer customTracerHuge = laserTracerHuge.GetComponent<CustomTracer>();
            LineRenderer lineRendererHuge = laserTracerHuge.GetComponent<LineRenderer>();
            lineRendererHuge.startWidth = 1.2f;
            lineRendererHuge.endWidth = 1.2f;
            customTracerHuge.target = lineRendererHuge;

            hugeLaserTracerMain = PrefabAPI.InstantiateClone(laserTracerHuge, "MELTHugeLaserTracer");
            GameObject.Destroy(laserTracerHuge);
            Debug.Log("MELTPlugin - Created HugeLaserTracer prefab:" + hugeLaserTracerMain.ToString());

            GameObject laserExplosion = Assets.MainAssetBundle.LoadAsset<GameObject>("HugeExplosionLaser");
            var laserExplosionLight2 = laserExplosion.GetComponentInChildren<Light>();
            if (laserExplosionLight2)
            {
                // PointLightFade is added only when the asset has a light somewhere under it.
                laserExplosionLight2.gameObject.AddComponent<PointLightFade>().target = laserExplosionLight2;
            }
            // Impact effects last 3 s, while the muzzle flashes last 1 s and 0.33 s.
            laserExplosion.AddComponent<DestroyOnTimer>().duration = 3f;
            laserExplosion.AddComponent<NetworkIdentity>();
            laserExplosion.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;

            var effectImpact2 = laserExplosion.AddComponent<EffectComponent>();
            effectImpact2.applyScale = false;
            effectImpact2.effectIndex = EffectIndex.Invalid;
            effectImpact2.parentToReferencedTransform = false;
            effectImpact2.positionAtReferencedTransform = true;
            effectImpact2.soundName = "";

            hugeLaserImpact = PrefabAPI.InstantiateClone(laserExplosion, "MELTLaserImpact");

            EffectAPI.AddEffect(hugeLaserImpact);

            GameObject.Destroy(laserExplosion);
            Debug.Log("MELTPlugin - Created Laser Impact Particles prefab: " + hugeLaserImpact.ToString());

            GameObject laserParticleFlash = Assets.MainAssetBundle.LoadAsset<GameObject>("MELTLaserParticles");
            laserParticleFlash.AddComponent<DestroyOnTimer>().duration = 1f;
            laserParticleFlash.AddComponent<NetworkIdentity>();
            laserParticleFlash.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;

            var effect = laserParticleFlash.AddComponent<EffectComponent>();
            effect.applyScale = false;
            effect.effectIndex = EffectIndex.Invalid;
            effect.parentToReferencedTransform = false;
            effect.positionAtReferencedTransform = true;
            effect.soundName = "";

            laserParticles = PrefabAPI.InstantiateClone(laserParticleFlash, "MELTLaserParticle");

            EffectAPI.AddEffect(laserParticles);

            GameObject.Destroy(laserParticleFlash);
            Debug.Log("MELTPlugin - Created Laser Muzzle Flash prefab: " + laserParticles.ToString());

            GameObject laserParticleFlashLightweight = Assets.MainAssetBundle.LoadAsset<GameObject>("MELTLaserParticlesLightweight");
            // The lightweight flash lasts 0.33 s with Low priority, against 1 s and Medium
            // priority for the full flash.
            laserParticleFlashLightweight.AddComponent<DestroyOnTimer>().duration = 0.33f;
            laserParticleFlashLightweight.AddComponent<NetworkIdentity>();
            laserParticleFlashLightweight.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Low;

            var effectLight = laserParticleFlashLightweight.AddComponent<EffectComponent>();
            effectLight.applyScale = false;
            effectLight.effectIndex = EffectIndex.Invalid;
            effectLight.parentToReferencedTransform = false;
            effectLight.positionAtReferencedTransform = true;
            effectLight.soundName = "";

            laserParticlesLight = PrefabAPI.InstantiateClone(laserParticleFlashLightweight, "MELTLaserParticle");

            EffectAPI.AddEffect(laserParticlesLight);

            GameObject.Destroy(laserParticleFlashLightweight);
            Debug.Log("MELTPlugin - Created Lightweight Laser Muzzle Flash prefab: " + laserParticlesLight.ToString());

            GameObject laserImpactEffect = Assets.MainAssetBundle.LoadAsset<GameObject>("ExplosionLaser");
            var laserExplosionLight = laserImpactEffect.GetComponentInChildren<Light>();
            if (laserExplosionLight)
            {
                laserExplosionLight.gameObject.AddComponent<PointLightFade>().target = laserExplosionLight;
            }
            laserImpactEffect.AddComponent<DestroyOnTimer>().duration = 3f;
            laserImpactEffect.AddComponent<NetworkIdentity>();
            laserImpactEffect.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;

            var effectImpact = laserImpactEffect.AddComponent<EffectComponent>();
            effectImpact.applyScale = false;
            effectImpact.effectIndex = EffectIndex.Invalid;
            effectImpact.parentToReferencedTransform = false;
            effectImpact.positionAtReferencedTransform = true;
            effectImpact.soundName = "";

            laserImpactParticles = PrefabAPI.InstantiateClone(laserImpactEffect, "MELTLaserImpact");

            EffectAPI.AddEffect(laserImpactParticles);

            GameObject.Destroy(laserImpactEffect);
            Debug.Log("MELTPlugin - Created Laser Impact Particles prefab: " + laserImpactParticles.ToString());

            GameObject laserImpactEffectLight = Assets.MainAssetBundle.LoadAsset<GameObject>("ExplosionLaserLightweight");
            var laserExplosionLightLight = laserImpactEffectLight.GetComponentInChildren<Light>();
            if (laserExplosionLightLight)
            {
                laserExplosionLightLight.gameObject.AddComponent<PointLightFade>().target = laserExplosionLightLight;
            }
            laserImpactEffectLight.AddComponent<DestroyOnTimer>().duration = 3f;
            laserImpactEffectLight.AddComponent<NetworkIdentity>();
            laserImpactEffectLight.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;

            var effectImpactLight = laserImpactEffectLight.AddComponent<EffectComponent>();
            effectImpactLight.applyScale = false;
            effectImpactLight.effectIndex = EffectIndex.Invalid;
            effectImpactLight.parentToReferencedTransform = false;
            effectImpactLight.positionAtReferencedTransform = true;
            effectImpactLight.soundName = "";

            laserImpactParticlesLight = PrefabAPI.InstantiateClone(laserImpactEffectLight, "MELTLaserImpact");

            EffectAPI.AddEffect(laserImpactParticlesLight);

            GameObject.Destroy(laserImpactEffectLight);
            Debug.Log("MELTPlugin - Created Lightweight Laser Impact Particles prefab: " + laserImpactParticlesLight.ToString());
        }

        /// <summary>
        /// Registers four buffs and stores their indices for the hooks. Heat and frost stack, while
        /// overheat and scepter don't; overheat and frost are marked as debuffs. Frost uses a
        /// bundle icon path and the others the vanilla burning icon.
        /// </summary>
        internal static void CreateHeatBuff()
        {
            BuffDef buff1 = new BuffDef
            {
                name = "MELT Heat",
                buffColor = new Color32(200, 0, 255, 255),
                iconPath = "textures/bufficons/texBuffOnFireIcon",
                canStack = true
            };

            CustomBuff customBuff1 = new CustomBuff(buff1);

            heatBuffIndex = BuffAPI.Add(customBuff1);


            BuffDef buff2 = new BuffDef
            {
                name = "MELT Overheat",
                buffColor = new Color32(30, 0, 40, 255),
                iconPath = "textures/bufficons/texBuffOnFireIcon",
                canStack = false,
                isDebuff =  true
            };

            CustomBuff customBuff2 = new CustomBuff(buff2);

            overheatBuffIndex = BuffAPI.Add(customBuff2);

            BuffDef buff3 = new BuffDef
            {
                name = "MELT Frost",
                buffColor = new Color32(100, 150, 255, 255),
                iconPath = "@MELT:Assets/ExampleSurvivor/MELT/UI/IceBlast.png",
                canStack = true,
                isDebuff = true
            };

            CustomBuff customBuff3 = new CustomBuff(buff3);

            frostBuffIndex = BuffAPI.Add(customBuff3);

            BuffDef buff4 = new BuffDef
            {
                name = "MELT Scepter",
                buffColor = new Color32(255, 0, 100, 255),
                iconPath = "textures/bufficons/texBuffOnFireIcon",
                canStack = false,
                isDebuff =  false
            };

            CustomBuff customBuff4 = new CustomBuff(buff4);

            scepterBuffIndex = BuffAPI.Add(customBuff4);
        }

        //DEFAULT BASIC MELT SETUP
        private void RegisterCharacter()
        {
            // Builds the character-select display from a bundle asset, then the canister and laser
            // prefabs, the description text, the SurvivorDef, the skills and the catalog entries.
            // The display gets a sound component and a CharacterModel whose one renderer is the
            // asset's first SkinnedMeshRenderer.
            GameObject characterDisplayIndicator = Assets.MainAssetBundle.LoadAsset<GameObject>("mdlMELTDisplay");

            // MELTCSSSounds goes on the object that holds the Animator.
            characterDisplayIndicator.GetComponentInChildren<Animator>().gameObject.AddComponent<MELTComponents.MELTCSSSounds>();

            characterDisplayIndicator.AddComponent<NetworkIdentity>();
            if (!characterDisplayIndicator)
            {
                characterDisplay = PrefabAPI.InstantiateClone(characterPrefab.GetComponent<ModelLocator>().modelBaseTransform.gameObject, "MELTDisplay");
                characterDisplay.AddComponent<NetworkIdentity>();
            }

            // The display prefab is cloned from the bundle asset after the components above were
            // added to it.
            characterDisplay = PrefabAPI.InstantiateClone(characterDisplayIndicator, "MELTDisplay");

            if (!characterDisplay.GetComponent<NetworkIdentity>())
            {
                characterDisplay.AddComponent<NetworkIdentity>();
            }

            CharacterModel displayModel = characterDisplay.AddComponent<CharacterModel>();
            displayModel.body = null;
            displayModel.baseRendererInfos = new CharacterModel.RendererInfo[]
            {
                new CharacterModel.RendererInfo
                {
                    defaultMaterial = characterDisplayIndicator.GetComponentInChildren<SkinnedMeshRenderer>().material,
                    renderer = characterDisplayIndicator.GetComponentInChildren<SkinnedMeshRenderer>(),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false
                }
            };
            displayModel.autoPopulateLightInfos = true;
            displayModel.invisibilityCount = 0;
            displayModel.temporaryOverlays = new List<TemporaryOverlay>();

            // The private mainSkinnedMeshRenderer field is set by reflection to the first
            // renderer.
            displayModel.SetFieldValue("mainSkinnedMeshRenderer", displayModel.baseRendererInfos[0].renderer.gameObject.GetComponent<SkinnedMeshRenderer>());
            
            Debug.Log("MELTPlugin - Created character select prefab: " + characterDisplay.ToString());

            // The canister and laser prefabs are built here, after the display and before the
            // survivor is added.
            CreateCanisterPrefab();

            CreateLaserPrefab();

            // The callback runs when ProjectileCatalog builds and adds the two small canisters as
            // they are at that moment.
            ProjectileCatalog.getAdditionalEntries += list =>
            {
                list.Add(explosiveCanister);
                list.Add(implosiveCanister);
            };

            LanguageAPI.Add("NEMMULT_NAME", "MEL-T");
            // The description opens a color tag before the tips and closes it after the fourth;
            // each tip ends with two line breaks.
            string desc = "MEL-T is a survivor based around using retool to manage its heat level.<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine;
            desc = desc + "< ! > Higher heat levels give higher attack and movement speed. Try to keep your heat up, while not going to high." + Environment.NewLine + Environment.NewLine;
            desc = desc + "< ! > Your dash abilities have a great effect on your current heat. Use them wisely" + Environment.NewLine + Environment.NewLine;
            desc = desc + "< ! > CRUSH, and VENT are useful for moving enemies around. Use them to group them together, lining them up for multikills with MELT and BURN, or to give yourself some space." + Environment.NewLine + Environment.NewLine;
            desc = desc + "< ! > Cryocut shoots two projectiles. It deals more damage if you either attack a large target, or are close enough to hit your target with both at once.</color>" + Environment.NewLine + Environment.NewLine;
            desc += "Mouse over abilities to see their retool counterparts";

            LanguageAPI.Add("NEMMULT_DESCRIPTION", desc);
            LanguageAPI.Add("NEMMULT_SUBTITLE", "Wrong Tool for the Right Job");
            LanguageAPI.Add("MELT_OUTRO_FLAVOR", "...and so it left, purpose satisfied.");

            // The survivor stays locked until the unlockable "MELT_UNLOCK_REWARD_ID" is earned;
            // bodyPrefab and displayPrefab are the prefabs built above.
            SurvivorDef survivorDef = new SurvivorDef
            {
                name = "NEMMULT_NAME",
                unlockableName = "MELT_UNLOCK_REWARD_ID",
                descriptionToken = "NEMMULT_DESCRIPTION",
                primaryColor = new Color(0.176f, 0.239f, 0.702f),
                bodyPrefab = characterPrefab,
                displayPrefab = characterDisplay,
                outroFlavorToken = "MELT_OUTRO_FLAVOR",
            };

            SurvivorAPI.AddSurvivor(survivorDef);

            // SkillSetup stores primary1, primary2 and the other SkillDefs that CreateDoppelganger
            // reads, so it must run before it.
            SkillSetup();

            // Adds the body prefab to BodyCatalog when the catalog builds, which gives the prefab
            // its bodyIndex.
            BodyCatalog.getAdditionalEntries += list =>
            {
                list.Add(characterPrefab);
            };
        }

            //DEFAULT BASIC MELT SKILLS SETUP
            private void SkillSetup()
        {
            // DestroyImmediate removes every GenericSkill the Commando clone brought, so they are
            // gone before the new ones are added in the same frame and the SkillLocator fields are
            // reassigned. PrimaryAltSetup runs after PrimarySetup because it grows the family
            // PrimarySetup made.
            foreach (GenericSkill genericSkill in characterPrefab.GetComponentsInChildren<GenericSkill>())
            {
                GameObject.DestroyImmediate(genericSkill);
            }

            // Shared keyword tokens, listed in several skills' keywordTokens; \r\n splits each
            // into a header line and a text line.
            LanguageAPI.Add("KEYWORD_MELTHEATADD", "<style=cIsHealth>[ +HEAT ]\r\nDIRECTIVE INCREASES HEAT</style>");
            LanguageAPI.Add("KEYWORD_MELTHEATSUB", "<style=cIsUtility>[ -HEAT ]\r\nDIRECTIVE DECREASES HEAT</style>");

            LanguageAPI.Add("KEYWORD_MELTSPACER", "<style=cMono>-=-=-=-=-=-=-=-=-=-=-=-\r\n-=-=[RETOOLS  INTO]=-=-\r\n-=-=-=-=-=-=-=-=-=-=-=-</style>");
            LanguageAPI.Add("KEYWORD_MELTSPACERCAP", "<style=cMono>-=-=-=-=-=-=-=-=-=-=-=-</style>");

            PassiveSetup();

            PrimarySetup();
            Primary2Setup();
            PrimaryAltSetup();
            Primary2AltSetup();

            SecondarySetup();
            Secondary2Setup();

            UtilitySetup();
            Utility2Setup();

            SpecialSetup();
        }

        /// <summary>
        /// Registers entity state types with LoadoutAPI so the state catalog knows them, including
        /// the spawn state set on the body and the taunt states; it runs before RegisterCharacter.
        /// </summary>
        private void RegisterStates()
        {
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MELTVentJump));
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MELTSpawnState));
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MELTBigLaserCharge));
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MELTBigBombCharge));
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MELTBigLaserFire));
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTTaunts.PointDown));
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTTaunts.Sit));
            LoadoutAPI.AddSkill(typeof(EntityStates.MelTTaunts.Thonk));
        }

        private void PassiveSetup()
        {
            SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

            LanguageAPI.Add("NEMMULT_PASSIVE_NAME", "FACTORY LEMON");
            // With the defaults, the text reads "EXCEEDING 100 HEAT ... FOR 7 SECONDS"; the values
            // are read once, here.
            LanguageAPI.Add("NEMMULT_PASSIVE_DESCRIPTION", "ATTACKS AFFECT MEL-T'S HEAT. HEAT <style=cIsUtility>SLIGHTLY INCREASES MEL-T'S ATTACK AND MOVE SPEED</style>. EXCEEDING " + maxHeat.Value.ToString() + " HEAT CAUSES MEL-T TO OVERHEAT FOR " + overheatTimer.Value.ToString() + " SECONDS, <style=cDeath>DECREASING SPEED INSTEAD</style>.");

            component.passiveSkill.enabled = true;
            component.passiveSkill.skillNameToken = "NEMMULT_PASSIVE_NAME";
            component.passiveSkill.skillDescriptionToken = "NEMMULT_PASSIVE_DESCRIPTION";
            component.passiveSkill.icon = Assets.iconPassive;
        }
            //MAIN SHOOTING AND ABILITIES
            private void PrimarySetup()
            {
                // Creates the primary SkillDef, a new GenericSkill on the prefab set as the
                // locator's primary, and a family with one variant. The family goes into the
                // private _skillFamily field by reflection, and skillFamily then reads it back so
                // the variant can be filled.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_PRIMARY_WELDER_NAME", "DIRECTIVE: MELT");
                LanguageAPI.Add("MELT_PRIMARY_WELDER_DESCRIPTION", "IGNITE TARGETS FOR <style=cIsDamage>350% DAMAGE</style>.");

                LanguageAPI.Add("KEYWORD_WELDER_ALT", "<color=#2D3DB3>DIRECTIVE: CRYOCUT</color>\r\nFIRE TWIN HELICAL LASERS, FREEZING TARGET FOR <style=cIsDamage>240% + 240% DAMAGE</style>.");
                LanguageAPI.Add("KEYWORD_WELDEROVERDRIVE", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, GAIN ADDITIONAL RANGE.");
                LanguageAPI.Add("KEYWORD_CRYOCUTOVERDRIVE", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, APPLIES FROST");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTWelder));

                SkillDef firePrimarySkillDef1 = ScriptableObject.CreateInstance<SkillDef>();
                firePrimarySkillDef1.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTWelder));

                // The Weapon state machine is shared with the secondary and special skills, so all
                // three run their states on that one machine.
                firePrimarySkillDef1.activationStateMachineName = "Weapon";
                firePrimarySkillDef1.baseMaxStock = 1;
                // With a recharge of 0 and one stock per use, the skill is never held back by a
                // cooldown.
                firePrimarySkillDef1.baseRechargeInterval = 0f;
                firePrimarySkillDef1.beginSkillCooldownOnSkillEnd = false;
                firePrimarySkillDef1.canceledFromSprinting = false;
                firePrimarySkillDef1.fullRestockOnAssign = true;
                firePrimarySkillDef1.interruptPriority = EntityStates.InterruptPriority.Any;
                firePrimarySkillDef1.isBullets = false;
                firePrimarySkillDef1.isCombatSkill = true;
                firePrimarySkillDef1.mustKeyPress = false;
                // noSprint true: using the skill stops sprinting.
                firePrimarySkillDef1.noSprint = true;
                firePrimarySkillDef1.rechargeStock = 1;
                firePrimarySkillDef1.requiredStock = 1;
                firePrimarySkillDef1.shootDelay = 0f;
                firePrimarySkillDef1.stockToConsume = 1;
                firePrimarySkillDef1.icon = Assets.iconPrimary1;
                firePrimarySkillDef1.skillDescriptionToken = "MELT_PRIMARY_WELDER_DESCRIPTION";
                firePrimarySkillDef1.skillName = "MELT_PRIMARY_WELDER_NAME";
                firePrimarySkillDef1.skillNameToken = "MELT_PRIMARY_WELDER_NAME";
                // Tooltip order: this skill's overdrive note and +HEAT tag, a divider, then the
                // retool's text, its overdrive note and -HEAT tag, and a closing divider.
                firePrimarySkillDef1.keywordTokens = new string[] {
                    "KEYWORD_WELDEROVERDRIVE",
                    "KEYWORD_MELTHEATADD",
                    "KEYWORD_MELTSPACER",
                    "KEYWORD_WELDER_ALT",
                    "KEYWORD_CRYOCUTOVERDRIVE",
                    "KEYWORD_MELTHEATSUB",
                    "KEYWORD_MELTSPACERCAP"
                };

                LoadoutAPI.AddSkillDef(firePrimarySkillDef1);
                primary1 = firePrimarySkillDef1;

                component.primary = characterPrefab.AddComponent<GenericSkill>();
                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                // The family starts with one empty variant and is registered before it is filled.
                // It is a single object, so the variant filled afterwards is the one registered.
                newFamily.variants = new SkillFamily.Variant[1];
                LoadoutAPI.AddSkillFamily(newFamily);

                component.primary.SetFieldValue("_skillFamily", newFamily);

                SkillFamily skillFamily = component.primary.skillFamily;
                // The viewable node takes the name token; false marks it as not a folder.
                skillFamily.variants[0] = new SkillFamily.Variant
                {
                    skillDef = firePrimarySkillDef1,
                    unlockableName = "",
                    viewableNode = new ViewablesCatalog.Node(firePrimarySkillDef1.skillNameToken, false, null)
                };
            }
            //MAIN SHOOTING AND ABILITIES ALT
            private void Primary2Setup()
            {
                // Builds the CryoCut SkillDef, keeps it in primary2 for the AI driver, and
                // registers a separate one-variant family with default index 0 holding it.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_PRIMARY_LASER_NAME", "DIRECTIVE: CRYOCUT");
                LanguageAPI.Add("MELT_PRIMARY_LASER_DESCRIPTION", "FIRE TWIN HELICAL LASERS, FREEZING TARGET FOR <style=cIsDamage>240% + 240% DAMAGE</style>.");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTLaser));

                SkillDef firePrimarySkillDef2 = ScriptableObject.CreateInstance<SkillDef>();
                firePrimarySkillDef2.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTLaser));

                firePrimarySkillDef2.activationStateMachineName = "Weapon";
                firePrimarySkillDef2.baseMaxStock = 1;
                firePrimarySkillDef2.baseRechargeInterval = 0f;
                firePrimarySkillDef2.beginSkillCooldownOnSkillEnd = false;
                firePrimarySkillDef2.canceledFromSprinting = false;
                firePrimarySkillDef2.fullRestockOnAssign = true;
                firePrimarySkillDef2.interruptPriority = EntityStates.InterruptPriority.Any;
                firePrimarySkillDef2.isBullets = false;
                firePrimarySkillDef2.isCombatSkill = true;
                firePrimarySkillDef2.mustKeyPress = false;
                firePrimarySkillDef2.noSprint = true;
                firePrimarySkillDef2.rechargeStock = 1;
                firePrimarySkillDef2.requiredStock = 1;
                firePrimarySkillDef2.shootDelay = 0f;
                firePrimarySkillDef2.stockToConsume = 1;
                firePrimarySkillDef2.icon = Assets.iconPrimary2;
                firePrimarySkillDef2.skillDescriptionToken = "MELT_PRIMARY_LASER_DESCRIPTION";
                firePrimarySkillDef2.skillName = "MELT_PRIMARY_LASER_NAME";
                firePrimarySkillDef2.skillNameToken = "MELT_PRIMARY_LASER_NAME";

                LoadoutAPI.AddSkillDef(firePrimarySkillDef2);
                primary2 = firePrimarySkillDef2;

                GenericSkill newHidden1 = new GenericSkill();
                newHidden1.SetFieldValue("hideInCharacterSelect", true);

                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                newFamily.variants = new SkillFamily.Variant[1];
                newFamily.variants[0] = new SkillFamily.Variant { skillDef = firePrimarySkillDef2 };
                newFamily.defaultVariantIndex = 0;
                LoadoutAPI.AddSkillFamily(newFamily);

                newHidden1.SetFieldValue("_skillFamily", newFamily);
            }

            //SPECIAL ATTACK
            private void SecondarySetup()
            {
                // CRUSH secondary: one stock, an 8 s cooldown that starts when the skill ends,
                // Skill interrupt priority and a 0.3 s shoot delay. Its family setup follows the
                // same steps as PrimarySetup.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_SECONDARY_IMPLOSIVE_NAME", "DIRECTIVE: CRUSH");
                LanguageAPI.Add("MELT_SECONDARY_IMPLOSIVE_DESCRIPTION", "FIRE AN IMPLOSIVE CANISTER, CRUSHING TARGETS TOGETHER, DEALING <style=cIsDamage>220% DAMAGE</style>, AND APPLYING FROST.");

                LanguageAPI.Add("KEYWORD_IMPLOSIVE_ALT", "<color=#2D3DB3>DIRECTIVE: BURN</color>\r\nFIRE AN FIREY CANISTER, IGNITING TARGETS IN THE AREA, AND DEALING <style=cIsDamage>220% DAMAGE</style>.");
                LanguageAPI.Add("KEYWORD_IMPLOSIVEOVERDRIVE", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, APPLIES MORE FROST, AND SIGNIFICANTLY MORE KNOCKBACK.");
                LanguageAPI.Add("KEYWORD_EXPLOSIVEOVERDRIVE", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, DEALS DOUBLE DAMAGE.");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTImplosiveGrenade));

                SkillDef secondarySkillDef1 = ScriptableObject.CreateInstance<SkillDef>();
                    secondarySkillDef1.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTImplosiveGrenade));
                secondarySkillDef1.activationStateMachineName = "Weapon";
                secondarySkillDef1.baseMaxStock = 1;
                secondarySkillDef1.baseRechargeInterval = 8f;
                // The cooldown starts at skill end: if the state lasts 1 s, the skill is ready
                // again about 9 s after the press.
                secondarySkillDef1.beginSkillCooldownOnSkillEnd = true;
                secondarySkillDef1.canceledFromSprinting = false;
                secondarySkillDef1.fullRestockOnAssign = true;
                secondarySkillDef1.interruptPriority = EntityStates.InterruptPriority.Skill;
                secondarySkillDef1.isBullets = false;
                secondarySkillDef1.isCombatSkill = true;
                secondarySkillDef1.mustKeyPress = false;
                secondarySkillDef1.noSprint = true;
                secondarySkillDef1.rechargeStock = 1;
                secondarySkillDef1.requiredStock = 1;
                secondarySkillDef1.shootDelay = 0.3f;
                secondarySkillDef1.stockToConsume = 1;
                secondarySkillDef1.icon = Assets.iconSecondary2;
                secondarySkillDef1.skillDescriptionToken = "MELT_SECONDARY_IMPLOSIVE_DESCRIPTION";
                secondarySkillDef1.skillName = "MELT_SECONDARY_IMPLOSIVE_NAME";
                secondarySkillDef1.skillNameToken = "MELT_SECONDARY_IMPLOSIVE_NAME";
                // Same tooltip layout as the primary, but with -HEAT listed first for this skill
                // and +HEAT for its retool.
                secondarySkillDef1.keywordTokens = new string[] {
                    "KEYWORD_IMPLOSIVEOVERDRIVE",
                    "KEYWORD_MELTHEATSUB",
                    "KEYWORD_MELTSPACER",
                    "KEYWORD_IMPLOSIVE_ALT",
                    "KEYWORD_EXPLOSIVEOVERDRIVE",
                    "KEYWORD_MELTHEATADD",
                    "KEYWORD_MELTSPACERCAP"
                };

                LoadoutAPI.AddSkillDef(secondarySkillDef1);
                secondary1 = secondarySkillDef1;

                component.secondary = characterPrefab.AddComponent<GenericSkill>();
                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                newFamily.variants = new SkillFamily.Variant[1];
                LoadoutAPI.AddSkillFamily(newFamily);

                component.secondary.SetFieldValue("_skillFamily", newFamily);

                SkillFamily skillFamily = component.secondary.skillFamily;
                skillFamily.variants[0] = new SkillFamily.Variant
                {
                    skillDef = secondarySkillDef1,
                    unlockableName = "",
                    viewableNode = new ViewablesCatalog.Node(secondarySkillDef1.skillNameToken, false, null)
                };
            }

            //SPECIAL ATTACK ALT
            private void Secondary2Setup()
            {
                // BURN SkillDef, stored in secondary2 with its own one-variant family; its
                // settings match CRUSH apart from state, icon and text.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_SECONDARY_EXPLOSIVE_NAME", "DIRECTIVE: BURN");
                LanguageAPI.Add("MELT_SECONDARY_EXPLOSIVE_DESCRIPTION", "FIRE AN FIREY CANISTER, IGNITING TARGETS IN THE AREA, AND DEALING <style=cIsDamage>220% DAMAGE</style>.");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTExplosiveGrenade));

                SkillDef secondarySkillDef2 = ScriptableObject.CreateInstance<SkillDef>();
                    secondarySkillDef2.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTExplosiveGrenade));
                secondarySkillDef2.activationStateMachineName = "Weapon";
                secondarySkillDef2.baseMaxStock = 1;
                secondarySkillDef2.baseRechargeInterval = 8f;
                secondarySkillDef2.beginSkillCooldownOnSkillEnd = true;
                secondarySkillDef2.canceledFromSprinting = false;
                secondarySkillDef2.fullRestockOnAssign = true;
                secondarySkillDef2.interruptPriority = EntityStates.InterruptPriority.Skill;
                secondarySkillDef2.isBullets = false;
                secondarySkillDef2.isCombatSkill = true;
                secondarySkillDef2.mustKeyPress = false;
                secondarySkillDef2.noSprint = true;
                secondarySkillDef2.rechargeStock = 1;
                secondarySkillDef2.requiredStock = 1;
                secondarySkillDef2.shootDelay = 0.3f;
                secondarySkillDef2.stockToConsume = 1;
                secondarySkillDef2.icon = Assets.iconSecondary;
                secondarySkillDef2.skillDescriptionToken = "MELT_SECONDARY_EXPLOSIVE_DESCRIPTION";
                secondarySkillDef2.skillName = "MELT_SECONDARY_EXPLOSIVE_NAME";
                secondarySkillDef2.skillNameToken = "MELT_SECONDARY_EXPLOSIVE_NAME";

                LoadoutAPI.AddSkillDef(secondarySkillDef2);
                secondary2 = secondarySkillDef2;

                GenericSkill newHidden2 = new GenericSkill();
                newHidden2.SetFieldValue("hideInCharacterSelect", true);

                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                newFamily.variants = new SkillFamily.Variant[1];
                newFamily.variants[0] = new SkillFamily.Variant { skillDef = secondarySkillDef2 };
                newFamily.defaultVariantIndex = 0;
                LoadoutAPI.AddSkillFamily(newFamily);

                newHidden2.SetFieldValue("_skillFamily", newFamily);
            }

            //UTILITY
            private void UtilitySetup()
            {
                // MAXIMUM OVERDRIVE dash, with an 8 s cooldown from skill end, placed in the
                // locator's utility slot.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_UTILITY_OVERCLOCK_NAME", "DIRECTIVE: MAXIMUM OVERDRIVE");
                LanguageAPI.Add("MELT_UTILITY_OVERCLOCK_DESCRIPTION", "DASH VERY QUICKLY, DEALING <style=cIsDamage>400% DAMAGE</style>.");

                LanguageAPI.Add("KEYWORD_OVERCLOCKT_ALT", "<color=#2D3DB3>DIRECTIVE: VENT</color>\r\nDASH QUICKLY, DEALING <style=cIsDamage>200% DAMAGE</style>, AND SUCKING IN NEARBY ENEMIES. JUMPING CREATES AN IMPLOSION FOR <style=cIsDamage>200% DAMAGE</style>.");
                LanguageAPI.Add("KEYWORD_VENTOVERDRIVE", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, INCREASES SUCTION, AND CAN HIT A TARGET MORE OFTEN.");
                LanguageAPI.Add("KEYWORD_MAXIMUMOVERDRIVE", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, INCREASES FORCE, AND CAN HIT A TARGET MORE OFTEN.");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTDashOverclock));

                SkillDef utilitySkillDef1 = ScriptableObject.CreateInstance<SkillDef>();
                    utilitySkillDef1.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTDashOverclock));

                // Runs on the Body state machine, not Weapon, so the dash can run while a weapon
                // skill is active.
                utilitySkillDef1.activationStateMachineName = "Body";
                utilitySkillDef1.baseMaxStock = 1;
                utilitySkillDef1.baseRechargeInterval = 8f;
                utilitySkillDef1.beginSkillCooldownOnSkillEnd = true;
                utilitySkillDef1.canceledFromSprinting = false;
                utilitySkillDef1.fullRestockOnAssign = true;
                utilitySkillDef1.interruptPriority = EntityStates.InterruptPriority.Skill;
                utilitySkillDef1.isBullets = false;
                // isCombatSkill false: using it does not count as combat. noSprint false keeps
                // sprint on.
                utilitySkillDef1.isCombatSkill = false;
                utilitySkillDef1.mustKeyPress = false;
                utilitySkillDef1.noSprint = false;
                utilitySkillDef1.rechargeStock = 1;
                utilitySkillDef1.requiredStock = 1;
                utilitySkillDef1.shootDelay = 0.3f;
                utilitySkillDef1.stockToConsume = 1;
                utilitySkillDef1.icon = Assets.iconUtility;
                utilitySkillDef1.skillDescriptionToken = "MELT_UTILITY_OVERCLOCK_DESCRIPTION";
                utilitySkillDef1.skillName = "MELT_UTILITY_OVERCLOCK_NAME";
                utilitySkillDef1.skillNameToken = "MELT_UTILITY_OVERCLOCK_NAME";
                utilitySkillDef1.keywordTokens = new string[] {
                    "KEYWORD_MAXIMUMOVERDRIVE",
                    "KEYWORD_MELTHEATADD",
                    "KEYWORD_MELTSPACER",
                    "KEYWORD_OVERCLOCKT_ALT",
                    "KEYWORD_VENTOVERDRIVE",
                    "KEYWORD_MELTHEATSUB",
                    "KEYWORD_MELTSPACERCAP"
                };

                LoadoutAPI.AddSkillDef(utilitySkillDef1);
                utility1 = utilitySkillDef1;

                component.utility = characterPrefab.AddComponent<GenericSkill>();
                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                newFamily.variants = new SkillFamily.Variant[1];
                LoadoutAPI.AddSkillFamily(newFamily);

                component.utility.SetFieldValue("_skillFamily", newFamily);

                SkillFamily skillFamily = component.utility.skillFamily;
                skillFamily.variants[0] = new SkillFamily.Variant
                {
                    skillDef = utilitySkillDef1,
                    unlockableName = "",
                    viewableNode = new ViewablesCatalog.Node(utilitySkillDef1.skillNameToken, false, null)
                };
            }

            //UTILITY ALT
            private void Utility2Setup()
            {
                // VENT dash, kept in utility2 with its own one-variant family; its settings match
                // the other dash.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_UTILITY_VENT_NAME", "DIRECTIVE: VENT");
                LanguageAPI.Add("MELT_UTILITY_VENT_DESCRIPTION", "DASH QUICKLY, DEALING <style=cIsDamage>200% DAMAGE</style>, AND SUCKING IN NEARBY ENEMIES. JUMPING CREATES AN IMPLOSION FOR <style=cIsDamage>200% DAMAGE</style>");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTDashVent));

                SkillDef utilitySkillDef2 = ScriptableObject.CreateInstance<SkillDef>();
                    utilitySkillDef2.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTDashVent));

                utilitySkillDef2.activationStateMachineName = "Body";
                utilitySkillDef2.baseMaxStock = 1;
                utilitySkillDef2.baseRechargeInterval = 8f;
                utilitySkillDef2.beginSkillCooldownOnSkillEnd = true;
                utilitySkillDef2.canceledFromSprinting = false;
                utilitySkillDef2.fullRestockOnAssign = true;
                utilitySkillDef2.interruptPriority = EntityStates.InterruptPriority.Skill;
                utilitySkillDef2.isBullets = false;
                utilitySkillDef2.isCombatSkill = false;
                utilitySkillDef2.mustKeyPress = false;
                utilitySkillDef2.noSprint = false;
                utilitySkillDef2.rechargeStock = 1;
                utilitySkillDef2.requiredStock = 1;
                utilitySkillDef2.shootDelay = 0.3f;
                utilitySkillDef2.stockToConsume = 1;
                utilitySkillDef2.icon = Assets.iconUtility2;
                utilitySkillDef2.skillDescriptionToken = "MELT_UTILITY_VENT_DESCRIPTION";
                utilitySkillDef2.skillName = "MELT_UTILITY_VENT_NAME";
                utilitySkillDef2.skillNameToken = "MELT_UTILITY_VENT_NAME";

                LoadoutAPI.AddSkillDef(utilitySkillDef2);
                utility2 = utilitySkillDef2;

                GenericSkill newHidden1 = new GenericSkill();
                newHidden1.SetFieldValue("hideInCharacterSelect", true);

                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                newFamily.variants = new SkillFamily.Variant[1];
                newFamily.variants[0] = new SkillFamily.Variant { skillDef = utilitySkillDef2 };
                newFamily.defaultVariantIndex = 0;
                LoadoutAPI.AddSkillFamily(newFamily);

                newHidden1.SetFieldValue("_skillFamily", newFamily);
            }

            //SPECIAL
            private void SpecialSetup()
            {
                // Retool special with a 0.5 s cooldown. PrioritySkill is a higher interrupt
                // priority than the Any and Skill used by the other Weapon skills. Its SkillDef is
                // not kept in a static, and the AI's special driver has no requiredSkill.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_SPECIAL_SWAP_NAME", "DIRECTIVE: RETOOL");
                LanguageAPI.Add("MELT_SPECIAL_SWAP_DESCRIPTION", "SWITCHES THE FUNCTIONS OF MEL-T.");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTSwitch));
                SkillDef specialSkillDef1 = ScriptableObject.CreateInstance<SkillDef>();
                    specialSkillDef1.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTSwitch));

                specialSkillDef1.activationStateMachineName = "Weapon";
                specialSkillDef1.baseMaxStock = 1;
                specialSkillDef1.baseRechargeInterval = 0.5f;
                specialSkillDef1.beginSkillCooldownOnSkillEnd = false;
                specialSkillDef1.canceledFromSprinting = false;
                specialSkillDef1.fullRestockOnAssign = true;
                specialSkillDef1.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
                specialSkillDef1.isBullets = false;
                specialSkillDef1.isCombatSkill = false;
                specialSkillDef1.mustKeyPress = false;
                specialSkillDef1.noSprint = false;
                specialSkillDef1.rechargeStock = 1;
                specialSkillDef1.requiredStock = 1;
                specialSkillDef1.shootDelay = 0f;
                specialSkillDef1.stockToConsume = 1;
                specialSkillDef1.icon = Assets.iconSpecial;
                specialSkillDef1.skillDescriptionToken = "MELT_SPECIAL_SWAP_DESCRIPTION";
                specialSkillDef1.skillName = "MELT_SPECIAL_SWAP_NAME";
                specialSkillDef1.skillNameToken = "MELT_SPECIAL_SWAP_NAME";

                LoadoutAPI.AddSkillDef(specialSkillDef1);

                component.special = characterPrefab.AddComponent<GenericSkill>();
                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                newFamily.variants = new SkillFamily.Variant[1];
                LoadoutAPI.AddSkillFamily(newFamily);

                component.special.SetFieldValue("_skillFamily", newFamily);

                SkillFamily skillFamily = component.special.skillFamily;
                skillFamily.variants[0] = new SkillFamily.Variant
                {
                    skillDef = specialSkillDef1,
                    unlockableName = "",
                    viewableNode = new ViewablesCatalog.Node(specialSkillDef1.skillNameToken, false, null)
                };
            }

            /// <summary>
            /// Builds the scepter version of the retool with the same settings as SpecialSetup but
            /// its own state, name and icon. It returns the SkillDef to the scepter plugin instead
            /// of adding it to a family, and is called once per scepter plugin found.
            /// </summary>
            private SkillDef ScepterSpecialSetup()
            {
                LanguageAPI.Add("MELT_SCEPTERSPECIAL_SWAP_NAME", "BURNING POWER");
                LanguageAPI.Add("MELT_SCEPTERSPECIAL_SWAP_DESCRIPTION", "SWITCHES THE FUNCTIONS OF MEL-T.\n<color=#d299ff>SCEPTER: FORCES HEAT TO 70 FOR 3s</color>");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTScepterSwitch));
                SkillDef scepterSpecialSkillDef1 = ScriptableObject.CreateInstance<SkillDef>();
                    scepterSpecialSkillDef1.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MelTScepterSwitch));

                scepterSpecialSkillDef1.activationStateMachineName = "Weapon";
                scepterSpecialSkillDef1.baseMaxStock = 1;
                scepterSpecialSkillDef1.baseRechargeInterval = 0.5f;
                scepterSpecialSkillDef1.beginSkillCooldownOnSkillEnd = false;
                scepterSpecialSkillDef1.canceledFromSprinting = false;
                scepterSpecialSkillDef1.fullRestockOnAssign = true;
                scepterSpecialSkillDef1.interruptPriority = EntityStates.InterruptPriority.PrioritySkill;
                scepterSpecialSkillDef1.isBullets = false;
                scepterSpecialSkillDef1.isCombatSkill = false;
                scepterSpecialSkillDef1.mustKeyPress = false;
                scepterSpecialSkillDef1.noSprint = false;
                scepterSpecialSkillDef1.rechargeStock = 1;
                scepterSpecialSkillDef1.requiredStock = 1;
                scepterSpecialSkillDef1.shootDelay = 0f;
                scepterSpecialSkillDef1.stockToConsume = 1;
                scepterSpecialSkillDef1.icon = Assets.iconScepterSpecial;
                scepterSpecialSkillDef1.skillDescriptionToken = "MELT_SCEPTERSPECIAL_SWAP_DESCRIPTION";
                scepterSpecialSkillDef1.skillName = "MELT_SCEPTERSPECIAL_SWAP_NAME";
                scepterSpecialSkillDef1.skillNameToken = "MELT_SCEPTERSPECIAL_SWAP_NAME";

                LoadoutAPI.AddSkillDef(scepterSpecialSkillDef1);
                return scepterSpecialSkillDef1;
            }

            //MAIN SHOOTING AND ABILITIES TALENT SWAP
            private void PrimaryAltSetup()
            {
                // Adds BLAST as a second variant to the primary family built in PrimarySetup, so
                // the primary slot offers two choices.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_PRIMARY_ALT_WELDER_NAME", "DIRECTIVE: BLAST");
                LanguageAPI.Add("MELT_PRIMARY_ALT_WELDER_DESCRIPTION", "READY AN EXPLOSIVE CHARGE, IGNITE TARGETS FOR <style=cIsDamage>280% - 1000% DAMAGE</style>.");

                LanguageAPI.Add("KEYWORD_WELDER_ALT2", "<color=#2D3DB3>DIRECTIVE: FOCUSED CRYOCUT</color>\r\nFIRE A SINGLE LASER, FREEZING TARGET FOR <style=cIsDamage>300% - 2500% DAMAGE</style>.");
                LanguageAPI.Add("KEYWORD_WELDEROVERDRIVE_ALT", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, GAIN ADDITIONAL RANGE.");
                LanguageAPI.Add("KEYWORD_CRYOCUTOVERDRIVE_ALT", "[OVERDRIVE]\r\nWHILE OVER " + overdriveHeat.Value.ToString() + " HEAT, APPLIES ADDITIONAL FROST");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTWelder));

                SkillDef alt1SkillDef1 = ScriptableObject.CreateInstance<SkillDef>();
                    alt1SkillDef1.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MELTBigBombCharge));

                alt1SkillDef1.activationStateMachineName = "Weapon";
                alt1SkillDef1.baseMaxStock = 1;
                alt1SkillDef1.baseRechargeInterval = 0f;
                alt1SkillDef1.beginSkillCooldownOnSkillEnd = false;
                alt1SkillDef1.canceledFromSprinting = false;
                alt1SkillDef1.fullRestockOnAssign = true;
                alt1SkillDef1.interruptPriority = EntityStates.InterruptPriority.Any;
                alt1SkillDef1.isBullets = false;
                alt1SkillDef1.isCombatSkill = true;
                alt1SkillDef1.mustKeyPress = false;
                alt1SkillDef1.noSprint = true;
                alt1SkillDef1.rechargeStock = 1;
                // requiredStock and stockToConsume are 0, so activation never waits on stock or
                // spends any.
                alt1SkillDef1.requiredStock = 0;
                alt1SkillDef1.shootDelay = 0f;
                alt1SkillDef1.stockToConsume = 0;
                alt1SkillDef1.icon = Assets.iconSecondary;
                alt1SkillDef1.skillDescriptionToken = "MELT_PRIMARY_ALT_WELDER_DESCRIPTION";
                alt1SkillDef1.skillName = "MELT_PRIMARY_ALT_WELDER_NAME";
                alt1SkillDef1.skillNameToken = "MELT_PRIMARY_ALT_WELDER_NAME";
                alt1SkillDef1.keywordTokens = new string[] {
                    "KEYWORD_WELDEROVERDRIVE_ALT",
                    "KEYWORD_MELTHEATADD",
                    "KEYWORD_MELTSPACER",
                    "KEYWORD_WELDER_ALT2",
                    "KEYWORD_CRYOCUTOVERDRIVE_ALT",
                    "KEYWORD_MELTHEATSUB",
                    "KEYWORD_MELTSPACERCAP"
                };

                LoadoutAPI.AddSkillDef(alt1SkillDef1);
                primaryAlt1 = alt1SkillDef1;

                SkillFamily skillFamily = component.primary.skillFamily;
                // Array.Resize allocates a new array and writes it back through ref; e.g. length 1
                // becomes 2 and the new variant goes into index 1.
                System.Array.Resize<SkillFamily.Variant>(ref skillFamily.variants, skillFamily.variants.Length + 1);
                skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
                {
                    skillDef = alt1SkillDef1,
                    unlockableName = "",
                    viewableNode = new ViewablesCatalog.Node(alt1SkillDef1.skillNameToken, false, null)
                };
            }
            //MAIN SHOOTING AND ABILITIES TALENT SWAP
            private void Primary2AltSetup()
            {
                // FOCUSED CRYOCUT, kept in primaryAlt2 with its own one-variant family; it starts
                // in MELTBigLaserCharge.
                SkillLocator component = characterPrefab.GetComponent<SkillLocator>();

                LanguageAPI.Add("MELT_PRIMARY_ALT_LASER_NAME", "DIRECTIVE: FOCUSED CRYOCUT");
                LanguageAPI.Add("MELT_PRIMARY_ALT_LASER_DESCRIPTION", "FIRE FOCUSED LASER, FREEZING TARGET FOR <style=cIsDamage>300% - 2500% DAMAGE</style>.");

                LoadoutAPI.AddSkill(typeof(EntityStates.MelTStates.MelTLaser));

                SkillDef alt2SkillDef1 = ScriptableObject.CreateInstance<SkillDef>();
                    alt2SkillDef1.activationState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.MelTStates.MELTBigLaserCharge));
                alt2SkillDef1.activationStateMachineName = "Weapon";
                alt2SkillDef1.baseMaxStock = 1;
                alt2SkillDef1.baseRechargeInterval = 0f;
                alt2SkillDef1.beginSkillCooldownOnSkillEnd = false;
                alt2SkillDef1.canceledFromSprinting = false;
                alt2SkillDef1.fullRestockOnAssign = true;
                alt2SkillDef1.interruptPriority = EntityStates.InterruptPriority.Any;
                alt2SkillDef1.isBullets = false;
                alt2SkillDef1.isCombatSkill = true;
                alt2SkillDef1.mustKeyPress = false;
                alt2SkillDef1.noSprint = true;
                alt2SkillDef1.rechargeStock = 1;
                alt2SkillDef1.requiredStock = 1;
                alt2SkillDef1.shootDelay = 0f;
                alt2SkillDef1.stockToConsume = 1;
                alt2SkillDef1.icon = Assets.iconPrimary2;
                alt2SkillDef1.skillDescriptionToken = "MELT_PRIMARY_ALT_LASER_DESCRIPTION";
                alt2SkillDef1.skillName = "MELT_PRIMARY_ALT_LASER_NAME";
                alt2SkillDef1.skillNameToken = "MELT_PRIMARY_ALT_LASER_NAME";

                LoadoutAPI.AddSkillDef(alt2SkillDef1);
                primaryAlt2 = alt2SkillDef1;

                GenericSkill newHidden1 = new GenericSkill();
                newHidden1.SetFieldValue("hideInCharacterSelect", true);

                SkillFamily newFamily = ScriptableObject.CreateInstance<SkillFamily>();

                newFamily.variants = new SkillFamily.Variant[1];
                newFamily.variants[0] = new SkillFamily.Variant { skillDef = alt2SkillDef1 };

                newFamily.defaultVariantIndex = 0;
                LoadoutAPI.AddSkillFamily(newFamily);

                newHidden1.SetFieldValue("_skillFamily", newFamily);
            }

            /// <summary>
            /// Clones the vanilla Commando monster master and swaps its BaseAI for MELTAI and its
            /// skill drivers for MELTAISkillDrivers bound to the stored SkillDefs. It then adds the
            /// master to MasterCatalog and points it at characterPrefab.
            /// </summary>
            private void CreateDoppelganger()
        {
            doppelganger = PrefabAPI.InstantiateClone(Resources.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), "MELTMonsterMaster");

            // Destroy is deferred to the end of the frame, so the old BaseAI is still attached
            // while MELTAI is configured.
            GameObject.Destroy(doppelganger.GetComponent<RoR2.CharacterAI.BaseAI>());
            MELTAI melt = doppelganger.AddComponent<MELTAI>();
            melt.fullVision = true;
            melt.neverRetaliateFriendlies = false;
            melt.minDistanceFromEnemy = 1.5f;
            melt.navigationType = RoR2.CharacterAI.BaseAI.NavigationType.Mixed;
            melt.desiredSpawnNodeGraphType = RoR2.Navigation.MapNodeGroup.GraphType.Ground;
            melt.stateMachine = doppelganger.GetComponent<EntityStateMachine>();
            // Wander is the scan state used while there is no target.
            melt.scanState = new EntityStates.SerializableEntityStateType(typeof(EntityStates.AI.Walker.Wander));
            melt.isHealer = false;
            melt.enemyAttentionDuration = 12;
            melt.aimVectorDampTime = 0.1f;
            melt.aimVectorMaxSpeed = 360f;
            melt.desiredAimDirection = new Vector3(0f, 0f, 1f);
            melt.drawAIPath = true;

            // This loop runs before any new driver is added, so it only removes the drivers cloned
            // from the vanilla master.
            foreach (RoR2.CharacterAI.AISkillDriver i in doppelganger.GetComponents<RoR2.CharacterAI.AISkillDriver>())
            {
                GameObject.Destroy(i);
            }


            //MELT_SHOOT

            MELTAISkillDriver primary1 = doppelganger.AddComponent<MELTAISkillDriver>();
            // Melter driver: 0–12 distance, chases and holds the button, with heat 0–80. With
            // Cutter at 13–40, a target 12.5 away falls in neither primary band.
            primary1.customName = "MELTPrimaryMelter";
            primary1.skillSlot = SkillSlot.Primary;
            primary1.requiredSkill = MELTSurvivor.primary1;
            primary1.requireSkillReady = true;
            primary1.minDistance = 0f;
            primary1.maxDistance = 12f;
            primary1.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            primary1.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            primary1.moveInputScale = 1f;
            primary1.aimType = AISkillDriver.AimType.MoveDirection;
            primary1.selectionRequiresTargetLoS = false;
            primary1.ignoreNodeGraph = false;
            primary1.shouldSprint = false;
            primary1.shouldTapButton = false;
            primary1.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            primary1.driverUpdateTimerOverride = 0.1f;
            primary1.resetCurrentEnemyOnNextDriverSelection = false;
            primary1.noRepeat = false;
            primary1.requireEquipmentReady = false;
            primary1.selectionRequiresOnGround = false;

            primary1.minHeat = 0;
            primary1.maxHeat = 80;

            MELTAISkillDriver primary2 = doppelganger.AddComponent<MELTAISkillDriver>();
            // Cutter driver: 13–40 distance, strafes, heat 45–100. Between 45 and 80 heat both
            // primary heat bands hold, and their non-overlapping distance bands separate them.
            primary2.customName = "MELTPrimaryCutter";
            primary2.skillSlot = SkillSlot.Primary;
            primary2.requiredSkill = MELTSurvivor.primary2;
            primary2.requireSkillReady = true;
            primary2.minDistance = 13f;
            primary2.maxDistance = 40f;
            primary2.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            primary2.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            primary2.moveInputScale = 1f;
            primary2.aimType = AISkillDriver.AimType.MoveDirection;
            primary2.selectionRequiresTargetLoS = false;
            primary2.ignoreNodeGraph = false;
            primary2.shouldSprint = false;
            primary2.shouldTapButton = false;
            primary2.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            primary2.driverUpdateTimerOverride = 0.1f;
            primary2.resetCurrentEnemyOnNextDriverSelection = false;
            primary2.noRepeat = false;
            primary2.requireEquipmentReady = false;
            primary2.selectionRequiresOnGround = false;

            primary2.minHeat = 45;
            primary2.maxHeat = 100;

            MELTAISkillDriver secondary1 = doppelganger.AddComponent<MELTAISkillDriver>();
            // CRUSH driver: 5–40 distance and heat 70–97, tapping continuously; noRepeat keeps it
            // from being picked twice in a row.
            secondary1.customName = "MELTSecondaryCrush";
            secondary1.skillSlot = SkillSlot.Secondary;
            secondary1.requiredSkill = MELTSurvivor.secondary1;
            secondary1.requireSkillReady = true;
            secondary1.minDistance = 5f;
            secondary1.maxDistance = 40f;
            secondary1.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            secondary1.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            secondary1.moveInputScale = 1f;
            secondary1.aimType = AISkillDriver.AimType.MoveDirection;
            secondary1.selectionRequiresTargetLoS = false;
            secondary1.ignoreNodeGraph = false;
            secondary1.shouldSprint = false;
            secondary1.shouldTapButton = false;
            secondary1.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            secondary1.driverUpdateTimerOverride = 0f;
            secondary1.resetCurrentEnemyOnNextDriverSelection = false;
            secondary1.noRepeat = true;
            secondary1.requireEquipmentReady = false;
            secondary1.selectionRequiresOnGround = false;

            secondary1.minHeat = 70;
            secondary1.maxHeat = 97;

            MELTAISkillDriver secondary2 = doppelganger.AddComponent<MELTAISkillDriver>();
            // BURN driver: 0–25 distance and heat 0–50, strafing while tapping.
            secondary2.customName = "MELTSecondaryBurn";
            secondary2.skillSlot = SkillSlot.Secondary;
            secondary2.requiredSkill = MELTSurvivor.secondary2;
            secondary2.requireSkillReady = false;
            secondary2.minDistance = 0f;
            secondary2.maxDistance = 25f;
            secondary2.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            secondary2.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            secondary2.moveInputScale = 1f;
            secondary2.aimType = AISkillDriver.AimType.MoveDirection;
            secondary2.selectionRequiresTargetLoS = false;
            secondary2.ignoreNodeGraph = false;
            secondary2.shouldSprint = false;
            secondary2.shouldTapButton = false;
            secondary2.buttonPressType = AISkillDriver.ButtonPressType.TapContinuous;
            secondary2.driverUpdateTimerOverride = 0f;
            secondary2.resetCurrentEnemyOnNextDriverSelection = false;
            secondary2.noRepeat = true;
            secondary2.requireEquipmentReady = false;
            secondary2.selectionRequiresOnGround = false;

            secondary2.minHeat = 0;
            secondary2.maxHeat = 50;

            MELTAISkillDriver utility1 = doppelganger.AddComponent<MELTAISkillDriver>();
            // OVERDRIVE dash driver: 0–30 distance with line of sight, aims at the target while
            // sprinting, heat 0–75.
            utility1.customName = "MELTUtilityOverdrive";
            utility1.skillSlot = SkillSlot.Utility;
            utility1.requiredSkill = MELTSurvivor.utility1;
            utility1.requireSkillReady = true;
            utility1.minDistance = 0f;
            utility1.maxDistance = 30f;
            utility1.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            utility1.movementType = AISkillDriver.MovementType.ChaseMoveTarget;
            utility1.moveInputScale = 1f;
            utility1.aimType = AISkillDriver.AimType.AtMoveTarget;
            utility1.selectionRequiresTargetLoS = true;
            utility1.ignoreNodeGraph = false;
            utility1.shouldSprint = true;
            utility1.shouldTapButton = false;
            utility1.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            utility1.driverUpdateTimerOverride = -1f;
            utility1.resetCurrentEnemyOnNextDriverSelection = false;
            utility1.noRepeat = true;
            utility1.requireEquipmentReady = false;
            utility1.selectionRequiresOnGround = false;

            utility1.minHeat = 0;
            utility1.maxHeat = 75;

            MELTAISkillDriver utility2 = doppelganger.AddComponent<MELTAISkillDriver>();
            // VENT dash driver: 0–15 distance, ignores the node graph, heat 20–100.
            utility2.customName = "MELTUtilityVent";
            utility2.skillSlot = SkillSlot.Utility;
            utility2.requiredSkill = MELTSurvivor.utility2;
            utility2.requireSkillReady = true;
            utility2.minDistance = 0f;
            utility2.maxDistance = 15f;
            utility2.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            utility2.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            utility2.moveInputScale = 1f;
            utility2.aimType = AISkillDriver.AimType.AtMoveTarget;
            utility2.selectionRequiresTargetLoS = false;
            utility2.ignoreNodeGraph = true;
            utility2.shouldSprint = true;
            utility2.shouldTapButton = false;
            utility2.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            utility2.driverUpdateTimerOverride = -1f;
            utility2.resetCurrentEnemyOnNextDriverSelection = false;
            utility2.noRepeat = true;
            utility2.requireEquipmentReady = false;
            utility2.selectionRequiresOnGround = false;

            utility2.minHeat = 20;
            utility2.maxHeat = 100;

            MELTAISkillDriver special1 = doppelganger.AddComponent<MELTAISkillDriver>();
            // Retool driver with no required skill, any distance up to 300, heat 40–70, and
            // isRetool set.
            special1.customName = "MELTSpecailRetool";
            special1.skillSlot = SkillSlot.Special;
            special1.requiredSkill = null;
            special1.requireSkillReady = false;
            special1.minDistance = 0f;
            special1.maxDistance = 300f;
            special1.moveTargetType = AISkillDriver.TargetType.CurrentEnemy;
            special1.movementType = AISkillDriver.MovementType.StrafeMovetarget;
            special1.moveInputScale = 1f;
            special1.aimType = AISkillDriver.AimType.MoveDirection;
            special1.selectionRequiresTargetLoS = false;
            special1.ignoreNodeGraph = true;
            special1.shouldSprint = false;
            special1.shouldTapButton = false;
            special1.buttonPressType = AISkillDriver.ButtonPressType.Hold;
            special1.driverUpdateTimerOverride = 0f;
            special1.resetCurrentEnemyOnNextDriverSelection = false;
            special1.noRepeat = true;
            special1.requireEquipmentReady = false;
            special1.selectionRequiresOnGround = false;

            special1.minHeat = 40;
            special1.maxHeat = 70;

            special1.isRetool = true;

            // Adds the master to MasterCatalog when the catalog builds.
            MasterCatalog.getAdditionalEntries += list =>
            {
                list.Add(doppelganger);
            };

            CharacterMaster component = doppelganger.GetComponent<CharacterMaster>();
            // SpawnBody in the SceneDirector hook uses this bodyPrefab to create the invader's
            // body.
            component.bodyPrefab = characterPrefab;
        }
    }
}
