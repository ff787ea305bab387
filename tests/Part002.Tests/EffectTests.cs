/*
 * Checks MEL-T's visual and audio effects. The laser's tracers and impact light fade out tick by
 * tick until their objects are destroyed. The crosshairs rotate, driven either by global time and
 * the configured speed or by the charge fraction. Animation events on the display model play their
 * sounds. LaserReady builds the shared scene: a fresh game, the player as MEL-T, an enemy at z =
 * 8, a wait through the entrance, an aim forward and a retool to the laser.
 */
using System;
using System.Linq;
using MELTComponents;
using MELTPlugin;
using RoR2;
using UnityEngine;
using Xunit;

public class EffectTests
{
    /// <summary>
    /// Rotates the local x axis by the transform's rotation and takes its angle in the x-y plane,
    /// which gives the rotation about z. For example, a 90° z rotation turns (1,0,0) into (0,1,0),
    /// and atan2(1, 0) = 90.
    /// </summary>
    static float ZAngle(Transform t)
    {
        var r = t.localRotation * Vector3.right;
        return Mod((float)(Math.Atan2(r.y, r.x) * 180 / Math.PI));
    }
    /// <summary>
    /// In C#, % keeps the dividend's sign, so -90 % 360 is -90; adding 360 and taking % again gives
    /// 270, and any input lands in [0, 360).
    /// </summary>
    static float Mod(float a) => (a % 360f + 360f) % 360f;

    static void LaserReady(string variant = "")
    {
        Game.Fresh();
        Host.Execute("survivor MEL-T " + variant);
        Host.Execute("spawn MEL-T Monster 0 8");
        Host.Execute("wait 6.5");   // the entrance state ends and leaves the aim behind
        Host.Execute("aim 0 0 1");
        Host.Execute("press skill4");
        Host.Execute("wait 0.2");
    }

    // The laser's tracers take the points MelTWelder gives them and fade; the impact's light narrows and goes.
    [Fact]
    public void LaserTracerFadesAndImpactLightNarrows()
    {
        LaserReady();
        CustomTracer[] tracers = null;
        // Fires up to 20 times and stops at the first shot that leaves tracers; a null or empty
        // result keeps the loop going.
        for (int i = 0; i < 20 && (tracers == null || tracers.Length == 0); i++) { Host.Execute("press skill1"); tracers = UnityEngine.Object.FindObjectsOfType<CustomTracer>(); }
        Assert.NotEmpty(tracers);
        var light = UnityEngine.Object.FindObjectsOfType<PointLightFade>().First().target;
        float angle = light.spotAngle;
        Host.Execute("wait 0.02");
        // The spot angle is expected to shrink by a factor of 0.975 per 0.02 s tick.
        Assert.Equal(angle * 0.975f, light.spotAngle, 3);
        var muzzle = Host.player.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("LaserMuzzle").position;
        foreach (var t in tracers)
        {
            Assert.Equal(0f, Vector3.Distance(muzzle, t.target.GetPosition(0)), 3);
            // The tracer's second line point is exactly the end point it was given.
            Assert.Equal(t.endPoint, t.target.GetPosition(1));   // where the ray struck (the target at z = 8 or 1000 away)
            Assert.InRange(t.endPoint.z, 7f, 1000f);
        }
        var line = tracers[0].target;
        Assert.Equal(1f, line.startColor.a);
        Host.Execute("wait 0.02");
        // Both line ends lose alpha by a factor of 0.75 per tick.
        Assert.Equal(0.75f, line.startColor.a, 4);
        Assert.Equal(0.75f, line.endColor.a, 4);
        // Nine more ticks make ten in all: 0.75^10 ≈ 0.056 is still above 0.05, so the line
        // survives.
        Host.Execute("wait 0.18");
        Assert.True(line);
        Host.Execute("wait 0.02");   // 0.75^11 <= 0.05
        Assert.False(line);

        // Setting the angle just above the cutoff avoids waiting through many ticks of 0.975
        // shrinkage.
        light.spotAngle = 0.052f;
        Host.Execute("wait 0.02");   // 0.0507 stays
        Assert.True(light);
        Host.Execute("wait 0.02");   // 0.0494 <= 0.05: the light's object goes
        Assert.False(light);
    }

    // The crosshair turns 180 x config speed degrees a second from global time; the charge crosshair shows 180 x charge.
    [Fact]
    public void CrosshairsTurnWithConfigSpeedAndCharge()
    {
        Game.Fresh();
        float speed = MELTSurvivor.configLaserSpeed.Value;
        Host.Execute("wait 0.5");
        Host.Execute("survivor MEL-T");
        var crosshair = Host.hud.crosshairInstance;
        Assert.Equal(speed, crosshair.GetComponent<MELTGlobalTimeRotator>().speed);
        // Half a second has passed since Fresh, so 180 × speed × 0.5 = 90 × speed; Mod wraps
        // results past 360 so the comparison still holds.
        Assert.Equal(Mod(90f * speed), ZAngle(crosshair.transform), 2);
        Host.Execute("wait 1");
        Assert.Equal(Mod(270f * speed), ZAngle(crosshair.transform), 2);

        LaserReady("1");   // the BLAST primary: retool gives FOCUSED CRYOCUT and the charge crosshair
        Host.Execute("hold skill1 1");
        var charge = Host.hud.crosshairInstance.GetComponent<MELTChargeRotator>();
        Assert.NotNull(charge);
        float frac = Host.player.GetComponent<MelTComponent>().chargeFrac;
        Assert.InRange(frac, 0.15f, 1f);
        // The charge crosshair's z angle is 180 times the charge fraction, for example 0.5 charge
        // gives 90°.
        Assert.Equal(Mod(180f * frac), ZAngle(charge.transform), 2);
    }

    // The display model's animation events play their sounds.
    [Fact]
    public void DisplayAnimationEventsPlaySounds()
    {
        Game.Fresh();
        var display = UnityEngine.Object.Instantiate(MELTSurvivor.characterDisplay);
        var animated = display.GetComponentInChildren<Animator>().gameObject;
        var sounds = animated.GetComponent<MELTCSSSounds>();
        Assert.NotNull(sounds);
        foreach (var (name, sound) in new[] { ("MELTLand", EntityStates.Toolbot.ToolbotDash.impactSoundString), ("MELTRetool", "Play_MULT_R_toSnipe") })
        {
            foreach (var c in animated.GetComponents<MonoBehaviour>())
                c.GetType().GetMethod(name, new[] { typeof(AnimationEvent) })?.Invoke(c, new object[] { new AnimationEvent { functionName = name } });
            // Util.playedSounds is read from its end, so only the sound from this event's dispatch
            // is compared.
            Assert.Equal(sound, Util.playedSounds.Last());
        }
    }
}
