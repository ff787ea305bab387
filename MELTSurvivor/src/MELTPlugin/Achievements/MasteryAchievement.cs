/*
 * Defines four MEL-T achievements, each attaching an event or hook in OnInstall and detaching the
 * same one in OnUninstall. Two of them check a won run's difficulty at client game over. One
 * repeats the main unlock's death test, and one inspects the body as a buff is removed. All four
 * require MELT_UNLOCK_ACHIEVEMENT_ID and grant only when meetsBodyRequirement holds for the body
 * looked up as "MEL-T".
 */
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace MELTPlugin.Achievements
{
    public class MasteryAchievement : ModdedUnlockableAndAchievement<CustomSpriteProvider>
    {
        public override int LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("MEL-T");
        }

        /// <summary>
        /// Each guard returns without granting: no run, no report, or a report with no game ending.
        /// A win counts only when the rule book's difficulty is marked countsAsHardMode and the
        /// body requirement is met.
        /// </summary>
        public void ClearCheck(Run run, RunReport runReport)
        {
            if (run is null) return;
            if (runReport == null) return;
            if (!runReport.gameEnding) return;
            if (runReport.gameEnding.isWin)
            {
                var difficultyDef = DifficultyCatalog.GetDifficultyDef(runReport.ruleBook.FindDifficulty());
                if(difficultyDef != null && difficultyDef.countsAsHardMode)
                {
                    if (meetsBodyRequirement)
                    {
                        this.Grant();
                    }
                }
            }
        }
        public override string AchievementIdentifier { get; } = "MELT_MASTERYUNLOCKABLE_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "MELT_MASTERYUNLOCKABLE_REWARD_ID";
        /// <summary>
        /// This is MELTMainAchievement's identifier, so this achievement chains after the main
        /// unlock.
        /// </summary>
        public override string PrerequisiteUnlockableIdentifier { get; } = "MELT_UNLOCK_ACHIEVEMENT_ID";
        public override string AchievementNameToken { get; } = "MELT_MASTERYUNLOCKABLE_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "MELT_MASTERYUNLOCKABLE_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "MELT_MASTERYUNLOCKABLE_UNLOCKABLE_NAME";

        /// <summary>
        /// Uses the same sprite path as IceAchievement.
        /// </summary>
        protected override CustomSpriteProvider SpriteProvider { get; } = new CustomSpriteProvider("@MELT:Assets/ExampleSurvivor/MELT/UI/texMELTSkinScorched.png");

        public override void OnInstall()
        {
            base.OnInstall();
            Run.onClientGameOverGlobal += ClearCheck;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            Run.onClientGameOverGlobal -= ClearCheck;
        }
    }

    public class GrandMasteryAchievement : ModdedUnlockableAndAchievement<CustomSpriteProvider>
    {
        public override int LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("MEL-T");
        }

        /// <summary>
        /// Same guards as MasteryAchievement's check, plus an exact match of the difficulty's
        /// nameToken against "DIFFICULTY_TYPHOON_NAME".
        /// </summary>
        public void ClearCheck(Run run, RunReport runReport)
        {
            if (run is null) return;
            if (runReport == null) return;
            if (!runReport.gameEnding) return;
            if (runReport.gameEnding.isWin)
            {
                var difficultyDef = DifficultyCatalog.GetDifficultyDef(runReport.ruleBook.FindDifficulty());
                if (difficultyDef != null && difficultyDef.countsAsHardMode && difficultyDef.nameToken == "DIFFICULTY_TYPHOON_NAME")
                {
                    if (meetsBodyRequirement)
                    {
                        this.Grant();
                    }
                }
            }
        }
        public override string AchievementIdentifier { get; } = "MELT_GRANDMASTERYUNLOCKABLE_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "MELT_GRANDMASTERYUNLOCKABLE_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "MELT_UNLOCK_ACHIEVEMENT_ID";
        public override string AchievementNameToken { get; } = "MELT_GRANDMASTERYUNLOCKABLE_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "MELT_GRANDMASTERYUNLOCKABLE_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "MELT_GRANDMASTERYUNLOCKABLE_UNLOCKABLE_NAME";

        protected override CustomSpriteProvider SpriteProvider { get; } = new CustomSpriteProvider("@MELT:Assets/ExampleSurvivor/MELT/UI/texMELTSkinArmored.png");

        public override void OnInstall()
        {
            base.OnInstall();
            // The game-over handler is attached only when MELTSurvivor.isInstalledStarStorm is
            // set. OnUninstall tests the same flag to mirror this.
            if (MELTSurvivor.isInstalledStarStorm)
            {
                Run.onClientGameOverGlobal += ClearCheck;
            }
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            if (MELTSurvivor.isInstalledStarStorm)
            {
                Run.onClientGameOverGlobal -= ClearCheck;
            }
        }
    }

    public class IceAchievement : ModdedUnlockableAndAchievement<CustomSpriteProvider>
    {
        public override int LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("MEL-T");
        }

        /// <summary>
        /// Same death test as MELTMainAchievement, with meetsBodyRequirement added before granting.
        /// </summary>
        public void ClearCheck(On.RoR2.CharacterBody.orig_OnDeathStart orig, CharacterBody self)
        {
            orig(self);
            if (self.baseNameToken == "NEMMULT_NAME" && self.teamComponent.teamIndex != TeamIndex.Player && !self.isPlayerControlled && (!self.inventory || self.inventory.GetItemCount(ItemIndex.InvadingDoppelganger) <= 0))
            {
                if (meetsBodyRequirement)
                {
                    this.Grant();
                }
            }
        }

        public override string AchievementIdentifier { get; } = "MELT_ICEUNLOCKABLE_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "MELT_ICEUNLOCKABLE_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "MELT_UNLOCK_ACHIEVEMENT_ID";
        public override string AchievementNameToken { get; } = "MELT_ICEUNLOCKABLE_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "MELT_ICEUNLOCKABLE_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "MELT_ICEUNLOCKABLE_UNLOCKABLE_NAME";

        protected override CustomSpriteProvider SpriteProvider { get; } = new CustomSpriteProvider("@MELT:Assets/ExampleSurvivor/MELT/UI/texMELTSkinScorched.png");

        public override void OnInstall()
        {
            base.OnInstall();
            On.RoR2.CharacterBody.OnDeathStart += ClearCheck;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            On.RoR2.CharacterBody.OnDeathStart -= ClearCheck;
        }
    }

    public class TestAchievement : ModdedUnlockableAndAchievement<CustomSpriteProvider>
    {
        /// <summary>
        /// A fixed raw index rather than a catalog lookup, so it matches only the buff the catalog
        /// places at that index.
        /// </summary>
        private const BuffIndex recoveryBuffIndex = (BuffIndex)32;

        public override int LookUpRequiredBodyIndex()
        {
            return BodyCatalog.FindBodyIndex("MEL-T");
        }

        public void ClearCheck(On.RoR2.CharacterBody.orig_RemoveBuff orig, CharacterBody self, BuffIndex buff)
        {
            // Runs before orig, so HasBuff still sees the buff being removed. It grants when that
            // buff goes while shield is above zero and health is below full.
            if (buff == recoveryBuffIndex && meetsBodyRequirement && self.HasBuff(recoveryBuffIndex) && self.healthComponent.shield > 0 && self.healthComponent.health < self.healthComponent.fullHealth)
            {
                this.Grant();
            }
            // orig is called whatever the check decided, so the removal always happens.
            orig(self, buff); //passing the orig
        }

        public override string AchievementIdentifier { get; } = "MELT_RECOVERYUNLOCKABLE_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "MELT_RECOVERYUNLOCKABLE_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = "MELT_UNLOCK_ACHIEVEMENT_ID";
        public override string AchievementNameToken { get; } = "MELT_RECOVERYUNLOCKABLE_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "MELT_RECOVERYUNLOCKABLE_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "MELT_RECOVERYUNLOCKABLE_UNLOCKABLE_NAME";

        protected override CustomSpriteProvider SpriteProvider { get; } = new CustomSpriteProvider("@MELT:Assets/ExampleSurvivor/MELT/UI/texMELTSkinTest.png");

        public override void OnInstall()
        {
            base.OnInstall();
            On.RoR2.CharacterBody.RemoveBuff += ClearCheck;
        }

        public override void OnUninstall()
        {
            base.OnUninstall();
            On.RoR2.CharacterBody.RemoveBuff -= ClearCheck;
        }
    }
}
