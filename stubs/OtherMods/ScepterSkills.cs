// Stand-in for the scepter item mods' skill swap, shared by their two stand-ins: while a named body holds the mod's item, each skill registered for it replaces the body's skill in that slot.
using System.Collections.Generic;
using RoR2;
using RoR2.Skills;

internal class ScepterSkills
{
    readonly ItemIndex item;
    readonly List<(SkillDef skill, string bodyName, SkillSlot slot, int variant)> registered = new List<(SkillDef, string, SkillSlot, int)>();
    readonly Dictionary<GenericSkill, SkillDef> applied = new Dictionary<GenericSkill, SkillDef>();

    internal ScepterSkills(ItemIndex item)
    {
        this.item = item;
        On.RoR2.CharacterBody.FixedUpdate += (orig, self) => { orig(self); Update(self); };
    }

    internal bool Register(SkillDef skill, string bodyName, SkillSlot slot, int variant)
    {
        registered.Add((skill, bodyName, slot, variant));
        return true;
    }

    void Update(CharacterBody body)
    {
        bool holds = body.inventory && body.inventory.GetItemCount(item) > 0;
        foreach (var r in registered)
        {
            GenericSkill slot = body.name.Replace("(Clone)", "") == r.bodyName && body.skillLocator ? Slot(body.skillLocator, r.slot) : null;
            if (!slot) continue;
            bool on = applied.TryGetValue(slot, out SkillDef current) && current == r.skill;
            if (holds && !on && IsVariant(slot, r.variant))
            {
                slot.SetSkillOverride(this, r.skill, GenericSkill.SkillOverridePriority.Replacement);
                applied[slot] = r.skill;
            }
            else if (!holds && on)
            {
                slot.UnsetSkillOverride(this, r.skill, GenericSkill.SkillOverridePriority.Replacement);
                applied.Remove(slot);
            }
        }
    }

    // Only the registered variant of the slot's family is replaced.
    static bool IsVariant(GenericSkill slot, int variant) =>
        !slot.skillFamily || variant >= slot.skillFamily.variants.Length || slot.skillFamily.variants[variant].skillDef == slot.skillDef;

    static GenericSkill Slot(SkillLocator l, SkillSlot s) =>
        s == SkillSlot.Primary ? l.primary : s == SkillSlot.Secondary ? l.secondary : s == SkillSlot.Utility ? l.utility : s == SkillSlot.Special ? l.special : null;
}
