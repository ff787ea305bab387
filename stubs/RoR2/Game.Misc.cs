// Stand-in for the game's models, skins, effects, sounds, layers and small helpers (kept as state; sounds and effects are logged).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public Renderer renderer;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public bool autoPopulateLightInfos;
        public int invisibilityCount;
        public List<TemporaryOverlay> temporaryOverlays = new List<TemporaryOverlay>();
        public ItemDisplayRuleSet itemDisplayRuleSet;
        SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public readonly List<string> activeOverlays = new List<string>();   // stand-in: the overlays shown now

        public void Start() { if (!body) body = GetComponentInParent<CharacterBody>(); }

        void Update() => UpdateOverlays();

        public void UpdateOverlays() => On.RoR2.CharacterModel.InvokeUpdateOverlays(this);

        /// <summary>
        /// Fills activeOverlays with the names of the states that show an overlay (shield, barrier,
        /// frozen) and draws nothing, unlike the game, which puts overlay materials on the model's
        /// renderers.
        /// </summary>
        internal void UpdateOverlaysCore()
        {
            activeOverlays.Clear();
            var hc = body ? body.healthComponent : null;
            if (!hc) return;
            if (hc.shield > 0f) activeOverlays.Add("Shield");
            if (hc.barrier > 0f) activeOverlays.Add("Barrier");
            if (hc.isFrozen) activeOverlays.Add("Frozen");
        }
    }

    public class TemporaryOverlay : MonoBehaviour { }

    public class ItemDisplayRuleSet : ScriptableObject { }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    public class SkinDef : ScriptableObject
    {
        public struct MinionSkinReplacement { }
        public struct ProjectileGhostReplacement { }
        public struct GameObjectActivation { }
        public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }

        public Sprite icon;
        public string nameToken, unlockableName;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
    }

    public class FootstepHandler : MonoBehaviour
    {
        public GameObject footstepDustPrefab;
        public string baseFootstepString, sprintFootstepOverrideString;
        public bool enableFootstepDust;
    }

    public class CharacterCameraParams : ScriptableObject { }

    public class CameraTargetParams : MonoBehaviour
    {
        public enum AimType { Standard }
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public AimType aimMode;
        public Vector2 recoil;
        public Vector3 idealLocalCameraPos;
        public bool dontRaycastToPivot;
    }

    public class SfxLocator : MonoBehaviour
    {
        public string deathSound, barkSound, openSound, landingSound, fallDamageSound, aliveLoopStart, aliveLoopStop;
    }

    public class AimAnimator : MonoBehaviour
    {
        public InputBankTest inputBank;
        public CharacterDirection directionComponent;
        public float pitchRangeMax, pitchRangeMin, yawRangeMin, yawRangeMax, pitchGiveupRange, yawGiveupRange, giveupDuration;
    }

    public class RagdollController : MonoBehaviour
    {
        public Transform[] bones = new Transform[0];
    }

    public enum HullClassification { Human }

    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public GameObject rootObject;
    }

    public static class EffectManager
    {
        // Stand-in: names of the effects spawned, oldest first (the last 500).
        public static readonly List<string> spawnedEffects = new List<string>();

        /// <summary>
        /// The transmit argument is ignored and the effect is only created locally, unlike the
        /// game, which with transmit set also sends the effect to the other networked players.
        /// </summary>
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            effectData = effectData ?? new EffectData();
            Record(spawnedEffects, effectPrefab ? effectPrefab.name : "(none)", "effect", "at " + effectData.origin);
            if (!effectPrefab) return;
            var go = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            var component = go.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData;
                if (component.applyScale) go.transform.localScale = Vector3.one * effectData.scale;
            }
        }

        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj) return;
            Vector3 position = obj.transform.position;
            var locator = obj.GetComponent<ModelLocator>();
            var childLocator = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            var muzzle = childLocator ? childLocator.FindChild(muzzleName) : null;
            if (muzzle) position = muzzle.position;
            SpawnEffect(effectPrefab, new EffectData { origin = position, rootObject = obj }, transmit);
        }

        internal static void Record(List<string> list, string what, string kind, string detail)
        {
            list.Add(what);
            if (list.Count > 500) list.RemoveAt(0);
            Console.WriteLine("[" + kind + "] " + what + " " + detail);
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform;
        public EffectIndex effectIndex = EffectIndex.Invalid;
        public string soundName;
        public EffectData effectData;   // stand-in: the data it was spawned with

        void Start() { if (!string.IsNullOrEmpty(soundName)) Util.PlaySound(soundName, gameObject); }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Low, Medium, Always }
        public VFXPriority vfxPriority;
    }

    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        public float age;
        void FixedUpdate() { age += Time.fixedDeltaTime; if (age >= duration) Destroy(gameObject); }
    }

    public class DetachParticleOnDestroyAndEndEmission : MonoBehaviour
    {
        public ParticleSystem particleSystem;
    }

    public static class Util
    {
        public static System.Random rng = new System.Random(1);
        // Stand-in: sounds played, oldest first (the last 500).
        public static readonly List<string> playedSounds = new List<string>();

        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            if (string.IsNullOrEmpty(soundString)) return 0;
            EffectManager.Record(playedSounds, soundString, "sound", "on " + (gameObject ? gameObject.name : "(none)"));
            return 1;
        }

        /// <summary>
        /// The playback rate and the attack speed are ignored here, so the sound is only recorded,
        /// unlike the game, which passes these values to the sound engine to speed the sound up.
        /// </summary>
        public static uint PlayScaledSound(string soundString, GameObject gameObject, float playbackRate) => PlaySound(soundString, gameObject);
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeedStat) => PlaySound(soundString, gameObject);

        /// <summary>
        /// The master is ignored, so luck never changes the roll, unlike the game, which rerolls by
        /// the master's luck, and the roll comes from a generator with a fixed seed.
        /// </summary>
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster = null)
            => percentChance >= 100f || (percentChance > 0f && rng.NextDouble() * 100.0 < percentChance);

        // Turns the direction by a random spread angle between min and max (degrees) plus the bonus yaw and pitch.
        public static Vector3 ApplySpread(Vector3 aimDirection, float minSpread, float maxSpread, float spreadYawScale, float spreadPitchScale, float bonusYaw = 0f, float bonusPitch = 0f)
        {
            double spread = minSpread + rng.NextDouble() * (maxSpread - minSpread), around = rng.NextDouble() * 2 * Math.PI;
            double yaw = spread * Math.Cos(around) * spreadYawScale + bonusYaw, pitch = spread * Math.Sin(around) * spreadPitchScale + bonusPitch;
            var d = aimDirection.normalized;
            double y0 = Math.Atan2(d.x, d.z), p0 = Math.Asin(Math.Max(-1.0, Math.Min(1.0, d.y)));
            double y1 = y0 + yaw * Math.PI / 180, p1 = p0 + pitch * Math.PI / 180;
            return new Vector3((float)(Math.Cos(p1) * Math.Sin(y1)), (float)Math.Sin(p1), (float)(Math.Cos(p1) * Math.Cos(y1)));
        }

        public static Vector2 Vector3XZToVector2XY(Vector3 v) => new Vector2(v.x, v.z);

        public static CharacterBody HurtBoxColliderToBody(Collider collider)
        {
            var hurtBox = collider ? collider.GetComponent<HurtBox>() : null;
            return hurtBox && hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
        }
    }

    public class LayerIndex
    {
        public readonly int intVal;
        public int mask => 1 << intVal;
        LayerIndex(int layer) { intVal = layer; }
        public static readonly LayerIndex defaultLayer = new LayerIndex(0), entityPrecise = new LayerIndex(10), world = new LayerIndex(11), ragdoll = new LayerIndex(13);
    }
}

namespace HG
{
    public static class CollectionPool<T, TCollection> where TCollection : ICollection<T>, new()
    {
        /// <summary>
        /// Always gives a new collection, unlike the real pool, which hands back collections
        /// returned to it earlier.
        /// </summary>
        public static TCollection RentCollection() => new TCollection();
    }
}
