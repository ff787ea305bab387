using EntityStates;
using RoR2;
using UnityEngine;

namespace MELTComponents {
    public class MELTCSSSounds : MonoBehaviour { // mainly exist here coz animationevent calls stuff up here always fail the evaluation & return as false
        public void MELTLand(AnimationEvent animationEvent) {
            // reuses the Toolbot dash impact sound for landing.
            Util.PlaySound(EntityStates.Toolbot.ToolbotDash.impactSoundString, this.gameObject);
        }

        /// <summary>
        /// kept empty so animation events calling it still find a receiver.
        /// </summary>
        public void MELTPlateLand(AnimationEvent animationEvent) {
        }

        public void MELTRetool(AnimationEvent animationEvent) {
            Util.PlaySound("Play_MULT_R_toSnipe", this.gameObject);
        }
    }
}
