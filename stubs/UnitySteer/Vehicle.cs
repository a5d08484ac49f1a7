// Stand-in for UnitySteer's DetectableObject and AutonomousVehicle (UnitySteer.Behaviors): each frame the vehicle
// moves the transform it was initialized with along the velocity its enabled steering behaviours ask for.
using UnityEngine;

namespace UnitySteer.Behaviors
{
    /// <summary>An object that vehicles can detect and steer toward.</summary>
    public class DetectableObject : MonoBehaviour
    {
        public Vector3 Position => transform.position;
    }

    public class AutonomousVehicle : DetectableObject
    {
        [SerializeField] private bool canMove = true;
        [SerializeField] private float maxSpeed = 1f;
        [SerializeField] private float maxForce = 10f;
        [SerializeField] private float turnTime = 0.25f;

        private Transform _body;
        private Steering[] _steerings = new Steering[0];
        private float _speed;

        public bool CanMove
        {
            get => canMove;
            set => canMove = value;
        }

        /// <summary>Top speed, in units per second.</summary>
        public float MaxSpeed
        {
            get => maxSpeed;
            set => maxSpeed = value;
        }

        /// <summary>How fast the vehicle gains speed, in units per second squared (it slows down at once).</summary>
        public float MaxForce
        {
            get => maxForce;
            set => maxForce = value;
        }

        /// <summary>Seconds the vehicle takes to turn half round toward the heading it is steered to.</summary>
        public float TurnTime
        {
            get => turnTime;
            set => turnTime = value;
        }

        /// <summary>The transform the vehicle moves; the rigidbody is not used (the stand-in has no physics).</summary>
        public void Initialize(Transform body, Rigidbody rigidbody)
        {
            _body = body;
        }

        /// <summary>Takes the steering behaviours under the vehicle (enabled or not) as its own.</summary>
        public void InitializeSteeringComponents()
        {
            _steerings = GetComponentsInChildren<Steering>(true);
        }

        private void Update()
        {
            if (!canMove || _body == null)
            {
                _speed = 0f;
                return;
            }
            float deltaTime = Time.deltaTime;
            var desired = Vector3.zero;
            foreach (var steering in _steerings)
            {
                if (steering && steering.isActiveAndEnabled)
                {
                    desired += steering.DesiredVelocity(_body, maxSpeed, deltaTime);
                }
            }
            desired = Vector3.ClampMagnitude(desired, maxSpeed);
            float desiredSpeed = desired.magnitude;
            if (desiredSpeed < 1e-5f)
            {
                _speed = 0f;
                return;
            }
            var direction = desired / desiredSpeed;
            float maxDegrees = turnTime > 0f ? 180f * deltaTime / turnTime : 180f;
            _body.rotation = Quaternion.RotateTowards(_body.rotation, Quaternion.LookRotation(direction, _body.up), maxDegrees);
            // The vehicle makes way as far as it faces its heading, so it turns before it speeds off.
            float facing = Mathf.Max(0f, Vector3.Dot(_body.forward, direction));
            _speed = Mathf.Min(desiredSpeed * facing, _speed + maxForce * deltaTime);
            _body.position += direction * (_speed * deltaTime);
        }
    }
}
