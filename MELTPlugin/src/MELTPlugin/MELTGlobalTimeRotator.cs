/*
 * Spins a UI element about its z axis at 180 × speed degrees per second, which is 90 with the
 * default speed of 0.5. Awake sets the starting angle from total game time, so instances with the
 * same speed begin in phase.
 */
using RoR2;
using UnityEngine;

namespace MELTPlugin {
    public class MELTGlobalTimeRotator : MonoBehaviour {
        public float speed = 0.5f;

        private void Awake() {
            RectTransform self = base.gameObject.transform as RectTransform;

            self.localRotation = Quaternion.identity;
            self.Rotate(0f, 0f, 180f * speed * Time.time);
        }

        private void FixedUpdate() {
            RectTransform self = base.gameObject.transform as RectTransform;
            self.Rotate(0f, 0f, 180f * speed * Time.deltaTime);
        }
    }
}
