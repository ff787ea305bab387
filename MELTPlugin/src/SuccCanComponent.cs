/*
 * Pushes nearby targets with zero-damage hits coming from the object it sits on, then removes that
 * object. With counterMax at 1, the push happens on the first physics tick and the object is
 * destroyed on the second.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using R2API;

public class SuccCanComponent : MonoBehaviour
{ 
    public TeamFilter teamFilter;
    static public int counterMax = 1;
    int counter;
    public float force;
    public int frost;

    public void Start()
    {
        counter = 0;
    }

    public void FixedUpdate()
    {
        if(counter < counterMax)
        {
            List<HurtBox> list = HG.CollectionPool<HurtBox, List<HurtBox>>.RentCollection();

            BullseyeSearch bullseyeSearch = new BullseyeSearch();
            // Collects up to 40 hurt boxes within 25 units of this object, with targeting based on
            // the filter's team.
            RoR2.Orbs.BounceOrb.SearchForTargets(bullseyeSearch, teamFilter.teamIndex, base.gameObject.transform.position, 25f, 40, list, new List<HealthComponent>());

            for (int i = 0; i < list.Count; i++)
            {
                HurtBox hurtBox = list[i];
                if (hurtBox)
                {
                    DamageInfo damageInfo = new DamageInfo();
                    damageInfo.damage = 0f;
                    damageInfo.inflictor = null;
                    // The direction runs from this object to the target, so a positive force
                    // pushes outward and a negative force pulls inward.
                    damageInfo.force = (list[i].healthComponent.gameObject.transform.position - base.gameObject.transform.position).normalized * force;
                    damageInfo.crit = false;
                    damageInfo.procChainMask = default(ProcChainMask);
                    // Damage and proc coefficient are both zero, so the hit's role here is to
                    // deliver the force.
                    damageInfo.procCoefficient = 0f;
                    damageInfo.position = list[i].healthComponent.gameObject.transform.position;
                    damageInfo.damageColorIndex = DamageColorIndex.Item;

                    // The projectile's owner is credited as the attacker when present; otherwise
                    // the attacker stays unset.
                    if (base.GetComponent<RoR2.Projectile.ProjectileController>() && base.GetComponent<RoR2.Projectile.ProjectileController>().owner)
                    {
                        damageInfo.attacker = base.GetComponent<RoR2.Projectile.ProjectileController>().owner;
                    }

                    hurtBox.healthComponent.TakeDamage(damageInfo);
                }
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
        counter++;
    }
}
