// Stand-in for the Unity engine (UnityEngine, UnityEngine.Networking): objects and components, vectors, a world of
// spheres for raycasts and the server flag. Destroy is immediate here, not at the end of a frame.
namespace UnityEngine {
	using System;
	using System.Collections.Generic;
	using System.Reflection;

	public class Object {
		private bool destroyed;
		public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static void Destroy(Object o) {
			if (!o) return;
			GameObject gameObject = o as GameObject;
			if (gameObject != null) foreach (Component c in gameObject.components.ToArray()) Destroy(c);
			else { ((Component)o).gameObject.components.Remove((Component)o); Send(o, "OnDestroy"); }
			o.destroyed = true;
		}
		internal static void Send(object target, string message) { target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null); }
	}
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		public Transform transform { get; }
		public GameObject() { transform = AddComponent<Transform>(); }
		public T AddComponent<T>() where T : Component, new() {
			T component = new T { gameObject = this };
			components.Add(component); Send(component, "Awake");
			return component;
		}
		public T GetComponent<T>() {
			foreach (Component c in components) if (c is T found) return found;
			return default(T);
		}
	}
	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
	}
	public class MonoBehaviour : Component { }
	public sealed class Transform : Component { public Vector3 position; }
	public sealed class Rigidbody : Component { public float mass = 1f; public Vector3 velocity; }
	/// <summary>
	/// Settable here so tests can set the clock; in Unity, Time.fixedTime is read-only.
	/// </summary>
	public static class Time { public static float fixedTime; }
	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero { get { return new Vector3(); } }
		public float magnitude { get { return (float)Math.Sqrt(Dot(this, this)); } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
		public override string ToString() { return $"({x:F2}, {y:F2}, {z:F2})"; }
	}
	public enum QueryTriggerInteraction { Ignore }
	public static class Physics {
		/// <summary>World geometry as the host places it, all on the one layer there is.</summary>
		public static readonly List<(Vector3 center, float radius)> spheres = new List<(Vector3, float)>();
		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
			foreach ((Vector3 center, float radius) in spheres) {
				Vector3 toOrigin = origin - center; float along = Vector3.Dot(toOrigin, direction);
				float square = along * along - Vector3.Dot(toOrigin, toOrigin) + radius * radius;
				float hit = -along - (float)Math.Sqrt(Math.Max(0f, square));
				// Any nonzero layerMask hits every sphere, whereas Unity checks each collider's
				// layer against the mask bits.
				if (layerMask != 0 && square >= 0f && hit >= 0f && hit <= maxDistance) return true;
			}
			return false;
		}
	}
}

namespace UnityEngine.Networking {
	public static class NetworkServer { public static bool active; }
}
