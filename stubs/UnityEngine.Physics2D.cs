// Stand-in for the Unity 5 engine: 2D physics (UnityEngine) - bodies that move by their velocity,
// trigger detection for circle and box colliders, joints as plain data. No gravity, no contact response.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode2D { Force = 0, Impulse = 1 }

    public sealed class Rigidbody2D : Component
    {
        [NonSerialized] public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool isKinematic;
        [NonSerialized] internal Vector2 _force;

        /// <summary>Impulse changes the velocity at once; Force is applied over the next physics step. Kinematic bodies ignore both.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (isKinematic) return;
            if (mode == ForceMode2D.Impulse) velocity += force / Mass;
            else _force += force;
        }

        internal float Mass => Math.Max(mass, 0.0001f);
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
    }

    public class AnchoredJoint2D : Behaviour
    {
        public Rigidbody2D connectedBody;
        public bool collideConnected;
    }

    public sealed class SpringJoint2D : AnchoredJoint2D
    {
        public float distance = 1f;
        public float frequency = 1f;
        public float dampingRatio;
    }

    /// <summary>The physics part of a frame, run by Engine.Step after Update and the coroutines.</summary>
    internal static class Physics2DWorld
    {
        private struct Shape
        {
            public Collider2D collider;
            public GameObject gameObject;
            public Rigidbody2D body;
            public bool circle, trigger;
            public float x, y, radius, halfW, halfH;
            public float MinX => x - halfW;
            public float MaxX => x + halfW;
        }

        private static HashSet<(Collider2D, Collider2D)> _touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset() => _touching.Clear();

        internal static void Step(List<GameObject> live, float deltaTime)
        {
            var bodies = new List<Rigidbody2D>();
            var colliders = new List<Collider2D>();
            foreach (var go in live)
                foreach (var c in go.components)
                {
                    if (c is Rigidbody2D rb) bodies.Add(rb);
                    else if (c is Collider2D col && col.enabled) colliders.Add(col);
                }

            foreach (var rb in bodies)
            {
                if (rb.isKinematic) { rb._force = Vector2.zero; continue; }
                rb.velocity += rb._force / rb.Mass * deltaTime;
                rb._force = Vector2.zero;
                rb.transform.position += (Vector3)(rb.velocity * deltaTime);
            }

            var shapes = new Shape[colliders.Count];
            for (int i = 0; i < shapes.Length; i++) shapes[i] = MakeShape(colliders[i]);
            Array.Sort(shapes, (a, b) => a.MinX.CompareTo(b.MinX));

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < shapes.Length; i++)
            {
                ref var a = ref shapes[i];
                float maxX = a.MaxX;
                for (int j = i + 1; j < shapes.Length && shapes[j].MinX <= maxX; j++)
                {
                    ref var b = ref shapes[j];
                    if (!a.trigger && !b.trigger || ReferenceEquals(a.gameObject, b.gameObject)) continue;
                    // As in Unity: one side needs a body, and colliders of one body never meet.
                    if (a.body is null && b.body is null || ReferenceEquals(a.body, b.body)) continue;
                    if (!Overlap(in a, in b)) continue;
                    if (a.trigger) now.Add((a.collider, b.collider));
                    if (b.trigger) now.Add((b.collider, a.collider));
                }
            }

            var entered = new List<(Collider2D, Collider2D)>();
            foreach (var pair in now)
                if (!_touching.Contains(pair)) entered.Add(pair);
            _touching = now;

            // Only OnTriggerEnter2D is sent, and only to components on the trigger's own object.
            // Unity also sends it to the other collider's object and sends OnTriggerStay2D and
            // OnTriggerExit2D as well.
            foreach (var (trigger, other) in entered)
            {
                if (trigger._destroyed || !trigger.gameObject.activeInHierarchy) continue;
                var args = new object[] { other };
                foreach (var c in trigger.gameObject.components.ToArray())
                    if (c is Behaviour b && !b._destroyed) Engine.Send(b, "OnTriggerEnter2D", args);
            }
        }

        /// <summary>
        /// Shapes use only the transform's position and scale: rotation and any collider offset are
        /// ignored. Unity rotates box colliders with their transform and shifts colliders by their
        /// offset.
        /// </summary>
        private static Shape MakeShape(Collider2D col)
        {
            var t = col.transform;
            var p = t.position;
            var s = t.LossyScale;
            var shape = new Shape { collider = col, gameObject = col.gameObject, trigger = col.isTrigger, x = p.x, y = p.y };
            for (var up = t; up is not null && shape.body is null; up = up._parent)
                shape.body = up.gameObject.GetComponent<Rigidbody2D>();
            if (col is CircleCollider2D circle)
            {
                shape.circle = true;
                shape.radius = circle.radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y));
                shape.halfW = shape.halfH = shape.radius;
            }
            else if (col is BoxCollider2D box)
            {
                shape.halfW = box.size.x * Math.Abs(s.x) / 2f;
                shape.halfH = box.size.y * Math.Abs(s.y) / 2f;
            }
            return shape;
        }

        private static bool Overlap(in Shape a, in Shape b)
        {
            if (Math.Abs(a.y - b.y) >= a.halfH + b.halfH) return false;
            if (a.circle && b.circle)
            {
                float dx = a.x - b.x, dy = a.y - b.y, r = a.radius + b.radius;
                return dx * dx + dy * dy < r * r;
            }
            if (!a.circle && !b.circle) return Math.Abs(a.x - b.x) < a.halfW + b.halfW;
            var c = a.circle ? a : b;
            var box = a.circle ? b : a;
            float nx = Math.Clamp(c.x, box.x - box.halfW, box.x + box.halfW) - c.x;
            float ny = Math.Clamp(c.y, box.y - box.halfH, box.y + box.halfH) - c.y;
            return nx * nx + ny * ny < c.radius * c.radius;
        }
    }
}
