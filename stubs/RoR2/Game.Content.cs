// Stand-in for the game's content loading and catalogs: content packs and providers, buffs, survivors, bodies, masters, effects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Only this member is declared, so any other index is a bare number; the game's BuffIndex has
    /// no named buffs either.
    /// </summary>
    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public string iconPath;
        public Sprite iconSprite;
        public bool canStack, isDebuff;
    }

    public static class BuffCatalog
    {
        static readonly List<BuffDef> defs = new List<BuffDef>();
        // The game's own buffs come first, so fixed indices (1, 3, 32) mean the same buff every run.
        public static readonly BuffIndex armorBoost = (BuffIndex)1, slowed = (BuffIndex)4, crippled = (BuffIndex)5, burning = (BuffIndex)6;
        const int gameBuffCount = 40;

        static BuffCatalog()
        {
            for (int i = 0; i < gameBuffCount; i++)
            {
                var def = ScriptableObject.CreateInstance<BuffDef>();
                def.name = i == 1 ? "ArmorBoost" : i == 3 ? "SpawnBuff" : i == 4 ? "Slowed" : i == 5 ? "Crippled" : i == 6 ? "Burning" : i == 32 ? "RecoveryBuff" : "GameBuff" + i;
                def.isDebuff = i >= 4 && i <= 6;
                AddModdedBuff(def);
            }
        }

        public static BuffDef GetBuffDef(BuffIndex index) => index >= 0 && (int)index < defs.Count ? defs[(int)index] : null;
        public static BuffIndex FindBuffIndex(string name) { int i = defs.FindIndex(d => d && d.name == name); return (BuffIndex)i; }

        // Stand-in entry: catalogues a buff at once and gives it its index (a buff already catalogued keeps its index).
        public static BuffIndex AddModdedBuff(BuffDef def)
        {
            if (!def) return BuffIndex.None;
            if (GetBuffDef(def.buffIndex) == def) return def.buffIndex;
            def.buffIndex = (BuffIndex)defs.Count;
            defs.Add(def);
            return def.buffIndex;
        }

        internal static void StandInLoad(ContentPack all) { foreach (var def in all.buffDefs) AddModdedBuff(def); }
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public string unlockableName, descriptionToken, outroFlavorToken;
        public int survivorIndex = -1;
    }

    public static class SurvivorCatalog
    {
        static readonly List<SurvivorDef> defs = new List<SurvivorDef>();
        public static IReadOnlyList<SurvivorDef> allSurvivorDefs => defs;
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => defs.Find(d => d.bodyPrefab == body);

        internal static void StandInLoad(ContentPack all)
        {
            defs.Clear();
            foreach (var def in all.survivorDefs) if (def) { def.survivorIndex = defs.Count; defs.Add(def); }
        }
    }

    public static class BodyCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        public static event Action<List<GameObject>> getAdditionalEntries;
        public static GameObject GetBodyPrefab(int index) => index >= 0 && index < prefabs.Count ? prefabs[index] : null;
        public static int FindBodyIndex(string name) => prefabs.FindIndex(p => p && p.name == name);
        public static GameObject FindBodyPrefab(string name) => GetBodyPrefab(FindBodyIndex(name));

        internal static void StandInLoad(ContentPack all)
        {
            var list = new List<GameObject>(all.bodyPrefabs);
            getAdditionalEntries?.Invoke(list);
            prefabs.Clear();
            foreach (var p in list)
            {
                if (!p || prefabs.Contains(p)) continue;
                var body = p.GetComponent<CharacterBody>();
                if (body) body.bodyIndex = prefabs.Count;
                prefabs.Add(p);
            }
        }
    }

    public static class MasterCatalog
    {
        static readonly List<GameObject> prefabs = new List<GameObject>();
        public static event Action<List<GameObject>> getAdditionalEntries;
        public static GameObject FindMasterPrefab(string name) => prefabs.Find(p => p && p.name == name);

        internal static void StandInLoad(ContentPack all)
        {
            var list = new List<GameObject>(all.masterPrefabs);
            getAdditionalEntries?.Invoke(list);
            prefabs.Clear();
            foreach (var p in list) if (p && !prefabs.Contains(p)) prefabs.Add(p);
        }
    }

    public enum EffectIndex { Invalid = -1 }

    public class EffectDef
    {
        public GameObject prefab;
    }
}

