/*
 * Checks how MEL-T's heat, frost and overheat buffs work together. The stat hook ranks them:
 * overheat overrides heat, and heat overrides frost. The FixedUpdate hook freezes any body past 15
 * frost and holds MEL-T's out-of-danger stopwatch. MelTComponent drives the shield model, the heat
 * particles, the overheat trigger at max heat and the drain. Buffs are added straight by index,
 * and StandInEngine Tick and Run advance time in 0.02 s steps.
 */
using System.Linq;
using MELTComponents;
using MELTPlugin;
using RoR2;
using UnityEngine;
using Xunit;

public class HeatTests
{
    /// <summary>
    /// Adds n single stacks one by one; n of zero or less adds nothing.
    /// </summary>
    static void Add(CharacterBody body, BuffIndex buff, int n) { for (int i = 0; i < n; i++) body.AddBuff(buff); }

    // The RecalculateStats hook: overheat over heat, heat over frost.
    [Fact]
    public void HeatFrostAndOverheatChangeStats()
    {
        Game.Fresh();
        var body = Game.Spawn("MEL-T");
        body.RecalculateStats();
        float attack = body.attackSpeed, move = body.moveSpeed, armor = body.armor;

        Add(body, MELTSurvivor.frostBuffIndex, 10);
        // No RecalculateStats call comes between AddBuff and these asserts, so they depend on
        // adding a buff refreshing the stats; ten frost stacks take 0.8 from each stat.
        Assert.Equal(attack - 0.8f, body.attackSpeed, 4);
        Assert.Equal(move - 0.8f, body.moveSpeed, 4);
        Add(body, MELTSurvivor.frostBuffIndex, 5);          // 15 frost: attack speed 1 stops at 0
        // Fifteen stacks take 1.2: attack speed 1 - 1.2 is held at 0, while move speed is not held
        // and reads move - 1.2.
        Assert.Equal((0f, move - 1.2f), (body.attackSpeed, body.moveSpeed));

        Add(body, MELTSurvivor.heatBuffIndex, 10);          // heat wins over frost
        // With heat present, frost's penalties vanish entirely instead of summing with heat's
        // +0.15, and armor is untouched.
        Assert.Equal(attack + 0.15f, body.attackSpeed, 4);
        Assert.Equal(move + 0.15f, body.moveSpeed, 4);
        Assert.Equal(armor, body.armor, 4);

        body.AddBuff(MELTSurvivor.overheatBuffIndex);        // overheat wins over heat
        Assert.Equal(attack * 0.5f, body.attackSpeed, 4);
        // Overheat scales the unheated baseline to 0.5 attack, 0.55 move and 0.45 armor, ignoring
        // the heat and frost stacks.
        Assert.Equal(move * 0.55f, body.moveSpeed, 4);
        Assert.Equal(armor * 0.45f, body.armor, 4);
    }

    // The CharacterBody.FixedUpdate hook: past 15 frost any body is frozen by a harmless hit; MEL-T stays out of danger.
    [Fact]
    public void MoreThanFifteenFrostFreezesAndMelTStaysOutOfDanger()
    {
        Game.Fresh();
        var melt = Game.Spawn("MEL-T");
        var other = Game.Spawn("MELTBody", TeamIndex.Monster, 5f, 0f);
        var hc = other.healthComponent;
        float health = hc.health, shield = hc.shield;
        for (int i = 0; i < 15; i++) other.AddTimedBuff(MELTSurvivor.frostBuffIndex, 10f);
        StandInEngine.Tick();
        // Exactly 15 stacks do not freeze; the threshold is strictly more than 15.
        Assert.False(hc.isFrozen);
        Assert.Equal(15, other.GetBuffCount(MELTSurvivor.frostBuffIndex));

        other.AddTimedBuff(MELTSurvivor.frostBuffIndex, 10f);
        StandInEngine.Tick();
        Assert.True(hc.isFrozen);
        // Freezing clears every frost stack and leaves health and shield unchanged.
        Assert.Equal(0, other.GetBuffCount(MELTSurvivor.frostBuffIndex));
        Assert.Equal((health, shield), (hc.health, hc.shield));
        // The freezing hit carries exactly these three flags, which keep it harmless: it ignores
        // armor and cannot kill.
        Assert.Equal(DamageType.Freeze2s | DamageType.BypassArmor | DamageType.NonLethal, hc.lastDamage.damageType);
        StandInEngine.Run(2.1f);
        // The 2 s freeze has ended by 2.1 s.
        Assert.False(hc.isFrozen);

        melt.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
        other.healthComponent.TakeDamage(new DamageInfo { damage = 1f });
        StandInEngine.Tick();
        // The hit leaves MEL-T's stopwatch held at 2, while the other body's resets and only
        // counts one 0.02 s tick.
        Assert.Equal(2f, melt.outOfDangerStopwatch);
        Assert.Equal(0.02f, other.outOfDangerStopwatch, 4);
    }

