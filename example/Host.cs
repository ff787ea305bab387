// The host: does the game's part and no more. Lays out the loader's folders, loads the plugins, loads content,
// starts a run on a flat stage, then runs typed commands and prints what a player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Plugin instances the loader managed to add to its host object; plugins whose construction
    /// threw are not in it.
    /// </summary>
    public static List<BaseUnityPlugin> plugins;
    /// <summary>
    /// Null until a `survivor` command spawns one; Execute tests it with Unity's null check, so a
    /// destroyed body also counts as no player.
    /// </summary>
    public static CharacterBody player;
    /// <summary>
    /// Created in Boot, pointed at the player by `survivor`, and read by Status.
    /// </summary>
    public static CrosshairManager hud;

    /// <summary>
    /// Paths derive from the root, so it is set before the config folder is made and plugins are
    /// loaded; plugins load before ContentManager.LoadContent so anything they register is in the
    /// content it collects.
    /// </summary>
    public static void Boot(string root)
    {
        Paths.SetRoot(root);
        Directory.CreateDirectory(Paths.ConfigPath);
        plugins = Chainloader.LoadPlugins(Paths.PluginPath);
        ContentManager.LoadContent();
        StandInEngine.EndFrame();
        Run.BeginRun();
        hud = new GameObject("HUD").AddComponent<CrosshairManager>();
        Console.WriteLine("plugins: " + string.Join(", ", Chainloader.PluginInfos.Keys) + "; survivors: " + string.Join(", ", SurvivorCatalog.allSurvivorDefs.Select(s => s.bodyPrefab ? s.bodyPrefab.name : "?")));
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses alike under any system locale; a malformed number throws
    /// FormatException, which Execute does not catch.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    /// <summary>
    /// Maps a command word to the player's input button; an unknown word throws ArgumentException
    /// out of Execute.
    /// </summary>
    static void Push(string button, bool down)
    {
        var i = player.inputBank;
        switch (button)
        {
            case "skill1": i.skill1.PushState(down); break;
            case "skill2": i.skill2.PushState(down); break;
            case "skill3": i.skill3.PushState(down); break;
            case "skill4": i.skill4.PushState(down); break;
            case "jump": i.jump.PushState(down); break;
            case "sprint": i.sprint.PushState(down); break;
            case "interact": i.interact.PushState(down); break;
            default: throw new ArgumentException("no button " + button);
        }
    }

    /// <summary>
    /// Returns false only for `quit`; a blank line does nothing, and missing arguments throw
    /// IndexOutOfRangeException rather than printing usage.
    /// </summary>
    public static bool Execute(string line)
    {
        string[] a = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (a.Length == 0) return true;
        if (!player && new[] { "hold", "press", "give", "equip", "key", "move", "aim" }.Contains(a[0]))
        {
            Console.WriteLine("no player: `survivor <bodyName>` spawns one");
            return true;
        }
        switch (a[0])
        {
            case "survivor":
                player = CharacterMaster.StandInSpawn(BodyCatalog.FindBodyPrefab(a[1]), TeamIndex.Player, Vector3.zero, true);
                var slots = new[] { player.skillLocator.primary, player.skillLocator.secondary, player.skillLocator.utility, player.skillLocator.special };
                // Each number after the body name picks a variant for primary, secondary, utility
                // and special in turn: `survivor Body 0 2` sets primary to variant 0 and secondary
                // to variant 2; numbers past the fourth are ignored.
                for (int i = 2; i < a.Length && i - 2 < slots.Length; i++)
                    slots[i - 2].SetBaseSkill(slots[i - 2].skillFamily.variants[int.Parse(a[i])].skillDef);
                hud.targetBody = player;
                StandInEngine.Tick();
                Console.WriteLine("spawned " + player.name);
                break;
            case "spawn":
                // Syntax `spawn <name> <team> <x> <z>`: the team is parsed ignoring case and the
                // body stands at height 0.
                var team = Enum.Parse<TeamIndex>(a[2], true);
                var pos = new Vector3(F(a[3]), 0f, F(a[4]));
                GameObject masterPrefab = MasterCatalog.FindMasterPrefab(a[1]);
                // With no master prefab of that name the body is spawned bare, found in the body
                // catalog or else under the Resources body path.
                if (!masterPrefab) CharacterMaster.StandInSpawn(BodyCatalog.FindBodyPrefab(a[1]) ?? Resources.Load<GameObject>("Prefabs/CharacterBodies/" + a[1]), team, pos, false);
                else
                {
                    var master = UnityEngine.Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
                    master.teamIndex = team;
                    master.SpawnBody(master.bodyPrefab, pos, Quaternion.identity);
                }
                StandInEngine.Tick();
                Console.WriteLine("spawned " + a[1]);
                break;
            case "hold":
            case "press":
                // `hold` takes every word but the first and last as buttons and the last as
                // seconds, so `hold skill1 sprint 2` holds two buttons for 2 s; `press` takes one
                // button for one tick.
                var held = a.Skip(1).Take(a[0] == "hold" ? a.Length - 2 : 1).ToList();
                held.ForEach(b => Push(b, true));
                if (a[0] == "hold") StandInEngine.Run(F(a[^1])); else StandInEngine.Tick();
                // Buttons are released only while the player still exists.
                if (player) held.ForEach(b => Push(b, false));
                break;
            case "give": player.inventory.GiveItem((ItemIndex)int.Parse(a[1])); break;
            // Enum.Parse takes the equipment's enum name, matched with case, or a number.
            case "equip": player.inventory.SetEquipmentIndex(Enum.Parse<EquipmentIndex>(a[1])); break;
            case "key": Input.PressKey(Enum.Parse<KeyCode>(a[1])); StandInEngine.Tick(); break;
            // Sets x and z of the move vector, with y 0.
            case "move": player.inputBank.moveVector = new Vector3(F(a[1]), 0f, F(a[2])); break;
            case "aim": player.inputBank.aimDirection = new Vector3(F(a[1]), F(a[2]), F(a[3])); break;
            case "wait": StandInEngine.Run(F(a[1])); break;
            case "scene": Stage.LoadScene(a[1]); break;
            case "status": Console.Write(Status()); break;
            case "quit": return false;
            default: Console.WriteLine("unknown command " + a[0]); break;
        }
        return true;
    }

    /// <summary>
    /// Builds a text snapshot: one scene line, then a block for each body in CharacterBody's
    /// instance list.
    /// </summary>
    public static string Status()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"scene {UnityEngine.SceneManagement.SceneManager.GetActiveScene().name}, time {Time.time:0.00}" + (hud.crosshairInstance ? ", crosshair " + hud.currentCrosshairPrefab.name : ""));
        foreach (var b in CharacterBody.readOnlyInstancesList)
        {
            var h = b.healthComponent;
            sb.AppendLine($"{b.name} team {b.teamComponent.teamIndex} at {b.transform.position} velocity {(b.characterMotor ? b.characterMotor.velocity : Vector3.zero)}" +
                $" health {h.health:0.#}/{h.fullHealth:0.#} shield {h.shield:0.#} barrier {h.barrier:0.#}{(h.alive ? "" : " DEAD")}{(h.isFrozen ? " FROZEN" : "")}");
            sb.AppendLine($"  attack speed {b.attackSpeed:0.####} move speed {b.moveSpeed:0.####} armor {b.armor:0.##} spread bloom {b.spreadBloomAngle:0.###}");
            sb.AppendLine("  buffs: " + string.Join(", ", b.activeBuffs.Select(kv => BuffCatalog.GetBuffDef(kv.Key).name + " x" + kv.Value +
                string.Concat(b.GetTimedBuffTimers(kv.Key).Take(1).Select(t => $" ({t:0.0}s)")))));
            // One entry per state machine, with - for a machine that has no state.
            sb.AppendLine("  states: " + string.Join(", ", b.GetComponents<EntityStateMachine>().Select(m => m.customName + "=" + (m.state?.GetType().Name ?? "-"))));
            if (b.skillLocator)
                sb.AppendLine("  skills: " + string.Join(", ", new[] { b.skillLocator.primary, b.skillLocator.secondary, b.skillLocator.utility, b.skillLocator.special }
                    .Where(s => s && s.skillDef).Select(s => s.skillDef.skillNameToken + " x" + s.stock)));
            var model = b.modelLocator ? b.modelLocator.modelTransform : null;
            var overlays = model ? model.GetComponent<CharacterModel>() : null;
            // Printed only for bodies whose model has a CharacterModel with at least one active
            // overlay.
            if (overlays && overlays.activeOverlays.Count > 0) sb.AppendLine("  overlays: " + string.Join(", ", overlays.activeOverlays));
        }
        return sb.ToString();
    }
}
