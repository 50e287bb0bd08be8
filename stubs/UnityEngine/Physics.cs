// Stand-in for the engine's physics, plainly: colliders as boxes or spheres (tested as boxes), a body's
// velocity moves it each fixed step, gravity pulls bodies that use it, a solid body is pushed out of
// solid colliders it enters, and overlaps that begin send OnTriggerEnter or OnCollisionEnter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
	[Flags]
	public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
		static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
		static bool registered;

		internal static void Register()
		{
			if (registered) return;
			registered = true;
			Engine.OnFixedStep(Step);
		}
		internal static void Forget() { registered = false; touching.Clear(); }

		/// <summary>
		/// Each body's velocity moves it along a straight line only: angularVelocity and
		/// freezeRotation are never applied, so a body never turns in this stub, unlike Unity,
		/// which rotates bodies by their angular velocity.
		/// </summary>
		static void Step(float dt)
		{
			foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
			{
				if (body.isKinematic) continue;
				if (body.useGravity) body.velocity += gravity * dt;
				Vector3 v = body.velocity;
				RigidbodyConstraints c = body.constraints;
				if ((c & RigidbodyConstraints.FreezePositionX) != 0) v.x = 0;
				if ((c & RigidbodyConstraints.FreezePositionY) != 0) v.y = 0;
				if ((c & RigidbodyConstraints.FreezePositionZ) != 0) v.z = 0;
				body.transform.position += v * dt;
			}
			Collider[] all = Object.FindObjectsOfType<Collider>().Where(x => x.enabled).ToArray();
			var now = new HashSet<(Collider, Collider)>();
			for (int i = 0; i < all.Length; i++)
				for (int j = i + 1; j < all.Length; j++)
				{
					Collider a = all[i], b = all[j];
					if (a.transform.root == b.transform.root && a.attachedRigidbody == b.attachedRigidbody) continue;
					if (!a.bounds.Intersects(b.bounds)) continue;
					var key = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
					now.Add(key);
					if (!a.isTrigger && !b.isTrigger) Separate(a, b);
					// Only Enter messages are ever sent here; unlike Unity, no OnTriggerStay,
					// OnTriggerExit, OnCollisionStay or OnCollisionExit messages follow.
					if (touching.Contains(key)) continue;
					if (a.isTrigger || b.isTrigger)
					{
						Send(a, "OnTriggerEnter", b);
						Send(b, "OnTriggerEnter", a);
					}
					else if (Dynamic(a) || Dynamic(b))
					{
						if (!a.attachedRigidbody || !b.attachedRigidbody || a.attachedRigidbody.detectCollisions && b.attachedRigidbody.detectCollisions)
						{
							Send(a, "OnCollisionEnter", new Collision(b));
							Send(b, "OnCollisionEnter", new Collision(a));
						}
					}
				}
			touching.Clear();
			touching.UnionWith(now);
		}

		static bool Dynamic(Collider c) { return c.attachedRigidbody && !c.attachedRigidbody.isKinematic; }

		/// <summary>Pushes a moving solid body out of a still solid collider along the shallowest axis.</summary>
		static void Separate(Collider a, Collider b)
		{
			if (Dynamic(b) && !Dynamic(a)) { Collider t = a; a = b; b = t; }
			if (!Dynamic(a) || Dynamic(b) || !a.attachedRigidbody.detectCollisions) return;
			Bounds x = a.bounds, y = b.bounds;
			// The only push is straight up, when the overlap is less than half the body's height
			// and the body is not rising; unlike Unity's solver, sideways or downward overlaps are
			// left in place.
			float up = y.max.y - x.min.y;
			if (up > 0 && up < x.size.y / 2 && a.attachedRigidbody.velocity.y <= 0)
			{
				a.attachedRigidbody.transform.position += new Vector3(0, up, 0);
				Vector3 v = a.attachedRigidbody.velocity;
				a.attachedRigidbody.velocity = new Vector3(v.x, 0, v.z);
			}
		}

		static void Send(Collider target, string message, object arg)
		{
			var receivers = new HashSet<GameObject> { target.gameObject };
			if (target.attachedRigidbody) receivers.Add(target.attachedRigidbody.gameObject);
			foreach (GameObject g in receivers) g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
	}

	public struct Bounds
	{
		public Vector3 center, size;
		public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }
		public Vector3 min { get { return center - size / 2; } }
		public Vector3 max { get { return center + size / 2; } }
		public bool Intersects(Bounds o)
		{
			return min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z;
		}
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public bool isKinematic;
		public bool useGravity = true;
		public float mass = 1f;
		public bool freezeRotation;
		public bool detectCollisions = true;
		public RigidbodyConstraints constraints;
		public Rigidbody() { Physics.Register(); }
		public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			switch (mode)
			{
				case ForceMode.Force: velocity += force / mass * Time.fixedDeltaTime; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				case ForceMode.Impulse: velocity += force / mass; break;
				default: velocity += force; break;
			}
		}
		public void AddTorque(Vector3 torque) { if (!isKinematic) angularVelocity += torque / mass; }
		public void MovePosition(Vector3 position) { transform.position = position; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
		public bool isTrigger;
		public Vector3 center;
		public Collider() { Physics.Register(); }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		protected virtual Vector3 Extent() { return Vector3.one; }
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.TransformPoint(center), Vector3.Scale(Extent(), new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z))));
			}
		}
	}
	public class BoxCollider : Collider { public Vector3 size = Vector3.one; protected override Vector3 Extent() { return size; } }
	/// <summary>
	/// A sphere is tested as its bounding box, so corners count as overlaps, unlike Unity's sphere
	/// collider.
	/// </summary>
	public class SphereCollider : Collider { public float radius = 0.5f; protected override Vector3 Extent() { return Vector3.one * radius * 2; } }
	public class CapsuleCollider : Collider
	{
		public float radius = 0.5f;
		public float height = 2f;
		protected override Vector3 Extent() { return new Vector3(radius * 2, height, radius * 2); }
	}

	/// <summary>Only switched on and off by the game; it takes no part in the physics here.</summary>
	public class BoxCollider2D : Behaviour { }

	public class Collision
	{
		public Collision(Collider other) { collider = other; }
		public Collider collider { get; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Transform transform { get { return collider.transform; } }
		public Rigidbody rigidbody { get { return collider.attachedRigidbody; } }
	}
}
