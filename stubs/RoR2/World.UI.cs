// Stand-in for the game's HUD crosshair: CrosshairController and CrosshairManager.
using System;
using UnityEngine;

namespace RoR2.UI
{
    public class CrosshairController : MonoBehaviour
    {
        [Serializable]
        public struct SpritePosition
        {
            public RectTransform target;
            public Vector3 zeroPosition;
            public Vector3 onePosition;
        }

        [Serializable]
        public struct SkillStockSpriteDisplay
        {
            public GameObject target;
        }

        public float maxSpreadAngle;
        public SpritePosition[] spriteSpreadPositions;
        public SkillStockSpriteDisplay[] skillStockSpriteDisplays;
    }

    // The HUD part that shows the watched body's crosshair: its own, or the sprint one while it sprints.
    public class CrosshairManager : MonoBehaviour
    {
        public const string sprintCrosshairPath = "prefabs/crosshair/SprintingCrosshair";
        public CharacterBody targetBody;           // stand-in: the body the HUD's camera follows
        public GameObject currentCrosshairPrefab;
        public GameObject crosshairInstance;

        void Update()
        {
            if (targetBody) UpdateCrosshair(targetBody, Vector3.zero, null);
        }

        // Stand-in entry: one HUD update for this body (the hook chain runs around it).
        public void UpdateCrosshair(CharacterBody body, Vector3 vector, Camera camera) => On.RoR2.UI.CrosshairManager.InvokeUpdateCrosshair(this, body, vector, camera);

        internal void UpdateCrosshairCore(CharacterBody body)
        {
            GameObject prefab = null;
            if (body && !body.hideCrosshair)
                prefab = body.isSprinting ? Resources.Load<GameObject>(sprintCrosshairPath) : body.crosshairPrefab;
            if (prefab == currentCrosshairPrefab && (crosshairInstance || !prefab)) return;
            if (crosshairInstance) Destroy(crosshairInstance);
            currentCrosshairPrefab = prefab;
            crosshairInstance = prefab ? Instantiate(prefab, transform.position, Quaternion.identity, transform) : null;
        }
    }
}
