// Stand-in for the Aetherium item mod: its plugin and its Voidheart item (item index 1002).
using BepInEx;
using RoR2;

namespace Aetherium
{
    [BepInPlugin("com.KomradeSpectre.Aetherium", "Aetherium", "1.0.0")]
    public class AetheriumPlugin : BaseUnityPlugin { }
}

namespace Aetherium.Items
{
    public abstract class ItemBase<T> where T : ItemBase<T>, new()
    {
        public static T instance = new T();
        public abstract ItemIndex Index { get; }
    }

    public class Voidheart : ItemBase<Voidheart>
    {
        public override ItemIndex Index => (ItemIndex)1002;
    }
}