    // MelTComponent on the live body: shield model, particles from max-30, overheat at max heat, drain every second tick.
    [Fact]
    public void HeatOverheatsAtMaxHeatAndDrainsToTheEnd()
    {
        Game.Fresh();
        var body = Game.Spawn("MEL-T");
        StandInEngine.Run(6.1f);                             // entrance over
        var locator = body.GetComponent<MelTComponent>().childLocator;
        var shielding = locator.FindChild("Shielding").gameObject;
        ParticleSystem high = locator.FindChild("HighHeatParticle").GetComponent<ParticleSystem>(), over = locator.FindChild("OverheatParticle").GetComponent<ParticleSystem>();
        void Heat(int n) { Add(body, MELTSurvivor.heatBuffIndex, n); StandInEngine.Tick(); }

        Assert.True(shielding.activeSelf);
        // 90 armor-bypassing damage is more than the 85 default shield, so the shield is emptied.
        body.healthComponent.TakeDamage(new DamageInfo { damage = 90f, damageType = DamageType.BypassArmor });   // shield gone
        StandInEngine.Tick();
        Assert.False(shielding.activeSelf);
        body.healthComponent.barrier = 5f;
        StandInEngine.Tick();
        // A barrier alone is enough to show the shielding model again.
        Assert.True(shielding.activeSelf);

        Heat(69);
        Assert.False(high.isEmitting);
        // Bloom here is (heat - 30) / 100: 69 gives 0.39, and zero heat gives -0.3.
        Assert.Equal(0.39f, body.spreadBloomAngle, 4);
        Heat(30);
        // 99 stacks is past max - 30 = 70, so the high-heat particles emit.
        Assert.True(high.isEmitting);
        Assert.False(body.HasBuff(MELTSurvivor.overheatBuffIndex));
        Heat(1);                                             // 100: one stack goes, overheat for 7 s
        Assert.Equal(99, body.GetBuffCount(MELTSurvivor.heatBuffIndex));
        Assert.True(body.HasBuff(MELTSurvivor.overheatBuffIndex));
        // 0.04 s is two ticks, which drain exactly one stack.
        StandInEngine.Run(0.04f);                            // one stack every second tick
        Assert.True(over.isEmitting);
        Assert.Equal(98, body.GetBuffCount(MELTSurvivor.heatBuffIndex));
        Assert.Equal(7f, body.GetTimedBuffTimers(MELTSurvivor.overheatBuffIndex).Single(), 1);

        StandInEngine.Run(8f);
        Assert.Equal(0, body.GetBuffCount(MELTSurvivor.heatBuffIndex));
        Assert.True(body.HasBuff(MELTSurvivor.overheatBuffIndex));
        StandInEngine.Run(3f);
        Assert.False(body.HasBuff(MELTSurvivor.overheatBuffIndex) || over.isEmitting || high.isEmitting);
        // At zero heat the bloom rests at -0.3, the offset seen at 69 heat.
        Assert.Equal(-0.3f, body.spreadBloomAngle, 4);
    }
}
