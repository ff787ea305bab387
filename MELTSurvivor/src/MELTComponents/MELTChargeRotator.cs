/*
 * Turns its own transform about Z to show a MelTComponent's charge fraction.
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
using System.Security;
using System.Security.Permissions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using RoR2.UI;

namespace MELTComponents {
    public class MELTChargeRotator : MonoBehaviour {
        public MelTComponent target;

        void Update() {
            if (target) {
                // Resetting first makes the angle absolute rather than cumulative: chargeFrac 0.5
                // gives exactly 90 degrees every frame.
                transform.localRotation = Quaternion.identity;
                transform.Rotate(0, 0, target.chargeFrac * 180);
            }
        }
    }
}
