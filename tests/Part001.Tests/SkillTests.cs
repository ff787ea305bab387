using System.Linq;
using EntityStates;
using EntityStates.Toolbot;
using MELTPlugin;
using MELTPlugin.States;
using RoR2;
using UnityEngine;
using Xunit;

// The player's MELTBody presses buttons through the host; targets are a heavy MELTBody (mass 250,
// armor 11) or a light Commando (mass 100, armor 0) of the Monster team.
public class SkillTests
{
    const float Armor11 = 100f / 111f;
    static int Heat(CharacterBody b) => b.GetBuffCount(MELTContentPackProvider.buffDefHeat);
    static void SetHeat(CharacterBody b, int n) { while (Heat(b) < n) b.AddBuff(MELTContentPackProvider.buffDefHeat); while (Heat(b) > n) b.RemoveBuff(MELTContentPackProvider.buffDefHeat); }
    static float Lost(CharacterBody b) => b.healthComponent.fullHealth + b.healthComponent.fullShield - b.healthComponent.health - b.healthComponent.shield;
    static EntityState State(CharacterBody b, string machine) => EntityStateMachine.FindByCustomName(b.gameObject, machine).state;
    static void Run(params string[] lines) { foreach (var l in lines) Host.Execute(l); }

    static CharacterBody Player(bool retooled = false)
    {
        Game.Fresh();
        Run("survivor MELTBody", "aim 0 0 1");
        if (retooled) Run("press skill4", "wait 0.1");
        return Host.player;
    }

    static CharacterBody Heavy(float x, float z) => Game.Spawn("MELTBody", TeamIndex.Monster, x, z);

