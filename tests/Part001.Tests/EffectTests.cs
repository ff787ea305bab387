using System;
using System.Linq;
using MELTPlugin;
using RoR2;
using UnityEngine;
using Xunit;

public class EffectTests
{
    static float ZAngle(Transform t) => 2f * (float)(Math.Acos(Math.Min(1.0, Math.Abs(t.localRotation.w))) * 180 / Math.PI);

    // The engine raises an animation event by calling the method of that name on the animated object's components.
    static int RaiseAnimationEvent(GameObject model, string name)
    {
        int receivers = 0;
        foreach (var c in model.GetComponents<MonoBehaviour>())
        {
            var m = c.GetType().GetMethod(name, new[] { typeof(AnimationEvent) });
            if (m != null) { m.Invoke(c, new object[] { new AnimationEvent { functionName = name } }); receivers++; }
        }
        return receivers;
    }

    // The laser's BulletAttack spawns the Cryocut tracer; the line takes the shot's points, then fades and goes.
    [Fact]
    public void LaserTracerTakesPointsThenFades()
    {
        Game.Fresh();
        Host.Execute("survivor MELTBody");
        Host.Execute("spawn MELTBody Monster 0 8");
        Host.Execute("aim 0 0 1");
        Host.Execute("press skill4");
        Host.Execute("wait 0.2");
        CustomTracer[] tracers = null;
        for (int i = 0; i < 20 && (tracers == null || tracers.Length == 0); i++) { Host.Execute("press skill1"); tracers = UnityEngine.Object.FindObjectsOfType<CustomTracer>(); }
        Assert.NotEmpty(tracers);
        Host.Execute("wait 0.02");
        var muzzle = Host.player.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild("LaserMuzzle").position;
        foreach (var t in tracers)
        {
            Assert.Equal(0f, Vector3.Distance(muzzle, t.target.GetPosition(0)), 3);
            Assert.InRange(t.target.GetPosition(1).z, 7f, 9f);   // ends on the target standing at z = 8
            Assert.Equal(1f, t.target.startColor.a, 4);
        }
        var line = tracers[0].target;
        Host.Execute("wait 0.02");
        Assert.Equal(0.75f, line.startColor.a, 4);
        Assert.Equal(0.75f, line.endColor.a, 4);
        Host.Execute("wait 0.18");   // 0.75^10 = 0.056: still there
        Assert.True(line);
        Host.Execute("wait 0.02");   // 0.75^11 = 0.042 <= 0.05: destroyed
        Assert.False(line);
    }

    // The crosshair on the HUD starts at 180 x speed x time degrees and turns 90 deg/s at speed 0.5.
    [Fact]
    public void CrosshairSpinsWithGlobalTime()
    {
        Game.Fresh();
        Host.Execute("wait 0.5");
        Host.Execute("survivor MELTBody");
        var crosshair = Host.hud.crosshairInstance;
        Assert.Equal("MELTCrosshairDisplay(Clone)", crosshair.name);
        Assert.Equal(0.5f, crosshair.GetComponent<MELTGlobalTimeRotator>().speed);
        Assert.Equal(45f, ZAngle(crosshair.transform), 2);
        Host.Execute("wait 1");
        Assert.Equal(135f, ZAngle(crosshair.transform), 2);
    }

    // The animated model's events MELTLand / MELTRetool play their sounds on the model.
    [Fact]
    public void AnimationEventsPlaySounds()
    {
        Game.Fresh();
        var model = Game.Spawn("MELTBody").modelLocator.modelTransform.gameObject;
        Assert.Equal(1, RaiseAnimationEvent(model, "MELTLand"));
        Assert.Equal(EntityStates.Toolbot.ToolbotDash.impactSoundString, Util.playedSounds.Last());
        Assert.Equal(1, RaiseAnimationEvent(model, "MELTRetool"));
        Assert.Equal("Play_MULT_R_toSnipe", Util.playedSounds.Last());
        int count = Util.playedSounds.Count;
        Assert.Equal(1, RaiseAnimationEvent(model, "MELTPlateLand"));
        Assert.Equal(count, Util.playedSounds.Count);
    }

    // On spawn the model's materials go onto the hgstandard shader with _BumpMap as _NormalTex; footsteps get the dust.
    [Fact]
    public void SpawnedModelTakesShaderAndFootstepDust()
    {
        Game.Fresh();
        var prefabModel = BodyCatalog.FindBodyPrefab("MELTBody").GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>();
        foreach (var info in prefabModel.baseRendererInfos) { info.defaultMaterial.shader = null; info.defaultMaterial.SetTexture("_NormalTex", null); }
        var model = Game.Spawn("MELTBody").modelLocator.modelTransform;
        var hg = Resources.Load<Shader>("Shaders/Deferred/hgstandard");
        var cm = model.GetComponent<HGStandardCharacterModel>();
        Assert.Equal(2, cm.baseRendererInfos.Length);
        foreach (var info in cm.baseRendererInfos)
        {
            Assert.Same(hg, info.defaultMaterial.shader);
            Assert.Same(info.defaultMaterial.GetTexture("_BumpMap"), info.defaultMaterial.GetTexture("_NormalTex"));
        }
        Assert.NotNull(cm.baseRendererInfos[0].defaultMaterial.GetTexture("_NormalTex"));
        Assert.Same(hg, MELTModelValueProvider.hGStandard);
        Assert.Same(Resources.Load<GameObject>("Prefabs/GenericFootstepDust"), model.GetComponent<FootstepHandler>().footstepDustPrefab);
    }

    // Each skin loaded from the bundle takes its root object's model renderer infos.
    [Fact]
    public void LoadedSkinsTakeRootRendererInfos()
    {
        Game.Fresh();
        var skins = BodyCatalog.FindBodyPrefab("MELTBody").GetComponent<ModelLocator>().modelTransform.GetComponent<ModelSkinController>().skins;
        Assert.Equal(2, skins.Length);
        foreach (var skin in skins)
        {
            Assert.IsType<PathedSkinDef>(skin);
            var infos = skin.rootObject.GetComponent<CharacterModel>().baseRendererInfos;
            Assert.NotEmpty(infos);
            Assert.Same(infos, skin.rendererInfos);
        }
    }
}
