/*
 * Adds heat limits and a retool flag to AISkillDriver, read by MELTAI when it weighs each driver.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTComponents {
    public class MELTAISkillDriver : AISkillDriver {
        public bool isRetool = false;
        public int minHeat = 0, maxHeat = 100;
    }
}
