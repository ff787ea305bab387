/*
 * Registers all of MEL-T's content and text when the plugin wakes, then changes body stats by
 * heat. Awake first builds the content pack, registers the frost message, adds every display
 * string, and only at the end hooks stat recalculation. From then on, each recalculation of any
 * character body goes through OnRecalcStats, which reads the heat and overheat buffs that the
 * content provider loaded.
 */
using System;
using System.Security;
using System.Security.Permissions;
using RoR2;
using RoR2.Skills;
using RoR2.Projectile;
using R2API;
using R2API.Networking;
using BepInEx;
using EntityStates.Toolbot;
using EntityStates;
using R2API.Utils;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.Skills.SkillDef;
using System.Runtime.CompilerServices;

namespace MELTPlugin
{
    [BepInPlugin("SyneRel.MELTPlugin", "MELTPlugin", "1.1.0")]

    [R2APISubmoduleDependency(new string[]{"LanguageAPI", "NetworkingAPI" })]
    public class MELTPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // Must run before the stat hook is added below, because OnRecalcStats reads the static
            // buff defs that Init loads from the bundle.
            MELTContentPackProvider.Init();
            // Lets FrostNetworkMessage be sent and received; its OnReceived adds frost only where
            // a server is active.
            NetworkingAPI.RegisterMessageType<FrostNetworkMessage>();

            // The color tag opened here is closed at the end of the Cryocut tip, so all four tips
            // share that color and the closing retool hint uses the default text color.
            string description = "MEL-T is a survivor based around using retool to manage its heat level." + "<color=#CCD3E0>" + Environment.NewLine + Environment.NewLine;
            description += "< ! > Higher heat levels give higher attack and movement speed. Try to keep your heat up, while not going to high." + Environment.NewLine + Environment.NewLine;
            description += "< ! > Your dash abilities have a great effect on your current heat. Use them wisely" + Environment.NewLine + Environment.NewLine;
            description += "< ! > CRUSH, and VENT are useful for moving enemies around. Use them to group them together, lining them up for multikills with MELT and BURN, or to give yourself some space." + Environment.NewLine + Environment.NewLine;
            description += "< ! > Cryocut shoots two projectiles. It deals more damage if you either attack a large target, or are close enough to hit your target with both at once." + "</color>" + Environment.NewLine + Environment.NewLine;
            description += "Mouse over abilities to see their retool counterparts";

            // Each key is a language token, and text shows up only where an asset's token equals
            // the key exactly.
            LanguageAPI.Add("MELT_NAME", "MEL-T");
            LanguageAPI.Add("MELT_DESCRIPTION", description);
            LanguageAPI.Add("MELT_SUBTITLE", "Wrong Tool for the Right Job");
            LanguageAPI.Add("MELT_OUTRO_FLAVOR", "...and so it left, purpose satisfied.");

            // Keyword entries break lines with a literal "\r\n", and a single style tag wraps the
            // whole entry.
            LanguageAPI.Add("KEYWORD_MELTHEATADD", "<style=cIsHealth>[ +HEAT ]" + "\r\n" + "DIRECTIVE INCREASES HEAT" + "</style>");
            LanguageAPI.Add("KEYWORD_MELTHEATSUB", "<style=cIsUtility>[ -HEAT ]" + "\r\n" + "DIRECTIVE DECREASES HEAT" + "</style>");
            LanguageAPI.Add("KEYWORD_MELTSPACER", "<style=cMono>-=-=-=-=-=-=-=-=-=-=-=-" + "\r\n" + "-=-=[RETOOLS  INTO]=-=-" + "\r\n" + "-=-=-=-=-=-=-=-=-=-=-=-" + "</style>");
            LanguageAPI.Add("KEYWORD_MELTSPACERCAP", "<style=cMono>-=-=-=-=-=-=-=-=-=-=-=-" + "</style>");

            LanguageAPI.Add("MELT_PASSIVE_NAME", "FACTORY LEMON");
            // The 7 seconds matches the overheat duration that MELTComponent passes to
            // AddTimedBuff.
            LanguageAPI.Add("MELT_PASSIVE_DESCRIPTION", "ATTACKS AFFECT MEL-T'S HEAT. HEAT <style=cIsUtility>SLIGHTLY INCREASES MEL-T'S ATTACK AND MOVE SPEED</style>. EXCEEDING 100 HEAT CAUSES MEL-T TO OVERHEAT FOR 7 SECONDS, <style=cDeath>DECREASING SPEED INSTEAD</style>.");

            LanguageAPI.Add("MELT_SKIN_DEFAULT", "Default");
            LanguageAPI.Add("MELT_SKIN_MASTERY", "Scorched");

