// Stand-in for the mod loader's generated hook events over the game's SceneDirector and CrosshairManager.
using System.Collections.Generic;
using UnityEngine;

namespace On.RoR2
{
    public static class SceneDirector
    {
        public delegate void orig_Start(global::RoR2.SceneDirector self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.SceneDirector self);
        static readonly List<hook_Start> start = new List<hook_Start>();
        public static event hook_Start Start { add => start.Add(value); remove => start.Remove(value); }

        internal static void InvokeStart(global::RoR2.SceneDirector self)
        {
            orig_Start call = s => s.StartCore();
            foreach (var hook in start.ToArray()) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }
    }
}

namespace On.RoR2.UI
{
    public static class CrosshairManager
    {
        public delegate void orig_UpdateCrosshair(global::RoR2.UI.CrosshairManager self, global::RoR2.CharacterBody body, Vector3 vector, Camera camera);
        public delegate void hook_UpdateCrosshair(orig_UpdateCrosshair orig, global::RoR2.UI.CrosshairManager self, global::RoR2.CharacterBody body, Vector3 vector, Camera camera);
        static readonly List<hook_UpdateCrosshair> update = new List<hook_UpdateCrosshair>();
        public static event hook_UpdateCrosshair UpdateCrosshair { add => update.Add(value); remove => update.Remove(value); }

        internal static void InvokeUpdateCrosshair(global::RoR2.UI.CrosshairManager self, global::RoR2.CharacterBody body, Vector3 vector, Camera camera)
        {
            orig_UpdateCrosshair call = (s, b, v, c) => s.UpdateCrosshairCore(b);
            foreach (var hook in update.ToArray()) { var inner = call; call = (s, b, v, c) => hook(inner, s, b, v, c); }
            call(self, body, vector, camera);
        }
    }
}
