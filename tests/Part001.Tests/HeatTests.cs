using MELTPlugin;
using RoR2;
using UnityEngine;
using Xunit;

public class HeatTests
{
    // A3: the plugin's RecalculateStats hook runs through the body's own RecalculateStats.
    [Fact]
    public void HeatAddsSpeedAndOverheatCutsStats()
    {
        Game.Fresh();
        var body = Game.Spawn("MELTBody");
        body.RecalculateStats();
        float attack = body.attackSpeed, move = body.moveSpeed, armor = body.armor;

        for (int i = 0; i < 10; i++) body.AddBuff(MELTContentPackProvider.buffDefHeat);
        body.RecalculateStats();
        Assert.Equal(attack + 0.15f, body.attackSpeed, 4);
        Assert.Equal(move + 0.075f, body.moveSpeed, 4);

        body.AddBuff(MELTContentPackProvider.buffDefOverHeat);
        body.RecalculateStats();
        Assert.Equal(attack * 0.5f, body.attackSpeed, 4);
        Assert.Equal(move * 0.75f, body.moveSpeed, 4);
        Assert.Equal(armor * 0.45f, body.armor, 4);
    }
}
