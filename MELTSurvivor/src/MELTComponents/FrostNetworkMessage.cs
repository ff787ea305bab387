/*
 * Carries a frost application across the network: a peer writes a target object and an integer,
 * and on the server OnReceived gives that target's body the frost buff as a timed buff. The server
 * check sits in the same condition as the target lookup, so on a client this only logs an error.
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
    public class FrostNetworkMessage : INetMessage, ISerializableObject {
        public int frostAmount;
        public GameObject target;

        public void Deserialize(NetworkReader reader) {
            target = reader.ReadGameObject();
            frostAmount = reader.ReadInt32();
        }

        public void OnReceived() {
            if (target && NetworkServer.active && target.GetComponent<HealthComponent>() &&
                target.GetComponent<HealthComponent>().body) {
                // frostAmount becomes the duration argument of one timed buff, not a count of
                // stacks.
                target.GetComponent<HealthComponent>().body.AddTimedBuff(MELTPlugin.MELTSurvivor.frostBuffIndex,
                    frostAmount);
            }
            else {
                Debug.LogError("MELTPlugin - Server: Could not locate target of FrostNetworkMessage");
            }
        }
        
        public void Serialize(NetworkWriter writer) {
            writer.Write(target);
            writer.Write(frostAmount);
        }
    }
}
