/*
 * Runs heat visuals and the overheat cycle for a body on each physics tick. It reads the body's
 * heat-buff stack count, turns two child-locator particle effects on and off from it, and scales
 * spread bloom by it. Reaching 100 heat starts overheat. While overheat is present, heat drains
 * one stack every second tick and the overheat buff is renewed. SwitchEquips separately toggles
 * between two equipment slots.
 */
using UnityEngine;
using RoR2;
using MELTPlugin;
using EntityStates;
using KinematicCharacterController;
using UnityEngine.Networking;

public class MELTComponent : MonoBehaviour
{
    public ChildLocator childLocator;
    public PairedSkillDef.ControlLightColor lightColor = PairedSkillDef.ControlLightColor.None;         
    public CharacterBody characterBody;

    public bool switchState = false;
    /// <summary>
    /// Flipped on every overheated tick that still has heat, so a heat stack is removed only on
    /// alternate ticks.
    /// </summary>
    public bool decreaseHeat = false;

    public void FixedUpdate()
    {
        int stacks = characterBody.GetBuffCount(MELTPlugin.MELTContentPackProvider.buffDefHeat);        

        // At 70 or more heat stacks the high-heat particles are switched on; below that they only
        // stop emitting, so particles already alive fade out.
        if(stacks >= 70)
        {
            if(childLocator.FindChild("HighHeatParticle"))
            {
                if (childLocator.FindChild("HighHeatParticle").gameObject.activeSelf == false)
                    childLocator.FindChild("HighHeatParticle").gameObject.SetActive(true);

                if (childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting == false)
                    childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().Play();
            }
        }
        else
        {
            if(childLocator.FindChild("HighHeatParticle"))
            {
                if (childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting)
                    childLocator.FindChild("HighHeatParticle").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
        }

        if(characterBody.HasBuff(MELTPlugin.MELTContentPackProvider.buffDefOverHeat))
        {
            if (childLocator.FindChild("OverheatParticle").gameObject.activeSelf == false)
                childLocator.FindChild("OverheatParticle").gameObject.SetActive(true);

            if (childLocator.FindChild("OverheatParticle") && childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting == false)
                childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().Play();


            // Example: overheated with 100 heat, the stacks drain over 200 ticks, and each removal
            // adds a fresh 7-second overheat buff, which keeps overheat on while heat remains.
            if(stacks > 0)
            {
                decreaseHeat = !decreaseHeat;
                if(!decreaseHeat)
                {
                    characterBody.RemoveBuff(MELTPlugin.MELTContentPackProvider.buffDefHeat);
                    characterBody.AddTimedBuff(MELTPlugin.MELTContentPackProvider.buffDefOverHeat, 7f);
                }
            }
        }
        else if(stacks >= 100)
        {
            characterBody.RemoveBuff(MELTPlugin.MELTContentPackProvider.buffDefHeat);
            characterBody.AddTimedBuff(MELTPlugin.MELTContentPackProvider.buffDefOverHeat, 7f);
        }
        else
        {
            if (childLocator.FindChild("OverheatParticle") && childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().isEmitting)
                childLocator.FindChild("OverheatParticle").gameObject.GetComponent<ParticleSystem>().Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        // The count is read again after any removal so bloom matches this tick's value; 70 stacks
        // gives a bloom of 0.7.
        stacks = characterBody.GetBuffCount(MELTPlugin.MELTContentPackProvider.buffDefHeat);
        characterBody.SetSpreadBloom(stacks / 100f, false);
    }

    public void SwitchEquips()
    {
        // The state is toggled before any check, so it flips even when there is no body, no
        // inventory or no active server.
        switchState = !switchState;

        if (characterBody)
        {
            // Only the server changes the active slot; the first call sets switchState to true and
            // selects slot 0, and the next call selects slot 1.
            if (characterBody.inventory &&  NetworkServer.active)
            {
                if (switchState)
                {
                    characterBody.inventory.SetActiveEquipmentSlot(0);
                }
                else
                {
                    characterBody.inventory.SetActiveEquipmentSlot(1);
                }
            }
        }
    }
}
