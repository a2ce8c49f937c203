// Stand-in for the engine's script API (UnityEngine), not the engine: only the members the scripts
// call, written from those calls. Positions are plain sums (a child sits at its parent's position
// plus its own local position; scale and rotation don't carry over), a rotation is its Euler angles,
// and the frame loop, scenes and triggers are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		internal bool destroyed;

		public virtual string name { get; set; }

		internal virtual bool IsDestroyed { get { return destroyed; } }

		public static void Destroy(Object obj)
		{
			Engine.Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			Engine.Keep(target);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Engine.Instantiate(original, position, rotation);
		}

		// A destroyed object compares equal to null and tests false, as the engine's objects do.
		private static bool Gone(Object obj)
		{
			return ReferenceEquals(obj, null) || obj.IsDestroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			return Gone(a) ? Gone(b) : !Gone(b) && ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object obj)
		{
			return !Gone(obj);
		}

		/// <summary>
		/// Unlike Unity, whose Equals matches ==, this compares references only, so a destroyed
		/// object is not Equals(null).
		/// </summary>
		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public Renderer renderer { get { return gameObject.renderer; } }
		public AudioSource audio { get { return gameObject.audio; } }

		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		internal override bool IsDestroyed { get { return destroyed || gameObject.destroyed; } }

		public void SendMessage(string methodName, object value = null)
		{
			gameObject.SendMessage(methodName, value);
		}

		public T GetComponent<T>() where T : Component
		{
			return gameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return gameObject.GetComponent(type);
		}
	}

	public class MonoBehaviour : Component
	{
		internal bool started;

		public static void print(object message)
		{
			Console.WriteLine(message);
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool active = true;

		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }
		public Renderer renderer { get; private set; }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }

		internal bool activeInHierarchy {
			get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		// A new object is in the scene, with a transform and a renderer.
		public GameObject(string name)
		{
			this.name = name;
			transform = AddComponent<Transform>();
			// Unity gives a new GameObject only a Transform, so its renderer is null there; here
			// every object, copies from Instantiate too, gets a Renderer.
			renderer = AddComponent<Renderer>();
			Engine.Add(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component component = (Component)Activator.CreateInstance(type, true);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(type.IsInstanceOfType);
		}

		public void SetActiveRecursively(bool state)
		{
			active = state;
			foreach (Transform child in transform) {
				child.gameObject.SetActiveRecursively(state);
			}
		}

		public static GameObject Find(string name)
		{
			return Engine.Find(name);
		}

		// Calls the named method, public or not, on every script of this object.
		public void SendMessage(string methodName, object value = null)
		{
			bool received = false;
			foreach (MonoBehaviour script in components.OfType<MonoBehaviour>().ToList()) {
				MethodInfo method = script.GetType()
					.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
					.FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length <= 1);
				if (method == null) {
					continue;
				}
				received = true;
				try {
					method.Invoke(script, method.GetParameters().Length == 0 ? null : new[] { value });
				} catch (ArgumentException e) {
					Console.WriteLine("Failed to call " + methodName + " of " + script.GetType().Name + ": " + e.Message);
				}
			}
			if (!received) {
				Console.WriteLine("SendMessage " + methodName + " has no receiver!");
			}
		}
	}

	public class Transform : Component, IEnumerable
	{
		private Transform parentTransform;
		private readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1f, 1f, 1f);
		public Quaternion rotation = Quaternion.identity;

		public Vector3 position {
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		// A new parent keeps the world position, as in the engine.
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 keep = position;
				if (!ReferenceEquals(parentTransform, null)) {
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (!ReferenceEquals(value, null)) {
					value.children.Add(this);
				}
				position = keep;
			}
		}

		public void Translate(Vector3 translation)
		{
			localPosition = localPosition + translation;
		}

		public void Translate(float x, float y, float z)
		{
			Translate(new Vector3(x, y, z));
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			rotation.eulerAngles = rotation.eulerAngles + new Vector3(xAngle, yAngle, zAngle);
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToList().GetEnumerator();
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
	}

	// Plays nothing: a play lasts "length" seconds of game time and is written to the console.
	public class AudioSource : Component
	{
		public float length = 1f;
		private float playingUntil = -1f;

		public bool isPlaying { get { return Time.time < playingUntil; } }

		public void Play()
		{
			playingUntil = Time.time + length;
			Console.WriteLine(gameObject.name + ": plays");
		}
	}

	// A box around its object's position, as large as its scale.
	public class Collider : Component
	{
		internal bool Overlaps(Collider other)
		{
			Vector3 distance = transform.position - other.transform.position;
			Vector3 size = transform.localScale, otherSize = other.transform.localScale;
			return Math.Abs(distance.x) * 2 < Math.Abs(size.x) + Math.Abs(otherSize.x)
				&& Math.Abs(distance.y) * 2 < Math.Abs(size.y) + Math.Abs(otherSize.y)
				&& Math.Abs(distance.z) * 2 < Math.Abs(size.z) + Math.Abs(otherSize.z);
		}

		public Vector3 ClosestPointOnBounds(Vector3 point)
		{
			Vector3 centre = transform.position, half = transform.localScale;
			return new Vector3(Clamp(point.x, centre.x, half.x / 2), Clamp(point.y, centre.y, half.y / 2), Clamp(point.z, centre.z, half.z / 2));
		}

		private static float Clamp(float value, float centre, float half)
		{
			return Math.Max(centre - Math.Abs(half), Math.Min(centre + Math.Abs(half), value));
		}
	}

	public class TextAsset : Object
	{
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static float Distance(Vector3 a, Vector3 b)
		{
			Vector3 d = a - b;
			return (float)Math.Sqrt(d.x * d.x + d.y * d.y + d.z * d.z);
		}

		public override string ToString()
		{
			// Unity rounds each part to a fixed number of decimals; this writes each float in
			// full.
			return "(" + x + ", " + y + ", " + z + ")";
		}
	}

	public struct Quaternion
	{
		public Vector3 eulerAngles;

		public static Quaternion identity { get { return new Quaternion(); } }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public static class Mathf
	{
		public static float Floor(float f)
		{
			return (float)Math.Floor(f);
		}
	}

	public static class Random
	{
		private static readonly System.Random generator = new System.Random();

		// The int form never returns max, the float form may.
		public static int Range(int min, int max)
		{
			return generator.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}
	}

	public static class Time
	{
		public static float time { get; internal set; }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1024 × 768, where Unity gives the size of the current screen or window.
		/// </summary>
		public static int width { get { return 1024; } }
		public static int height { get { return 768; } }
	}

	// A label is shown by the frame loop, which writes the labels of a frame when they changed.
	public static class GUI
	{
		internal static readonly List<string> labels = new List<string>();

		public static void Label(Rect position, string text)
		{
			labels.Add(text);
		}
	}

	public enum KeyCode
	{
		Escape
	}

	public enum RuntimePlatform
	{
		OSXPlayer,
		WindowsPlayer,
		LinuxPlayer
	}

	// Keys typed into the frame loop (Engine.PressKey): a key is down for one frame, up the next.
	public static class Input
	{
		internal static string down = "", up = "";

		public static bool anyKeyDown { get { return down != ""; } }

		public static bool GetKeyDown(string name)
		{
			return down == name;
		}

		public static bool GetKeyUp(string name)
		{
			return up == name;
		}

		public static bool GetKey(KeyCode key)
		{
			// Unlike Unity, where GetKey stays true while a key is held, this is true only on the
			// frame the key went down, as GetKeyDown is.
			return down == key.ToString().ToLower();
		}
	}

	public struct NetworkPlayer
	{
		// Set by the environment variable PLAYER_IP; this stand-in looks up no network address.
		public string ipAddress { get { return Environment.GetEnvironmentVariable("PLAYER_IP") ?? "127.0.0.1"; } }
	}

	public static class Network
	{
		public static NetworkPlayer player { get { return new NetworkPlayer(); } }
	}

	public static class Application
	{
		// The program's folder, which holds Resources/htdocs.
		public static string dataPath { get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); } }
		/// <summary>
		/// isEditor is always false and platform always LinuxPlayer here, whatever the machine,
		/// unlike Unity, which reports where it runs.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		public static void Quit()
		{
			Console.WriteLine("Application.Quit");
			// Unity ends the player; here only the flag is set, so Engine.Run stops after the
			// frame in progress and Step alone never stops.
			Engine.quit = true;
		}

		public static void OpenURL(string url)
		{
			// Only writes the address out; Unity opens it in the browser.
			Console.WriteLine("OpenURL: " + url);
		}
	}
}
