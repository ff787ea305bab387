/*
 * Loads the mod's asset bundle, repairs its materials and prefabs, and gathers the survivor,
 * master, body, buffs, effects, entity states, skills, skill families and projectiles into one
 * static ContentPack. Init must run before the game collects content pack providers. It subscribes
 * AddCustomContent, which hands the game a fresh provider, and GenerateContentPackAsync later
 * copies the already filled static pack into the game's output. The crosshair is built first
 * because the body prefab takes its crosshairPrefab from laserCrosshair. The paired skill variants
 * of each family are linked to one another through retoolSkill.
 */
using BepInEx;
using EntityStates;
using EntityStates.Toolbot;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using MELTPlugin.States;
using RoR2.UI;
using System.Reflection;

namespace MELTPlugin
{
    /// <summary>
    /// Instances hold no state of their own, so every instance the game creates serves the same
    /// static contentPack.
    /// </summary>
    public class MELTContentPackProvider : RoR2.ContentManagement.IContentPackProvider
    {
        /// <summary>
        /// Filled once by Init and copied into the game's output by GenerateContentPackAsync;
        /// shared by every provider instance.
        /// </summary>
        internal static RoR2.ContentManagement.ContentPack contentPack = new RoR2.ContentManagement.ContentPack();
        public string identifier
        {
            get
            {
                return "MELTContentPack";
            }
        }

        public static RoR2.SurvivorDef survivorDefMELT;

        public static BuffDef buffDefHeat;
        public static BuffDef buffDefOverHeat;
        public static BuffDef buffDefFrost;

        public static GameObject laserCrosshair;
        public static GameObject laserTracerMain;
        public static GameObject laserParticles;
        public static GameObject laserImpactParticles;
        public static GameObject ventBlast;

        public static GameObject implosiveCanister;
        public static GameObject explosiveCanister;

        public static SkillFamily skillFamilyMELTPrimary;
        public static SkillDef skillWelder;
        public static SkillDef skillLaser;

        public static SkillFamily skillFamilyMELTSecondary;
        public static SkillDef skillBlast;
        public static SkillDef skillCrush;

        public static SkillFamily skillFamilyMELTUtility;
        public static SkillDef skillVent;
        public static SkillDef skillOverdrive;

        public static SkillFamily skillFamilyMELTSpecial;
        public static SkillDef skillRetool;

        public static SkinDef skinDefault;
        public static SkinDef skinMastery;

