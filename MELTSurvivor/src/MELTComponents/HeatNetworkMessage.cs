/*
 * Carries a signed change in heat to the server, which adds or removes that many untimed heat buff
 * stacks on the target's CharacterBody and then recalculates its stats. Serialize and Deserialize
 * keep the same order, target first and amount second.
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
using System.Security;
using System.Security.Permissions;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTComponents {
    public class HeatNetworkMessage : INetMessage, ISerializableObject {
        public int heatAmount;
        public GameObject target;

        public void Deserialize(NetworkReader reader) {
            target = reader.ReadGameObject();
            heatAmount = reader.ReadInt32();
        }

        public void OnReceived() {
            if (target && NetworkServer.active && target.GetComponent<CharacterBody>()) {
                if (heatAmount > 0) {
                    // Each pass adds one stack and counts heatAmount down, so the field reads zero
                    // once the loop ends.
                    while (heatAmount > 0) {
                        target.GetComponent<CharacterBody>().AddBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        heatAmount--;
                    }
                }
                else if (heatAmount < 0) {
                    // Removal stops early when the body runs out of heat stacks: with heatAmount
                    // -5 and 3 stacks, three are removed and heatAmount is left at -2.
                    while (heatAmount < 0 && target.GetComponent<CharacterBody>().GetBuffCount(MELTPlugin.MELTSurvivor.heatBuffIndex) > 0) {
                        target.GetComponent<CharacterBody>().RemoveBuff(MELTPlugin.MELTSurvivor.heatBuffIndex);
                        heatAmount++;
                    }
                }

                // Runs after any change, and also when heatAmount was zero.
                target.GetComponent<CharacterBody>().RecalculateStats();
            }
            else {
                Debug.LogError("MELTPlugin - Server: Could not locate target of HeatNetworkMessage");
            }
        }
        
        public void Serialize(NetworkWriter writer) {
            writer.Write(target);
            writer.Write(heatAmount);            
        }
    }
}
