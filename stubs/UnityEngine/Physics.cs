// Stand-in for the Unity engine's physics, kept plain: axis-aligned boxes, no gravity and no collision response.
// Bodies move by velocity (slowed by drag, held by constraints); overlapping pairs get trigger/collision messages;
// rays hit collider bounds; drive joints and 2D spring joints pull their connected body toward the joint.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Physics.Step first lets ConfigurableJoint and SpringJoint2D overwrite the velocities of
    /// their connected bodies and messages particle hits. It then moves each non-kinematic body on
    /// an active object. Last, it compares the world bounds of all live colliders pair by pair and
    /// keeps the touching set between steps to choose Enter, Stay or Exit.
    /// </summary>
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum ForceMode2D { Force, Impulse }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }
    public enum JointDriveMode { None, Position, Velocity, PositionAndVelocity }
    public enum ConfigurableJointMotion { Locked, Limited, Free }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool isKinematic { get; set; }
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 centerOfMass { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public void AddForce(Vector3 f) => AddForce(f, ForceMode.Force);
        public void AddForce(Vector3 f, ForceMode mode)
        {
            if (isKinematic) return;
            // Velocity changes at once here, unlike Unity, which gathers added forces and applies
            // them during the next physics step, so velocity reads unchanged until then.
            velocity += mode switch
            {
                ForceMode.Force => f / mass * Time.fixedDeltaTime,
                ForceMode.Acceleration => f * Time.fixedDeltaTime,
                ForceMode.Impulse => f / mass,
                _ => f,
            };
        }
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z));
        public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
        /// <summary>
        /// Moves the transform at once, unlike Unity, where MovePosition takes effect during the
        /// next physics step.
        /// </summary>
        public void MovePosition(Vector3 p) => position = p;
        public void Sleep() => velocity = Vector3.zero;
        internal void Integrate(float dt)
        {
            velocity *= 1f / (1f + drag * dt);
            var v = velocity;
            if ((constraints & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
            if ((constraints & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
            velocity = v;
            transform.position += v * dt;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public float mass { get; set; } = 1;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public float gravityScale { get; set; } = 1;
        public bool isKinematic { get; set; }
        public Vector2 position { get => transform.position; set => transform.position = new Vector3(value.x, value.y, transform.position.z); }
        public void AddForce(Vector2 f) => AddForce(f, ForceMode2D.Force);
        public void AddForce(Vector2 f, ForceMode2D mode)
        {
            // As with the 3D body, the change reaches velocity at once rather than at the next
            // physics step as in Unity.
            if (!isKinematic) velocity += mode == ForceMode2D.Force ? f / mass * Time.fixedDeltaTime : f / mass;
        }
        public void MovePosition(Vector2 p) => position = p;
        internal void Integrate(float dt)
        {
            velocity *= 1f / (1f + drag * dt);
            var p = transform.position;
            transform.position = new Vector3(p.x + velocity.x * dt, p.y + velocity.y * dt, p.z);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public Rigidbody attachedRigidbody => gameObject.GetComponentInParent<Rigidbody>();
        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                var b = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    b.Encapsulate(transform.TransformPoint(corner));
                }
                return b;
            }
        }
        public bool Raycast(Ray ray, out RaycastHit hit, float maxDistance)
        {
            hit = new RaycastHit();
            if (!enabled || !gameObject.activeInHierarchy || !bounds.IntersectRay(ray, out float d) || d > maxDistance) return false;
            // The normal is always the reverse of the ray direction here, unlike Unity, which
            // reports the normal of the surface that was hit.
            hit = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = this, normal = -ray.direction };
            return true;
        }
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalBounds => new Bounds(center, size);
    }
    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2);
    }
    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2;
        public int direction { get; set; } = 1;
        internal override Bounds LocalBounds
        {
            get { var s = Vector3.one * radius * 2; s[direction] = Math.Max(height, radius * 2); return new Bounds(center, s); }
        }
    }
    public struct WheelHit
    {
        public Vector3 point, normal;
        public Collider collider;
        public float force;
    }
    public class WheelCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        internal override Bounds LocalBounds => new Bounds(center, Vector3.one * radius * 2);
        /// <summary>Revolutions per minute, from its body's speed along x.</summary>
        public float rpm
        {
            get
            {
                var body = attachedRigidbody;
                if (body == null || radius <= 0) return 0;
                // Unity takes rpm from the wheel's own simulated spin. Here it comes only from the
                // x velocity of the body, whatever way the wheel faces.
                return body.velocity.x / (2 * Mathf.PI * radius * transform.lossyScale.y) * 60f;
            }
        }
        public bool GetGroundHit(out WheelHit hit)
        {
            hit = new WheelHit();
            Vector3 origin = transform.TransformPoint(center);
            float reach = (radius + suspensionDistance) * transform.lossyScale.y + 0.05f;
            foreach (var c in Physics.Colliders()) // the nearest ground under the wheel
            {
                if (c == this || c.isTrigger || c.attachedRigidbody == attachedRigidbody && attachedRigidbody != null) continue;
                if (c.bounds.IntersectRay(new Ray(origin, Vector3.down), out float d) && d <= reach)
                {
                    // The normal is always up and force is always 1 in this stub, unlike Unity,
                    // which gives the contact surface normal and the force applied at the contact.
                    hit = new WheelHit { point = origin + Vector3.down * d, normal = Vector3.up, collider = c, force = 1 };
                    reach = d;
                }
            }
            return hit.collider != null;
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => gameObject.GetComponentInParent<Rigidbody2D>();
        public Vector2 offset { get; set; }
        internal virtual Vector2 LocalSize => Vector2.zero;
        public Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                var center = transform.TransformPoint(offset);
                return new Bounds(center, new Vector3(Math.Abs(LocalSize.x * s.x), Math.Abs(LocalSize.y * s.y), 0));
            }
        }
        public bool OverlapPoint(Vector2 p) => enabled && gameObject.activeInHierarchy && p.x >= bounds.min.x && p.x <= bounds.max.x && p.y >= bounds.min.y && p.y <= bounds.max.y;
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public Vector2 center { get => offset; set => offset = value; }
        internal override Vector2 LocalSize => size;
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        public Vector2 center { get => offset; set => offset = value; }
        /// <summary>
        /// The circle is treated as its bounding square, so OverlapPoint also accepts points in the
        /// corners, which Unity's circle test rejects.
        /// </summary>
        internal override Vector2 LocalSize => Vector2.one * radius * 2;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider?.attachedRigidbody;
        public Transform transform => collider?.transform;
    }
    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody rigidbody => collider.attachedRigidbody;
        public Vector3 relativeVelocity { get; internal set; }
    }
    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
        public Rigidbody2D rigidbody => collider.attachedRigidbody;
    }

    public struct JointDrive
    {
        public JointDriveMode mode { get; set; }
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
        public float maximumForce { get; set; }
    }
    public struct JointSpring { public float spring, damper, targetPosition; }
    public struct JointLimits { public float min, max, minBounce, maxBounce, bounciness; }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public bool enableCollision { get; set; }
    }
    public class FixedJoint : Joint { }
    public class HingeJoint : Joint
    {
        public bool useSpring { get; set; }
        public bool useLimits { get; set; }
        public bool useMotor { get; set; }
        public JointSpring spring { get; set; }
        public JointLimits limits { get; set; }
        /// <summary>
        /// Always 0 in this stub, unlike Unity, which reports the joint's current angle.
        /// </summary>
        public float angle => 0;
    }
    public class ConfigurableJoint : Joint
    {
        public JointDrive xDrive { get; set; }
        public JointDrive yDrive { get; set; }
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public Vector3 targetPosition { get; set; }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }
    }
    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
    }
    public class SpringJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; }
        public float frequency { get; set; } = 1;
        public float dampingRatio { get; set; }
    }
    public class DistanceJoint2D : AnchoredJoint2D { public float distance { get; set; } = 1; public bool maxDistanceOnly { get; set; } }
    public class HingeJoint2D : AnchoredJoint2D { public bool useLimits { get; set; } public bool useMotor { get; set; } }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Object, Object)> _ignored = new HashSet<(Object, Object)>();
        static HashSet<(Object, Object)> _touching = new HashSet<(Object, Object)>();
        internal static void ResetPhysics() { _ignored.Clear(); _touching.Clear(); }

        internal static IEnumerable<Collider> Colliders() =>
            Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider>().Where(c => c.enabled && !c.destroyed);
        static IEnumerable<Collider2D> Colliders2D() =>
            Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<Collider2D>().Where(c => c.enabled && !c.destroyed);

        public static void IgnoreCollision(Collider a, Collider b) => IgnoreCollision(a, b, true);
        public static void IgnoreCollision(Collider a, Collider b, bool ignore)
        {
            if (ignore) { _ignored.Add((a, b)); _ignored.Add((b, a)); }
            else { _ignored.Remove((a, b)); _ignored.Remove((b, a)); }
        }
        public static bool GetIgnoreCollision(Collider a, Collider b) => _ignored.Contains((a, b));

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance) => Raycast(ray, out hit, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            hit = new RaycastHit();
            bool found = false;
            foreach (var c in Colliders())
            {
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Raycast(ray, out var h, maxDistance) && (!found || h.distance < hit.distance)) { hit = h; found = true; }
            }
            return found;
        }
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(new Ray(origin, direction), out _, maxDistance);

        /// <summary>One fixed step: bodies move, joints pull, and overlapping pairs get their messages.</summary>
        internal static void Step(float dt)
        {
            var bodies = Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).Where(c => !c.destroyed).ToList();
            foreach (var j in bodies.OfType<ConfigurableJoint>())
            {
                var body = j.connectedBody;
                if (body == null || body.isKinematic) continue;
                Vector3 target = j.transform.TransformPoint(j.anchor);
                Vector3 attached = body.transform.TransformPoint(j.connectedAnchor);
                Vector3 pull = (target - attached) / dt;
                var v = body.velocity;
                // Only whether positionSpring is above 0 counts here, and damper, maximumForce and
                // mode are ignored. The velocity is set to close the whole gap in one step, unlike
                // Unity's spring drive.
                if (j.xDrive.positionSpring > 0) v.x = pull.x;
                if (j.yDrive.positionSpring > 0) v.y = pull.y;
                body.velocity = v;
            }
            foreach (var j in bodies.OfType<SpringJoint2D>())
            {
                var body = j.connectedBody;
                if (!j.enabled || body == null || body.isKinematic) continue;
                Vector2 target = j.transform.TransformPoint(j.anchor);
                Vector2 attached = body.transform.TransformPoint(j.connectedAnchor);
                // distance and dampingRatio are ignored, so the body is pulled onto the anchor
                // instead of being held at a spring distance as in Unity.
                body.velocity = (target - attached) * Math.Min(1f, j.frequency * dt * 2 * Mathf.PI) / dt;
            }
            // Particles fly along the system's forward axis for their lifetime; the first collider they reach gets
            // OnParticleCollision (with the system's object), and so does the system (with the object hit).
            foreach (var ps in bodies.OfType<ParticleSystem>())
            {
                if (!ps.isPlaying || !ps.enableEmission || ps.emissionRate <= 0) continue;
                if (!Raycast(new Ray(ps.transform.position, ps.transform.forward), out var hit, ps.startSpeed * ps.startLifetime)) continue;
                Engine.Message(ps.gameObject, "OnParticleCollision", hit.collider.gameObject);
                Engine.Message(hit.collider.gameObject, "OnParticleCollision", ps.gameObject);
            }
            foreach (var b in bodies.OfType<Rigidbody>()) if (!b.isKinematic) b.Integrate(dt);
            foreach (var b in bodies.OfType<Rigidbody2D>()) if (!b.isKinematic) b.Integrate(dt);

            var now = new HashSet<(Object, Object)>();
            var all = Colliders().ToList();
            for (int i = 0; i < all.Count; i++)
                for (int k = i + 1; k < all.Count; k++)
                {
                    Collider a = all[i], b = all[k];
                    if (a.attachedRigidbody == null && b.attachedRigidbody == null) continue;
                    if (a.attachedRigidbody == b.attachedRigidbody || _ignored.Contains((a, b))) continue;
                    if (a.bounds.Intersects(b.bounds)) now.Add((a, b));
                }
            var all2D = Colliders2D().ToList();
            for (int i = 0; i < all2D.Count; i++)
                for (int k = i + 1; k < all2D.Count; k++)
                {
                    Collider2D a = all2D[i], b = all2D[k];
                    if (a.attachedRigidbody == null && b.attachedRigidbody == null || a.attachedRigidbody == b.attachedRigidbody) continue;
                    var ba = a.bounds; var bb = b.bounds;
                    if (ba.min.x <= bb.max.x && ba.max.x >= bb.min.x && ba.min.y <= bb.max.y && ba.max.y >= bb.min.y) now.Add((a, b));
                }
            foreach (var pair in now) Notify(pair, _touching.Contains(pair) ? "Stay" : "Enter");
            // A collider switched off, deactivated or destroyed while touching leaves without an exit message.
            var live = new HashSet<Object>(all.Concat<Object>(all2D));
            foreach (var pair in _touching.Where(p => !now.Contains(p) && live.Contains(p.Item1) && live.Contains(p.Item2)).ToArray()) Notify(pair, "Exit");
            _touching = now;
        }
        static void Notify((Object, Object) pair, string phase)
        {
            if (pair.Item1 is Collider a && pair.Item2 is Collider b)
            {
                if (a.isTrigger || b.isTrigger) { Tell(a, b, "OnTrigger" + phase, b); Tell(b, a, "OnTrigger" + phase, a); }
                else
                {
                    Tell(a, b, "OnCollision" + phase, new Collision { collider = b, relativeVelocity = Velocity(b) - Velocity(a) });
                    Tell(b, a, "OnCollision" + phase, new Collision { collider = a, relativeVelocity = Velocity(a) - Velocity(b) });
                }
            }
            else if (pair.Item1 is Collider2D a2 && pair.Item2 is Collider2D b2)
            {
                // 2D pairs get no Stay message here, unlike Unity, which sends OnTriggerStay2D and
                // OnCollisionStay2D on each step while they touch.
                if (phase == "Stay") return;
                if (a2.isTrigger || b2.isTrigger) { Tell2D(a2, "OnTrigger" + phase + "2D", b2); Tell2D(b2, "OnTrigger" + phase + "2D", a2); }
                else { Tell2D(a2, "OnCollision" + phase + "2D", new Collision2D { collider = b2 }); Tell2D(b2, "OnCollision" + phase + "2D", new Collision2D { collider = a2 }); }
            }
        }
        static Vector3 Velocity(Collider c) => c.attachedRigidbody?.velocity ?? Vector3.zero;
        static void Tell(Collider self, Collider other, string message, object arg)
        {
            Engine.Message(self.gameObject, message, arg);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Engine.Message(body.gameObject, message, arg);
        }
        static void Tell2D(Collider2D self, string message, object arg)
        {
            Engine.Message(self.gameObject, message, arg);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) Engine.Message(body.gameObject, message, arg);
        }
    }

    public static class Physics2D
    {
        public static Collider2D OverlapPoint(Vector2 point) => OverlapPoint(point, Physics.DefaultRaycastLayers);
        public static Collider2D OverlapPoint(Vector2 point, int layerMask) => OverlapPointAll(point, layerMask).FirstOrDefault();
        public static Collider2D[] OverlapPointAll(Vector2 point) => OverlapPointAll(point, Physics.DefaultRaycastLayers);
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask) =>
            Engine.Objects.Where(g => g.activeInHierarchy && (layerMask & (1 << g.layer)) != 0).SelectMany(g => g.components)
                .OfType<Collider2D>().Where(c => !c.destroyed && c.OverlapPoint(point)).OrderBy(c => c.transform.position.z).ToArray(); // nearest z first
    }
}
