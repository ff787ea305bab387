/*
 * Aims and throws an explosive canister, borrowing the visualizer prefabs, sounds and muzzle
 * effect of the stun drone aim state. Aiming settings are set on the base throwable state before
 * its own OnEnter runs. When aiming ends, the server adds up to 10 heat stacks, capped at 100. If
 * the overheat buff appears during the aim and was not there on entry, FixedUpdate ends the aim
 * early, which still runs OnExit.
 */
using EntityStates;
using EntityStates.Toolbot;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTPlugin.States
{
    public class MelTExplosiveGrenade : AimThrowableBase
    {
        /// <summary>
        /// Records whether overheat was already active on entry, so FixedUpdate only reacts to an
        /// overheat that starts during the aim.
        /// </summary>
        private bool startedOverheat = false;
        public override void OnEnter()
        {

            startedOverheat = base.characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat);
            base.characterBody.SetAimTimer(2f);
            PlayAnimation("Gesture, Additive", "ReadyExplosive");
            Util.PlaySound(AimStunDrone.enterSoundString, this.gameObject);
            // This instance is created only to read its two visualizer prefabs.
            AimStunDrone dummy = EntityStateCatalog.InstantiateState(typeof(AimStunDrone)) as AimStunDrone;
            this.maxDistance = 200;
            this.rayRadius = 2;
            this.arcVisualizerPrefab = dummy.arcVisualizerPrefab;
            this.endpointVisualizerPrefab = dummy.endpointVisualizerPrefab;
            this.endpointVisualizerRadiusScale = 15;
            this.setFuse = false;
            this.baseMinimumDuration = 0.1f;
            this.projectileBaseSpeed = 80f;
            this.projectilePrefab = MELTContentPackProvider.explosiveCanister;
            this.detonationRadius = 7f;
            base.OnEnter();
        }
        public override void OnExit()
        {
            base.OnExit();
           
          
         
            // Buff stacks are changed only on the server.
            if (NetworkServer.active)
            {
                // Each pass adds one stack and the loop stops once there are 100; for example, 95
                // stacks gain only 5, and 100 or more gain none.
                for (int i = 0; i < 10; i++)
                {
                    if (base.characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat) >= 100)
                    {
                        break;

                    }
                    base.characterBody.AddBuff(MELTContentPackProvider.buffDefHeat);
                }

            }
            PlayAnimation("Gesture, Additive", "FireExplosive");
            EffectManager.SimpleMuzzleFlash(RecoverAimStunDrone.muzzleEffectPrefab, base.gameObject, "CanisterMuzzle", false);
            Util.PlaySound(AimStunDrone.exitSoundString, this.gameObject);
           
           
            this.outer.SetNextStateToMain();
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // An overheat that begins mid-aim cancels into the main state.
            if(this.startedOverheat==false)
            {
                if (base.characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat))
                {
                    this.outer.SetNextStateToMain();
                }
            }
           
           
        }
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

    }
}
