/*
 * Grants the MEL-T unlock when a body with the "NEMMULT_NAME" token dies. The body must be off the
 * player team, not player-controlled and holding no InvadingDoppelganger item. The OnDeathStart
 * hook is added in OnInstall and removed in OnUninstall.
 */
using R2API;
using R2API.Utils;
using RoR2;
using UnityEngine;

namespace MELTPlugin.Achievements
{
    [R2APISubmoduleDependency(nameof(UnlockablesAPI))]
    public class MELTMainAchievement : ModdedUnlockableAndAchievement<CustomSpriteProvider>
    {
        public void ClearCheck(On.RoR2.CharacterBody.orig_OnDeathStart orig, CharacterBody self)
        {
            // orig runs first, so the death goes ahead whether or not the check passes. No body
            // requirement is checked, so any survivor can earn this.
            orig(self);
            if (self.baseNameToken == "NEMMULT_NAME" && self.teamComponent.teamIndex != TeamIndex.Player && !self.isPlayerControlled && (!self.inventory || self.inventory.GetItemCount(ItemIndex.InvadingDoppelganger) <= 0))
            {
                this.Grant();
            }
        }


        public override string AchievementIdentifier { get; } = "MELT_UNLOCK_ACHIEVEMENT_ID";
        public override string UnlockableIdentifier { get; } = "MELT_UNLOCK_REWARD_ID";
        public override string PrerequisiteUnlockableIdentifier { get; } = null;
        public override string AchievementNameToken { get; } = "MELT_UNLOCK_ACHIEVEMENT_NAME";
        public override string AchievementDescToken { get; } = "MELT_UNLOCK_ACHIEVEMENT_DESC";
        public override string UnlockableNameToken { get; } = "MELT_UNLOCK_UNLOCKABLE_NAME";

        protected override CustomSpriteProvider SpriteProvider { get; } = new CustomSpriteProvider("@MELT:Assets/ExampleSurvivor/MELT/UI/texMELTAchievment.png");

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
}
