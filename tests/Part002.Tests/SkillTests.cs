using System;
using System.Linq;
using EntityStates;
using EntityStates.MelTStates;
using MELTComponents;
using MELTPlugin;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;
using Object = UnityEngine.Object;

// Part 002's skills through the host's typed commands; targets are heavy part-001 bodies.
public class SkillTests
{
    static BuffIndex Heat => MELTSurvivor.heatBuffIndex;
    static BuffIndex Frost => MELTSurvivor.frostBuffIndex;

    static void Do(params string[] lines) { foreach (var l in lines) Host.Execute(l); }

    // A fresh stage, an optional target spawned first (its motor moves before MEL-T's states each tick), MEL-T past its entrance aiming +z.
    static CharacterBody Fresh(string survivor = "survivor MEL-T", float targetZ = float.NaN)
    {
        Game.Fresh();
        var t = float.IsNaN(targetZ) ? null : Game.Spawn("MELTBody", TeamIndex.Monster, 0f, targetZ);
        Do(survivor, "wait 6.1", "aim 0 0 1");
        return t;
    }

    static CharacterBody P => Host.player;
    static int Count(CharacterBody b, BuffIndex i) => b.GetBuffCount(i);
    static void SetHeat(int n) { while (Count(P, Heat) > n) P.RemoveBuff(Heat); while (Count(P, Heat) < n) P.AddBuff(Heat); }
    static EntityState State(CharacterBody b, string machine) => EntityStateMachine.FindByCustomName(b.gameObject, machine).state;
    static DamageInfo Hit(CharacterBody b) => b.healthComponent.lastDamage;

    // Special -> MelTSwitch -> SwitchSkills: the other set by overrides, stock and cooldown kept; a second use undoes it.
    [Fact]
    public void RetoolSwapsSetsKeepingStockAndCooldown()
    {
        Fresh();
        Do("aim 0 -0.15 1", "hold skill2 0.1", "wait 0.5");
        var s = P.skillLocator;
        float cooldown = s.secondary.rechargeStopwatch;
        Assert.Equal(0, s.secondary.stock);
        Assert.True(cooldown > 0f);

        Do("hold skill4 0.1");
        Assert.Equal((MELTSurvivor.primary2, MELTSurvivor.secondary2, MELTSurvivor.utility2), (s.primary.skillDef, s.secondary.skillDef, s.utility.skillDef));
        Assert.Equal((0, 1), (s.secondary.stock, s.utility.stock));
        Assert.Equal(cooldown + 0.1f, s.secondary.rechargeStopwatch, 3);
        Assert.Equal(0, P.inventory.activeEquipmentSlot);

        Do("wait 0.5", "hold skill4 0.1");
        Assert.Equal((MELTSurvivor.primary1, MELTSurvivor.secondary1, MELTSurvivor.utility1), (s.primary.skillDef, s.secondary.skillDef, s.utility.skillDef));
        Assert.Equal(0, s.secondary.stock);
        Assert.Equal(cooldown + 0.7f, s.secondary.rechargeStopwatch, 3);
        Assert.Equal(1, P.inventory.activeEquipmentSlot);
    }

    // Either scepter mod's item puts MelTScepterSwitch in the special slot; its buff holds heat at 75 for 3 s, only without overheat.
    [Fact]
    public void ScepterRetoolHoldsHeatAtSeventyFiveOnlyWithoutOverheat()
    {
        foreach (var mod in new[] { "ThinkInvisible.ClassicItems.Scepter_V2", "AncientScepter.AncientScepterItem" })
        {
            Fresh();
            var item = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(mod)).First(t => t != null).GetField("Index");
            P.inventory.GiveItem((ItemIndex)item.GetValue(null));
            Do("wait 0.02");
            Assert.Equal("MELT_SCEPTERSPECIAL_SWAP_NAME", P.skillLocator.special.skillDef.skillNameToken);
        }
        SetHeat(10);
        Do("hold skill4 0.1");
        Assert.Equal(MELTSurvivor.primary2, P.skillLocator.primary.skillDef);
        Assert.Equal(75, Count(P, Heat));
        SetHeat(90);
        Do("wait 2.7");
        Assert.Equal(75, Count(P, Heat));
        Do("wait 0.3");
        SetHeat(10);
        Do("wait 0.1");
        Assert.Equal(10, Count(P, Heat));

