/*
 * Launches the character up and forward out of a dash, pulls nearby enemies toward it and deals a
 * blast around it, all within OnEnter. After spawning the vent effect, the server or owning client
 * reshapes the velocity and adds upward force. The owning client then either applies the pulls
 * itself when it is also the server, or sends a message so the server applies them. It then fires
 * the blast. The state leaves at once, so it lasts a single frame.
 */
using HG;
using MELTComponents;
using MELTPlugin;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using RoR2.Orbs;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates.MelTStates
{
	public class MELTVentJump : BaseCharacterMain
	{
		public override void OnEnter()
		{
			base.OnEnter();
			EffectManager.SpawnEffect(MELTSurvivor.ventBlast, new EffectData { origin = base.characterBody.corePosition }, false);

			if (NetworkServer.active || base.isAuthority)
			{
				// Horizontal speed is multiplied by 1.8 and any downward speed is clamped to zero
				// before the upward force is added, e.g. a fall at y = -12 restarts from y = 0.
				base.characterMotor.velocity = new Vector3(base.characterMotor.velocity.x * 1.8f, Mathf.Max(base.characterMotor.velocity.y, 0f), base.characterMotor.velocity.z * 1.8f);
				base.characterMotor.ApplyForce(Vector3.up * 10000f, true, false);
			}
			if (base.isAuthority)
            {
				if (NetworkServer.active)
				{
					List<HurtBox> ventTargets = CollectionPool<HurtBox, List<HurtBox>>.RentCollection();
					BullseyeSearch ventSearch = new BullseyeSearch();
					// Gathers hurt boxes of other teams within 20 units of the character, at most
					// 40 of them.
					BounceOrb.SearchForTargets(ventSearch, this.characterBody.teamComponent.teamIndex, base.gameObject.transform.position, 20f, 40, ventTargets, new List<HealthComponent>());
					for (int i = 0; i < ventTargets.Count; i++)
					{
						HurtBox ventTarget = ventTargets[i];
						if (ventTarget)
						{
							DamageInfo damageInfo = new DamageInfo();
							// Zero damage and zero proc coefficient make each hit carry only its
							// force.
							damageInfo.damage = 0f;
							damageInfo.inflictor = null;
							// The direction runs from the character to the target, so the negative
							// magnitude pulls the target inward; it scales with attack speed, e.g.
							// 1.5 gives 1500.
							damageInfo.force = (ventTargets[i].healthComponent.gameObject.transform.position - base.gameObject.transform.position).normalized * -1000f * attackSpeedStat;
							damageInfo.crit = false;
							damageInfo.procChainMask = default(ProcChainMask);
							damageInfo.procCoefficient = 0f;
							damageInfo.position = ventTargets[i].healthComponent.gameObject.transform.position;
							damageInfo.damageColorIndex = DamageColorIndex.Bleed;
							damageInfo.attacker = base.gameObject;
							ventTarget.healthComponent.TakeDamage(damageInfo);
						}
					}
				}
				else
				{
					// A client that is not the server cannot apply hits, so the server performs
					// this pull for the body with force 1000.
					new VentNetworkMessage 
					{
						target = base.characterBody.gameObject,
						force = 1000
					}.Send(NetworkDestination.Server);


				}
                // Damage uses twice the body's base damage rather than the scaled damage stat,
                // with linear falloff over a 10 unit radius and no knockback.
                BlastAttack blastAttack = new BlastAttack()
                {
                    radius = 10f,
                    position = base.characterBody.corePosition,
                    baseForce = 0,
                    attacker = this.gameObject,
                    teamIndex = base.teamComponent.teamIndex,
                    attackerFiltering = AttackerFiltering.Default,
                    baseDamage = base.characterBody.baseDamage * 2,
                    falloffModel = BlastAttack.FalloffModel.Linear,
                    damageType = DamageType.Generic,
                    procCoefficient = 1f
                };
                

                blastAttack.Fire();
            }
			// The launch velocity is already set, so the motion carries on under the main state.
			this.outer.SetNextStateToMain();
		}  

		public override void FixedUpdate()
        {
            base.FixedUpdate();
        }

		public override void OnExit()
		{
			base.OnExit();
		}

		public override InterruptPriority GetMinimumInterruptPriority()
		{
			return InterruptPriority.PrioritySkill;
		}
	}
}
