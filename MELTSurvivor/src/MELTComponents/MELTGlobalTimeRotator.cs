/*
 * Spins a UI RectTransform about Z at 180 × speed degrees per second, speed coming from the laser
 * speed config.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MELTComponents {
    public class MELTGlobalTimeRotator : MonoBehaviour {
        public float speed = MELTPlugin.MELTSurvivor.configLaserSpeed.Value;

        void Awake() {
            // set initial rotation
            var t = gameObject.transform as RectTransform;
            t.localRotation = Quaternion.identity;
            // Starting from elapsed game time keeps every instance in phase.
            t.Rotate(0, 0, 180 * speed * Time.time);
        }

        void FixedUpdate() {
            var t = gameObject.transform as RectTransform;
            t.Rotate(0, 0, 180 * speed * Time.deltaTime);
        }
    }
}
