/*
 * Gives the survivor's character model a new, empty item display rule set, found through the body
 * prefab's model locator.
 */
using RoR2;
using UnityEngine;

namespace MELTPlugin
{
    public static class MELTItemDisplays
    {
        public static void RegisterDisplays()
        {
            CharacterModel characterModel = MELTSurvivor.characterPrefab.GetComponentInChildren<ModelLocator>().modelTransform.gameObject.GetComponent<CharacterModel>();
            characterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
        }
    }
}
