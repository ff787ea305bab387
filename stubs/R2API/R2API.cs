// Stand-in for the content API library: language tokens, prefab cloning, content registration, resource providers, unlockables, reflection helpers and messages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace R2API
{
    public static class LanguageAPI
    {
        public static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>();
        public static void Add(string token, string text) => Tokens[token] = text;
        /// <summary>Stand-in lookup: the text of a token, or the token itself.</summary>
        public static string GetString(string token) => token != null && Tokens.TryGetValue(token, out string s) ? s : token;
    }

    public static class PrefabAPI
    {
        public static readonly List<GameObject> NetworkPrefabs = new List<GameObject>();
        public static GameObject InstantiateClone(GameObject g, string nameToSet, bool registerNetwork = true)
        {
            GameObject clone = StandInEngine.ClonePrefab(g, nameToSet);
            if (registerNetwork) RegisterNetworkPrefab(clone);
            return clone;
        }
        public static void RegisterNetworkPrefab(GameObject g) { if (!NetworkPrefabs.Contains(g)) NetworkPrefabs.Add(g); }
    }

    /// <summary>Everything registered through the APIs below, handed to the game as one content pack when it loads content.</summary>
    internal class ModContent : IContentPackProvider
    {
        internal static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();
        internal static readonly List<SkillDef> Skills = new List<SkillDef>();
        internal static readonly List<SkillFamily> Families = new List<SkillFamily>();
        internal static readonly List<Type> States = new List<Type>();
        internal static readonly List<EffectDef> Effects = new List<EffectDef>();
        static ModContent() { ContentManager.collectContentPackProviders += add => add(new ModContent()); }
        internal static bool Add<T>(List<T> list, T item) { if (list.Contains(item)) return false; list.Add(item); return true; }

        public string identifier => "R2API";
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { args.ReportProgress(1f); yield break; }
        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            args.output.survivorDefs.Add(Survivors.ToArray());
            args.output.skillDefs.Add(Skills.ToArray());
            args.output.skillFamilies.Add(Families.ToArray());
            args.output.entityStateTypes.Add(States.ToArray());
            args.output.effectDefs.Add(Effects.ToArray());
            args.ReportProgress(1f);
            yield break;
        }
        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { args.ReportProgress(1f); yield break; }
    }

    public static class SurvivorAPI
    {
        public static bool AddSurvivor(SurvivorDef survivor) => ModContent.Add(ModContent.Survivors, survivor);
    }

    public static class LoadoutAPI
    {
        public static bool AddSkill(Type t) => ModContent.Add(ModContent.States, t);
        public static bool AddSkillDef(SkillDef s) => ModContent.Add(ModContent.Skills, s);
        public static bool AddSkillFamily(SkillFamily f) => ModContent.Add(ModContent.Families, f);

        public struct SkinDefInfo
        {
            public SkinDef[] BaseSkins;
            public Sprite Icon;
            public string NameToken, UnlockableName, Name;
            public GameObject RootObject;
            public CharacterModel.RendererInfo[] RendererInfos;
            public SkinDef.MeshReplacement[] MeshReplacements;
            public SkinDef.GameObjectActivation[] GameObjectActivations;
            public SkinDef.ProjectileGhostReplacement[] ProjectileGhostReplacements;
            public SkinDef.MinionSkinReplacement[] MinionSkinReplacements;
        }

        /// <summary>
        /// Only the name, name token, icon, unlockable name, root object, renderer infos and mesh
        /// replacements are copied; base skins, object activations and ghost and minion
        /// replacements are dropped, unlike R2API, which copies them.
        /// </summary>
        public static SkinDef CreateNewSkinDef(SkinDefInfo info)
        {
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = info.Name; skin.nameToken = info.NameToken; skin.icon = info.Icon; skin.unlockableName = info.UnlockableName;
            skin.rootObject = info.RootObject; skin.rendererInfos = info.RendererInfos; skin.meshReplacements = info.MeshReplacements;
            return skin;
        }
    }

    public class CustomBuff
    {
        public BuffDef BuffDef;
        public CustomBuff(BuffDef buffDef) { BuffDef = buffDef; }
    }

    public static class BuffAPI
    {
        /// <summary>The buff gets its catalog index at once; the game's buff catalog keeps it when content loads.</summary>
        public static BuffIndex Add(CustomBuff buff)
        {
            BuffDef def = buff.BuffDef;
            if (!def.iconSprite && def.iconPath != null) def.iconSprite = ResourcesAPI.Load<Sprite>(def.iconPath);
            return BuffCatalog.AddModdedBuff(def);
        }
    }

    public static class EffectAPI
    {
        /// <summary>
        /// Any prefab is taken, unlike R2API, which rejects one without an EffectComponent.
        /// </summary>
        public static bool AddEffect(GameObject effect) => ModContent.Add(ModContent.Effects, new EffectDef { prefab = effect });
    }

    public class AssetBundleResourcesProvider
    {
        public string ModPrefix; public AssetBundle Bundle;
        public AssetBundleResourcesProvider(string prefix, AssetBundle bundle) { ModPrefix = prefix; Bundle = bundle; }
    }

    public static class ResourcesAPI
    {
        static readonly Dictionary<string, AssetBundleResourcesProvider> providers = new Dictionary<string, AssetBundleResourcesProvider>();
        public static void AddProvider(AssetBundleResourcesProvider provider) => providers[provider.ModPrefix] = provider;
        /// <summary>Stand-in lookup: "PREFIX:path" through that prefix's bundle, anything else through the game's resources.</summary>
        public static T Load<T>(string path) where T : UnityEngine.Object
        {
            int colon = path.IndexOf(':');
            return colon > 0 && providers.TryGetValue(path.Substring(0, colon), out var p) ? p.Bundle.LoadAsset<T>(path.Substring(colon + 1)) : Resources.Load<T>(path);
        }
    }

    public class CustomSpriteProvider
    {
        /// <summary>
        /// The path is dropped, unlike R2API's provider, which keeps it.
        /// </summary>
        public CustomSpriteProvider(string path) { }
    }

    public static class UnlockablesAPI
    {
        public static readonly Dictionary<string, ModdedUnlockableAndAchievement<CustomSpriteProvider>> Unlockables = new Dictionary<string, ModdedUnlockableAndAchievement<CustomSpriteProvider>>();
        /// <summary>
        /// serverTracked is ignored, unlike R2API, where it marks the achievement as tracked by the
        /// server.
        /// </summary>
        public static void AddUnlockable<T>(bool serverTracked) where T : ModdedUnlockableAndAchievement<CustomSpriteProvider>, new()
        {
            var achievement = new T();
            Unlockables[achievement.UnlockableIdentifier] = achievement;
        }
        // The game installs the achievements when it loads its content, after every plugin's Awake.
        static UnlockablesAPI() { ContentManager.collectContentPackProviders += _ => { foreach (var a in Unlockables.Values) a.OnInstall(); }; }
    }

    public abstract class ModdedUnlockableAndAchievement<TSpriteProvider>
    {
        public abstract string AchievementIdentifier { get; }
        public abstract string UnlockableIdentifier { get; }
        public abstract string PrerequisiteUnlockableIdentifier { get; }
        public abstract string AchievementNameToken { get; }
        public abstract string AchievementDescToken { get; }
        public abstract string UnlockableNameToken { get; }
        protected abstract TSpriteProvider SpriteProvider { get; }
        public virtual void OnInstall() { }
        public virtual void OnUninstall() { }
        public virtual int LookUpRequiredBodyIndex() => -1;
        protected bool meetsBodyRequirement
        {
            get
            {
                int required = LookUpRequiredBodyIndex();
                CharacterBody player = CharacterBody.readOnlyInstancesList.FirstOrDefault(b => b.isPlayerControlled);
                return required == -1 || player && player.bodyIndex == required;
            }
        }
        public void Grant() => UnlockableCatalog.Grant(UnlockableIdentifier);
    }

    public static class ItemAPI { }
    public static class DifficultyAPI { }
}

