// Stand-in for UnityEngine.Rigidbody2D, UnityEngine.Collider2D, UnityEngine.BoxCollider2D and UnityEngine.ForceMode2D.
// Bodies integrate velocity, gravity (-9.81 y, at a gravity scale of 1), forces and torque at each fixed step of
// EngineLoop. A kinematic body still moves by its velocity but gravity and forces do not act on it.
// Contacts are not computed: they come from EngineLoop.Trigger, and a body lands on the ground under it (the
// blank placeholder scenes have no floor) through EngineLoop.Rest: it then stays still until pushed up.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    public partial class Rigidbody2D : Component
    {
        static readonly List<Rigidbody2D> s_bodies = new List<Rigidbody2D>();
        const float Gravity = -9.81f;

        Vector2 m_velocity;
        float m_angularVelocity;
        bool m_isKinematic;
        float m_gravityScale = 1;
        float m_mass = 1;
        Vector2 m_force;
        float m_torque;
        bool m_resting;

        internal Rigidbody2D() { }

        internal override void OnAttach() { s_bodies.Add(this); }
        internal override void OnDetach() { s_bodies.Remove(this); }

        public Vector2 velocity { get { return m_velocity; } set { m_velocity = value; } }
        // Degrees per second.
        public float angularVelocity { get { return m_angularVelocity; } set { m_angularVelocity = value; } }
        public bool isKinematic { get { return m_isKinematic; } set { m_isKinematic = value; } }
        public float mass { set { m_mass = value; } }
        // The body's rotational inertia, taken as its mass at unit radius.
        float inertia { get { return m_mass; } }

        public void AddForce(Vector2 force) { AddForce(force, ForceMode2D.Force); }

        public void AddForce(Vector2 force, ForceMode2D mode)
        {
            if (m_isKinematic) return;
            if (mode == ForceMode2D.Impulse) m_velocity += force * (1 / m_mass);
            else m_force += force;
        }

        // The force is given in the body's own axes.
        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode)
        {
            AddForce(transform.rotation * (Vector3)relativeForce, mode);
        }

        public void AddTorque(float torque) { AddTorque(torque, ForceMode2D.Force); }

        public void AddTorque(float torque, ForceMode2D mode)
        {
            if (m_isKinematic) return;
            if (mode == ForceMode2D.Impulse) m_angularVelocity += torque / inertia * Mathf.Rad2Deg;
            else m_torque += torque;
        }

        internal static void StepAll(float dt)
        {
            foreach (var body in s_bodies.ToArray())
                if (!body.m_destroyed && body.gameObject.activeInHierarchy && body.gameObject.InScene) body.Step(dt);
        }

        internal void Rest()
        {
            m_resting = true;
            m_velocity = Vector2.zero;
            m_angularVelocity = 0;
        }

        void Step(float dt)
        {
            if (m_resting && m_velocity.y <= 0 && m_force.y <= 0)
            {
                m_velocity = Vector2.zero;
                m_angularVelocity = 0;
                m_force = Vector2.zero;
                m_torque = 0;
                return;
            }
            m_resting = false;
            if (!m_isKinematic)
            {
                m_velocity += (new Vector2(0, Gravity * m_gravityScale) + m_force * (1 / m_mass)) * dt;
                m_angularVelocity += m_torque / inertia * Mathf.Rad2Deg * dt;
            }
            m_force = Vector2.zero;
            m_torque = 0;
            var t = transform;
            var p = t.position;
            t.position = new Vector3(p.x + m_velocity.x * dt, p.y + m_velocity.y * dt, p.z);
            if (m_angularVelocity != 0) t.rotation = Quaternion.Euler(0, 0, m_angularVelocity * dt) * t.rotation;
        }
    }

    public static partial class EngineLoop
    {
        // The body on an object lands on the ground under it.
        public static void Rest(GameObject go)
        {
            go.GetComponent<Rigidbody2D>().Rest();
        }
    }

    public partial class Collider2D : Behaviour
    {
        // The Rigidbody2D on this object or its nearest parent that has one.
        internal Rigidbody2D attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.m_parent)
                    foreach (var c in t.gameObject.m_components)
                        if (c is Rigidbody2D) return (Rigidbody2D)c;
                return null;
            }
        }
    }

    public partial class BoxCollider2D : Collider2D
    {
        Vector2 m_size = Vector2.one;

        public Vector2 size { get { return m_size; } set { m_size = value; } }
    }
}
