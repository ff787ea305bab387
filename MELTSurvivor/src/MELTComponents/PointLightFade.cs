/*
 * Shrinks a light's spotAngle by 2.5% per fixed step and destroys its own object once the angle
 * reaches 0.05 or the light is gone; starting from 30 that takes about 253 steps.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.MelTStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using System.Security;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTComponents {
    public class PointLightFade : MonoBehaviour {
        public Light target;

        public void FixedUpdate() {
            if (target) {
                target.spotAngle *= 0.975f;

                if (target.spotAngle <= 0.05) Destroy(gameObject);
            }
            else {
                Destroy(gameObject);
            }
        }
    }
}
