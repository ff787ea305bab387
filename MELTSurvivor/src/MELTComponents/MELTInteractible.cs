/*
 * Turns a purchasable object into a timed warp. Buying it calls Begin, which sets the shared
 * readyToInvade flag and plays shake and void VFX; FixedUpdate then counts teleportTimer down and
 * calls End once. On the server End handles every body within 15 units, removing or killing it and
 * possibly advancing the stage, and on every peer it removes the artifact formula holder and this
 * object with void effects.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using EntityStates.MelTStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using System;
using System.Security;
using System.Security.Permissions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace MELTComponents {
    public class MELTInteractible : MonoBehaviour {
        public PurchaseInteraction target;
        public bool started = false;
        /// <summary>
        /// Seconds from purchase to End; also used as the shake duration, so Begin reads it before
        /// FixedUpdate starts subtracting.
        /// </summary>
        public float teleportTimer = 2f;

        public void Start() {
            // Subscribed in Start, so target has to be assigned before then.
            target.onPurchase.AddListener(interactor => {
                Begin(interactor);
            });
        }

        public void Begin(Interactor interactor) {
            started = true;

            MELTPlugin.MELTSurvivor.readyToInvade = true;

            // UI & FX
            if (EntityStates.NullifierMonster.DeathState.deathPreExplosionVFX) {
                var shakeEmitter = gameObject.AddComponent<ShakeEmitter>();
                shakeEmitter.amplitudeTimeDecay = false;
                shakeEmitter.duration = teleportTimer;
                shakeEmitter.scaleShakeRadiusWithLocalScale = false;
                shakeEmitter.shakeOnStart = true;
                shakeEmitter.radius = 15f;

                var vfxObject = UnityEngine.Object.Instantiate(EntityStates.NullifierMonster.DeathState.deathPreExplosionVFX, this.transform.position, this.transform.rotation);
                vfxObject.transform.parent = this.transform;
                vfxObject.transform.localScale = Vector3.one * 15f;
                ScaleParticleSystemDuration scaleParticleSystemDuration = vfxObject.GetComponent<ScaleParticleSystemDuration>();
                if (scaleParticleSystemDuration) {
                    scaleParticleSystemDuration.newDuration = EntityStates.TitanMonster.DeathState.duration;
                }
            }
        }

        public void FixedUpdate() {
            if (started) {
                teleportTimer -= Time.fixedDeltaTime;
                if (teleportTimer <= 0) {
                    // Clearing started before End keeps End from running again on later steps.
                    started = false;
                    End();
                }
            }
        }

        public void End() {
            if (NetworkServer.active) {
                Vector3 position = this.transform.position;
                float radius = 15f;
                Collider[] colliders = Physics.OverlapSphere(position, radius, LayerIndex.entityPrecise.mask);
                // A body can own several hurt box colliders, so each body is stored once; unused
                // array slots stay null and are skipped in the loop below.
                CharacterBody[] bodies = new CharacterBody[colliders.Length];
                int bodyCount = 0;
                for (int i = 0; i < colliders.Length; i++) {
                    CharacterBody characterBody = Util.HurtBoxColliderToBody(colliders[i]);
                    if (characterBody && Array.IndexOf<CharacterBody>(bodies, characterBody, 0, bodyCount) == -1) {
                        bodies[bodyCount++] = characterBody;
                    }
                }

                bool proceed = false;
                foreach (CharacterBody characterBody in bodies) {
                    if (characterBody)
                    {
                        // With warpDuringUnlock on, player bodies are deleted rather than killed
                        // and mark the stage to advance; with it off, players fall into the else
                        // branch and die like every other body.
                        if (characterBody.isPlayerControlled && MELTPlugin.MELTSurvivor.warpDuringUnlock.Value)
                        {
                            EffectManager.SpawnEffect(EntityStates.GenericCharacterDeath.voidDeathEffect, new EffectData
                            {
                                origin = characterBody.corePosition,
                                scale = characterBody.bestFitRadius
                            }, true);
                            Destroy(characterBody.gameObject);
                            proceed = true;
                        }
                        else
                        {
                            if (characterBody.healthComponent)
                            {
                                characterBody.healthComponent.Suicide(this.gameObject, this.gameObject, DamageType.BypassOneShotProtection);
                            }
                        }
                    }
                }
                if(proceed) {
                    // The stage advances to shipgraveyard only when at least one player body was
                    // removed.
                    Stage.instance.BeginAdvanceStage(SceneCatalog.GetSceneDefFromSceneName("shipgraveyard"));
                }
                if (EntityStates.NullifierMonster.DeathState.deathExplosionEffect)
                {
                    EffectManager.SpawnEffect(EntityStates.NullifierMonster.DeathState.deathExplosionEffect, new EffectData
                    {
                        origin = this.transform.position,
                        scale = 15f
                    }, true);
                }
            }

            // This part sits outside the server check, so each peer destroys the holder found by
            // name and then this object.
            var target = GameObject.Find("HOLDER: Artifact Formula");
            EffectManager.SpawnEffect(EntityStates.GenericCharacterDeath.voidDeathEffect, new EffectData {
                origin = gameObject.transform.position,
                scale = 4.5f
            }, true);
            Destroy(target);
            EffectManager.SpawnEffect(EntityStates.GenericCharacterDeath.voidDeathEffect, new EffectData {
                origin = gameObject.transform.position,
                scale = 2f
            }, true);
            Destroy(gameObject);
        }
    }
}