            LanguageAPI.Add("MELT_PRIMARY_WELDER_NAME", "DIRECTIVE: MELT");
            LanguageAPI.Add("MELT_PRIMARY_WELDER_DESCRIPTION", "IGNITE TARGETS FOR <style=cIsDamage>350% DAMAGE</style>.");

            LanguageAPI.Add("MELT_PRIMARY_LASER_NAME", "DIRECTIVE: CRYOCUT");
            LanguageAPI.Add("MELT_PRIMARY_LASER_DESCRIPTION", "FIRE TWIN HELICAL LASERS, FREEZING TARGET FOR <style=cIsDamage>240% + 240% DAMAGE</style>.");

            LanguageAPI.Add("MELT_SECONDARY_IMPLOSIVE_NAME", "DIRECTIVE: CRUSH");
            LanguageAPI.Add("MELT_SECONDARY_IMPLOSIVE_DESCRIPTION", "FIRE AN IMPLOSIVE CANISTER, CRUSHING TARGETS TOGETHER, DEALING <style=cIsDamage>220% DAMAGE</style>, AND APPLYING FROST.");

            LanguageAPI.Add("MELT_SECONDARY_EXPLOSIVE_NAME", "DIRECTIVE: BURN");
            LanguageAPI.Add("MELT_SECONDARY_EXPLOSIVE_DESCRIPTION", "FIRE AN FIREY CANISTER, IGNITING TARGETS IN THE AREA, AND DEALING <style=cIsDamage>220% DAMAGE</style>.");

            LanguageAPI.Add("MELT_UTILITY_OVERCLOCK_NAME", "DIRECTIVE: OVERDRIVE");
            LanguageAPI.Add("MELT_UTILITY_OVERCLOCK_DESCRIPTION", "DASH VERY QUICKLY, DEALING <style=cIsDamage>400% DAMAGE</style>.");

            LanguageAPI.Add("MELT_UTILITY_VENT_NAME", "DIRECTIVE: VENT");
            LanguageAPI.Add("MELT_UTILITY_VENT_DESCRIPTION", "DASH QUICKLY, DEALING <style=cIsDamage>200% DAMAGE</style>, AND SUCKING IN NEARBY ENEMIES. JUMPING CREATES AN IMPLOSIVE BLAST FOR <style=cIsDamage>200% DAMAGE</style>");
            // The 70 heat refers to the check in MelTDashOverclock.OnEnter, which needs more than
            // 70 stacks and a grounded start.
            LanguageAPI.Add("KEYWORD_MAXOVERDRIVE", "[OVERDRIVE]" + "\r\n" + "WHILE OVER 70 HEAT, PLOUGH THROUGH ENEMIES FOR MASSIVE DAMAGE" + "\r\n" + "  [WARNING]: WILL CAUSE SYSTEM OVERHEAT");

            LanguageAPI.Add("MELT_SPECIAL_SWAP_NAME", "DIRECTIVE: RETOOL");
            LanguageAPI.Add("MELT_SPECIAL_SWAP_DESCRIPTION", "SWITCHES THE FUNCTIONS OF MEL-T.");

            // Hooks stat recalculation so heat and overheat change the final stats each time the
            // game recomputes them.
            On.RoR2.CharacterBody.RecalculateStats += OnRecalcStats;
        }

        // Runs the original calculation first, then adjusts its results so the heat effects land
        // on top of every other modifier.
        public void OnRecalcStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            // Skipping this call would leave the body's stats uncomputed. Running it before the
            // changes below keeps them from being overwritten.
            orig.Invoke(self);

            // A body with no heat stacks gets 0 here and falls through both branches unchanged.
            int stacks = self.GetBuffCount(MELTContentPackProvider.buffDefHeat);

            // Overheat takes precedence over heat: attack speed is halved, move speed drops to 75%
            // and armor to 45%, and heat grants no bonus while overheated.
            if(self.HasBuff(MELTContentPackProvider.buffDefOverHeat))
            {
                // These multipliers are applied after every other modifier, so they scale the
                // final values. For example, an attack speed of 1.2 becomes 0.6.
                self.attackSpeed *= 0.5f;
                self.moveSpeed *= 0.75f;

                self.armor *= 0.45f;
            }
            else if(stacks > 0)
            {
                // Flat additions per stack; 70 stacks add 1.05 attack speed and 0.525 move speed.
                self.attackSpeed += stacks * 0.015f;
                // Each stack gives half as much move speed as attack speed. For example, 40 stacks
                // add 0.6 attack speed and 0.3 move speed.
                self.moveSpeed += stacks * 0.0075f;
            }
        }
    }
}
