// Stand-in for the Unity engine: not the engine. Meshes, box colliders, falling rigidbodies, ray and sphere
// queries on boxes turned with their transforms, and trigger messages. No collisions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Collider : Component
    {
        public bool isTrigger { get; set; }
    }

    /// <summary>Its box is the MeshFilter mesh's bounds (a unit box without one), turned and scaled with its transform.</summary>
    public class BoxCollider : Collider
    {
        internal Vector3 center, half;
        internal Vector3[] axes;

        internal BoxCollider Place()
        {
            Bounds bounds = GetComponent<MeshFilter>()?.sharedMesh?.bounds ?? new Bounds(Vector3.zero, Vector3.one);
            Quaternion rotation = transform.rotation;
            Vector3 scale = transform.lossyScale;
            center = transform.TransformPoint(bounds.center);
            half = new Vector3(Math.Abs(bounds.extents.x * scale.x), Math.Abs(bounds.extents.y * scale.y), Math.Abs(bounds.extents.z * scale.z));
            axes = new[] { rotation * Vector3.right, rotation * Vector3.up, rotation * Vector3.forward };
            return this;
        }

        internal float Half(int axis) => axis == 0 ? half.x : axis == 1 ? half.y : half.z;

        internal float Reach(Vector3 direction) => Enumerable.Range(0, 3).Sum(i => Math.Abs(Vector3.Dot(axes[i], direction)) * Half(i));

        internal float Local(Vector3 point, int axis) => Vector3.Dot(point - center, axes[axis]);

        // Separating axis test; boxes that only touch do not overlap.
        internal bool Overlaps(BoxCollider other)
        {
            List<Vector3> tests = axes.Concat(other.axes).ToList();
            foreach (Vector3 a in axes)
                foreach (Vector3 b in other.axes)
                    tests.Add(Vector3.Cross(a, b));
            foreach (Vector3 axis in tests)
                if (axis.sqrMagnitude > 1e-8f && Math.Abs(Vector3.Dot(other.center - center, axis)) >= Reach(axis) + other.Reach(axis) - 1e-4f)
                    return false;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        // One physics step's worth of a force, as a force applied over Unity's fixed step.
        const float ForceStep = 0.02f;

        internal Vector3 velocity, angularVelocity;

        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }

        /// <summary>
        /// Unity scales an explosion's force down linearly with distance and divides by the body's
        /// mass; here every body within the radius gets the full force as a velocity change of
        /// explosionForce × 0.02 with no mass, e.g. a force of 500 adds 10 units per second away
        /// from the centre.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = transform.position - explosionPosition;
            if (explosionRadius <= 0 || away.magnitude <= explosionRadius)
                velocity += away.normalized * explosionForce * ForceStep;
        }

        /// <summary>
        /// Unity divides torque by the body's inertia; here torque × 0.02 goes straight into
        /// angular velocity.
        /// </summary>
        public void AddTorque(Vector3 torque) => angularVelocity += torque * ForceStep;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static List<BoxCollider> Boxes() => Engine.objects.Where(o => o.running).SelectMany(o => o.components.OfType<BoxCollider>()).Select(b => b.Place()).ToList();

        /// <summary>The nearest box along the ray, skipping boxes that hold the origin.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            direction = direction.normalized;
            float nearest = float.PositiveInfinity;
            foreach (BoxCollider box in Boxes())
            {
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                int face = -1;
                bool inside = true;
                for (int i = 0; i < 3 && enter <= exit; i++)
                {
                    float start = box.Local(origin, i), speed = Vector3.Dot(direction, box.axes[i]), half = box.Half(i);
                    inside &= Math.Abs(start) <= half;
                    if (Math.Abs(speed) < 1e-8f)
                    {
                        if (Math.Abs(start) > half)
                            exit = float.NegativeInfinity;
                        continue;
                    }
                    float near = (-Math.Sign(speed) * half - start) / speed, far = (Math.Sign(speed) * half - start) / speed;
                    if (near > enter)
                    {
                        enter = near;
                        face = i;
                    }
                    exit = Math.Min(exit, far);
                }
                if (inside || face < 0 || enter > exit || enter < 0 || enter >= nearest)
                    continue;
                nearest = enter;
                Vector3 normal = box.axes[face];
                hitInfo = new RaycastHit { point = origin + direction * enter, normal = Vector3.Dot(direction, normal) > 0 ? -normal : normal, collider = box };
            }
            return hitInfo.collider != null;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return Boxes().Where(box => (layerMask & (1 << box.gameObject.layer)) != 0 && Distance(box, position) <= radius).ToArray<Collider>();
        }

        static float Distance(BoxCollider box, Vector3 point)
        {
            float outside = 0;
            for (int i = 0; i < 3; i++)
            {
                float beyond = Math.Max(0, Math.Abs(box.Local(point, i)) - box.Half(i));
                outside += beyond * beyond;
            }
            return MathF.Sqrt(outside);
        }

        /// <summary>Moves falling bodies, then sends OnTriggerEnter to both objects of each trigger pair that starts to overlap.</summary>
        internal static void Simulate(float deltaTime)
        {
            foreach (Rigidbody body in Engine.objects.Where(o => o.running).SelectMany(o => o.components.OfType<Rigidbody>()).ToList())
            {
                if (body.isKinematic)
                    continue;
                if (body.useGravity)
                    body.velocity += Vector3.down * 9.81f * deltaTime;
                body.transform.position += body.velocity * deltaTime;
                if (body.angularVelocity.sqrMagnitude > 0)
                    body.transform.rotation = Quaternion.AngleAxis(body.angularVelocity.magnitude * deltaTime * Mathf.Rad2Deg, body.angularVelocity) * body.transform.rotation;
            }

            List<BoxCollider> boxes = Boxes();
            HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < boxes.Count; i++)
            {
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    BoxCollider a = boxes[i], b = boxes[j];
                    if (!(a.isTrigger || b.isTrigger) || (a.GetComponent<Rigidbody>() == null && b.GetComponent<Rigidbody>() == null) || !a.Overlaps(b))
                        continue;
                    now.Add((a, b));
                    if (touching.Contains((a, b)))
                        continue;
                    Send(a, b);
                    Send(b, a);
                }
            }
            touching = now;
        }

        static void Send(Collider to, Collider other)
        {
            foreach (MonoBehaviour behaviour in to.gameObject.components.OfType<MonoBehaviour>().ToList())
                if (to.gameObject.running)
                    Engine.Call(behaviour, "OnTriggerEnter", other);
        }
    }
}
