/*
 * An AI controller for the MELT body that makes skill-driver choice depend on the heat buff count
 * and the MelTComponent switchState. FixedUpdate now and then forces a fresh evaluation when heat
 * sits near either extreme, and EvaluateSingleSkillDriver, consulted per driver during evaluation,
 * gates MELTAISkillDriver entries by minHeat, maxHeat and isRetool. Without a MelTComponent both
 * paths log a warning and fall back to BaseAI behaviour.
 */
using BepInEx;
using BepInEx.Configuration;
using EntityStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using RoR2.CharacterAI;
using RoR2.Orbs;
using RoR2.Projectile;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTComponents {
    public class MELTAI : BaseAI {
        public float heatCheckTimer = 0.35f;
        
        new public void FixedUpdate() {
            heatCheckTimer -= Time.deltaTime;

            if (heatCheckTimer <= 0) {
                heatCheckTimer = 0.35f;

                // Only a random value above 0.95 goes further, about one check in twenty, so with
                // 0.35-second checks a forced re-evaluation chance comes roughly every 7 seconds.
                if (UnityEngine.Random.value > 0.95) {
                    if (body && body.GetComponent<MelTComponent>()) {
                        var heatCount = body.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        var switchState = body.GetComponent<MelTComponent>().switchState;

                        // Fixed thresholds here: 95 or more heat while not switched, or 15 or less
                        // while switched; heat 96 with switchState false qualifies.
                        if (heatCount >= 95 && !switchState || heatCount <= 15 && switchState) {
                            var currentSkillDriverEvaluation = EvaluateSkillDrivers();

                            // Writing the result straight into skillDriverEvaluation replaces the
                            // running driver before base.FixedUpdate runs.
                            skillDriverEvaluation = currentSkillDriverEvaluation;
                        }
                    }
                    else {
                        Debug.LogWarning("MELTPlugin - MELTAI: Failed to locate MelTComponent of associated CharacterBody!");
                    }
                }
            }
            
            base.FixedUpdate();
        }

        protected override SkillDriverEvaluation? EvaluateSingleSkillDriver(in SkillDriverEvaluation currentSkillDriverEvaluation, AISkillDriver aiSkillDriver, float myHealthFraction) {
            if (body && body.GetComponent<MelTComponent>()) {
                if (aiSkillDriver is MELTAISkillDriver) {
                    var heatCount = body.GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex);

                    if ((aiSkillDriver as MELTAISkillDriver).isRetool) {
                        var switchState = body.GetComponent<MelTComponent>().switchState;

                        // A retool driver triggers at its own minHeat and maxHeat rather than the
                        // fixed 95 and 15 above, and the returned evaluation never calls the base
                        // checks, aiming at currentEnemy with infinite separation.
                        if (heatCount >= (aiSkillDriver as MELTAISkillDriver).maxHeat && !switchState || heatCount <= (aiSkillDriver as MELTAISkillDriver).minHeat && switchState) {
                            return new SkillDriverEvaluation {
                                dominantSkillDriver = aiSkillDriver,
                                target = currentEnemy,
                                separationSqrMagnitude = float.PositiveInfinity
                            };
                        }
                        else if (body.HasBuff(MELTPlugin.MELTSurvivor.overheatBuffIndex) && !switchState) {
                            // The overheat buff also triggers retooling when not switched,
                            // whatever the heat count.
                            return new SkillDriverEvaluation {
                                dominantSkillDriver = aiSkillDriver,
                                target = currentEnemy,
                                separationSqrMagnitude = float.PositiveInfinity
                            };
                        }
                        else {
                            return null;
                        }
                    }
                    else {
                        // Other MELT drivers reach the base evaluation only when heat lies within
                        // minHeat and maxHeat inclusive; with minHeat 20 and maxHeat 60, heat 70
                        // returns null and the driver is passed over.
                        if (heatCount >= (aiSkillDriver as MELTAISkillDriver).minHeat) {
                            if (heatCount <= (aiSkillDriver as MELTAISkillDriver).maxHeat) {
                                return base.EvaluateSingleSkillDriver(in currentSkillDriverEvaluation, aiSkillDriver, myHealthFraction);
                            }
                            else {
                                return null;
                            }
                        }
                        else {
                            return null;
                        }
                    }
                }
                else {
                    return base.EvaluateSingleSkillDriver(in currentSkillDriverEvaluation, aiSkillDriver, myHealthFraction);
                }
            }
            else {
                Debug.LogWarning("MELTPlugin - MELTAI: Failed to locate MelTComponent of associated CharacterBody!");
                
                return base.EvaluateSingleSkillDriver(in currentSkillDriverEvaluation, aiSkillDriver, myHealthFraction);
            }
        }
    }
}
