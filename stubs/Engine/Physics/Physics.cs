// Stand-in for Unity's physics (PhysX module) with no simulation: components keep the values set on them and no collision or trigger message is raised by itself.
using System;

namespace UnityEngine
{
    public enum CollisionFlags
    {
        None = 0,
        Below = 4
    }

    public class Rigidbody : Component
    {
        [SerializeField] private bool m_IsKinematic;

        public bool isKinematic
        {
            get => m_IsKinematic;
            set => m_IsKinematic = value;
        }
    }

    public class Collider : Component
    {
    }

    /// <summary>No contact is simulated, so the engine makes none.</summary>
    public class Collision
    {
        public Collider collider { get; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    /// <summary>With no colliders it stands on a flat floor at the height where it last touched the ground.</summary>
    public class CharacterController : Collider
    {
        private bool _hasFloor;
        private float _floorHeight;

        public bool isGrounded { get; private set; }

        public CollisionFlags Move(Vector3 motion)
        {
            Vector3 position = transform.position;
            if (isGrounded || !_hasFloor)
            {
                _floorHeight = position.y;
                _hasFloor = true;
            }

            position += motion;
            isGrounded = position.y <= _floorHeight;
            if (isGrounded)
            {
                position.y = _floorHeight;
            }

            transform.position = position;
            return isGrounded ? CollisionFlags.Below : CollisionFlags.None;
        }
    }

    [Serializable]
    public struct JointLimits
    {
        public float min;
        public float max;
    }

    [Serializable]
    public struct JointMotor
    {
        public float targetVelocity;
        public float force;
    }

    /// <summary>The motor drives nothing; angle is the turn of the body about axis since it woke (its rest).</summary>
    public class HingeJoint : Component
    {
        [SerializeField] private Vector3 m_Axis = Vector3.right;
        [SerializeField] private JointLimits m_Limits;
        [SerializeField] private JointMotor m_Motor;
        private Quaternion _rest = Quaternion.identity;

        public JointLimits limits
        {
            get => m_Limits;
            set => m_Limits = value;
        }

        public JointMotor motor
        {
            get => m_Motor;
            set => m_Motor = value;
        }

        public float angle
        {
            get
            {
                Quaternion turn = Quaternion.Inverse(_rest) * transform.localRotation;
                float along = Vector3.Dot(new Vector3(turn.x, turn.y, turn.z), m_Axis.normalized);
                float degrees = 2f * Mathf.Atan2(along, turn.w) * Mathf.Rad2Deg;
                return degrees > 180f ? degrees - 360f : degrees <= -180f ? degrees + 360f : degrees;
            }
        }

        private void Awake() => _rest = transform.localRotation;
    }

    public static class Physics
    {
        private static readonly bool[,] _ignoredLayerPairs = new bool[32, 32];

        static Physics()
        {
            Engine.Resetting += () => Array.Clear(_ignoredLayerPairs, 0, _ignoredLayerPairs.Length);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31)
            {
                Debug.LogError("Layer numbers must be between 0 and 31!");
                return;
            }

            _ignoredLayerPairs[layer1, layer2] = _ignoredLayerPairs[layer2, layer1] = ignore;
        }
    }

    public struct LayerMask
    {
        // The project's layers: Unity's built-in ones and the user layers that the code names.
        private static readonly string[] _layerNames =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "Player", "InteractableCollision", "ModelCollision"
        };

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(_layerNames, layerName);
        }
    }
}
