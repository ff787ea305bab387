// Stand-in for the game's character movement and input: motors on the flat world, facing, the input bank, model and child locators.
using System;
using UnityEngine;

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour, KinematicCharacterController.ICharacterController
    {
        public static float gravity = -30f;
        public Vector3 velocity, rootMotion;
        public Vector3 moveDirection;       // the wanted walking direction (length up to 1); the main state sets it from the input bank
        public float mass = 100f, airControl = 0.25f, walkSpeedPenaltyCoefficient = 1f;
        public bool disableAirControlUntilCollision, muteWalkMotion, generateParametersOnAwake;
        public CharacterDirection characterDirection;
        bool grounded = true;
        public bool isGrounded => grounded;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass > 0f) velocity += force * (1f / mass);
            if (velocity.y > 0f) grounded = false;
            if (disableAirControlUntilCollision) this.disableAirControlUntilCollision = true;
        }

        /// <summary>
        /// Movement here runs on a flat world whose ground is the plane y = 0, with no collision
        /// against anything else, unlike the game, whose motor moves through the kinematic
        /// character motor and collides with the level.
        /// </summary>
        void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            var body = GetComponent<CharacterBody>();
            var hc = GetComponent<HealthComponent>();
            if (hc && hc.isFrozen) { velocity = Vector3.zero; rootMotion = Vector3.zero; return; }
            if (velocity.y > 0f) grounded = false;
            float speed = (body ? body.moveSpeed : 7f) * walkSpeedPenaltyCoefficient;
            float accel = (body ? body.acceleration : 80f) * (grounded ? 1f : (disableAirControlUntilCollision ? 0f : airControl));
            var flat = new Vector3(velocity.x, 0f, velocity.z);
            var wanted = new Vector3(moveDirection.x, 0f, moveDirection.z) * speed;
            flat = Vector3.MoveTowards(flat, wanted, accel * dt);
            velocity = new Vector3(flat.x, grounded ? 0f : velocity.y + gravity * dt, flat.z);
            var pos = transform.position + velocity * dt + rootMotion;
            rootMotion = Vector3.zero;
            if (pos.y <= 0f)
            {
                pos.y = 0f;
                if (!grounded) { grounded = true; disableAirControlUntilCollision = false; }
                if (velocity.y < 0f) velocity.y = 0f;
            }
            else if (grounded && velocity.y <= 0f) pos.y = 0f;
            transform.position = pos;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 forward = Vector3.forward;
        public Vector3 moveVector;
        public Transform targetTransform, overrideAnimatorForwardTransform;
        public Component rootMotionAccumulator;
        public Animator modelAnimator;
        public bool driveFromRootRotation;
        public float turnSpeed = 360f;

        void FixedUpdate()
        {
            var flat = new Vector3(moveVector.x, 0f, moveVector.z);
            if (flat != Vector3.zero) forward = flat.normalized;
            var face = new Vector3(forward.x, 0f, forward.z);
            if (targetTransform && face != Vector3.zero) targetTransform.rotation = Quaternion.LookRotation(face);
        }
    }

    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down, wasDown;
            public bool justPressed => down && !wasDown;
            /// <summary>
            /// Only sets down, and Update copies down into wasDown, unlike the game, whose
            /// PushState first moves the old down into wasDown itself.
            /// </summary>
            public void PushState(bool newState) => down = newState;
        }

        public Vector3 moveVector;
        Vector3 aim = Vector3.forward;
        public Vector3 aimDirection { get => aim; set => aim = value == Vector3.zero ? aim : value.normalized; }
        public Vector3 aimOrigin { get { var body = GetComponent<CharacterBody>(); return body ? body.aimOrigin : transform.position; } }
        public ButtonState skill1, skill2, skill3, skill4, jump, sprint, activateEquipment, interact;

        // After every step's updates, what was down becomes the last state, so justPressed holds for one step.
        void Update()
        {
            skill1.wasDown = skill1.down; skill2.wasDown = skill2.down; skill3.wasDown = skill3.down; skill4.wasDown = skill4.down;
            jump.wasDown = jump.down; sprint.wasDown = sprint.down; activateEquipment.wasDown = activateEquipment.down; interact.wasDown = interact.down;
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
        public bool normalizeToFloor, autoUpdateModelTransform = true, dontReleaseModelOnDeath;
    }
}

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = new NameTransformPair[0];

    public Transform FindChild(string childName)
    {
        if (transformPairs != null)
            foreach (var pair in transformPairs)
                if (pair.name == childName) return pair.transform;
        return null;
    }
}

namespace KinematicCharacterController
{
    public interface ICharacterController { }
    public enum RigidbodyInteractionType { None }
    public enum StepHandlingMethod { None }

    /// <summary>
    /// Only holds settings and does no movement, ground detection or collision, unlike the real
    /// kinematic motor.
    /// </summary>
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public ICharacterController CharacterController { get; set; }
        public CapsuleCollider Capsule { get; set; }
        public Rigidbody Rigidbody { get; set; }
        public bool DetectDiscreteCollisions { get; set; }
        public bool PreventSnappingOnLedges { get; set; }
        public bool PreserveAttachedRigidbodyMomentum { get; set; }
        public bool HasPlanarConstraint { get; set; }
        public bool LedgeHandling { get; set; }
        public bool InteractiveRigidbodyHandling { get; set; }
        public bool SafeMovement { get; set; }
        public float GroundDetectionExtraDistance { get; set; }
        public float MaxStepHeight { get; set; }
        public float MinRequiredStepDepth { get; set; }
        public float MaxStableSlopeAngle { get; set; }
        public float MaxStableDistanceFromLedge { get; set; }
        public float MaxStableDenivelationAngle { get; set; }
        public RigidbodyInteractionType RigidbodyInteractionType { get; set; }
        public Vector3 PlanarConstraintAxis { get; set; }
        public StepHandlingMethod StepHandling { get; set; }
    }
}
