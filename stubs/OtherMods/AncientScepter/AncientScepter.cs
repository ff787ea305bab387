// Stand-in for the standalone scepter item mod: its plugin and its scepter item (item index 1000) that swaps in registered skills.
using BepInEx;
using RoR2;
using RoR2.Skills;

namespace AncientScepter
{
    [BepInPlugin("com.DestroyedClone.AncientScepter", "AncientScepter", "1.0.0")]
    public class AncientScepterMain : BaseUnityPlugin { }

    public abstract class ItemBase<T> where T : ItemBase<T>, new()
    {
        public static T instance = new T();
    }

    public class AncientScepterItem : ItemBase<AncientScepterItem>
    {
        public static readonly ItemIndex Index = (ItemIndex)1000;
        readonly ScepterSkills skills = new ScepterSkills(Index);
        public bool RegisterScepterSkill(SkillDef replacingDef, string targetBodyName, SkillSlot targetSlot, int targetVariant) =>
            skills.Register(replacingDef, targetBodyName, targetSlot, targetVariant);
    }
}
