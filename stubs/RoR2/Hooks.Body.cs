// Stand-in for the mod loader's generated hook events over the game's CharacterBody and CharacterModel.
using System.Collections.Generic;

namespace On.RoR2
{
    // Each hook wraps what was there before: the latest added runs outermost, `orig` is the rest of the chain.
    public static class CharacterBody
    {
        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        public delegate void orig_FixedUpdate(global::RoR2.CharacterBody self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.CharacterBody self);
        public delegate void orig_OnDeathStart(global::RoR2.CharacterBody self);
        public delegate void hook_OnDeathStart(orig_OnDeathStart orig, global::RoR2.CharacterBody self);
        public delegate void orig_RemoveBuff(global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType);
        public delegate void hook_RemoveBuff(orig_RemoveBuff orig, global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType);

        static readonly List<hook_RecalculateStats> recalculateStats = new List<hook_RecalculateStats>();
        static readonly List<hook_FixedUpdate> fixedUpdate = new List<hook_FixedUpdate>();
        static readonly List<hook_OnDeathStart> onDeathStart = new List<hook_OnDeathStart>();
        static readonly List<hook_RemoveBuff> removeBuff = new List<hook_RemoveBuff>();

        public static event hook_RecalculateStats RecalculateStats { add => recalculateStats.Add(value); remove => recalculateStats.Remove(value); }
        public static event hook_FixedUpdate FixedUpdate { add => fixedUpdate.Add(value); remove => fixedUpdate.Remove(value); }
        public static event hook_OnDeathStart OnDeathStart { add => onDeathStart.Add(value); remove => onDeathStart.Remove(value); }
        public static event hook_RemoveBuff RemoveBuff { add => removeBuff.Add(value); remove => removeBuff.Remove(value); }

        /// <summary>
        /// Hooks run only when the stubbed methods call these Invoke methods, while the mod loader
        /// patches the game method itself.
        /// </summary>
        internal static void InvokeRecalculateStats(global::RoR2.CharacterBody self)
        {
            orig_RecalculateStats call = s => s.RecalculateStatsCore();
            foreach (var hook in recalculateStats.ToArray()) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }

        internal static void InvokeFixedUpdate(global::RoR2.CharacterBody self)
        {
            orig_FixedUpdate call = s => s.FixedUpdateCore();
            foreach (var hook in fixedUpdate.ToArray()) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }

        internal static void InvokeOnDeathStart(global::RoR2.CharacterBody self)
        {
            orig_OnDeathStart call = s => s.OnDeathStartCore();
            foreach (var hook in onDeathStart.ToArray()) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }

        internal static void InvokeRemoveBuff(global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType)
        {
            orig_RemoveBuff call = (s, b) => s.RemoveBuffCore(b);
            foreach (var hook in removeBuff.ToArray()) { var inner = call; call = (s, b) => hook(inner, s, b); }
            call(self, buffType);
        }
    }

    public static class CharacterModel
    {
        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self);
        static readonly List<hook_UpdateOverlays> updateOverlays = new List<hook_UpdateOverlays>();
        public static event hook_UpdateOverlays UpdateOverlays { add => updateOverlays.Add(value); remove => updateOverlays.Remove(value); }

        internal static void InvokeUpdateOverlays(global::RoR2.CharacterModel self)
        {
            orig_UpdateOverlays call = s => s.UpdateOverlaysCore();
            foreach (var hook in updateOverlays.ToArray()) { var inner = call; call = s => hook(inner, s); }
            call(self);
        }
    }
}
