/*
 * Spawns laser tracer effects on every peer. A client sends the message with fromServer false; the
 * server instantiates the normal or big tracer prefab at startPos, sets its CustomTracer
 * endpoints, and resends the same positions to clients with fromServer true, after which each
 * client builds its own copy.
 */
using BepInEx.Configuration;
using EntityStates;
using EntityStates.MelTStates;
using R2API;
using R2API.Networking;
using R2API.Networking.Interfaces;
using R2API.Utils;
using RoR2;
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTComponents {
    public class LaserTracerNetworkMessage : INetMessage, ISerializableObject {
        public Vector3 startPos;
        public Vector3 endPos;
        public bool fromServer;
        public bool big;

        public void Deserialize(NetworkReader reader) {
            startPos = reader.ReadVector3();
            endPos = reader.ReadVector3();
            fromServer = reader.ReadBoolean();
            big = reader.ReadBoolean();
        }

        public void OnReceived() {
            if (NetworkServer.active) {
                // A message already marked fromServer is ignored while the server is active, so a
                // resent message never spawns a second tracer there or gets resent again.
                if (!fromServer) {
                    GameObject target;

                    if (big) target = UnityEngine.Object.Instantiate(MelTLaser.laserTracerBigPrefab, startPos, Quaternion.identity);
                    else target = UnityEngine.Object.Instantiate(MelTLaser.laserTracerPrefab, startPos, Quaternion.identity);

                    target.GetComponent<CustomTracer>().startPoint = startPos;
                    target.GetComponent<CustomTracer>().endPoint = endPos;

                    // startPos, endPos and big are copied unchanged; only fromServer flips to
                    // true.
                    new LaserTracerNetworkMessage {
                        startPos = startPos, endPos = endPos, fromServer = true, big = big
                    }.Send(R2API.Networking.NetworkDestination.Clients);
                }
            }
            else {
                GameObject target;

                if (big) target = UnityEngine.Object.Instantiate(MelTLaser.laserTracerBigPrefab, startPos, Quaternion.identity);
                else target = UnityEngine.Object.Instantiate(MelTLaser.laserTracerPrefab, startPos, Quaternion.identity);

                target.GetComponent<CustomTracer>().startPoint = startPos;
                target.GetComponent<CustomTracer>().endPoint = endPos;
            }
        }
        
        public void Serialize(NetworkWriter writer) {
            writer.Write(startPos);
            writer.Write(endPos);
            writer.Write(fromServer);
            writer.Write(big);
        }
    }
}