    static CharacterBody Light(float x, float z)
    {
        var b = CharacterMaster.StandInSpawn(Resources.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), TeamIndex.Monster, new Vector3(x, 0f, z), false);
        StandInEngine.Tick();
        return b;
    }

    // Retool swaps the three paired slots (base and current), switches trail and equipment slot, and back.
    [Fact]
    public void RetoolSwapsPairedSkillsAndBack()
    {
        var p = Player();
        var sl = p.skillLocator;
        var cl = p.GetComponent<MELTComponent>().childLocator;
        Run("press skill4");
        Assert.Equal(MELTContentPackProvider.skillLaser, sl.primary.skillDef);
        Assert.Equal(MELTContentPackProvider.skillLaser, sl.primary.baseSkill);
        Assert.Equal(MELTContentPackProvider.skillBlast, sl.secondary.baseSkill);
        Assert.Equal(MELTContentPackProvider.skillVent, sl.utility.baseSkill);
        Assert.True(cl.FindChild("BlueTrail").GetComponent<TrailRenderer>().emitting);
        Assert.Equal(0, p.inventory.activeEquipmentSlot);
        Run("wait 0.02");
        Assert.IsType<Idle>(State(p, "Weapon"));

        Run("wait 0.5", "press skill4", "wait 0.02");
        Assert.Equal(MELTContentPackProvider.skillWelder, sl.primary.skillDef);
        Assert.Equal(MELTContentPackProvider.skillCrush, sl.secondary.skillDef);
        Assert.Equal(MELTContentPackProvider.skillOverdrive, sl.utility.skillDef);
        Assert.True(cl.FindChild("RedTrail").GetComponent<TrailRenderer>().emitting);
        Assert.False(cl.FindChild("BlueTrail").GetComponent<TrailRenderer>().emitting);
        Assert.Equal(1, p.inventory.activeEquipmentSlot);

        p.GetComponent<MELTComponent>().lightColor = PairedSkillDef.ControlLightColor.Blue;   // a retool that keeps the colour still ends
        Run("wait 0.5", "press skill4", "wait 0.02");
        Assert.IsType<Idle>(State(p, "Weapon"));
    }

    // Held welder hits what stands in the Buzzsaw box with freezing hits of 3.5 x damage / 4.5 and heats up.
    [Fact]
    public void WelderHitsFreezesAndHeats()
    {
        var p = Player();
        var t = Heavy(2.5f, 0f);
        Run("aim 1 0 0", "hold skill1 1");
        float hit = 3.5f * 11f / 4.5f * Armor11;
        float hits = Lost(t) / hit;
        Assert.InRange(hits, 4f, 6f);
        Assert.Equal(System.MathF.Round(hits), hits, 3);
        Assert.True(t.healthComponent.isFrozen);
        Assert.InRange(Heat(p), 8, 10);
        Run("wait 0.02");
        Assert.IsType<Idle>(State(p, "Weapon"));
    }

    // The BuzzsawBig box (reaching 4.6 ahead) is used only from 70 heat on.
    [Fact]
    public void WelderBigHitboxFromSeventyHeat()
    {
        var p = Player();
        var t = Heavy(0f, 4.6f);
        SetHeat(p, 60);
        Run("hold skill1 0.5", "wait 0.1");
        Assert.Equal(0f, Lost(t));
        SetHeat(p, 70);
        Run("hold skill1 0.5");
        Assert.True(Lost(t) > 0f);
    }

    // The laser's two rays each deal 0.6 x damage with slow-on-hit and cool MEL-T down.
    [Fact]
    public void LaserHitsSlowsAndCools()
    {
        var p = Player(true);
        var t = Heavy(0f, 8f);
        SetHeat(p, 20);
        Run("hold skill1 1");
        float rays = Lost(t) / (0.6f * 11f * Armor11);
        Assert.Equal(8f, rays, 3);   // four shots of two rays: on entry, then 3 x attack speed a second
        Assert.True(t.HasBuff(BuffCatalog.FindBuffIndex("Slowed")));
        Assert.Equal(0, t.GetBuffCount(MELTContentPackProvider.buffDefFrost));
        Assert.InRange(Heat(p), 14, 16);
    }

    // The second ray adds 10 s frost only above 70 heat, also when a client fires.
    [Fact]
    public void LaserFrostOnlyAboveSeventy()
    {
        var p = Player(true);
        var t = Heavy(0f, 8f);
        SetHeat(p, 70);
        Run("press skill1", "wait 0.5");
        Assert.Equal(0, t.GetBuffCount(MELTContentPackProvider.buffDefFrost));
        SetHeat(p, 71);
        Run("press skill1");
        Assert.Equal(1, t.GetBuffCount(MELTContentPackProvider.buffDefFrost));
        Assert.Equal(10f, t.GetTimedBuffTimers(MELTContentPackProvider.buffDefFrost.buffIndex).First(), 1);

        Run("wait 0.5");
        SetHeat(p, 71);
        UnityEngine.Networking.NetworkServer.active = false;   // a client's laser: its frost reaches the server
        try { Run("press skill1"); }
        finally { UnityEngine.Networking.NetworkServer.active = true; }
        Assert.Equal(2, t.GetBuffCount(MELTContentPackProvider.buffDefFrost));
    }

    // The Burn canister flies to the aim point on release, blasts the target and adds 10 heat.
    [Fact]
    public void BurnCanisterBlastsAndHeats()
    {
        var p = Player(true);
        var t = Heavy(0f, 10f);
        Run("aim 0 -0.099 1", "hold skill2 0.3", "wait 0.02");
        Assert.Equal(10, Heat(p));
        Assert.Equal(0f, Lost(t));
        Run("wait 1.5");
        Assert.True(Lost(t) > 0f);
        Assert.True(t.HasBuff(BuffCatalog.FindBuffIndex("Burning")));
    }

    // The Crush canister cools by 10; on impact its succ child pulls a target 23 away, without damage.
    [Fact]
    public void CrushCanisterPullsWithoutDamage()
    {
        var p = Player();
        var t = Heavy(0f, 30f);
        SetHeat(p, 15);
        Run("aim 0 -0.15 1", "hold skill2 0.3", "wait 0.02");
        Assert.Equal(5, Heat(p));
        Run("wait 1");
        Assert.InRange(t.transform.position.z, 29f, 29.9f);
        Assert.Equal(0f, Lost(t));
    }

    // Canister heat stops at 100 (then overheat converts one stack) and at 0.
    [Fact]
    public void CanisterHeatBounds()
    {
        var p = Player(true);
        SetHeat(p, 95);
        Run("hold skill2 0.3", "wait 0.02");
        Assert.Equal(100, Heat(p));

        p = Player();
        SetHeat(p, 5);
        int removals = 0;
        On.RoR2.CharacterBody.hook_RemoveBuff count = (orig, self, buff) => { if (buff == MELTContentPackProvider.buffDefHeat.buffIndex) removals++; orig(self, buff); };
        On.RoR2.CharacterBody.RemoveBuff += count;
        try { Run("hold skill2 0.3", "wait 0.02"); }
        finally { On.RoR2.CharacterBody.RemoveBuff -= count; }
        Assert.Equal(0, Heat(p));
        Assert.Equal(5, removals);   // never asked to remove a stack it does not have
    }

    // The overdrive dash runs 3 s with the armour buff, hits a light target 4 x damage x speed boost, ends at +30 heat.
    [Fact]
    public void OverdriveDashHitsAndHeats()
    {
        var p = Player();
        var t = Light(0f, 8f);
        for (int i = 0; i < 40 && Lost(t) == 0f; i++) Run(i == 0 ? "press skill3" : "wait 0.02");
        Assert.InRange(Lost(t), 4f * 11f * 1.45f - 0.1f, 4f * 11f * 1.45f + 0.1f);   // sprint 1.45, a little more from heat, less regen
        Run("wait 0.2");
        Assert.IsType<MelTDashOverclock>(State(p, "Body"));
        Assert.True(p.HasBuff(BuffCatalog.FindBuffIndex("ArmorBoost")));
        Run("wait 2.3");
        Assert.InRange(Heat(p), 20, 29);   // the rest is granted on exit
        Run("wait 0.3");
        Assert.IsNotType<MelTDashOverclock>(State(p, "Body"));
        Assert.Equal(30, Heat(p));
        Assert.False(p.HasBuff(BuffCatalog.FindBuffIndex("ArmorBoost")));
    }

    // Heavy target: below overdrive the dash ends in the impact state without the remaining heat;
    // in overdrive MEL-T takes a force of 6.5 x the target's mass along the dash and keeps dashing.
    [Fact]
    public void OverdriveDashHeavyTargetBranches()
    {
        var p = Player();
        var t = Heavy(0f, 8f);
        for (int i = 0; i < 40 && Lost(t) == 0f; i++) Run(i == 0 ? "press skill3" : "wait 0.02");
        Assert.IsType<ToolbotDashImpact>(State(p, "Body"));
        Assert.Equal(0f, Lost(p));   // the impact hits the struck target, not MEL-T
        int heat = Heat(p);
        Assert.InRange(heat, 1, 4);
        Run("wait 0.2");
        Assert.Equal(heat, Heat(p));

        p = Player();
        t = Heavy(0f, 8f);
        SetHeat(p, 75);
        for (int i = 0; i < 40 && Lost(t) == 0f; i++) Run(i == 0 ? "press skill3" : "wait 0.02");
        Assert.Equal(6.5f, p.characterMotor.velocity.z, 2);
        float first = Lost(t);
        for (int i = 0; i < 20 && Lost(t) < first + 1f; i++) Run("wait 0.02");
        Assert.Equal(6.5f, p.characterMotor.velocity.z, 2);   // the repeat hit pushes once, not again for the earlier hit
        Run("wait 0.5");
        Assert.IsType<MelTDashOverclock>(State(p, "Body"));
        Assert.True(p.transform.position.z > 9f);
    }

    // The vent dash pulls enemies within 10, vents 30 heat, and resists Skill-priority interrupts.
    [Fact]
    public void VentDashPullsAndVents()
    {
        var p = Player(true);
        var t = Light(5f, 0f);
        SetHeat(p, 40);
        Run("press skill3", "wait 0.3");
        Assert.IsType<MelTDashVent>(State(p, "Body"));
        Assert.False(EntityStateMachine.FindByCustomName(p.gameObject, "Body").SetInterruptState(new Idle(), InterruptPriority.Skill));
        Assert.True(t.transform.position.x < 4.9f);
        Assert.Equal(0f, Lost(t));
        Run("wait 2.9");
        Assert.IsNotType<MelTDashVent>(State(p, "Body"));
        Assert.Equal(10, Heat(p));
    }

    // Jump during the vent dash: pull of -1000 x attack speed within 20, horizontal speed x1.8, upward force, blast of 2 x base damage.
    [Fact]
    public void VentJumpLaunchesPullsAndBlasts()
    {
        var p = Player(true);
        var t = Heavy(6f, 0f);
        Run("press skill3", "wait 0.1");
        Vector3 at = p.transform.position;
        Run("press jump");
        Assert.IsType<MELTVentJump>(State(p, "Body"));
        Assert.Equal(10000f / 250f, p.characterMotor.velocity.y, 2);
        Assert.Equal(1.8f * 2f * 7f * 1.45f, p.characterMotor.velocity.z, 2);
        Assert.Equal(1000f / 250f, t.characterMotor.velocity.magnitude, 2);
        Assert.True(Vector3.Dot(t.characterMotor.velocity, at - t.transform.position) > 0f);
        float d = Vector3.Distance(p.corePosition, t.mainHurtBox.transform.position);
        Assert.Equal(2f * 11f * (1f - d / 10f) * Armor11, Lost(t), 2);
        Run("wait 0.1");
        Assert.IsType<GenericCharacterMain>(State(p, "Body"));
    }
}
