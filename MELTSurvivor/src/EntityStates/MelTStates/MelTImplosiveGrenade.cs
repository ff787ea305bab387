/*
 * Aims and throws an implosive canister through the same flow as the explosive throw, but with a
 * wider endpoint marker and heat removed rather than added. OnEnter picks the overdrive canister
 * when heat exceeds the threshold. OnExit removes up to ten heat stacks on the server, stopping
 * when none remain. FixedUpdate cancels the aim if overheat starts partway through.
 */
using EntityStates.Toolbot;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using MELTPlugin;
using UnityEngine.Networking;
using MELTComponents;

namespace EntityStates.MelTStates
{
	public class MelTImplosiveGrenade : AimThrowableBase
	{
		bool startedOverheat = false;
		public override void OnEnter()
		{
			// Only an overheat that begins during aiming cancels the throw; one already active at
			// entry does not.
			startedOverheat = base.characterBody.HasBuff(MELTSurvivor.overheatBuffIndex);
			base.characterBody.SetAimTimer(2f);
			base.PlayAnimation("Gesture, Additive", "ReadyExplosive");
			Util.PlaySound(AimStunDrone.enterSoundString, base.gameObject);
			AimStunDrone aimStunDrone = (AimStunDrone)EntityState.Instantiate(typeof(AimStunDrone));
			this.maxDistance = 200f;
			this.rayRadius = 2f;
			this.arcVisualizerPrefab = aimStunDrone.arcVisualizerPrefab;
			this.endpointVisualizerPrefab = aimStunDrone.endpointVisualizerPrefab;
			// A marker scale of 15 against the explosive throw's 6 widens the shown endpoint.
			this.endpointVisualizerRadiusScale = 15f;
			this.setFuse = false;
			this.baseMinimumDuration = 0.1f;
			this.projectileBaseSpeed = 80f;
			this.detonationRadius = 7f;

			// The comparison is strict, so heat exactly at the overdrive threshold keeps the
			// normal canister.
			if (base.characterBody.GetBuffCount(MELTSurvivor.heatBuffIndex) > MELTPlugin.MELTSurvivor.overdriveHeat.Value)
			{
				base.projectilePrefab = MELTPlugin.MELTSurvivor.implosiveCanister2;
			}
			else
			{
				base.projectilePrefab = MELTPlugin.MELTSurvivor.implosiveCanister;
			}
			// Runs after the fields are set so the base state reads these values.
			base.OnEnter();
		}

		public override void OnExit()
		{
			base.OnExit();
			if (NetworkServer.active)
			{
				// Removes one stack per pass, e.g. with 4 stacks it removes four and then breaks.
				for (int i = 0; i < 10; i++)
				{
					if (base.characterBody.GetBuffCount(MELTSurvivor.heatBuffIndex) <= 0) break;

					base.characterBody.RemoveBuff(MELTSurvivor.heatBuffIndex);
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