namespace R2API.Utils
{
    [AttributeUsage(AttributeTargets.Class)]
    public class R2APISubmoduleDependency : Attribute
    {
        /// <summary>
        /// The names are ignored: every API here works whether or not it is requested, unlike
        /// R2API, whose calls into a submodule that was not requested fail.
        /// </summary>
        public R2APISubmoduleDependency(params string[] submoduleNames) { }
    }

    public enum CompatibilityLevel { EveryoneMustHaveMod }
    public enum VersionStrictness { EveryoneNeedSameModVersion }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
    public class NetworkCompatibility : Attribute
    {
        /// <summary>
        /// Both arguments are ignored; R2API uses them to check that connecting players have
        /// matching mods, and nothing here does.
        /// </summary>
        public NetworkCompatibility(CompatibilityLevel level, VersionStrictness strictness) { }
    }

    public static class Reflection
    {
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;

        static T Find<T>(object o, Func<Type, T> get, string name) where T : MemberInfo
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType) { T m = get(t); if (m != null) return m; }
            throw new MissingMemberException(o.GetType().FullName, name);
        }
        static FieldInfo Field(object o, string name) => Find(o, t => t.GetField(name, All), name);

        public static T GetFieldValue<T>(this object o, string fieldName) => (T)Field(o, fieldName).GetValue(o);
        public static void SetFieldValue<T>(this object o, string fieldName, T value) => Field(o, fieldName).SetValue(o, value);
        public static void SetPropertyValue<T>(this object o, string propName, T value) =>
            Find(o, t => t.GetProperty(propName, All) is PropertyInfo p && p.GetSetMethod(true) != null ? p : null, propName).GetSetMethod(true).Invoke(o, new object[] { value });
    }
}

namespace R2API.Networking
{
    public enum NetworkDestination { Clients = 1, Server = 2 }

    public static class NetworkingAPI
    {
        internal static readonly HashSet<Type> Registered = new HashSet<Type>();
        public static bool RegisterMessageType<T>() where T : INetMessage, new() => Registered.Add(typeof(T));
    }
}

namespace R2API.Networking.Interfaces
{
    public interface ISerializableObject
    {
        void Serialize(NetworkWriter writer);
        void Deserialize(NetworkReader reader);
    }

    public interface INetMessage : ISerializableObject
    {
        void OnReceived();
    }

    public static class NetMessageExtensions
    {
        /// <summary>Writes the message, reads it back into a new one and hands that to the destination's side: the server (NetworkServer.active true) or the clients (false).</summary>
        public static void Send(this INetMessage message, NetworkDestination destination)
        {
            if (!NetworkingAPI.Registered.Contains(message.GetType())) throw new InvalidOperationException("Message type not registered: " + message.GetType());
            var writer = new NetworkWriter();
            message.Serialize(writer);
            var received = (INetMessage)Activator.CreateInstance(message.GetType());
            received.Deserialize(new NetworkReader(writer));
            bool wasServer = NetworkServer.active;
            NetworkServer.active = destination == NetworkDestination.Server;
            try { received.OnReceived(); }
            finally { NetworkServer.active = wasServer; }
        }
    }
}
