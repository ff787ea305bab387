/*
 * Plays the PointDown taunt animation with the crosshair hidden and turns down the aim layers
 * while it runs. The player leaves it by jumping, using any skill or moving. On exit it crossfades
 * the taunt layer to Empty, shows the crosshair again and restores both aim layer weights to 1.
 */
using UnityEngine;
using EntityStates;

namespace EntityStates.MelTTaunts
{
    public class PointDown : BaseCharacterMain
    {
        Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();

            this.animator = base.GetModelAnimator();
            base.characterBody.hideCrosshair = true;

            base.PlayCrossfade("Taunt", "PointDown", "Emote.playbackRate", 2f, 0.6f);
        }

        public override void FixedUpdate()
        {
            // Runs while the AimPitch weight is above 0, in steps of 2. The yaw weight is taken
            // from the pitch weight already lowered on the line before, so the two drop together.
            if (this.animator.GetLayerWeight(this.animator.GetLayerIndex("AimPitch")) > 0)
            {
                this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimPitch"), (this.animator.GetLayerWeight(this.animator.GetLayerIndex("AimPitch")) - 2));
                this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimYaw"), (this.animator.GetLayerWeight(this.animator.GetLayerIndex("AimPitch")) - 2));
            }
            if(inputBank.jump.down || inputBank.skill1.down || inputBank.skill2.down || inputBank.skill3.down || inputBank.skill4.down || inputBank.moveVector != Vector3.zero)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            base.PlayCrossfade("Taunt", "Empty", "Emote.playbackRate", 2f, 0.4f);

            base.characterBody.hideCrosshair = false;
            this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimPitch"), 1);
            this.animator.SetLayerWeight(this.animator.GetLayerIndex("AimYaw"), 1);
        }
        
    }
}
