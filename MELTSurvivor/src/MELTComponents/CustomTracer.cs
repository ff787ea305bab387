/*
 * Draws a straight line from startPoint to endPoint on a LineRenderer, then fades it out and
 * destroys its object. The points are written in Awake and again on the first FixedUpdate that
 * finds a renderer. After that, each FixedUpdate scales both end alphas by 0.75.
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
using RoR2.Navigation;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2.Skills;
using RoR2.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace MELTComponents {
    public class CustomTracer : MonoBehaviour {
        public LineRenderer target;
        public bool resolved = false;
        public Vector3 startPoint;
        public Vector3 endPoint;

        public void Awake() {
            if (!target) target = gameObject.GetComponent<LineRenderer>();
            // Awake can run before startPoint and endPoint are assigned, so FixedUpdate writes
            // them again once.
            if (target) target.SetPositions(new[] { startPoint, endPoint });
        }

        public void FixedUpdate() {
            if (!resolved) {
                if (target) {
                    target.SetPositions(new[] {
                        startPoint,
                        endPoint
                    });

                    resolved = true;
                }
                else {
                    // The lookup is retried every tick, so the warning repeats until a
                    // LineRenderer appears.
                    Debug.LogWarning("MELTPlugin - LineRender target not found!");
                    target = gameObject.GetComponent<LineRenderer>();
                }
            }
            else {
                var color = target.startColor;
                color.a *= 0.75f;
                // Starting from alpha 1, 0.75^11 is about 0.042, so the object is destroyed on the
                // eleventh fading tick.
                if (color.a <= 0.05) Destroy(gameObject);
                target.startColor = color;

                color = target.endColor;
                color.a *= 0.75f;
                if (color.a <= 0.05) Destroy(gameObject);
                target.endColor = color;
            }
        }
    }
}
