// Stand-in for the Unity engine (UnityEngine), not the real engine: Rigidbody, colliders, LayerMask and
// RaycastHit. No simulation: they keep the values set on them; forces change the body's velocity.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public Rigidbody() { mass = 1f; }

        public Vector3 velocity { get; set; }
        public float mass { get; set; }
        public bool isKinematic { get; set; }

        /// <summary>The velocity change a force gives over one physics step.</summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Unlike Unity, which applies forces during the next physics step, this stub changes
            // velocity at once, and nothing else (gravity, drag, stepping) ever changes it.
            if (isKinematic) return;
            switch (mode)
            {
                case ForceMode.Force: velocity += force * Time.fixedDeltaTime / mass; break;
                case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
                case ForceMode.Impulse: velocity += force / mass; break;
                case ForceMode.VelocityChange: velocity += force; break;
            }
        }

        /// <summary>
        /// The position is ignored, so no spin results, unlike Unity, where a force off the centre
        /// of mass also adds torque.
        /// </summary>
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode) { AddForce(force, mode); }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 dir = transform.position - (explosionPosition - Vector3.up * upwardsModifier);
            float distance = dir.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius) return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce(dir.normalized * explosionForce * falloff, mode);
        }
    }

    public class Collider : Component
    {
        public Collider() { enabled = true; }

        public bool enabled { get; set; }
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public BoxCollider() { size = Vector3.one; }

        public Vector3 size { get; set; }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
    }

    public struct LayerMask
    {
        int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { LayerMask m; m.m_Mask = intVal; return m; }
    }
}