        public static void Init()
        {
            // The handler only registers a provider; contentPack must be filled by the rest of
            // Init before GenerateContentPackAsync copies it.
            RoR2.ContentManagement.ContentManager.collectContentPackProviders += AddCustomContent;

            // The bundle path is the loaded DLL's path with the file name "MELTPlugin.dll"
            // replaced by "melt", so the bundle file must sit beside the DLL and the DLL must keep
            // that name for the replacement to match.
            AssetBundle bundle = AssetBundle.LoadFromFile(System.Reflection.Assembly.GetExecutingAssembly().Location.Replace("MELTPlugin.dll", "melt"));
            // Must run before the body setup below reads laserCrosshair; if building fails, the
            // body gets a null crosshairPrefab.
            CreateCrosshair();

            // The three materials get the same treatment: their shader is swapped to hgstandard,
            // then the texture found under _BumpMap is assigned to the _NormalTex property.
            Shader shader = Resources.Load<Shader>("Shaders/Deferred/hgstandard");
            Material weldMaterial = bundle.LoadAsset<Material>("matWELDBody");
            weldMaterial.shader = shader;
            weldMaterial.SetTexture("_NormalTex", weldMaterial.GetTexture("_BumpMap"));
            Material explosiveMaterial = bundle.LoadAsset<Material>("matExplosiveCanister");
            explosiveMaterial.shader = shader;
            explosiveMaterial.SetTexture("_NormalTex", explosiveMaterial.GetTexture("_BumpMap"));
            Material implosiveMaterial = bundle.LoadAsset<Material>("matImplosiveCanister");
            implosiveMaterial.shader = shader;
            implosiveMaterial.SetTexture("_NormalTex", implosiveMaterial.GetTexture("_BumpMap"));

            survivorDefMELT = bundle.LoadAsset<RoR2.SurvivorDef>("survivorMELT");
            survivorDefMELT.primaryColor = new Color32(35, 27, 197, 255);

            contentPack.survivorDefs.Add(new RoR2.SurvivorDef[] { survivorDefMELT });
            Debug.Log("[MELTPlugin]: Found survivorMELT");

            var melt = bundle.LoadAsset<GameObject>("MELTMaster");
            // A NetworkIdentity is added when the prefab lacks one, because
            // ClientScene.RegisterPrefab needs it to spawn the prefab over the network. The body
            // prefab below gets the same treatment.
            if (!melt.GetComponent<NetworkIdentity>())
            {
                melt.AddComponent<NetworkIdentity>();
            }
            ClientScene.RegisterPrefab(melt);
            contentPack.masterPrefabs.Add(new GameObject[] { melt });

            Debug.Log("[MELTPlugin]: Found MELTMaster");

            var bodyMELT = bundle.LoadAsset<GameObject>("MELTBody");
            var body = bodyMELT.GetComponent<CharacterBody>();
            // The spawn pod and crosshair are set on the loaded prefab asset itself, so every
            // spawned body inherits them.
            body.preferredPodPrefab = Resources.Load<GameObject>("prefabs/networkedobjects/RoboCratePod");
            body.crosshairPrefab = laserCrosshair;
            if (!bodyMELT.GetComponent<NetworkIdentity>())
            {
                bodyMELT.AddComponent<NetworkIdentity>();
            }
            ClientScene.RegisterPrefab(bodyMELT);
            contentPack.bodyPrefabs.Add(new GameObject[] { bodyMELT });

            Debug.Log("[MELTPlugin]: Found MELTBody");

            buffDefHeat = bundle.LoadAsset<BuffDef>("HeatBuffDef");
            buffDefOverHeat = bundle.LoadAsset<BuffDef>("OverheatBuffDeff");
            buffDefFrost = bundle.LoadAsset<BuffDef>("FrostBuffDef");
            // MelTWelder counts stacks of buffDefHeat and checks for buffDefOverHeat.
            contentPack.buffDefs.Add(new RoR2.BuffDef[] { buffDefHeat, buffDefOverHeat, buffDefFrost });

            laserTracerMain = bundle.LoadAsset<GameObject>("CryoCutTracer");
            ClientScene.RegisterPrefab(laserTracerMain);
            // Each EffectDef wraps a prefab that is also registered for networking. Only the
            // tracer and the vent blast are added as effects.
            RoR2.EffectDef fx = new RoR2.EffectDef();
            fx.prefab = laserTracerMain;

            ventBlast = bundle.LoadAsset<GameObject>("VentBlast");
            ClientScene.RegisterPrefab(ventBlast);
            RoR2.EffectDef fx2 = new RoR2.EffectDef();
            fx2.prefab = ventBlast;

            contentPack.effectDefs.Add(new RoR2.EffectDef[] { fx, fx2 });

            // Each state class is listed so the game knows the type and can refer to it when
            // skills switch states.
            contentPack.entityStateTypes.Add(new System.Type[] { typeof(MelTWelder), typeof(MelTLaser), typeof(MelTExplosiveGrenade), typeof(MelTImplosiveGrenade), typeof(MelTDashVent), typeof(MELTVentJump),
                typeof(MelTDashOverclock), typeof(MelTRetool) });

            skillFamilyMELTPrimary = bundle.LoadAsset<SkillFamily>("MELTPrimaryFamily");

            skillFamilyMELTSecondary = bundle.LoadAsset<SkillFamily>("MELTSecondaryFamily");

            skillFamilyMELTUtility = bundle.LoadAsset<SkillFamily>("MELTUtilityFamily");

            skillFamilyMELTSpecial = bundle.LoadAsset<SkillFamily>("MELTSpecialFamily");

            contentPack.skillFamilies.Add(new SkillFamily[] { skillFamilyMELTPrimary, skillFamilyMELTSecondary, skillFamilyMELTUtility, skillFamilyMELTSpecial });

            // Variants are taken by position. In the primary family, 0 is the welder and 1 is the
            // laser. Each must be a PairedSkillDef asset, or the as cast yields null and the
            // retoolSkill assignment throws. Both links are set, so retooling from either skill
            // reaches the other.
            skillWelder = skillFamilyMELTPrimary.variants[0].skillDef;
            skillLaser = skillFamilyMELTPrimary.variants[1].skillDef;
            (skillWelder as PairedSkillDef).retoolSkill = skillLaser;
            (skillLaser as PairedSkillDef).retoolSkill = skillWelder;

            // In this family the order is crush at 0 and blast at 1, the reverse of the field
            // order above.
            skillCrush = skillFamilyMELTSecondary.variants[0].skillDef;
            skillBlast = skillFamilyMELTSecondary.variants[1].skillDef;
            (skillCrush as PairedSkillDef).retoolSkill = skillBlast;
            (skillBlast as PairedSkillDef).retoolSkill = skillCrush;

            // In this family, 0 is overdrive and 1 is vent.
            skillOverdrive = skillFamilyMELTUtility.variants[0].skillDef;
            skillVent = skillFamilyMELTUtility.variants[1].skillDef;
            (skillOverdrive as PairedSkillDef).retoolSkill = skillVent;
            (skillVent as PairedSkillDef).retoolSkill = skillOverdrive;

            // Only the first variant of the special family is used.
            skillRetool = skillFamilyMELTSpecial.variants[0].skillDef;

            contentPack.skillDefs.Add(new RoR2.Skills.SkillDef[] { skillWelder, skillLaser, skillBlast, skillCrush, skillVent, skillOverdrive, skillRetool});

            // Both canisters are registered for networked spawning and listed as projectile
            // prefabs.
            explosiveCanister = bundle.LoadAsset<GameObject>("ExplosiveCanister");
            ClientScene.RegisterPrefab(explosiveCanister);
            implosiveCanister = bundle.LoadAsset<GameObject>("ImplosiveCanister");
            ClientScene.RegisterPrefab(implosiveCanister);
            contentPack.projectilePrefabs.Add(new GameObject[] { explosiveCanister, implosiveCanister });
        }
        /// <summary>
        /// This function...
        ///  ...builds the laserCrosshair's prefab...
        /// </summary>
        public static void CreateCrosshair()
        {
            // Any exception is logged with its message only and leaves laserCrosshair unset.
            try
            {
                // Instantiate the standard crosshair prefab as a base
                var baseCopy = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("prefabs/crosshair/StandardCrosshair"));

                // Child 3 of the standard crosshair is removed, and later child 2 as well;
                // children 0 and 1 are kept as the spread sprites. Both go with DestroyImmediate,
                // since the clone below is made in the same frame.
                UnityEngine.Object.DestroyImmediate(baseCopy.transform.GetChild(3).gameObject);
                // The root is scaled to 1.15 and turned 90 degrees around z, with its pivot
                // centred so it turns in place.
                RectTransform ringTransform = baseCopy.transform as RectTransform;
                ringTransform.pivot = new Vector2(0.5f, 0.5f);
                ringTransform.localScale = new Vector3(1.15f, 1.15f, 1.15f);
                ringTransform.rotation = Quaternion.identity;
                ringTransform.Rotate(new Vector3(0, 0, 90));

                // Add our own image component and set the sprite to the Captain's sprite
                UnityEngine.Object.DestroyImmediate(baseCopy.GetComponent<RawImage>());
                baseCopy.AddComponent<MELTGlobalTimeRotator>();

                // The Captain crosshair is instantiated only to borrow a sprite: the first skill
                // stock display's target, then its child 1 Image. The sprite is cloned and the
                // temporary copy destroyed.
                var supplyCopy = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("prefabs/crosshair/CaptainSupplyDropCrosshair"));
                var supplyImage = UnityEngine.Object.Instantiate(supplyCopy.GetComponent<RoR2.UI.CrosshairController>().skillStockSpriteDisplays[0].target.transform.GetChild(1).gameObject.GetComponent<Image>().sprite);
                UnityEngine.Object.Destroy(supplyCopy);
                baseCopy.AddComponent<Image>();
                baseCopy.GetComponent<Image>().sprite = supplyImage;
                baseCopy.GetComponent<Image>().preserveAspect = true;
                // A cloned material keeps changes to this image from touching the shared default
                // UI material.
                baseCopy.GetComponent<Image>().material = UnityEngine.Object.Instantiate<Material>(Graphic.defaultGraphicMaterial);

