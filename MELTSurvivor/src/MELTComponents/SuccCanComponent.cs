/*
 * Gives a projectile one knockback pulse and then removes it. On its first FixedUpdate it finds up
 * to 40 hurt boxes within 25 units for its team filter's team, hits each with zero damage and
 * force along the line from the can, and optionally stacks frost; on the next step counter has
 * reached counterMax and the object is destroyed.
 */
using System.Collections.Generic;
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
using RoR2.UI;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTComponents {
    public class SuccCanComponent : MonoBehaviour {
        /// <summary>
        /// Static, so every can shares this limit; at 1 there is exactly one pulse before
        /// destruction.
        /// </summary>
        public static int counterMax = 1;

        public TeamFilter teamFilter;

        private int counter;

        public float force;
        public int frost;

        public void Start() {
            counter = 0;
        }

        public void FixedUpdate() {
            if (counter < counterMax) {
                var hurtBoxesList = HG.CollectionPool<HurtBox, List<HurtBox>>.RentCollection();

                var bullseyeSearch = new BullseyeSearch();
                BounceOrb.SearchForTargets(bullseyeSearch, teamFilter.teamIndex, gameObject.transform.position,
                    25f, 40, hurtBoxesList, new List<HealthComponent>());

                for (var i = 0; i < hurtBoxesList.Count; i++) {
                    var hurtBox = hurtBoxesList[i];
                    if (hurtBox) {
                        // Damage and proc coefficient are zero, so the hit only applies force:
                        // positive force pushes targets away from the can, negative force draws
                        // them in.
                        var damageInfo = new DamageInfo {
                            damage = 0,
                            inflictor = null,
                            force = (hurtBoxesList[i].healthComponent.gameObject.transform.position -
                                     gameObject.transform.position).normalized * force,
                            crit = false,
                            procChainMask = default,
                            procCoefficient = 0,
                            position = hurtBoxesList[i].healthComponent.gameObject.transform.position,
                            damageColorIndex = DamageColorIndex.Bleed
                        };

                        // The projectile's owner, when present, is credited as attacker.
                        if (gameObject.GetComponent<ProjectileController>() &&
                            gameObject.GetComponent<ProjectileController>().owner)
                            damageInfo.attacker = gameObject.GetComponent<ProjectileController>().owner;

                        hurtBox.healthComponent.TakeDamage(damageInfo);

                        // Each point of frost adds a separate 10-second frost buff, so frost 3
                        // gives three stacks.
                        if (hurtBox.healthComponent.body && frost > 0)
                            for (var j = 0; j < frost; j++)
                                hurtBox.healthComponent.body.AddTimedBuff(MELTPlugin.MELTSurvivor.frostBuffIndex, 10);
                    }
                }
            }
            else {
                Destroy(gameObject);
            }

            counter++;
        }
    }
}
