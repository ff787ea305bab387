/*
 * Aims and throws an explosive canister through the throwable-aiming base state, then adds heat.
 * OnEnter borrows the visualizers from AimStunDrone and sets range, speed and radius. It also
 * picks the stronger canister when heat exceeds the overdrive threshold, all before calling the
 * base OnEnter. OnExit adds up to ten heat stacks on the server. FixedUpdate abandons the aim if
 * overheat begins during it.
 */
using EntityStates.Toolbot;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;
using MELTPlugin;
using MELTComponents;
using R2API.Networking.Interfaces;

namespace EntityStates.MelTStates
{
	public class MelTExplosiveGrenade : AimThrowableBase
    {
        bool startedOverheat = false;
		public override void OnEnter()
		{
            
            // Remembered so that only an overheat that starts during aiming cancels the throw;
            // aiming begun while already overheated can finish.
            startedOverheat = base.characterBody.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex);
            base.characterBody.SetAimTimer(2f);
			base.PlayAnimation("Gesture, Additive", "ReadyExplosive");
			Util.PlaySound(AimStunDrone.enterSoundString, base.gameObject);
			// Instantiated only to borrow its arc and endpoint visualizer prefabs.
			AimStunDrone aimStunDrone = (AimStunDrone)EntityState.Instantiate(typeof(AimStunDrone));
			this.maxDistance = 200f;
			this.rayRadius = 2f;
			this.arcVisualizerPrefab = aimStunDrone.arcVisualizerPrefab;
			this.endpointVisualizerPrefab = aimStunDrone.endpointVisualizerPrefab;
			this.endpointVisualizerRadiusScale = 6f;
			this.setFuse = false;
			this.baseMinimumDuration = 0.1f;
			this.projectileBaseSpeed = 80f;
			this.detonationRadius = 7f;

			// The comparison is strict, so heat exactly at the threshold still throws the normal
			// canister.
			if (base.characterBody.GetBuffCount(MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
			{
				base.projectilePrefab = MELTPlugin.MELTSurvivor.explosiveCanister2;
			}
			else
			{
				base.projectilePrefab = MELTPlugin.MELTSurvivor.explosiveCanister;
			}

			// Called last so the base state starts with the values set above.
			base.OnEnter();
		}

		public override void OnExit()
        {
            base.OnExit();

            if (NetworkServer.active)
            {
                // Adds one stack at a time and stops adding once the overheat buff is present.
                for (int i = 0; i < 10; i++)
                {
                    if (base.characterBody.HasBuff(MELTSurvivor.overheatBuffIndex) == true) break;

                    base.characterBody.AddBuff(MELTSurvivor.heatBuffIndex);
                }
            }

			
            
			base.PlayAnimation("Gesture, Additive", "FireExplosive");
			EffectManager.SimpleMuzzleFlash(RecoverAimStunDrone.muzzleEffectPrefab, base.gameObject, "CanisterMuzzle", false);
			Util.PlaySound(AimStunDrone.exitSoundString, base.gameObject);
			this.outer.SetNextStateToMain();
		}
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			if (!this.startedOverheat)
			{
				if (base.characterBody.HasBuff(MELTSurvivor.overheatBuffIndex))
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
