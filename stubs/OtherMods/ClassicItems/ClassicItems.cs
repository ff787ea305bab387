// Stand-in for the classic items mod: its plugin and its scepter item (item index 1001) that swaps in registered skills.
using BepInEx;
using RoR2;
using RoR2.Skills;

namespace ThinkInvisible.ClassicItems
{
    [BepInPlugin("com.ThinkInvisible.ClassicItems", "ClassicItems", "1.0.0")]
    public class ClassicItemsPlugin : BaseUnityPlugin { }

    public class Scepter_V2
    {
        public static readonly ItemIndex Index = (ItemIndex)1001;   // before instance: its skills read it
        public static readonly Scepter_V2 instance = new Scepter_V2();
        readonly ScepterSkills skills = new ScepterSkills(Index);
        public bool RegisterScepterSkill(SkillDef replacingDef, string targetBodyName, SkillSlot targetSlot, int targetVariant) =>
            skills.Register(replacingDef, targetBodyName, targetSlot, targetVariant);
    }
}