                // Change the spreadAngle value for the crosshair controller
                CrosshairController controller = baseCopy.GetComponent<CrosshairController>();
                controller.maxSpreadAngle = 1f;

                // Edit sprite positions
                CrosshairController.SpritePosition[] newPositions = new CrosshairController.SpritePosition[2];

                // Children 0 and 1 are the two spread sprites. Each is scaled to 2 and turned 90
                // degrees. At zero spread they sit at y = -15 and y = +15, and at full spread they
                // sit at -66.8 and +66.8, mirrored about the centre with x fixed at -0.2.
                RectTransform rectUpImage = baseCopy.transform.GetChild(0).gameObject.GetComponent<RectTransform>();
                rectUpImage.pivot = new Vector2(0.5f, 0.5f);
                rectUpImage.localScale = new Vector3(2, 2, 2);
                rectUpImage.localRotation = Quaternion.identity;
                rectUpImage.Rotate(new Vector3(0, 0, 90));
                newPositions[0] = new CrosshairController.SpritePosition
                {
                    target = rectUpImage,
                    zeroPosition = new Vector3(-.2f, -15f, 0),
                    onePosition = new Vector3(-.2f, -66.8f, 0)
                };

                RectTransform rectDownImage = baseCopy.transform.GetChild(1).gameObject.GetComponent<RectTransform>();
                rectDownImage.pivot = new Vector2(0.5f, 0.5f);
                rectDownImage.localScale = new Vector3(2, 2, 2);
                rectDownImage.localRotation = Quaternion.identity;
                rectDownImage.Rotate(new Vector3(0, 0, 90));
                newPositions[1] = new CrosshairController.SpritePosition
                {
                    target = rectDownImage,
                    zeroPosition = new Vector3(-.2f, 15f, 0),
                    onePosition = new Vector3(-.2f, 66.8f, 0)
                };
                // Replacing the whole array means the controller moves only these two sprites.
                controller.spriteSpreadPositions = newPositions;

