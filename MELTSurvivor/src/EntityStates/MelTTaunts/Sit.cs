/*
 * Plays the Sit taunt animation with the crosshair hidden and turns down the aim layers while it
 * runs. Jumping, any skill or any movement input returns to the main state. On exit it crossfades
 * the taunt layer to Empty, shows the crosshair again and resets both aim layer weights to 1.
 */
using UnityEngine;
using EntityStates;

namespace EntityStates.MelTTaunts
{
    public class Sit : BaseCharacterMain
    {
        Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();

            this.animator = base.GetModelAnimator();
            base.characterBody.hideCrosshair = true;

            base.PlayCrossfade("Taunt", "Sit", "Emote.playbackRate", 2f, 0.8f);
        }

        public override void FixedUpdate()
        {
            // Lowers the weights in steps of 1 while AimPitch is above 0. Yaw is taken from the
            // pitch weight already lowered on the line before, so the two drop together.
            if (this.animator.GetLayerWeight(this.animator.GetLayerIndex("AimPitch")) > 0)
            {
                this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimPitch"), (this.animator.GetLayerWeight(this.animator.GetLayerIndex("AimPitch")) - 1));
                this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimYaw"), (this.animator.GetLayerWeight(this.animator.GetLayerIndex("AimPitch")) - 1));
            }
            if (inputBank.jump.down || inputBank.skill1.down || inputBank.skill2.down || inputBank.skill3.down || inputBank.skill4.down || inputBank.moveVector != Vector3.zero)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            base.PlayCrossfade("Taunt", "Empty", "Emote.playbackRate", 2f, 0.75f);

            base.characterBody.hideCrosshair = false;
            this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimPitch"), 1);
            this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimYaw"), 1);
        }
    }
}
