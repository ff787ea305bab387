// Stand-in for the Sivelos item mod: its plugin and its Null Seed item (item index 1003).
using BepInEx;
using RoR2;

namespace SivsItemsRoR2
{
    [BepInPlugin("com.Sivelos.SivsItems", "SivsItems", "1.0.0")]
    public class SivsItemsPlugin : BaseUnityPlugin { }

    public static class NullSeed
    {
        public static ItemIndex index = (ItemIndex)1003;
    }
}
