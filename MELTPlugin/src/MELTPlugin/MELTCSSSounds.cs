/*
 * Receives animation events by method name and plays sounds on this game object. MELTLand reuses
 * the Toolbot dash impact sound, MELTRetool plays a fixed sound event, and MELTPlateLand has no
 * body, so it plays nothing.
 */
using System.Security;
using System.Security.Permissions;
using RoR2;
using RoR2.Skills;
using RoR2.Projectile;
using R2API;
using BepInEx;
using EntityStates.Toolbot;
using EntityStates;
using R2API.Utils;
using UnityEngine;
using UnityEngine.Networking;
using static RoR2.Skills.SkillDef;

namespace MELTPlugin
{
    public class MELTCSSSounds : MonoBehaviour
    {
        public void MELTLand(AnimationEvent animationEvent)
        {
            Util.PlaySound(EntityStates.Toolbot.ToolbotDash.impactSoundString, base.gameObject);
        }

        public void MELTPlateLand(AnimationEvent animationEvent)
        {
        }

        public void MELTRetool(AnimationEvent animationEvent)
        {
            Util.PlaySound("Play_MULT_R_toSnipe", base.gameObject);
        }

    }
}
