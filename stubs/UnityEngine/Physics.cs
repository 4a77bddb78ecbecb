// Part of the Unity engine's stand-in: plain rigid bodies over flat ground at y = 0.
using System;
using System.Linq;

namespace UnityEngine
{
	public static class Physics
	{
		public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

		/// <summary>
		/// Only the plane y = 0 can be hit, from at or above it; Unity's Raycast tests the scene's
		/// colliders instead and also reports point, normal and collider.
		/// </summary>
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
		{
			var d = direction.normalized;
			hitInfo = new RaycastHit { distance = d.y < 0 && origin.y >= 0 ? origin.y / -d.y : 0 };
			return d.y < 0 && origin.y >= 0;
		}

		internal static void Step(float dt)
		{
			foreach (var body in EngineHost.objects.Where(g => g.ActiveInHierarchy).SelectMany(g => g.comps).OfType<Rigidbody>().ToList())
				body.Step(dt);
		}
	}

	public struct RaycastHit
	{
		public float distance { get; set; }
	}

	public class Collision
	{
		internal Collision(Vector3 relativeVelocity) { this.relativeVelocity = relativeVelocity; }
		public Vector3 relativeVelocity { get; }
	}

	public sealed class Rigidbody : Component
	{
		[NonSerialized] Vector3 force;
		[NonSerialized] bool grounded;
		public Vector3 velocity { get; set; }
		public float mass { get; set; } = 1;
		public bool freezeRotation { get; set; }
		bool kinematic;
		public bool isKinematic { get { return kinematic; } set { kinematic = value; if (value) velocity = Vector3.zero; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }
		public void AddForce(Vector3 force) => this.force += force;
		public void MoveRotation(Quaternion rot) => rotation = rot;

		internal void Step(float dt)
		{
			var f = force;
			force = Vector3.zero;
			if (isKinematic) return;
			velocity += (Physics.gravity + f / mass) * dt;
			var p = transform.position + velocity * dt;
			if (p.y > 0) { grounded = false; transform.position = p; return; }
			var hit = velocity;
			velocity = Vector3.zero;
			transform.position = new Vector3(p.x, 0, p.z);
			if (grounded) return;
			grounded = true;
			var collision = new Collision(-hit);
			foreach (var b in go.comps.OfType<MonoBehaviour>().ToList()) if (b.live) EngineHost.Send(b, "OnCollisionEnter", collision);
		}
	}
}
