/*
 * A timed charge that drives the character along its movement input, hits enemies through the
 * "Dash" hit boxes, keeps pulling nearby enemies inward and spends heat stacks as it runs. OnEnter
 * sets up the particles, facing, animation, a buff and the overlap attack. On the owning client,
 * FixedUpdate then runs the pull, heat drain, movement and attack each tick. The dash ends when
 * baseDuration passes, when jump switches to MELTVentJump, or when a heavy victim hands off to
 * ToolbotDashImpact. OnExit undoes the setup, keeps the dash momentum and, unless a heavy hit
 * interrupted it, removes the heat the ticks had not yet drained. heatGained, heatTimeStamp and
 * interrupted carry that bookkeeping from the ticks to the exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using EntityStates.Toolbot;
using HG;
using RoR2;
using RoR2.Orbs;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using RoR2.UI;
using MELTComponents;
using R2API.Networking;
using R2API.Networking.Interfaces;
using System.Runtime.CompilerServices;

namespace EntityStates.MelTStates
{
	public class MelTDashVent : BaseCharacterMain
	{
		public override void OnEnter()
		{
			base.OnEnter();
			// The first drain interval is measured from the start of the dash.
			this.heatTimeStamp = 0.0f;
			this.duration = this.baseDuration;
			Transform vacuumParticle = base.gameObject.GetComponent<MelTComponent>().childLocator.FindChild("VacuumParticle");
			if (vacuumParticle)
			{
				if (!vacuumParticle.gameObject.activeSelf)vacuumParticle.gameObject.SetActive(true);
				vacuumParticle.gameObject.GetComponent<ParticleSystem>().Play(true);
			}
			if (base.isAuthority)
			{
				if (base.inputBank)
				{
					// The aim flattened to the horizontal plane is the fallback facing;
					// UpdateDirection replaces it whenever there is movement input.
					this.idealDirection = base.inputBank.aimDirection;
					this.idealDirection.y = 0f;
				}
				this.UpdateDirection();
			}
			if (base.modelLocator)
			{
				base.modelLocator.normalizeToFloor = true;
			}
			if (startEffectPrefab && base.characterBody)
			{
				EffectManager.SpawnEffect(startEffectPrefab, new EffectData { origin = base.characterBody.corePosition }, false);
			}
			if (base.characterDirection)
			{
				base.characterDirection.forward = this.idealDirection;
			}

			Util.PlaySound(ToolbotDash.startSoundString, base.gameObject);
			base.PlayAnimation("Dash, Override", "Dash");
			base.modelAnimator.SetLayerWeight(base.modelAnimator.GetLayerIndex("Dash, Override"), 1f);
			base.modelAnimator.SetFloat("aimWeight", 0f);
			if (NetworkServer.active)
			{
				// Added only on the server and paired with the removal in OnExit.
				base.characterBody.AddBuff((BuffIndex)1);
			}
			HitBoxGroup hitBoxGroup = null;
			Transform modelTransform = base.GetModelTransform();
			if (modelTransform)
			{
				// Uses the model's hit box group named "Dash"; if none is found the attack gets no
				// hit boxes.
				hitBoxGroup = Array.Find<HitBoxGroup>(modelTransform.GetComponents<HitBoxGroup>(), (HitBoxGroup element) => element.groupName == "Dash");
			}
			this.attack = new OverlapAttack();
			{
				this.attack.attacker = base.gameObject;
				attack.inflictor = base.gameObject;
				attack.teamIndex = base.GetTeam();
				// This is only the starting value, since FixedUpdate recomputes damage each tick
				// with the speed boost.
				attack.damage = 2f * damageStat;
				attack.hitEffectPrefab = ToolbotDash.impactEffectPrefab;
				attack.forceVector = Vector3.up * ToolbotDash.upwardForceMagnitude;
				attack.pushAwayForce = ToolbotDash.awayForceMagnitude;
				attack.hitBoxGroup = hitBoxGroup;
				// Crit is rolled once, so every hit of this dash, and any impact state it hands
				// off to, shares the result.
				attack.isCrit = base.RollCrit();
			}
		}

		public override void OnExit()
		{
			Transform vacuumParticle = base.gameObject.GetComponent<MelTComponent>().childLocator.FindChild("VacuumParticle");
			if (vacuumParticle)
			{
				vacuumParticle.gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
			}
			if (base.characterBody)
			{
				if (!this.outer.destroying && this.endEffectPrefab)
				{
					EffectManager.SpawnEffect(this.endEffectPrefab, new EffectData { origin = base.characterBody.corePosition }, false);
				}
				base.PlayAnimation("Dash, Override", "DashOut");
				base.modelAnimator.SetLayerWeight(base.modelAnimator.GetLayerIndex("Dash, Override"), 0f);
				if (NetworkServer.active)
				{
					base.characterBody.RemoveBuff((BuffIndex)1);
				}
			}
			if (base.characterMotor && !base.characterMotor.disableAirControlUntilCollision)
			{
				// One tick's worth of dash speed is added as real velocity so the character keeps
				// momentum into the next state.
				base.characterMotor.velocity += this.GetIdealVelocity();
			}
			if (base.modelLocator)
			{
				base.modelLocator.normalizeToFloor = false;
			}
			
			Util.PlaySound(ToolbotDash.endSoundString, base.gameObject);
			base.modelAnimator.SetFloat("aimWeight", 1f);
			if (base.isAuthority)
            {
				// Stacks the ticks did not drain are removed here, heatToGain minus heatGained of
				// them, e.g. 30 - 12 = 18, stopping early when none are left. This is skipped when
				// a heavy hit set interrupted.
				if (heatToGain > heatGained && !interrupted)
                {
					if (NetworkServer.active)
						for (int i = 0; i < heatToGain - heatGained; i++)
						{
							if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) <= 0) break;
							base.characterBody.RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
						}
					else
						new HeatNetworkMessage() { heatAmount = -(MelTDashVent.heatToGain - heatGained), target = base.characterBody.gameObject }.Send(NetworkDestination.Server);
                }
            }
			base.OnExit();
		}

		private float GetDamageBoostFromSpeed()
		{
			// Ratio of current to base move speed, never below 1; e.g. 10.5 / 7 gives 1.5, while a
			// slowed body still gets 1.
			return Mathf.Max(1f, base.characterBody.moveSpeed / base.characterBody.baseMoveSpeed);
		}

		private void UpdateDirection()
		{
			if (base.inputBank)
			{
				// Turns XZ movement input into a 2D vector; with no input the previous direction
				// is kept.
				Vector2 vector = Util.Vector3XZToVector2XY(base.inputBank.moveVector);
				if (vector != Vector2.zero)
				{
					vector.Normalize();
					this.idealDirection = new Vector3(vector.x, 0f, vector.y).normalized;
				}
			}
		}
		private Vector3 GetIdealVelocity()
		{
			// Speed follows current move speed times speedMultiplier, e.g. 7 × 2 = 14 units per
			// second along the facing.
			return base.characterDirection.forward * base.characterBody.moveSpeed * this.speedMultiplier;
		}
		
		public override void FixedUpdate()
		{
			base.FixedUpdate();
			// Checked before anything else, so the final tick only leaves.
			if (base.fixedAge >= this.duration)
			{
				this.outer.SetNextStateToMain();
				return;
			}
			if (base.isAuthority)
            {
				if (NetworkServer.active)
				{
					List<HurtBox> ventTargets = CollectionPool<HurtBox, List<HurtBox>>.RentCollection();
					BullseyeSearch ventSearch = new BullseyeSearch();
					// The same zero-damage pull as the vent jump, but within 10 units and repeated
					// every tick.
					BounceOrb.SearchForTargets(ventSearch, this.characterBody.teamComponent.teamIndex, base.gameObject.transform.position, 10f, 40, ventTargets, new List<HealthComponent>());
					for (int i = 0; i < ventTargets.Count; i++)
					{
						HurtBox ventTarget = ventTargets[i];
						if (ventTarget)
						{
							DamageInfo damageInfo = new DamageInfo();
							damageInfo.damage = 0f;
							damageInfo.inflictor = null;
							// Below the overdrive threshold the pull magnitude is 80 per tick; at
							// or above it, 120. Both scale with attack speed.
							if (this.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) < MELTPlugin.MELTSurvivor.overdriveHeat.Value)
							{
								damageInfo.force = (ventTargets[i].healthComponent.gameObject.transform.position - base.gameObject.transform.position).normalized * -80f * attackSpeedStat;
							}
							else
							{
								damageInfo.force = (ventTargets[i].healthComponent.gameObject.transform.position - base.gameObject.transform.position).normalized * -120f * attackSpeedStat;
							}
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
					// The server applies the pull with force 80 on behalf of an owner that is not
					// the host.
					new VentNetworkMessage
					{
						target = base.characterBody.gameObject,
						force = 80
					}.Send(NetworkDestination.Server);
				}


				// The drain interval is baseDuration / heatToGain, e.g. 3 / 30 = 0.1 seconds,
				// giving one stack per interval over the dash.
				if (this.baseDuration / MelTDashVent.heatToGain <= base.fixedAge - this.heatTimeStamp)
				{
					this.heatTimeStamp = base.fixedAge;
					this.heatGained += 1;

					// A stack is taken only while stacks remain and fewer than heatToGain
					// intervals have passed. heatGained still counts intervals with nothing taken,
					// which lowers what OnExit removes.
					if (MelTDashVent.heatToGain > heatGained && base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > 0)
					{
						if (base.characterBody.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) >= MELTPlugin.MELTSurvivor.overdriveHeat.Value)
						{
							// At or above overdrive heat, clearing the ignore list lets the
							// overlap attack strike the same enemies again after each drain.
							attack.ResetIgnoredHealthComponents();
						}
						if (NetworkServer.active)
							base.characterBody.RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
						else
							new HeatNetworkMessage() { heatAmount = -1, target = base.characterBody.gameObject }.Send(NetworkDestination.Server);
					}
				}

				if (base.characterBody)
				{
					// Forced every tick so the body counts as sprinting for the whole dash.
					base.characterBody.isSprinting = true;
				}
				// The special can fire mid-dash without leaving this state.
				if (base.skillLocator.special && base.inputBank.skill4.down)
				{
					base.skillLocator.special.ExecuteIfReady();
				}
				if (base.inputBank.jump.down)
				{
					// Jumping ends the dash into the vent jump. interrupted stays false, so OnExit
					// still removes the remaining heat.
					this.outer.SetNextState(new MELTVentJump());
				}
				this.UpdateDirection();
				if (!this.inHitPause)
				{
					if (base.characterDirection)
					{
						base.characterDirection.moveVector = this.idealDirection;
						if (base.characterMotor && !base.characterMotor.disableAirControlUntilCollision)
						{
							base.characterMotor.rootMotion += this.GetIdealVelocity() * Time.fixedDeltaTime;
						}
					}
					// Damage is 2 × damageStat × speed boost, e.g. 12 at a 1.5 boost gives 36.
					this.attack.damage = this.damageStat * (2f * this.GetDamageBoostFromSpeed());
					// Struck health components are collected into victimsStruck. Any hit starts a
					// short pause that freezes movement.
					if (this.attack.Fire(this.victimsStruck))
					{
						base.PlayAnimation("Impact", "LightImpact");
						Util.PlaySound(ToolbotDash.impactSoundString, base.gameObject);
						this.inHitPause = true;
						this.hitPauseTimer = ToolbotDash.hitPauseDuration;
						base.AddRecoil(-0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, -0.5f * ToolbotDash.recoilAmplitude, 0.5f * ToolbotDash.recoilAmplitude);
						for (int k = 0; k < this.victimsStruck.Count; k++)
						{
							float massOfVictim = 0f;
							HealthComponent victimHealth = this.victimsStruck[k];
							CharacterMotor victimMotor = victimHealth.GetComponent<CharacterMotor>();
							if (victimMotor)
							{
								massOfVictim = victimMotor.mass;
							}
							else
							{
								Rigidbody victimRigidbody = victimHealth.GetComponent<Rigidbody>();
								if (victimRigidbody)
								{
									massOfVictim = victimRigidbody.mass;
								}
							}
							// The first victim at or above the mass threshold ends the dash in
							// ToolbotDashImpact, passing direction, speed boost and crit. Setting
							// interrupted skips the heat removal in OnExit.
							if (massOfVictim >= ToolbotDash.massThresholdForKnockback)
							{
								this.interrupted = true;
								this.outer.SetNextState(new ToolbotDashImpact
								{
									victimHealthComponent = victimHealth,
									idealDirection = this.idealDirection,
									damageBoostFromSpeed = this.GetDamageBoostFromSpeed(),
									isCrit = this.attack.isCrit,
								});
								return;
							}
						}
					}
				}
				else
				{
					// During the hit pause the character is held still until the timer drops below
					// zero.
					base.characterMotor.velocity = Vector3.zero;
					this.hitPauseTimer -= Time.fixedDeltaTime;
					if (this.hitPauseTimer < 0f)
					{
						this.inHitPause = false;
					}
				}
			}
        }
		public override InterruptPriority GetMinimumInterruptPriority()
		{
			// Only interrupts of stun priority or higher can cancel the dash.
			return InterruptPriority.Stun;
		}


		public static String impactSoundString;

		public static float chargeDamageCoefficient = 5f;

		public static float hitPauseDuration = 0.05f;

		public static float knockbackDamageCoefficient = 2f;

		public static float massThresholdForKnockback = 200f;

		public static float knockbackForce = 500f;

		/// <summary>
		/// The total stacks a full dash spends; it also sets the drain interval together with
		/// baseDuration.
		/// </summary>
		public static int heatToGain = 30;

		[SerializeField]
		public float baseDuration = 3f;
		[SerializeField]
		public float speedMultiplier = 2f;

		/// <summary>
		/// Counts the drain intervals elapsed; OnExit removes heatToGain minus this.
		/// </summary>
		public int heatGained = 0;

		/// <summary>
		/// fixedAge of the most recent drain, used to time the next one.
		/// </summary>
		public float heatTimeStamp = 0f;

		[SerializeField]
		public GameObject startEffectPrefab;

		[SerializeField]
		public GameObject endEffectPrefab;

		/// <summary>
		/// Set only when a heavy victim ends the dash.
		/// </summary>
		public bool interrupted = false;

		private float duration;

		private List<HealthComponent> victimsStruck = new List<HealthComponent>();

		private float hitPauseTimer;

		private Vector3 idealDirection;

		private OverlapAttack attack;

		private bool inHitPause;
	}
}
