/*
 * Checks MEL-T's build and configuration. The first test verifies that loading MELTSurvivor builds
 * the body and everything around it: mod flags, unlockables, tokens, crosshairs, display,
 * hitboxes, skins, skills, buffs, projectiles and the AI master. The second copies the output
 * directory to a unique temp folder and runs the host process there twice. The first run must
 * write the config with defaults, and the second must apply values edited between the runs.
 * RunHost drives each run through stdin and returns the output from the spawn line onward.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using MELTComponents;
using MELTPlugin;
using R2API;
using RoR2;
using RoR2.Projectile;
using Xunit;

public class LoadTests
{
    // The loader constructs MELTSurvivor, its Awake builds MEL-T and everything around it.
    [Fact]
    public void PluginLoadBuildsMelT()
    {
        Game.Fresh();
        Assert.IsType<MELTSurvivor>(Chainloader.PluginInfos[MELTSurvivor.MODUID].Instance);
        // In this host Aetherium and the standalone scepter report as installed, and SupplyDrop
        // does not.
        Assert.True(MELTSurvivor.isInstalledAetherium && MELTSurvivor.isInstalledStandaloneScepter && !MELTSurvivor.isInstalledSupplyDrop);
        Assert.Equal(5, UnlockablesAPI.Unlockables.Keys.Count(k => k.StartsWith("MELT_")));

        var prefab = BodyCatalog.FindBodyPrefab("MEL-T");
        var body = prefab.GetComponent<CharacterBody>();
        Assert.Equal("MEL-T", LanguageAPI.GetString(body.baseNameToken));
        Assert.Equal("MELTCrosshairDisplay", body.crosshairPrefab.name);
        // Both crosshairs keep two children; the charge crosshair has no global-time rotator
        // because charge drives its turn.
        Assert.Equal((2, 2), (body.crosshairPrefab.transform.childCount, MELTSurvivor.chargeCrosshair.transform.childCount));
        Assert.Null(MELTSurvivor.chargeCrosshair.GetComponent<MELTGlobalTimeRotator>());
        Assert.Same(MELTSurvivor.characterDisplay, SurvivorCatalog.FindSurvivorDefFromBody(prefab).displayPrefab);
        var model = body.modelLocator.modelTransform;
        // Equal compares in order, so the HitBoxGroup components must appear as Buzzsaw,
        // BuzzsawBig, Dash.
        Assert.Equal(new[] { "Buzzsaw", "BuzzsawBig", "Dash" }, model.GetComponents<HitBoxGroup>().Select(g => g.groupName));
        Assert.False(model.GetComponent<ChildLocator>().FindChild("HighHeatParticle").gameObject.activeSelf);
        Assert.Equal(5, model.GetComponent<ModelSkinController>().skins.Length);
        Assert.NotNull(model.GetComponent<CharacterModel>().itemDisplayRuleSet);
        Assert.Equal(new[] { MELTSurvivor.primary1, MELTSurvivor.primaryAlt1 }, body.skillLocator.primary.skillFamily.variants.Select(v => v.skillDef));
        Assert.Equal(new[] { "MELT Heat", "MELT Overheat", "MELT Frost", "MELT Scepter" }, new[] { MELTSurvivor.heatBuffIndex, MELTSurvivor.overheatBuffIndex,
            MELTSurvivor.frostBuffIndex, MELTSurvivor.scepterBuffIndex }.Select(i => BuffCatalog.GetBuffDef(i).name));
        Assert.Same(MELTSurvivor.blastFlames, MELTSurvivor.explosiveCanister.GetComponent<ProjectileImpactExplosion>().childrenProjectilePrefab);
        Assert.Contains(MELTSurvivor.implosiveCanister, ProjectileCatalog.projectilePrefabs);
        var master = MasterCatalog.FindMasterPrefab("MELTMonsterMaster");
        Assert.Same(prefab, master.GetComponent<CharacterMaster>().bodyPrefab);
        Assert.Contains(master.GetComponents<MELTAISkillDriver>(), d => d.isRetool);
    }

    // The config is written with defaults on the first run; an edited value is used on the next run (a new process).
    [Fact]
    public void ConfigIsWrittenAndReadOnTheNextRun()
    {
        // The GUID in "N" form makes the folder unique, so repeated or parallel runs never share a
        // config.
        string dir = Path.Combine(Path.GetTempPath(), "melt-config-" + Guid.NewGuid().ToString("N"));
        // Copies every file with its relative layout, so the host finds its BepInEx folder and
        // writes its config inside the copy.
        foreach (var f in Directory.GetFiles(AppContext.BaseDirectory, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(dir, Path.GetRelativePath(AppContext.BaseDirectory, f));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        string cfg = Path.Combine(dir, "BepInEx", "config", "SyneRel.MELTConfig.cfg");
        try
        {
            // Deleting the config forces the first run to write defaults; File.Delete does not
            // throw when the file is absent.
            File.Delete(cfg);
            string first = RunHost(dir);
            Assert.Contains("Max Heat = 100", File.ReadAllText(cfg));
            Assert.Contains("Base Armor = 11", File.ReadAllText(cfg));
            // Default base health 85 and shield 85, as printed by the status command.
            Assert.Contains("health 85/85 shield 85", first);
            Assert.Contains("armor 11 ", first);

            // Replace needs the exact default text; if a line were written differently, nothing
            // would change and the second-run asserts would fail.
            File.WriteAllText(cfg, File.ReadAllText(cfg).Replace("Base Armor = 11", "Base Armor = 40").Replace("Base Health = 85", "Base Health = 200"));
            string second = RunHost(dir);
            // Health follows the edited 200 while the shield stays at 85, so the shield does not
            // derive from base health.
            Assert.Contains("health 200/200 shield 85", second);
            Assert.Contains("armor 40 ", second);
            // The second run keeps the edited value instead of rewriting it back to the default.
            Assert.Contains("Base Armor = 40", File.ReadAllText(cfg));
        }
        finally { Directory.Delete(dir, true); }
    }

    /// <summary>
    /// Runs MELTHost.dll in the copied folder with a fixed command script and returns its output
    /// from the spawn line onward.
    /// </summary>
    static string RunHost(string dir)
    {
        // DOTNET_HOST_PATH, when set, names the running dotnet host; otherwise "dotnet" is looked
        // up on PATH.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", "MELTHost.dll")
        { WorkingDirectory = dir, RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
        using var p = Process.Start(start);
        p.StandardInput.Write("survivor MEL-T\nwait 0.02\nstatus\nquit\n");
        // Closing stdin marks the end of the script, so the host can finish once it has read quit.
        p.StandardInput.Close();
        // Stdout is read fully before WaitForExit, so a full output pipe cannot block the child
        // while the parent waits.
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // IndexOf returns -1 if the spawn line is missing, and Substring(-1) then throws
        // ArgumentOutOfRangeException.
        return output.Substring(output.IndexOf("spawned MEL-T"));
    }
}
