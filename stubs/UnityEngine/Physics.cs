// Stand-in for the Unity engine's physics (UnityEngine.Physics, Collider, SphereCollider, Rigidbody,
// RaycastHit, Collision, LayerMask, ForceMode) in its plainest form: spheres only, rigidbodies that
// move by velocity and gravity, and enter messages when two colliders start to overlap. Own code
// written from the callers in src/, not the engine. EngineHost runs Physics.Step on each fixed step.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode
    {
        Force,
        Acceleration,
        Impulse,
        VelocityChange
    }

    public struct LayerMask
    {
        /// <summary>host: the project's layer names; the engine's built-in ones come first.</summary>
        public static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }
        };

        public int value;

        public static int NameToLayer(string layerName)
        {
            return layers.TryGetValue(layerName, out int layer) ? layer : -1;
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int value)
        {
            return new LayerMask { value = value };
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;

        public Rigidbody rigidbody
        {
            get { return collider == null ? null : collider.attachedRigidbody; }
        }

        public Transform transform
        {
            get
            {
                if (collider == null)
                    return null;
                Rigidbody body = collider.attachedRigidbody;
                return body != null ? body.transform : collider.transform;
            }
        }
    }

    public class Collision
    {
        public Collider collider;

        public Rigidbody rigidbody
        {
            get { return collider.attachedRigidbody; }
        }

        public Transform transform
        {
            get { return rigidbody != null ? rigidbody.transform : collider.transform; }
        }

        public GameObject gameObject
        {
            get { return transform.gameObject; }
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public Rigidbody attachedRigidbody
        {
            get { return GetComponentInParent<Rigidbody>(); }
        }

        internal virtual Vector3 Center
        {
            get { return transform.position; }
        }

        internal virtual float Radius
        {
            get { return 0f; }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            Vector3 c = Center;
            float r = Radius;
            return new Vector3(Mathf.Clamp(position.x, c.x - r, c.x + r), Mathf.Clamp(position.y, c.y - r, c.y + r), Mathf.Clamp(position.z, c.z - r, c.z + r));
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public float radius = 0.5f;

        internal override Vector3 Center
        {
            get { return transform.TransformPoint(center); }
        }

        internal override float Radius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
            }
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity = Vector3.zero;
        public Vector3 angularVelocity = Vector3.zero;
        public bool isKinematic;
        public bool useGravity = true;
        public float mass = 1f;

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // This stub changes the velocity at once, while Unity applies added forces during the
            // next physics step. It also does not skip kinematic bodies here, though Step never
            // moves them.
            velocity += VelocityChange(force, mode);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            AddForce(transform.TransformDirection(force), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            // This stub scales torque by mass, whereas Unity scales the change in angular velocity
            // by the body's inertia tensor.
            angularVelocity += VelocityChange(torque, mode);
        }

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            AddTorque(transform.TransformDirection(torque), mode);
        }

        private Vector3 VelocityChange(Vector3 v, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force:
                    return v * (Time.fixedDeltaTime / mass);
                case ForceMode.Acceleration:
                    return v * Time.fixedDeltaTime;
                case ForceMode.Impulse:
                    return v * (1f / mass);
                default:
                    return v;
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        private static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        public static bool Raycast(Ray ray, float maxDistance, int layerMask)
        {
            return Raycast(ray, out RaycastHit hit, maxDistance, layerMask);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0)
                    continue;
                // Nearest entry point of the ray into the sphere; a ray starting inside misses it.
                Vector3 toCenter = c.Center - ray.origin;
                float r = c.Radius;
                float along = Vector3.Dot(toCenter, ray.direction);
                float missSqr = toCenter.sqrMagnitude - along * along;
                if (missSqr > r * r || toCenter.sqrMagnitude <= r * r)
                    continue;
                float t = along - Mathf.Sqrt(r * r - missSqr);
                if (t < 0f || t > maxDistance || (found && t >= hitInfo.distance))
                    continue;
                found = true;
                hitInfo.distance = t;
                hitInfo.point = ray.GetPoint(t);
                hitInfo.normal = (hitInfo.point - c.Center).normalized;
                hitInfo.collider = c;
            }
            return found;
        }

        internal static void Step(List<Component> active)
        {
            float dt = Time.fixedDeltaTime;
            List<Collider> colliders = new List<Collider>();
            foreach (Component c in active)
            {
                if (c is Rigidbody body && !body.isKinematic)
                {
                    if (body.useGravity)
                        body.velocity += gravity * dt;
                    body.transform.position += body.velocity * dt;
                    if (body.angularVelocity != Vector3.zero)
                        body.transform.rotation = Quaternion.Euler(body.angularVelocity * (Mathf.Rad2Deg * dt)) * body.transform.rotation;
                }
                else if (c is Collider collider && collider.enabled)
                    colliders.Add(collider);
            }
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    Rigidbody ra = a.attachedRigidbody, rb = b.attachedRigidbody;
                    if (a.gameObject == b.gameObject || (ra != null && ra == rb))
                        continue;
                    // This stub only detects overlap and never resolves it, so bodies pass through
                    // each other instead of being pushed apart as in Unity.
                    if (Vector3.Distance(a.Center, b.Center) > a.Radius + b.Radius)
                        continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b)))
                        continue;
                    // This stub sends trigger messages even when neither collider has a Rigidbody,
                    // while Unity needs a Rigidbody on at least one of them.
                    if (a.isTrigger || b.isTrigger)
                    {
                        Send(a, "OnTriggerEnter", b);
                        Send(b, "OnTriggerEnter", a);
                    }
                    else if ((ra != null && !ra.isKinematic) || (rb != null && !rb.isKinematic))
                    {
                        Send(a, "OnCollisionEnter", new Collision { collider = b });
                        Send(b, "OnCollisionEnter", new Collision { collider = a });
                    }
                }
            }
            touching.Clear();
            touching.UnionWith(now);
        }

        private static void Send(Collider to, string message, object argument)
        {
            if (to.destroyed)
                return;
            to.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = to.attachedRigidbody;
            if (body != null && body.gameObject != to.gameObject)
                body.gameObject.SendMessage(message, argument, SendMessageOptions.DontRequireReceiver);
        }
    }
}
