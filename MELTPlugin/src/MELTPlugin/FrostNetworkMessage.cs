using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace MELTPlugin
{
    /// <summary>
    /// Sent by a client whose laser hit a target, so the server applies the frost for it.
    /// </summary>
    public class FrostNetworkMessage : INetMessage
    {
        public GameObject target;
        public float duration;

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(target);
            writer.Write(duration);
        }

        public void Deserialize(NetworkReader reader)
        {
            target = reader.ReadGameObject();
            duration = reader.ReadSingle();
        }

        public void OnReceived()
        {
            if (NetworkServer.active && target && target.GetComponent<HealthComponent>() && target.GetComponent<HealthComponent>().body)
            {
                target.GetComponent<HealthComponent>().body.AddTimedBuff(MELTContentPackProvider.buffDefFrost, duration);
            }
        }
    }
}
