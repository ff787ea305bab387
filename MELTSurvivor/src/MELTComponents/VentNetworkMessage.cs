/*
 * Asks the server to apply a zero-damage pull around a character: on the server, OnReceived finds
 * up to 40 hurt boxes within 10 units for the target body's team and hits each with force along
 * the line to the target, while clients do nothing on receipt. Serialize and Deserialize keep the
 * target-then-force order.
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
using RoR2.Orbs;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTComponents {
    public class VentNetworkMessage : INetMessage, ISerializableObject { // this is stupid but whatever
        public GameObject target;
        public float force;

        public void Deserialize(NetworkReader reader) {
            target = reader.ReadGameObject();
            force = reader.ReadSingle();
        }

        public void OnReceived() {
            if (NetworkServer.active) {
                if (target && target.GetComponent<CharacterBody>()) {
                    var hurtBoxesList = HG.CollectionPool<HurtBox, List<HurtBox>>.RentCollection();

                    var bullseyeSearch = new BullseyeSearch();
                    BounceOrb.SearchForTargets(bullseyeSearch, target.GetComponent<CharacterBody>().teamComponent.teamIndex, target.transform.position,
                        10f, 40, hurtBoxesList, new List<HealthComponent>());
                    
                    for (int i = 0; i < hurtBoxesList.Count; i++) {
                        var hurtBox = hurtBoxesList[i];
                        if (hurtBox) {
                            // The direction runs from target to victim and is scaled by -force, so
                            // a positive force pulls victims in: a victim 4 units east with force
                            // 2000 gets a 2000 push west, toward the target. The sign is the
                            // reverse of SuccCanComponent's.
                            var damageInfo = new DamageInfo {
                                damage = 0,
                                inflictor = null,
                                force = (hurtBoxesList[i].healthComponent.gameObject.transform.position - target.transform.position).normalized * -force,
                                crit = false,
                                procChainMask = default,
                                procCoefficient = 0,
                                position = hurtBoxesList[i].healthComponent.gameObject.transform.position,
                                damageColorIndex = DamageColorIndex.Bleed
                            };

                            // The sending character is credited as attacker of each hit.
                            damageInfo.attacker = target;
                            
                            hurtBox.healthComponent.TakeDamage(damageInfo);
                        }
                    }
                }
                else {
                    // Only logged on the server; on clients the outer check already skips
                    // everything.
                    Debug.LogError("MELTPlugin - Server: Could not locate target of VentNetworkMessage");
                }
            }
        }
        
        public void Serialize(NetworkWriter writer) {
            writer.Write(target);
            writer.Write(force);
        }
    }
}