                //destroy the stock that we don't want

                UnityEngine.Object.DestroyImmediate(baseCopy.transform.GetChild(2).gameObject);

                // Passing false clones the crosshair without network registration. The clone
                // becomes the persistent prefab, so the working copy can be destroyed afterwards.
                laserCrosshair = PrefabAPI.InstantiateClone(baseCopy, "MELTCrosshairDisplay", false);

                UnityEngine.Object.Destroy(baseCopy);

                // This uses Unity's null check, which also catches a destroyed object.
                if (!laserCrosshair)
                {
                    Debug.LogWarning("MELTPlugin - Could not build laserCrosshair Prefab");
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("MELTPlugin - Error building crosshair: " + e.Message);
            }
        }
        /// <summary>
        /// Called by the content manager during collection; the new instance serves the static
        /// pack.
        /// </summary>
        private static void AddCustomContent(RoR2.ContentManagement.ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(new MELTContentPackProvider());
        }
        /// <summary>
        /// No finalisation work; progress is reported complete at once.
        /// </summary>
        public System.Collections.IEnumerator FinalizeAsync(RoR2.ContentManagement.FinalizeAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }

        public System.Collections.IEnumerator GenerateContentPackAsync(RoR2.ContentManagement.GetContentPackAsyncArgs args)
        {
            // Copies everything Init put in the static pack into the game's output pack.
            RoR2.ContentManagement.ContentPack.Copy(contentPack, args.output);

            args.ReportProgress(1f);
            yield break;
        }

        /// <summary>
        /// Nothing is loaded here, because Init has already done all loading.
        /// </summary>
        public System.Collections.IEnumerator LoadStaticContentAsync(RoR2.ContentManagement.LoadStaticContentAsyncArgs args)
        {
            args.ReportProgress(1f);
            yield break;
        }
    }
}
