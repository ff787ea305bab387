/*
 * Checks MELTBody's heat mechanics in two ways: how the heat and overheat buffs change stats
 * through RecalculateStats, and how MELTComponent reacts tick by tick to heat stacks. Each test
 * starts from Game.Fresh and spawns a body. The second test adds buffs and advances StandInEngine,
 * then reads particle emission, buff counts and timers, and the bloom angle. The overheat checks
 * rely on the heat stacks added earlier in the same method, so the steps must run in order.
 */
using System.Linq;
using MELTPlugin;
using RoR2;
using UnityEngine;
using Xunit;

public class HeatTests
{
    // The plugin's RecalculateStats hook runs through the body's own RecalculateStats.
    [Fact]
    public void HeatAddsSpeedAndOverheatCutsStats()
    {
        Game.Fresh();
        var body = Game.Spawn("MELTBody");
        body.RecalculateStats();
        // Baseline stats before any buff; every later expected value is derived from these three.
        float attack = body.attackSpeed, move = body.moveSpeed, armor = body.armor;

        for (int i = 0; i < 10; i++) body.AddBuff(MELTContentPackProvider.buffDefHeat);
        body.RecalculateStats();
        // Ten heat stacks are expected to add 0.15 attack speed and 0.075 move speed on top of the
        // baseline.
        Assert.Equal(attack + 0.15f, body.attackSpeed, 4);
        Assert.Equal(move + 0.075f, body.moveSpeed, 4);

        body.AddBuff(MELTContentPackProvider.buffDefOverHeat);
        body.RecalculateStats();
        // The heat stacks are still present, yet the expected values are plain fractions of the
        // unheated baseline, so overheat's cut replaces the heat bonus rather than stacking with
        // it.
        Assert.Equal(attack * 0.5f, body.attackSpeed, 4);
        Assert.Equal(move * 0.75f, body.moveSpeed, 4);
        Assert.Equal(armor * 0.45f, body.armor, 4);
    }

    // MELTComponent on the live body: particles from 70, overheat at 100, drain every second tick, then overheat ends.
    [Fact]
    public void HeatOverheatsAtHundredAndDrainsToTheEnd()
    {
        Game.Fresh();
        var body = Game.Spawn("MELTBody");
        var locator = body.GetComponent<MELTComponent>().childLocator;
        ParticleSystem high = locator.FindChild("HighHeatParticle").GetComponent<ParticleSystem>(), over = locator.FindChild("OverheatParticle").GetComponent<ParticleSystem>();
        var heat = MELTContentPackProvider.buffDefHeat;
        var overheat = MELTContentPackProvider.buffDefOverHeat;
        // The single tick after the stacks are added lets the component see the new count before
        // the asserts run.
        void Add(int n) { for (int i = 0; i < n; i++) body.AddBuff(heat); StandInEngine.Tick(); }

        Add(69);
        Assert.False(high.isEmitting);
        // Bloom follows heat / 100: 69 stacks give 0.69.
        Assert.Equal(0.69f, body.spreadBloomAngle, 4);
        Add(1);
        Assert.True(high.isEmitting);
        Add(29);
        Assert.False(body.HasBuff(overheat));
        Add(1);                                             // 100: one stack goes, overheat for 7 s
        Assert.Equal(99, body.GetBuffCount(heat));
        Assert.True(body.HasBuff(overheat));
        // After the one stack is removed at 100, 99 stacks give 0.99.
        Assert.Equal(0.99f, body.spreadBloomAngle, 4);

        StandInEngine.Tick();                               // drain every second tick, overheat renewed
        Assert.Equal(99, body.GetBuffCount(heat));
        StandInEngine.Tick();
        Assert.True(over.isEmitting);
        Assert.Equal(98, body.GetBuffCount(heat));
        // The overheat timer reads 7 again right after a drain, because each drain renews it.
        Assert.Equal(7f, body.GetTimedBuffTimers(overheat.buffIndex).Single(), 1);

        StandInEngine.Run(8f);                              // heat gone after 3.96 s; overheat lasts 7 s past the last drain
        Assert.Equal(0, body.GetBuffCount(heat));
        Assert.True(body.HasBuff(overheat));
        Assert.False(high.isEmitting);
        StandInEngine.Run(3f);
        Assert.False(body.HasBuff(overheat));
        Assert.False(over.isEmitting);
        // With heat and overheat both gone, the bloom returns to exactly zero.
        Assert.Equal(0f, body.spreadBloomAngle);
    }
}
