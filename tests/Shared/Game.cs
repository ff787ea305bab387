// Test helper: boots the host once (loader, both parts, content, run) and gives each test a fresh stage.
using System;
using RoR2;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Game
{
    static bool booted;

    public static void Fresh()
    {
        if (!booted) { Host.Boot(AppContext.BaseDirectory); booted = true; }
        StandInEngine.Reset();
        Run.BeginRun();
        Host.hud = new GameObject("HUD").AddComponent<RoR2.UI.CrosshairManager>();
    }

    public static CharacterBody Spawn(string body, TeamIndex team = TeamIndex.Player, float x = 0f, float z = 0f)
    {
        var b = CharacterMaster.StandInSpawn(BodyCatalog.FindBodyPrefab(body), team, new Vector3(x, 0f, z), team == TeamIndex.Player);
        StandInEngine.Tick();
        return b;
    }
}
