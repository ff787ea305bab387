/*
 * Checks MEL-T's behaviour at the scale of the game world: how it enters a stage, its emotes, its
 * achievements, the doppelganger AI's choice of skill driver, the invasion that runs from the
 * arena to the ship graveyard, its crosshair and shield overlay, and its skins. Each test starts
 * from Game.Fresh, then alternates StandInEngine.Run or Tick with assertions. The waits between
 * assertions therefore bound the timing windows being checked. Static state such as MELTSurvivor's
 * flags, the config value and the unlockable catalog is set or cleared at the start of a test, or
 * restored in a finally block, because every test shares one process.
 */
using System.Linq;
using EntityStates;
using EntityStates.MelTStates;
using EntityStates.MelTTaunts;
using MELTPlugin;
using RoR2;
using UnityEngine;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// Returns whatever state the machine named "Body" holds right now; the tests use it to follow
    /// the entrance, emote and spawn states.
    /// </summary>
    static EntityState Body(CharacterBody b) => EntityStateMachine.FindByCustomName(b.gameObject, "Body").state;
    /// <summary>
    /// Finds the part through the model's ChildLocator and reads activeSelf, so the result is the
    /// object's own flag and ignores whether a parent is inactive.
    /// </summary>
    static bool Shown(CharacterBody b, string part) => b.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild(part).gameObject.activeSelf;
    /// <summary>
    /// Copies the grants into an array, so the snapshot keeps the grant order that Assert.Equal
    /// compares against.
    /// </summary>
    static string[] Granted() => UnlockableCatalog.grantedUnlockables.ToArray();

    /// <summary>
    /// "move" sets moveVector to forward or to zero; any other name is looked up by reflection as
    /// an InputBankTest field of that name.
    /// </summary>
    static void Press(InputBankTest bank, string button, bool down)
    {
        if (button == "move") { bank.moveVector = down ? Vector3.forward : Vector3.zero; return; }
        // The button state is read, changed with PushState and written back with SetValue. If
        // ButtonState is a value type, GetValue hands out a copy, and only the write-back makes
        // the change reach the bank.
        var field = typeof(InputBankTest).GetField(button);
        var state = (InputBankTest.ButtonState)field.GetValue(bank);
        state.PushState(down);
        field.SetValue(bank, state);
    }

    // First stage: hidden 1.5 s under the spawn buff, then shown with an explosion; main after 6 s. Later stages: players use the teleporter spawn.
    [Fact]
    public void EntranceHidesThenRevealsAndLaterStagesTeleport()
    {
        Game.Fresh();
        var b = Game.Spawn("MEL-T");
        Assert.IsType<MELTSpawnState>(Body(b));
        // The buff checked here must be present during the entrance and gone once main control
        // begins.
        Assert.True(b.HasBuff((BuffIndex)3));
        // At 1.4 s both MainModel and Shielding are still hidden. Clearing the effect list means
        // the next 0.2 s window records only the effect of the reveal.
        StandInEngine.Run(1.4f);
        Assert.False(Shown(b, "MainModel") || Shown(b, "Shielding"));
        EffectManager.spawnedEffects.Clear();
        StandInEngine.Run(0.2f);
        Assert.True(Shown(b, "MainModel"));
        Assert.Equal(new[] { "NullifierDeathExplosion" }, EffectManager.spawnedEffects);
        // 1.6 + 4.3 = 5.9 s is still inside the entrance, and 0.2 s more reaches 6.1 s, past the 6
        // s mark, where GenericCharacterMain takes over.
        StandInEngine.Run(4.3f);
        Assert.IsType<MELTSpawnState>(Body(b));
        StandInEngine.Run(0.2f);
        Assert.IsType<GenericCharacterMain>(Body(b));
        Assert.False(b.HasBuff((BuffIndex)3));

        // On golemplains a player-team MEL-T spawns through SpawnTeleporterState, while a
        // monster-team MEL-T keeps its own entrance state.
        Stage.LoadScene("golemplains");
        Assert.IsType<SpawnTeleporterState>(Body(Game.Spawn("MEL-T")));
        Assert.IsType<MELTSpawnState>(Body(Game.Spawn("MEL-T", TeamIndex.Monster, 10f)));
    }

    // Keys 1/2/3 start the emotes; any move, jump or skill input ends them, restoring aim layers and crosshair.
    [Fact]
    public void EmotesStartOnKeysAndEndOnAnyInput()
    {
        Game.Fresh();
        var b = Game.Spawn("MEL-T");
        Host.hud.targetBody = b;
        // 6.1 s clears the entrance, so the keys act from the main state.
        StandInEngine.Run(6.1f);
        var animator = b.modelLocator.modelTransform.GetComponent<Animator>();
        float Weight(string layer) => animator.GetLayerWeight(animator.GetLayerIndex(layer));
        var keys = new[] { KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3 };
        var emotes = new[] { typeof(PointDown), typeof(Sit), typeof(Thonk) };
        string[] exits = { "move", "jump", "skill1", "skill2", "skill3", "skill4" };
        // Six exit inputs cycle through three emotes by i % 3; for example, i = 4 presses Alpha2
        // for Sit and ends it with skill3.
        for (int i = 0; i < exits.Length; i++)
        {
            Input.PressKey(keys[i % 3]);
            StandInEngine.Run(0.04f);
            Assert.IsType(emotes[i % 3], Body(b));
            Assert.False(Host.hud.crosshairInstance);
            Assert.True(Weight("AimPitch") <= 0f);

            // The button is down for a single tick and then released, so the emote must end on the
            // tick the input arrives.
            Press(b.inputBank, exits[i], true);
            StandInEngine.Tick();
            Press(b.inputBank, exits[i], false);
            Assert.NotEqual(emotes[i % 3], Body(b).GetType());
            Assert.False(b.hideCrosshair);
            Assert.Equal((1f, 1f), (Weight("AimPitch"), Weight("AimYaw")));
            StandInEngine.Run(4f);
        }
    }

    // Each achievement on its event, with its exclusions.
    [Fact]
    public void AchievementsGrantOnTheirEventsOnly()
    {
        string unlock = "MELT_UNLOCK_REWARD_ID", ice = "MELT_ICEUNLOCKABLE_REWARD_ID", mastery = "MELT_MASTERYUNLOCKABLE_REWARD_ID",
            grand = "MELT_GRANDMASTERYUNLOCKABLE_REWARD_ID", recovery = "MELT_RECOVERYUNLOCKABLE_REWARD_ID";
        // Clearing the catalog before each new run means Granted reports only what this one case
        // unlocked.
        CharacterBody Start(string player, DifficultyIndex difficulty = DifficultyIndex.Normal)
        {
            Game.Fresh();
            UnlockableCatalog.Clear();
            Run.BeginRun("flatstage", difficulty);
            return Game.Spawn(player);
        }
        // The victim dies by Suicide while the player's body, the victim's team and the
        // doppelganger item vary. Only a MEL-T player seeing a monster-team victim die without
        // that item gets both rewards; a MELTBody player gets only the unlock reward.
        string[] Kill(string player, TeamIndex team, bool doppelganger)
        {
            Start(player);
            var victim = Game.Spawn("MEL-T", team, 5f);
            victim.isPlayerControlled = false;
            if (doppelganger) victim.inventory.GiveItem(ItemIndex.InvadingDoppelganger);
            victim.healthComponent.Suicide();
            return Granted();
        }
        Assert.Equal(new[] { unlock, ice }, Kill("MEL-T", TeamIndex.Monster, false));
        Assert.Equal(new[] { unlock }, Kill("MELTBody", TeamIndex.Monster, false));
        Assert.Empty(Kill("MEL-T", TeamIndex.Monster, true));
        Assert.Empty(Kill("MEL-T", TeamIndex.Player, false));

        // The Typhoon difficulty is registered here so Finish can end runs on it; the flag passed
        // with its name stays as written.
        var typhoon = DifficultyCatalog.AddDifficulty(new DifficultyDef("DIFFICULTY_TYPHOON_NAME", true));
        // Ends the run with a GameEndingDef whose isWin is the given flag. Mastery needs a win on
        // Hard or Typhoon with the player as MEL-T.
        string[] Finish(DifficultyIndex difficulty, bool win, string player = "MEL-T")
        {
            Start(player, difficulty);
            var ending = ScriptableObject.CreateInstance<GameEndingDef>();
            ending.isWin = win;
            Run.instance.EndRun(ending);
            return Granted();
        }
        Assert.Equal(new[] { mastery }, Finish(DifficultyIndex.Hard, true));
        Assert.Empty(Finish(DifficultyIndex.Normal, true));
        Assert.Empty(Finish(DifficultyIndex.Hard, false));
        Assert.Empty(Finish(DifficultyIndex.Hard, true, "MELTBody"));
        Assert.Equal(new[] { mastery }, Finish(typhoon, true));   // without the StarStorm flag grand mastery listens to nothing

        // Grand mastery is installed only after the StarStorm flag is set. The finally block
        // uninstalls it and clears the flag, so later runs see the default.
        var grandMastery = R2API.UnlockablesAPI.Unlockables[grand];
        MELTSurvivor.isInstalledStarStorm = true;
        grandMastery.OnInstall();
        try
        {
            Assert.Equal(new[] { mastery, grand }, Finish(typhoon, true));
            Assert.Equal(new[] { mastery }, Finish(DifficultyIndex.Hard, true));
        }
        finally { grandMastery.OnUninstall(); MELTSurvivor.isInstalledStarStorm = false; }

        // Adds buff 32, sets health and shield, then removes the buff; the recovery reward is
        // checked right after the removal.
        bool Recover(float health, float shield)
        {
            var b = Start("MEL-T");
            b.AddBuff((BuffIndex)32);
            b.healthComponent.health = health;
            b.healthComponent.shield = shield;
            b.RemoveBuff((BuffIndex)32);
            return UnlockableCatalog.IsGranted(recovery);
        }
        // Only 50 health with 10 shield grants the reward; 85 health, or 50 health with no shield,
        // does not.
        Assert.True(Recover(50f, 10f));
        Assert.False(Recover(85f, 10f));
        Assert.False(Recover(50f, 0f));
    }

    // The doppelganger's AI welds at low heat, picks drivers by heat range, and retools at 70 heat (back at 40).
    [Fact]
    public void DoppelgangerPicksDriversByHeatAndRetools()
    {
        Game.Fresh();
        var target = Game.Spawn("MEL-T");
        // The huge health keeps the target alive through the doppelganger's attacks.
        target.healthComponent.health = 1e6f;
        var master = Object.Instantiate(MasterCatalog.FindMasterPrefab("MELTMonsterMaster")).GetComponent<CharacterMaster>();
        var ai = master.GetComponent<MELTComponents.MELTAI>();
        var b = master.SpawnBody(master.bodyPrefab, new Vector3(6f, 0f, 0f), Quaternion.identity);
        // After 7 s the AI is welding, and the heat gained so far falls between 5 and 15.
        StandInEngine.Run(7f);
        Assert.IsType<MelTWelder>(EntityStateMachine.FindByCustomName(b.gameObject, "Weapon").state);
        Assert.InRange(b.GetBuffCount(MELTSurvivor.heatBuffIndex), 5, 15);

        // Sets heat to exactly the given value, puts the target that far away on x and resets
        // skillDriverEvaluation, so EvaluateSkillDrivers chooses again from the new heat and
        // distance.
        string Pick(int heat, float distance)
        {
            while (b.GetBuffCount(MELTSurvivor.heatBuffIndex) > heat) b.RemoveBuff(MELTSurvivor.heatBuffIndex);
            while (b.GetBuffCount(MELTSurvivor.heatBuffIndex) < heat) b.AddBuff(MELTSurvivor.heatBuffIndex);
            target.transform.position = b.transform.position + new Vector3(distance, 0f, 0f);
            ai.currentEnemy = target;
            ai.skillDriverEvaluation = default;
            var d = ai.EvaluateSkillDrivers().dominantSkillDriver;
            return d ? d.customName : null;
        }
        // At 8 units the choice changes from Melter to Crush between 80 and 81 heat. At 100 units
        // the retool driver first appears at 70 heat, and with the overheat buff it is chosen even
        // at 0 heat.
        Assert.Equal("MELTPrimaryMelter", Pick(80, 8f));
        Assert.Equal("MELTSecondaryCrush", Pick(81, 8f));
        Assert.Equal("MELTUtilityOverdrive", Pick(60, 20f));
        Assert.Null(Pick(69, 100f));
        Assert.Equal("MELTSpecailRetool", Pick(70, 100f));
        b.AddTimedBuff(MELTSurvivor.overheatBuffIndex, 1f);
        Assert.Equal("MELTSpecailRetool", Pick(0, 100f));
        b.ClearTimedBuffs(MELTSurvivor.overheatBuffIndex);

        // A pick at 70 heat followed by 0.5 s of running switches to primary2. Once retooled, 41
        // heat chooses nothing and 40 heat retools back.
        Pick(70, 100f);
        StandInEngine.Run(0.5f);
        Assert.Equal(MELTSurvivor.primary2, b.skillLocator.primary.skillDef);
        Assert.Null(Pick(41, 100f));
        Assert.Equal("MELTSpecailRetool", Pick(40, 100f));
        StandInEngine.Run(0.5f);
        Assert.Equal(MELTSurvivor.primary1, b.skillLocator.primary.skillDef);
    }

    // The arena's interactible, bought with a Volatile Battery, warps players nearby (others die) after 2 s; the next stage
    // replaces the tablet and spawns the invader, whose death ends the invasion only without extra lives.
    [Fact]
    public void InvasionRunsFromArenaToShipGraveyard()
    {
        Game.Fresh();
        // readyToInvade and the chat log are static, so they are cleared before the arena loads.
        MELTSurvivor.readyToInvade = false;
        Chat.log.Clear();
        Stage.LoadScene("arena");
        // One tick lets the arena's mission interactible appear before it is looked up.
        StandInEngine.Tick();
        var interactible = GameObject.Find("MELTMissionInteractible(Clone)");
        var spot = interactible.transform.position;
        var player = Game.Spawn("MEL-T", TeamIndex.Player, spot.x, spot.z);
        var bystander = Game.Spawn("MELTBody", TeamIndex.Monster, spot.x + 5f, spot.z);
        var interactor = player.GetComponent<Interactor>();

        // Interaction fails until the player holds QuestVolatileBattery.
        Assert.False(interactor.AttemptInteraction(interactible));
        player.inventory.SetEquipmentIndex(EquipmentIndex.QuestVolatileBattery);
        Assert.True(interactor.AttemptInteraction(interactible));
        Assert.True(MELTSurvivor.readyToInvade);
        // At 1.9 s the player is still there. By 2.1 s the player, the monster 5 units away, the
        // interactible and the artifact formula holder are all destroyed.
        StandInEngine.Run(1.9f);
        Assert.True(player);
        StandInEngine.Run(0.2f);
        Assert.False(player || bystander || interactible || GameObject.Find("HOLDER: Artifact Formula"));

        // 0.1 s more loads shipgraveyard, where the holder has exactly one child, the complete
        // tablet, and one chat line announces it.
        StandInEngine.Run(0.1f);
        Assert.Equal("shipgraveyard", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        var tabletParent = GameObject.Find("ArtifactFormulaHolder").transform;
        Assert.Equal("CompleteTabletModel(Clone)", tabletParent.GetChild(0).name);
        Assert.Equal(1, tabletParent.childCount);
        Assert.Equal(new[] { "A part of the world is restored." }, Chat.log);
        var invader = CharacterBody.readOnlyInstancesList.Single(x => x.teamComponent.teamIndex == TeamIndex.Monster);
        var inv = invader.inventory;
        Assert.Equal(10 * 3, inv.itemCounts.Where(kv => kv.Key >= (ItemIndex)2 && kv.Key < ItemIndex.Count).Sum(kv => kv.Value));
        Assert.Equal((EquipmentIndex.FireBallDash, EquipmentIndex.AffixHaunted), (inv.GetEquipmentIndex(0), inv.GetEquipmentIndex(1)));

        // With an ExtraLife the invader's death keeps readyToInvade set. After the life is
        // removed, the next death clears it.
        inv.GiveItem(ItemIndex.ExtraLife);
        invader.OnDeathStart();
        Assert.True(MELTSurvivor.readyToInvade);
        inv.GiveItem(ItemIndex.ExtraLife, -1);
        invader.OnDeathStart();
        Assert.False(MELTSurvivor.readyToInvade);
    }

    // MEL-T keeps its crosshair while sprinting (others get the sprint one); its shield adds no overlay unless configured.
    [Fact]
    public void CrosshairKeptWhileSprintingAndShieldOverlayFollowsConfig()
    {
        Game.Fresh();
        var b = Game.Spawn("MEL-T");
        Host.hud.targetBody = b;
        StandInEngine.Run(6.1f);
        // Holding move and sprint for 0.2 s puts the body into sprint while the HUD tracks it.
        Press(b.inputBank, "move", true);
        Press(b.inputBank, "sprint", true);
        StandInEngine.Run(0.2f);
        Assert.True(b.isSprinting);
        Assert.Equal(b.crosshairPrefab, Host.hud.currentCrosshairPrefab);
        // A different sprinting body fed to UpdateCrosshair gets the sprint crosshair loaded from
        // its resource path, unlike MEL-T.
        var other = Game.Spawn("MELTBody", TeamIndex.Player, 5f);
        other.isSprinting = true;
        Host.hud.UpdateCrosshair(other, Vector3.zero, null);
        Assert.Equal(Resources.Load<GameObject>(RoR2.UI.CrosshairManager.sprintCrosshairPath), Host.hud.currentCrosshairPrefab);

        var model = b.modelLocator.modelTransform.GetComponent<CharacterModel>();
        float shield = b.healthComponent.shield;
        Assert.True(shield > 0f);
        // By default UpdateOverlays adds nothing and leaves the shield value unchanged. Setting
        // disableShieldOverlay to true produces the "Shield" overlay, and the finally block
        // restores false.
        model.UpdateOverlays();
        Assert.Empty(model.activeOverlays);
        Assert.Equal(shield, b.healthComponent.shield);
        MELTSurvivor.disableShieldOverlay.Value = true;
        try { model.UpdateOverlays(); } finally { MELTSurvivor.disableShieldOverlay.Value = false; }
        Assert.Equal(new[] { "Shield" }, model.activeOverlays);
    }

    // Five skins with their materials, meshes and unlockables, and an item display rule set on MEL-T's model.
    [Fact]
    public void SkinsAndItemDisplaysAreOnTheModel()
    {
        Game.Fresh();
        var model = Game.Spawn("MEL-T").modelLocator.modelTransform;
        var skins = model.GetComponent<ModelSkinController>().skins;
        // The five skins are checked in their order. Each unlockable name is reduced to its middle
        // part, and the default skin has none.
        Assert.Equal(new[] { "DEFAULT", "OVERHEAT", "ICE", "ARMORED", "TEST" }.Select(s => "MELT_" + s + "_SKIN_NAME"), skins.Select(s => s.nameToken));
        Assert.Equal(new[] { "", "MASTERY", "ICE", "GRANDMASTERY", "RECOVERY" }, skins.Select(s => s.unlockableName.Replace("MELT_", "").Replace("UNLOCKABLE_REWARD_ID", "")));
        // Each skin's first renderer uses the texture of matWELDBody plus the matching suffix.
        // Skins 1 to 3 change the barrier material on renderer 1, and only skin 3 replaces the two
        // meshes.
        Assert.Equal(new[] { "", "2", "4", "Armored", "3" }.Select(n => Assets.MainAssetBundle.LoadAsset<Material>("matWELDBody" + n).GetTexture("_MainTex")),
            skins.Select(s => s.rendererInfos[0].defaultMaterial.GetTexture("_MainTex")));
        Assert.Equal(new[] { "matWELDBarrierScorched", "matWELDBarrierIce", "matWELDBarrierArmored" }, skins.Skip(1).Take(3).Select(s => s.rendererInfos[1].defaultMaterial.name));
        Assert.Equal(new[] { "meshMELTArmored", "meshMELTArmoredBarrier" }, skins[3].meshReplacements.Select(m => m.mesh.name));
        Assert.True(model.GetComponent<CharacterModel>().itemDisplayRuleSet);
    }
}