namespace RoR2.ContentManagement
{
    // A content pack's list of one kind of asset.
    public class ContentList<T> : List<T>
    {
        public void Add(T[] items) { if (items != null) AddRange(items); }
    }

    public class ContentPack
    {
        public ContentList<SurvivorDef> survivorDefs = new ContentList<SurvivorDef>();
        public ContentList<GameObject> bodyPrefabs = new ContentList<GameObject>();
        public ContentList<GameObject> masterPrefabs = new ContentList<GameObject>();
        public ContentList<GameObject> projectilePrefabs = new ContentList<GameObject>();
        public ContentList<BuffDef> buffDefs = new ContentList<BuffDef>();
        public ContentList<EffectDef> effectDefs = new ContentList<EffectDef>();
        public ContentList<Type> entityStateTypes = new ContentList<Type>();
        public ContentList<SkillFamily> skillFamilies = new ContentList<SkillFamily>();
        public ContentList<SkillDef> skillDefs = new ContentList<SkillDef>();

        public static void Copy(ContentPack src, ContentPack dst) { dst.Clear(); dst.AddFrom(src); }

        internal void Clear() { foreach (var f in Lists) ((IList)f.GetValue(this)).Clear(); }
        internal void AddFrom(ContentPack src) { foreach (var f in Lists) { var to = (IList)f.GetValue(this); foreach (var x in (IList)f.GetValue(src)) to.Add(x); } }
        static IEnumerable<FieldInfo> Lists { get { foreach (var f in typeof(ContentPack).GetFields()) if (typeof(IList).IsAssignableFrom(f.FieldType)) yield return f; } }
    }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ProgressArgs
    {
        public float progress { get; private set; }
        public void ReportProgress(float value) => progress = value;
    }
    public class LoadStaticContentAsyncArgs : ProgressArgs { }
    public class GetContentPackAsyncArgs : ProgressArgs { public ContentPack output = new ContentPack(); }
    public class FinalizeAsyncArgs : ProgressArgs { }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        // Stand-in: what the last load did, provider by provider.
        public class LoadedProvider
        {
            public IContentPackProvider provider;
            public ContentPack pack;
            public float staticProgress, generateProgress, finalizeProgress;
        }
        public static readonly List<LoadedProvider> loadedProviders = new List<LoadedProvider>();

        // Stand-in entry: collects the providers, runs each one's three steps to the end, and fills every catalog.
        // A catalog takes part by having `static void StandInLoad(ContentPack all)` (any visibility) in this assembly.
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => { if (p != null) providers.Add(p); });
            loadedProviders.Clear();
            var all = new ContentPack();
            foreach (var p in providers)
            {
                var loaded = new LoadedProvider { provider = p };
                var s = new LoadStaticContentAsyncArgs(); Drive(p.LoadStaticContentAsync(s));
                var g = new GetContentPackAsyncArgs(); Drive(p.GenerateContentPackAsync(g));
                var f = new FinalizeAsyncArgs(); Drive(p.FinalizeAsync(f));
                loaded.pack = g.output;
                loaded.staticProgress = s.progress; loaded.generateProgress = g.progress; loaded.finalizeProgress = f.progress;
                loadedProviders.Add(loaded);
                all.AddFrom(g.output);
                Debug.Log("Content pack " + p.identifier + ": " + g.output.bodyPrefabs.Count + " bodies, " + g.output.survivorDefs.Count + " survivors, " + g.output.buffDefs.Count + " buffs, "
                    + g.output.skillDefs.Count + " skills, " + g.output.entityStateTypes.Count + " states");
            }
            foreach (var t in typeof(ContentManager).Assembly.GetTypes())
                t.GetMethod("StandInLoad", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(ContentPack) }, null)?.Invoke(null, new object[] { all });
        }

        static void Drive(IEnumerator e)
        {
            if (e == null) return;
            while (e.MoveNext()) if (e.Current is IEnumerator inner) Drive(inner);
        }
    }
}