        SetHeat(50);
        P.AddTimedBuff(MELTSurvivor.overheatBuffIndex, 7f);
        Do("hold skill4 0.1", "wait 0.5");
        Assert.True(P.HasBuff(MELTSurvivor.scepterBuffIndex));
        Assert.Equal(MELTSurvivor.primary1, P.skillLocator.primary.skillDef);
        Assert.Equal(35, Count(P, Heat));
    }

    // The welder's overlap hits freeze, each 3.5 x damage / 4.5, and heat rises while it is held.
    [Fact]
    public void WelderFreezesTargetsAndHeatsUp()
    {
        var t = Fresh(targetZ: 3f);
        Do("hold skill1 1");
        Assert.IsType<MelTWelder>(State(P, "Weapon"));
        Assert.Equal(3.5f * P.damage / 4.5f, Hit(t).damage, 3);
        Assert.Equal(DamageType.Freeze2s, Hit(t).damageType);
        Assert.True(t.healthComponent.isFrozen);
        Assert.Equal(8, Count(P, Heat));
        Do("wait 0.04");
        Assert.IsNotType<MelTWelder>(State(P, "Weapon"));
    }

    // The Cryocut laser slows for 0.6 x damage a ray, frosts only above overdrive, and its tracer is also sent to clients.
    [Fact]
    public void CryocutLaserFrostsAboveOverdriveAndSendsTracers()
    {
        var t = Fresh(targetZ: 10f);
        Do("hold skill4 0.1", "press skill1", "wait 0.4");
        Assert.Equal(0.6f * P.damage, Hit(t).damage, 3);
        Assert.True(t.HasBuff(BuffCatalog.slowed));
        Assert.Equal(0, Count(t, Frost));

        SetHeat(75);
        Do("press skill1");
        Assert.True(Count(t, Frost) > 0);
        var tracers = Object.FindObjectsOfType<CustomTracer>();
        Assert.Equal(new[] { 2, 2 }, tracers.GroupBy(c => (c.startPoint, c.endPoint)).Select(g => g.Count()));   // two rays, each also sent to clients
    }

    // The Burn canister's flame zone ignites and cripples for 5 s; +10 heat.
    [Fact]
    public void BurnCanisterLeavesAnIgnitingZoneForFiveSeconds()
    {
        var t = Fresh(targetZ: 10f);
        Do("hold skill4 0.1", "aim 0 -0.15 1", "hold skill2 0.3", "wait 1");
        var zone = Object.FindObjectOfType<ProjectileDotZone>();
        Assert.Equal(10, Count(P, Heat));
        Assert.True(t.HasBuff(BuffCatalog.burning) && t.HasBuff(BuffCatalog.crippled));
        Assert.Equal(DamageType.IgniteOnHit | DamageType.CrippleOnHit, Hit(t).damageType);
        Assert.Equal(9f, zone.fireFrequency);
        Do("wait 4");
        Assert.True(zone);
        Do("wait 0.5");
        Assert.False(zone);
    }

    // The Crush canister blasts within 15 of its impact; its succ bomb pulls (-2500) and frosts (5) within 25; -10 heat.
    [Fact]
    public void CrushCanisterBlastsWithinFifteenAndPullsWithinTwentyFive()
    {
        Fresh();
        var t = new[] { 0f, 13f, 20f, 27f }.Select(x => Game.Spawn("MELTBody", TeamIndex.Monster, x, 10f)).ToArray();   // 3.5, 13.5, 20.3, 27.2 from the impact
        SetHeat(20);
        Do("aim 0 -0.15 1", "hold skill2 0.3", "wait 0.5");
        Assert.Equal(10, Count(P, Heat));
        Assert.Equal(new[] { true, true, false, false }, t.Select(b => b.healthComponent.shield < 85f));
        Assert.Equal(new[] { 5, 5, 5, 0 }, t.Select(b => Count(b, Frost)));
        Assert.All(t.Take(3), b => Assert.Equal(2500f, Hit(b).force.magnitude, 1));
    }

    // Both canisters turn big only above overdrive heat (70): Burn's zone hits 16 times a second, Crush's bomb adds 10 frost.
    [Fact]
    public void CanistersTurnBigOnlyAboveOverdriveHeat()
    {
        int Crush(int heat)
        {
            var t = Fresh(targetZ: 10f);
            SetHeat(heat);
            Do("aim 0 -0.15 1", "hold skill2 0.3", "wait 0.5");
            return Count(t, Frost);
        }
        float Burn(int heat)
        {
            Fresh();
            SetHeat(heat);
            Do("hold skill4 0.1", "aim 0 -0.15 1", "hold skill2 0.3", "wait 0.5");
            return Object.FindObjectOfType<ProjectileDotZone>().fireFrequency;
        }
        Assert.Equal((5, 10), (Crush(70), Crush(71)));
        Assert.Equal((9f, 16f), (Burn(70), Burn(71)));
    }

    // The Maximum overdrive dash: armour while dashing, 30 heat over its 3 s; in overdrive it shoves heavy targets.
    [Fact]
    public void OverdriveDashArmoursAndGainsThirtyHeat()
    {
        Fresh();
        Do("hold skill3 0.1");
        Assert.IsType<MelTDashOverclock>(State(P, "Body"));
        Assert.True(P.HasBuff(BuffCatalog.armorBoost));
        Do("wait 3");
        Assert.Equal(30, Count(P, Heat));
        Assert.False(P.HasBuff(BuffCatalog.armorBoost));
        Assert.True(P.transform.position.z > 60f);

        var t = Fresh(targetZ: 8f);                          // overdrive: a heavy target is shoved, and only when it is hit
        var u = Game.Spawn("MELTBody", TeamIndex.Monster, 0f, 30f);
        SetHeat(75);
        Do("press skill3");
        for (int i = 0; i < 100 && u.characterMotor.velocity.z == 0f; i++) Do("wait 0.02");
        Assert.True(t.transform.position.z > 8f);
        Assert.Equal(0f, t.characterMotor.velocity.z);
    }

    // The Vent dash pulls enemies within 10 each tick (-80 x attack speed below overdrive) and vents 30 heat.
    [Fact]
    public void VentDashPullsEachTickAndVentsThirtyHeat()
    {
        var t = Fresh(targetZ: -3f);                         // spawned first, its motor moves before the dash pulls each tick
        Do("hold skill4 0.1");
        SetHeat(40);
        Do("hold skill3 0.1");
        Assert.IsType<MelTDashVent>(State(P, "Body"));
        Assert.Equal(80f * 1.6f / t.characterMotor.mass, t.characterMotor.velocity.z, 4);   // 40 heat: attack speed 1.6
        Do("wait 3");
        Assert.Equal(10, Count(P, Heat));
    }

    // Jumping out of the Vent dash: pull within 20 (-1000 x attack speed), x1.8 horizontal speed and a lift, a blast of radius 10.
    [Fact]
    public void VentJumpPullsBlastsAndLifts()
    {
        var t = Fresh(targetZ: -3f);
        Do("hold skill4 0.1", "hold skill3 0.02");
        Do("press jump");
        Assert.Equal(1.8f * 2f * P.moveSpeed, P.characterMotor.velocity.z, 2);     // the dash's exit speed (2 x move speed) x 1.8
        Assert.Equal((1000f + 80f) / t.characterMotor.mass, t.characterMotor.velocity.z, 2);
        Assert.True(t.healthComponent.shield < 85f);
        Assert.Equal(10000f / P.characterMotor.mass, P.characterMotor.velocity.y, 1);
        Assert.IsType<MELTVentJump>(State(P, "Body"));
    }

    // FOCUSED CRYOCUT (BLAST retooled) charges with attack speed, shown by the charge crosshair; one beam scaled by the charge.
    [Fact]
    public void FocusedCryocutChargesAndFiresOneScaledBeam()
    {
        var t = Fresh("survivor MEL-T 1", 15f);
        Do("hold skill4 0.1");
        Assert.Equal(MELTSurvivor.primaryAlt2, P.skillLocator.primary.skillDef);
        var rotator = Host.hud.crosshairInstance.GetComponentInChildren<MELTChargeRotator>();
        SetHeat(40);
        Do("hold skill1 1");
        var melt = P.GetComponent<MelTComponent>();
        Assert.IsType<MELTBigLaserCharge>(State(P, "Weapon"));
        Assert.Equal(1.6f * 1f / 5f, melt.chargeFrac, 2);
        Assert.Equal(melt.chargeFrac * 180f, Vector3.Angle(Vector3.right, rotator.transform.localRotation * Vector3.right), 1);
        float held = melt.chargeFrac;
        Do("wait 0.02");                                     // released: fires with one more tick of charge
        float charge = Hit(t).force.magnitude / 4000f;
        Assert.Equal(held + 0.02f * 1.6f / 5f, charge, 4);
        Assert.Equal(25f * P.damage * charge, Hit(t).damage, 2);
        Assert.Equal(40 - (int)(30 * charge), Count(P, Heat));
        Assert.Equal((int)(8 * charge), Count(t, Frost));
    }

    // BLAST readies MELTBigBombCharge; a release under 15% keeps charging until 15%, then fires; a full charge (5) hits x1.2.
    [Fact]
    public void ChargeFiresFromFifteenPercentAndFullChargeHitsHarder()
    {
        var t = Fresh("survivor MEL-T 1", 15f);
        SetHeat(90);                                         // attack speed 2.35: 0.0094 charge a tick
        Do("hold skill1 0.2", "wait 0.02");
        Assert.IsType<MELTBigBombCharge>(State(P, "Weapon"));
        Assert.Null(Hit(t));
        Do("wait 0.2");
        float charge = Hit(t).force.magnitude / 4000f;
        Assert.InRange(charge, 0.15f, 0.1594f);
        Assert.Equal(25f * P.damage * charge, Hit(t).damage, 2);
        Assert.Equal((86, 2), (Count(P, Heat), Count(t, Frost)));   // overdrive at 90 before the vent: 15 x charge frost

        SetHeat(0);
        var h = t.healthComponent;                           // the full beam kills the target
        Do("hold skill1 5.2", "wait 0.04");
        Assert.Equal(4000f, h.lastDamage.force.magnitude, 1);
        Assert.Equal(25f * 1.2f * P.damage, h.lastDamage.damage, 2);
    }

    // A client's laser, Vent dash and Vent jump send LaserTracer, Frost, Vent and Heat messages; the server applies them.
    [Fact]
    public void ClientMessagesRoundTripToTheServer()
    {
        var t = Fresh(targetZ: 4f);
        Do("hold skill4 0.1");
        SetHeat(75);
        NetworkServer.active = false;
        try
        {
            Do("press skill1");
            Assert.Equal(4, Object.FindObjectsOfType<CustomTracer>().Length);                    // two rays: the server's tracer and the clients' copy of each
            Assert.True(Count(t, Frost) > 0);
            Do("wait 0.5", "aim 0 0 -1", "hold skill3 0.1", "press jump");
        }
        finally { NetworkServer.active = true; }
        Assert.Equal(-(80f + 1000f) / t.characterMotor.mass, t.characterMotor.velocity.z, 2);
        Assert.Equal(45, Count(P, Heat));
    }
}
