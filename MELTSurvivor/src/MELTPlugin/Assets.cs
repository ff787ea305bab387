/*
 * Loads the embedded asset bundle once and registers it with ResourcesAPI under the "@MELT"
 * prefix. It then fills the static sprite and texture fields from that bundle by asset name.
 */
using BepInEx;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using EntityStates;
using System.Reflection;
using RoR2.Skills;
using RoR2.Projectile;

namespace MELTPlugin
{
    public static class Assets
    {
        public static AssetBundle MainAssetBundle = null;
        public static AssetBundleResourcesProvider Provider;

        
        public static Sprite iconPassive;
        public static Sprite iconPrimary1;
        public static Sprite iconPrimary2;
        public static Sprite iconSecondary;
        public static Sprite iconSecondary2;
        public static Sprite iconUtility;
        public static Sprite iconUtility2;
        public static Sprite iconSpecial;
        public static Sprite iconScepterSpecial;

        public static Sprite iconSkinDefault;
        public static Sprite iconSkinScorched;
        public static Sprite iconSkinTest;
        public static Sprite iconSkinNaked;
        public static Sprite iconSkinArmored;

        public static Texture iconMELTCharacter;

        public static void PopulateAssets()
        {
            // The bundle is loaded only while MainAssetBundle is null, so a second call reuses it
            // and does not register another provider. The icon lookups below still run on every
            // call.
            if (MainAssetBundle == null)
            {
                using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MELTSurvivor.meltbundle"))
                {
                    MainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                    // Registering "@MELT" lets paths such as the achievement sprites'
                    // "@MELT:Assets/..." resolve into this bundle.
                    ResourcesAPI.AddProvider(new AssetBundleResourcesProvider("@MELT", MainAssetBundle));
                }
            }

            // LoadAsset looks up by asset name; a name missing from the bundle leaves that field
            // null rather than throwing.
            iconPassive = MELTPlugin.Assets.MainAssetBundle.LoadAsset<Sprite>("texMELTFactoryLemon");

            iconPrimary1 = MainAssetBundle.LoadAsset<Sprite>("texMELTMelt");
            iconPrimary2 = MainAssetBundle.LoadAsset<Sprite>("texMELTCryoCut");
            iconSecondary = MainAssetBundle.LoadAsset<Sprite>("texMELTBlastCan");
            iconSecondary2 = MainAssetBundle.LoadAsset<Sprite>("texMELTSuccCan");
            iconUtility = MainAssetBundle.LoadAsset<Sprite>("texMELTOverclock");
            iconUtility2 = MainAssetBundle.LoadAsset<Sprite>("texMELTVent");
            iconSpecial = MainAssetBundle.LoadAsset<Sprite>("texMELTRetool");
            iconScepterSpecial = MainAssetBundle.LoadAsset<Sprite>("texMELTRetoolScepter");

            iconSkinDefault = MELTPlugin.Assets.MainAssetBundle.LoadAsset<Sprite>("texMELTSkinDefault");
            iconSkinScorched = MELTPlugin.Assets.MainAssetBundle.LoadAsset<Sprite>("texMELTSkinScorched");
            iconSkinTest = MELTPlugin.Assets.MainAssetBundle.LoadAsset<Sprite>("texMELTSkinTest");
            iconSkinNaked = MELTPlugin.Assets.MainAssetBundle.LoadAsset<Sprite>("texMELTSkinNaked");
            iconSkinArmored = MELTPlugin.Assets.MainAssetBundle.LoadAsset<Sprite>("texMELTSkinArmored");

            // The portrait is loaded as a Texture, unlike the other icons, which are loaded as
            // Sprites.
            iconMELTCharacter = MainAssetBundle.LoadAsset<Texture>("texMELTPortrait2");
        }
    }
}
