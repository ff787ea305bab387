/*
 * Plays the character's arrival sequence. The model starts hidden, reappears after a short delay
 * together with an effect, and control goes back to the main state when the sequence ends.
 * Player-team bodies on any stage after the first skip all of this and go straight to
 * SpawnTeleporterState.
 */
using UnityEngine;
using RoR2;
using RoR2.Projectile;
using RoR2.Orbs;
using RoR2.Skills;
using UnityEngine.Networking;
using EntityStates;
using R2API.Networking.Interfaces;
using R2API.Networking;
using MELTComponents;
using EntityStates.GolemMonster;

using EntityStates.Loader;
using EntityStates.NullifierMonster;

namespace EntityStates.MelTStates
{
    public class MELTSpawnState : BaseState
    {
        /// <summary>
        /// Times are measured from state entry. The model reappears at preEntryDuration (1.5 s),
        /// and control returns at the sum of the two, 6 s.
        /// </summary>
        public float duration = 4.5f;
        public float preEntryDuration = 1.5f;
        public bool activatedPreEntry = false;
        public override void OnEnter()
        {
            base.OnEnter();
            // stageClearCount is 0 only on the first stage, so only there, or on a non-player
            // team, does the custom entrance play.
            if(Run.instance.stageClearCount != 0 && base.characterBody.teamComponent.teamIndex == TeamIndex.Player)
            {
                base.PlayAnimation("Full Override Layer", "Empty");
                outer.SetNextState(new SpawnTeleporterState());
            }else
            {
                base.PlayAnimation("Full Override Layer", "Entrance");

                // Buffs are changed only on the server. The timed buff spans the whole 6 s
                // sequence, and OnExit removes it on the server when the state ends.
                if (NetworkServer.active)
                    base.characterBody.AddTimedBuff((BuffIndex)3, preEntryDuration+duration);

                // Both child objects stay hidden until the reveal at preEntryDuration.
                base.GetModelChildLocator().FindChild("Shielding").gameObject.SetActive(false);
                base.GetModelChildLocator().FindChild("MainModel").gameObject.SetActive(false);
            }
        }

        public override void OnExit()
        {
            base.OnExit();

            if (NetworkServer.active)
                base.characterBody.RemoveBuff((BuffIndex)3);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // On every tick the aim is forced opposite to the model's forward direction while the
            // entrance plays.
            base.inputBank.aimDirection = -base.modelLocator.modelBaseTransform.forward;
            // Only the authority ends the state and returns to main once the full 6 s have passed.
            if (duration + preEntryDuration <= base.fixedAge && base.isAuthority)
            {
                outer.SetNextStateToMain();
            }else if(!activatedPreEntry && preEntryDuration <= base.fixedAge)
            {
                base.GetModelChildLocator().FindChild("Shielding").gameObject.SetActive(true);
                base.GetModelChildLocator().FindChild("MainModel").gameObject.SetActive(true);
                base.PlayAnimation("Full Override Layer", "Entrance");
                if (base.isAuthority)
                {
                    // Only the authority spawns the effect, and the final true transmits it to the
                    // other peers, so it appears once and not once per peer.
                    EffectManager.SpawnEffect(EntityStates.NullifierMonster.DeathState.deathExplosionEffect, new EffectData
                    {
                        origin = base.transform.position,
                        scale = 5f
                    }, true);
                }
                activatedPreEntry = true;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }

    }
}
