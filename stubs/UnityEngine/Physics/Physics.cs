// Stand-in for Unity's UnityEngine.Physics: queries answered from the active colliders' world bounds and layers; collisions,
// triggers and joint loads are delivered by the host or a test (SimulateCollision, SimulateTrigger, Joint.SimulateLoad).
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public static class Physics {
		public const int IgnoreRaycastLayer = 1 << 2;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
		public const int AllLayers = ~0;

		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static readonly List<KeyValuePair<Collider, Collider>> ignoredPairs = new List<KeyValuePair<Collider, Collider>>();

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			RaycastHit hit;
			return Raycast(origin, direction, out hit, maxDistance, layerMask);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return SphereCast(origin, 0f, direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return SphereCast(ray.origin, 0f, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers) {
			Vector3 d = end - start;
			return SphereCast(start, 0f, d, out hitInfo, d.magnitude, layerMask);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			return SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (RaycastHit hit in Cast(origin, radius, direction, maxDistance, layerMask, false)) {
				if (!found || hit.distance < hitInfo.distance) hitInfo = hit;
				found = true;
			}
			return found;
		}

		public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers) {
			List<RaycastHit> hits = Cast(origin, radius, direction, maxDistance, layerMask, true);
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers) {
			List<Collider> found = new List<Collider>();
			foreach (Collider c in ActiveColliders(layerMask)) {
				if (c.bounds.SqrDistance(position) <= radius * radius) found.Add(c);
			}
			return found.ToArray();
		}

		public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers) {
			Collider[] found = OverlapSphere(position, radius, layerMask);
			int count = Math.Min(found.Length, results.Length);
			Array.Copy(found, results, count);
			return count;
		}

		public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers) {
			return OverlapSphere(position, radius, layerMask).Length > 0;
		}

		public static bool CheckBox(Vector3 center, Vector3 halfExtents) {
			Bounds box = new Bounds(center, new Vector3(Mathf.Abs(halfExtents.x), Mathf.Abs(halfExtents.y), Mathf.Abs(halfExtents.z)) * 2f);
			foreach (Collider c in ActiveColliders(DefaultRaycastLayers)) {
				if (c.bounds.Intersects(box)) return true;
			}
			return false;
		}

		// Overlap of the two colliders' bounds at the given poses: the shortest move of colliderA out of colliderB.
		public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance) {
			direction = Vector3.zero;
			distance = 0f;
			Bounds a = colliderA.BoundsAt(positionA, rotationA), b = colliderB.BoundsAt(positionB, rotationB);
			if (!a.Intersects(b)) return false;
			distance = Mathf.Infinity;
			for (int axis = 0; axis < 3; axis++) {
				float overlap = Mathf.Min(a.max[axis], b.max[axis]) - Mathf.Max(a.min[axis], b.min[axis]);
				if (overlap < distance) {
					distance = overlap;
					direction = Vector3.zero;
					direction[axis] = a.center[axis] >= b.center[axis] ? 1f : -1f;
				}
			}
			return distance > 0f;
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true) {
			ignoredPairs.RemoveAll(p => SamePair(p, collider1, collider2));
			if (ignore) ignoredPairs.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
		}

		public static bool GetIgnoreCollision(Collider collider1, Collider collider2) {
			return ignoredPairs.Exists(p => SamePair(p, collider1, collider2));
		}

		// Host/test entry point: delivers a collision between a and b as the physics engine would. relativeVelocity is b's
		// velocity relative to a; normal (default: along relativeVelocity) points from b into a; impulse defaults to the
		// normal speed times the pair's effective mass. a's side gets them as given, b's side mirrored. message is
		// "OnCollisionEnter", "OnCollisionStay" or "OnCollisionExit". Returns false (and sends nothing) when either collider
		// is destroyed, disabled or inactive, or the pair is ignored.
		public static bool SimulateCollision(Collider a, Collider b, Vector3 relativeVelocity, Vector3 point, Vector3? normal = null, Vector3? impulse = null, string message = "OnCollisionEnter") {
			if (!CanTouch(a, b)) return false;
			Vector3 n = normal.HasValue ? normal.Value : relativeVelocity.normalized;
			if (n == Vector3.zero) n = (a.bounds.center - b.bounds.center).normalized;
			Vector3 j = impulse.HasValue ? impulse.Value : n * Mathf.Abs(Vector3.Dot(relativeVelocity, n)) * EffectiveMass(a, b);
			Collision toA = MakeCollision(a, b, relativeVelocity, point, n, j);
			Collision toB = MakeCollision(b, a, -relativeVelocity, point, -n, -j);
			Send(a, message, toA);
			Send(b, message, toB);
			return true;
		}

		// Host/test entry point: delivers a trigger contact: the trigger's side gets other, other's side gets the trigger.
		// message is "OnTriggerEnter", "OnTriggerStay" or "OnTriggerExit". Returns false as SimulateCollision does.
		public static bool SimulateTrigger(Collider trigger, Collider other, string message = "OnTriggerEnter") {
			if (!CanTouch(trigger, other)) return false;
			Send(trigger, message, other);
			Send(other, message, trigger);
			return true;
		}

		static bool SamePair(KeyValuePair<Collider, Collider> p, Collider a, Collider b) {
			return ((object)p.Key == a && (object)p.Value == b) || ((object)p.Key == b && (object)p.Value == a);
		}

		static bool IsActive(Collider c) {
			return c != null && c.enabled && c.gameObject.activeInHierarchy;
		}

		static bool CanTouch(Collider a, Collider b) {
			return IsActive(a) && IsActive(b) && !GetIgnoreCollision(a, b);
		}

		static float EffectiveMass(Collider a, Collider b) {
			float ma = DynamicMass(a), mb = DynamicMass(b);
			if (float.IsPositiveInfinity(ma)) return float.IsPositiveInfinity(mb) ? 0f : mb;
			if (float.IsPositiveInfinity(mb)) return ma;
			return ma * mb / (ma + mb);
		}

		static float DynamicMass(Collider c) {
			Rigidbody body = c.attachedRigidbody;
			return body != null && !body.isKinematic ? body.mass : float.PositiveInfinity;
		}

		static Collision MakeCollision(Collider self, Collider other, Vector3 relativeVelocity, Vector3 point, Vector3 normal, Vector3 impulse) {
			ContactPoint contact = new ContactPoint();
			contact.m_Point = point;
			contact.m_Normal = normal;
			contact.m_ThisCollider = self;
			Collision collision = new Collision();
			collision.m_Collider = other;
			collision.m_RelativeVelocity = relativeVelocity;
			collision.m_Impulse = impulse;
			collision.m_Contacts = new ContactPoint[] { contact };
			return collision;
		}

		// Unity sends contact messages to the collider's GameObject and to its Rigidbody's GameObject when that is another one.
		static void Send(Collider receiver, string message, object argument) {
			GameObject own = receiver.gameObject;
			Rigidbody body = receiver.attachedRigidbody;
			Engine.SendToAll(own, message, argument);
			if (body != null && body.gameObject != own) Engine.SendToAll(body.gameObject, message, argument);
		}

		static List<Collider> ActiveColliders(int layerMask) {
			List<Collider> active = new List<Collider>();
			foreach (Collider c in Object.FindObjectsOfType<Collider>()) {
				if (IsActive(c) && (layerMask & (1 << c.gameObject.layer)) != 0) active.Add(c);
			}
			return active;
		}

		// Sweeps a sphere (radius 0: a ray) against each collider's bounds grown by the radius. Colliders the sweep starts
		// inside are skipped, or with includeStartOverlaps reported at distance 0 as Unity's *CastAll does.
		static List<RaycastHit> Cast(Vector3 origin, float radius, Vector3 direction, float maxDistance, int layerMask, bool includeStartOverlaps) {
			List<RaycastHit> hits = new List<RaycastHit>();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return hits;
			foreach (Collider c in ActiveColliders(layerMask)) {
				Bounds b = c.bounds;
				b.extents += new Vector3(radius, radius, radius);
				float enter;
				Vector3 normal;
				if (!EnterBox(b, origin, dir, out enter, out normal)) continue;
				RaycastHit hit = new RaycastHit();
				hit.m_Collider = c;
				if (enter <= 0f) {
					if (!includeStartOverlaps) continue;
					hit.normal = -dir;
				} else {
					if (enter > maxDistance) continue;
					hit.distance = enter;
					hit.normal = normal;
					hit.point = origin + dir * enter - normal * radius;
				}
				hits.Add(hit);
			}
			return hits;
		}

		// Slab test: the distance at which the ray enters the box (<= 0 when it starts inside) and the face normal there.
		static bool EnterBox(Bounds box, Vector3 origin, Vector3 dir, out float enter, out Vector3 normal) {
			enter = float.NegativeInfinity;
			normal = Vector3.zero;
			float exit = float.PositiveInfinity;
			Vector3 min = box.min, max = box.max;
			for (int axis = 0; axis < 3; axis++) {
				if (Mathf.Abs(dir[axis]) < 1E-9f) {
					if (origin[axis] < min[axis] || origin[axis] > max[axis]) return false;
					continue;
				}
				float t0 = (min[axis] - origin[axis]) / dir[axis], t1 = (max[axis] - origin[axis]) / dir[axis];
				float sign = -1f;
				if (t0 > t1) {
					float t = t0;
					t0 = t1;
					t1 = t;
					sign = 1f;
				}
				if (t0 > enter) {
					enter = t0;
					normal = Vector3.zero;
					normal[axis] = sign;
				}
				exit = Mathf.Min(exit, t1);
			}
			return enter <= exit && exit >= 0f;
		}
	}
}
