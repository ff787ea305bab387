// Stand-in for the game's interactables: purchases, interactors, highlights, holograms, shakes.
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace RoR2
{
    public enum CostTypeIndex { None, VolatileBattery }

    public class EntityLocator : MonoBehaviour
    {
        public GameObject entity;
    }

    public class PurchaseInteraction : MonoBehaviour
    {
        public string displayNameToken, contextToken, requiredUnlockable;
        public CostTypeIndex costType;
        public int cost;
        public bool available = true;
        public bool automaticallyScaleCostWithDifficulty, ignoreSpherecastForInteractability, setUnavailableOnTeleporterActivated, isShrine, isGoldShrine;
        public GameObject lockGameObject;
        public UnityEvent<Interactor> onPurchase = new UnityEvent<Interactor>();

        public bool CanBeAffordedByInteractor(Interactor interactor)
        {
            switch (costType)
            {
                case CostTypeIndex.VolatileBattery:
                    var inventory = interactor ? BodyInventory(interactor) : null;
                    return inventory && inventory.currentEquipmentIndex == EquipmentIndex.QuestVolatileBattery;
                default: return true;
            }
        }

        static Inventory BodyInventory(Interactor interactor)
        {
            var body = interactor.GetComponent<CharacterBody>();
            return body ? body.inventory : null;
        }

        // The interactor uses this object: if it is available and affordable, the cost is paid and onPurchase is raised.
        public bool OnInteractionBegin(Interactor interactor)
        {
            if (!available || !CanBeAffordedByInteractor(interactor)) return false;
            if (costType == CostTypeIndex.VolatileBattery) BodyInventory(interactor).SetEquipmentIndex(EquipmentIndex.None);
            Debug.Log("Purchased " + displayNameToken + " by " + interactor.name);
            onPurchase.Invoke(interactor);
            return true;
        }
    }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance = 1f;

        // Stand-in entry: use an interactable within reach (its collider's EntityLocator leads to it).
        public bool AttemptInteraction(GameObject interactable)
        {
            var locator = interactable ? interactable.GetComponent<EntityLocator>() : null;
            if (locator && locator.entity) interactable = locator.entity;
            var purchase = interactable ? interactable.GetComponent<PurchaseInteraction>() : null;
            if (!purchase || (interactable.transform.position - transform.position).magnitude > maxInteractionDistance) return false;
            return purchase.OnInteractionBegin(this);
        }
    }

    // On a body: the interact button uses the nearest purchasable thing within the interactor's reach.
    public class InteractionDriver : MonoBehaviour
    {
        public bool highlightInteractor;

        void FixedUpdate()
        {
            var bank = GetComponent<InputBankTest>();
            var interactor = GetComponent<Interactor>();
            if (!bank || !interactor || !bank.interact.justPressed) return;
            // The nearest PurchaseInteraction is tried even when unavailable or out of reach, and
            // no other is tried after it. The game's Interactor picks its target with a ray along
            // the aim and an overlap around the body.
            var nearest = FindObjectsOfType<PurchaseInteraction>().OrderBy(p => (p.transform.position - transform.position).sqrMagnitude).FirstOrDefault();
            if (nearest) interactor.AttemptInteraction(nearest.gameObject);
        }
    }

    public class Highlight : MonoBehaviour
    {
        public enum HighlightColor { interactive }
        public Renderer targetRenderer;
        public float strength;
        public HighlightColor highlightColor;
    }

    public class ShakeEmitter : MonoBehaviour
    {
        public bool amplitudeTimeDecay, scaleShakeRadiusWithLocalScale, shakeOnStart;
        public float duration, radius;
    }

    public class ScaleParticleSystemDuration : MonoBehaviour
    {
        public float newDuration;
    }
}

namespace RoR2.Hologram
{
    public class HologramProjector : MonoBehaviour
    {
        public Transform hologramPivot;
        public float displayDistance;
        public bool disableHologramRotation;
    }
}
