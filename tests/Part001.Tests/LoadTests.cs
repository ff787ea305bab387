/*
 * Checks that loading the plugin registers MEL-T's content with the game. The first test inspects
 * what Awake built: pack counts, projectile names, the body's pod and crosshair, skill pairings
 * and language tokens. The second checks the content manager's load steps and that the pack's
 * objects reach the body, survivor, master and buff catalogs. Both tests find the provider through
 * the shared Provider helper.
 */
using System.Linq;
using BepInEx.Bootstrap;
using MELTPlugin;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using Xunit;

public class LoadTests
{
    /// <summary>
    /// Single throws unless exactly one loaded provider is a MELTContentPackProvider, so a missing
    /// or doubled registration fails right here.
    /// </summary>
    static ContentManager.LoadedProvider Provider() => ContentManager.loadedProviders.Single(p => p.provider is MELTContentPackProvider);

    // The loader constructs the plugin and its Awake builds the pack, the crosshair and the tokens.
    [Fact]
    public void PluginLoadRegistersContentAndTokens()
    {
        Game.Fresh();
        Assert.IsType<MELTPlugin.MELTPlugin>(Chainloader.PluginInfos["SyneRel.MELTPlugin"].Instance);

        var pack = Provider().pack;
        // The expected counts match by position: survivors, masters, bodies, buffs, effects,
        // entity states, skill families, skill defs, then projectiles.
        Assert.Equal(new[] { 1, 1, 1, 3, 2, 8, 4, 7, 2 }, new[] { pack.survivorDefs.Count, pack.masterPrefabs.Count, pack.bodyPrefabs.Count, pack.buffDefs.Count,
            pack.effectDefs.Count, pack.entityStateTypes.Count, pack.skillFamilies.Count, pack.skillDefs.Count, pack.projectilePrefabs.Count });
        Assert.Equal(new[] { "ExplosiveCanister", "ImplosiveCanister" }, pack.projectilePrefabs.Select(p => p.name));

        var body = BodyCatalog.FindBodyPrefab("MELTBody").GetComponent<CharacterBody>();
        Assert.Equal("RoboCratePod", body.preferredPodPrefab.name);
        var crosshair = body.crosshairPrefab;
        Assert.Equal("MELTCrosshairDisplay", crosshair.name);
        Assert.Equal(2, crosshair.transform.childCount);   // the two removed brackets are gone from the clone
        Assert.NotNull(crosshair.GetComponent<MELTGlobalTimeRotator>());
        var controller = crosshair.GetComponent<CrosshairController>();
        Assert.Equal(1f, controller.maxSpreadAngle);
        // The two sprites left after the brackets are removed sit symmetrically, at -66.8 and
        // +66.8 on y.
        Assert.Equal(new[] { -66.8f, 66.8f }, controller.spriteSpreadPositions.Select(s => s.onePosition.y));

        // Paired both ways, in family variant order.
        foreach (var (a, b) in new[] { (MELTContentPackProvider.skillWelder, MELTContentPackProvider.skillLaser),
            (MELTContentPackProvider.skillCrush, MELTContentPackProvider.skillBlast), (MELTContentPackProvider.skillOverdrive, MELTContentPackProvider.skillVent) })
        {
            // Each pair is checked in both directions, so a link set on only one side fails.
            Assert.Same(b, ((PairedSkillDef)a).retoolSkill);
            Assert.Same(a, ((PairedSkillDef)b).retoolSkill);
        }

        Assert.Equal("MEL-T", LanguageAPI.GetString("MELT_NAME"));
        Assert.StartsWith("<style=cIsHealth>[ +HEAT ]", LanguageAPI.GetString("KEYWORD_MELTHEATADD"));
    }

    // The game's content load runs the provider's three steps and its pack reaches the catalogs.
    [Fact]
    public void ContentPackReachesTheGame()
    {
        Game.Fresh();
        var loaded = Provider();
        Assert.Equal("MELTContentPack", loaded.provider.identifier);
        // All three progress values must reach 1, meaning the static, generate and finalize steps
        // each ran to completion.
        Assert.Equal((1f, 1f, 1f), (loaded.staticProgress, loaded.generateProgress, loaded.finalizeProgress));
        Assert.Same(MELTContentPackProvider.survivorDefMELT, loaded.pack.survivorDefs.Single());

        var survivor = SurvivorCatalog.FindSurvivorDefFromBody(BodyCatalog.FindBodyPrefab("MELTBody"));
        Assert.Same(MELTContentPackProvider.survivorDefMELT, survivor);
        // A non-negative index shows the catalog assigned the survivor a slot.
        Assert.True(survivor.survivorIndex >= 0);
        Assert.NotNull(MasterCatalog.FindMasterPrefab("MELTMaster"));
        foreach (var buff in new[] { MELTContentPackProvider.buffDefHeat, MELTContentPackProvider.buffDefOverHeat, MELTContentPackProvider.buffDefFrost })
            Assert.Same(buff, BuffCatalog.GetBuffDef(buff.buffIndex));
        // Distinct indexes rule out heat and overheat sharing a catalog slot, which would make one
        // buff count as the other.
        Assert.NotEqual(MELTContentPackProvider.buffDefHeat.buffIndex, MELTContentPackProvider.buffDefOverHeat.buffIndex);
    }
}
