/*
 * Aims and throws an implosive canister with the same aiming setup, visuals and sounds as the
 * explosive variant. On exit, the server removes heat instead of adding it. Up to 10 heat stacks
 * are removed, never going below zero. The aim is cut short only by an overheat that was not
 * already active when the state began.
 */
using EntityStates;
using EntityStates.Toolbot;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTPlugin.States
{
    public class MelTImplosiveGrenade : AimThrowableBase
    {
        /// <summary>
        /// Holds whether overheat was present on entry, so an existing overheat does not cancel the
        /// aim.
        /// </summary>
        private bool startedOverheat = false;
        public override void OnEnter()
        {
            
            startedOverheat = base.characterBody.HasBuff(MELTContentPackProvider.buffDefOverHeat);
            base.characterBody.SetAimTimer(2f);
            PlayAnimation("Gesture, Additive", "ReadyExplosive");
            Util.PlaySound(AimStunDrone.enterSoundString, this.gameObject);
            // The stun drone aim state is instantiated only to copy its visualizer prefabs.
            AimStunDrone dummy = EntityStateCatalog.InstantiateState(typeof(AimStunDrone)) as AimStunDrone;
            this.maxDistance = 200;
            this.rayRadius = 2;
            this.arcVisualizerPrefab = dummy.arcVisualizerPrefab;
            this.endpointVisualizerPrefab = dummy.endpointVisualizerPrefab;
            this.endpointVisualizerRadiusScale = 15;
            this.setFuse = false;
            this.baseMinimumDuration = 0.1f;
            this.projectileBaseSpeed = 80f;
            this.projectilePrefab = MELTContentPackProvider.implosiveCanister;
            this.detonationRadius = 7f;
            base.OnEnter();
        }
        public override void OnExit()
        {
            base.OnExit();

           
            // Heat stacks are removed only on the server.
            if(NetworkServer.active)
            {
                // Each pass removes one stack and the loop stops at zero; for example, 4 stacks
                // lose 4, and 0 stacks lose none.
                for(int i = 0; i < 10; i++)
                {
                    if (base.characterBody.GetBuffCount(MELTContentPackProvider.buffDefHeat) <= 0)
                    {
                        break;

                    }
                    base.characterBody.RemoveBuff(MELTContentPackProvider.buffDefHeat);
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
            // Only an overheat gained during the aim returns the character to the main state.
            if (this.startedOverheat == false)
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
