// Stand-in for the engine's host program, not the engine: the scene list and the frame loop that
// calls the scripts, as the engine did. Each frame of 0.02 s: Start once before an object's first
// update, then FixedUpdate, trigger checks, Update and OnGUI on active objects; Destroy takes effect
// at the end of the frame. Run goes in real time and reads keys from standard input; tests call Step.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Engine
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		private static readonly List<GameObject> scene = new List<GameObject>();
		private static readonly List<GameObject> kept = new List<GameObject>();
		private static readonly List<Object> doomed = new List<Object>();
		private static readonly Dictionary<string, Action> levels = new Dictionary<string, Action>();
		private static readonly Queue<string> typedKeys = new Queue<string>();
		private static HashSet<Tuple<Collider, Collider>> touching = new HashSet<Tuple<Collider, Collider>>();
		private static string pendingLevel;
		private static string shownLabels = "";
		private static int frame;

		public static bool quit;

		internal static void Add(GameObject gameObject)
		{
			scene.Add(gameObject);
		}

		// Takes an object and its children out of the scene: a prefab gets no frames and Find doesn't
		// see it, but Instantiate copies it into the scene.
		public static void MakePrefab(GameObject prefab)
		{
			foreach (GameObject gameObject in Tree(prefab)) {
				scene.Remove(gameObject);
			}
		}

		public static void RegisterLevel(string name, Action build)
		{
			levels[name] = build;
		}

		internal static void LoadLevel(string name)
		{
			pendingLevel = name;
		}

		public static void PressKey(string key)
		{
			lock (typedKeys) {
				typedKeys.Enqueue(key);
			}
		}

		internal static void Keep(Object target)
		{
			kept.Add(target as GameObject ?? ((Component)target).gameObject);
		}

		internal static GameObject Find(string name)
		{
			return scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		internal static void Destroy(Object obj)
		{
			if (obj != null) {
				doomed.Add(obj);
			}
		}

		// Copies the whole tree: new scripts with their public fields copied, and references into the
		// copied tree pointed at the copies.
		internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
			GameObject copy = Copy(source, copies);
			foreach (KeyValuePair<Object, Object> pair in copies.Where(p => p.Key is Component)) {
				foreach (FieldInfo field in pair.Key.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
					object value = field.GetValue(pair.Key);
					Object reference = value as Object;
					if (!ReferenceEquals(reference, null) && copies.ContainsKey(reference)) {
						value = copies[reference];
					}
					if (value == null || value is ValueType || value is string || value is Object || value is Array) {
						field.SetValue(pair.Value, value);
					}
				}
			}
			copy.name = source.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			return copies[original];
		}

		private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
		{
			GameObject copy = new GameObject(source.name);
			copy.active = source.active;
			copies[source] = copy;
			copies[source.transform] = copy.transform;
			copies[source.renderer] = copy.renderer;
			foreach (Component component in source.components.Where(c => !(c is Transform) && !(c is Renderer))) {
				copies[component] = copy.AddComponent(component.GetType());
			}
			foreach (Transform child in source.transform) {
				Copy(child.gameObject, copies).transform.parent = copy.transform;
			}
			return copy;
		}

		private static IEnumerable<GameObject> Tree(GameObject root)
		{
			yield return root;
			foreach (Transform child in root.transform) {
				foreach (GameObject gameObject in Tree(child.gameObject)) {
					yield return gameObject;
				}
			}
		}

		// One frame.
		public static void Step()
		{
			if (pendingLevel != null) {
				Action build = levels[pendingLevel];
				pendingLevel = null;
				foreach (GameObject gameObject in scene.Where(g => !kept.Any(k => Tree(k).Contains(g))).ToList()) {
					Destroy(gameObject);
				}
				DestroyDoomed();
				build();
			}

			Input.up = Input.down;
			lock (typedKeys) {
				Input.down = typedKeys.Count > 0 ? typedKeys.Dequeue() : "";
			}

			foreach (MonoBehaviour script in Scripts().Where(s => !s.started)) {
				script.started = true;
				Call(script, "Start");
			}
			foreach (MonoBehaviour script in Scripts()) {
				Call(script, "FixedUpdate");
			}
			CheckTriggers();
			foreach (MonoBehaviour script in Scripts()) {
				Call(script, "Update");
			}
			GUI.labels.Clear();
			foreach (MonoBehaviour script in Scripts()) {
				Call(script, "OnGUI");
			}
			string labels = string.Join("\n", GUI.labels);
			if (labels != shownLabels) {
				shownLabels = labels;
				Console.WriteLine("GUI:\n" + labels);
			}

			DestroyDoomed();
			frame++;
			Time.time = frame * 0.02f;
		}

		// Runs frames in real time, 50 a second, until Application.Quit; each line typed on standard
		// input names a key ("left", "r", "escape", ...). The end of input is not a quit.
		public static void Run()
		{
			Thread reader = new Thread(() => {
				string line;
				while ((line = Console.ReadLine()) != null) {
					PressKey(line.Trim());
				}
			});
			reader.IsBackground = true;
			reader.Start();
			Stopwatch clock = Stopwatch.StartNew();
			for (int frames = 1; !quit; frames++) {
				Step();
				int wait = frames * 20 - (int)clock.ElapsedMilliseconds;
				if (wait > 0) {
					Thread.Sleep(wait);
				}
			}
		}

		// Empties the scene, kept objects too, and starts the clock at 0: each test starts from here.
		public static void Reset()
		{
			foreach (GameObject gameObject in scene) {
				Destroy(gameObject);
			}
			DestroyDoomed();
			kept.Clear();
			touching.Clear();
			lock (typedKeys) {
				typedKeys.Clear();
			}
			Input.down = Input.up = shownLabels = "";
			pendingLevel = null;
			quit = false;
			frame = 0;
			Time.time = 0;
		}

		private static List<MonoBehaviour> Scripts()
		{
			return scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
		}

		private static void Call(MonoBehaviour script, string methodName, params object[] args)
		{
			if (!script.gameObject.activeInHierarchy) {
				return;
			}
			MethodInfo method = script.GetType().GetMethod(methodName, AnyInstance);
			if (method == null) {
				return;
			}
			try {
				method.Invoke(script, args.Length == 0 ? null : args);
			} catch (TargetInvocationException e) {
				// As in the engine, the error is written out and the frame goes on.
				Console.WriteLine(e.InnerException);
			}
		}

		// Each pair of active colliders that starts to overlap gets OnTriggerEnter on both objects'
		// scripts, and OnTriggerStay while it goes on overlapping.
		private static void CheckTriggers()
		{
			List<Collider> colliders = scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Collider>()).Where(c => c != null).ToList();
			HashSet<Tuple<Collider, Collider>> now = new HashSet<Tuple<Collider, Collider>>();
			for (int i = 0; i < colliders.Count; i++) {
				for (int j = i + 1; j < colliders.Count; j++) {
					Collider a = colliders[i], b = colliders[j];
					if (!a.gameObject.activeInHierarchy || !b.gameObject.activeInHierarchy || !a.Overlaps(b)) {
						continue;
					}
					Tuple<Collider, Collider> pair = Tuple.Create(a, b);
					now.Add(pair);
					string message = touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter";
					foreach (MonoBehaviour script in a.gameObject.components.OfType<MonoBehaviour>().ToList()) {
						Call(script, message, b);
					}
					foreach (MonoBehaviour script in b.gameObject.components.OfType<MonoBehaviour>().ToList()) {
						Call(script, message, a);
					}
				}
			}
			touching = now;
		}

		private static void DestroyDoomed()
		{
			while (doomed.Count > 0) {
				Object obj = doomed[0];
				doomed.RemoveAt(0);
				GameObject gameObject = obj as GameObject;
				if (gameObject == null) {
					if (obj is Component) {
						((Component)obj).gameObject.components.Remove((Component)obj);
						obj.destroyed = true;
					}
					continue;
				}
				foreach (GameObject part in Tree(gameObject).ToList()) {
					foreach (MonoBehaviour script in part.components.OfType<MonoBehaviour>()) {
						MethodInfo onDestroy = script.GetType().GetMethod("OnDestroy", AnyInstance);
						try {
							if (onDestroy != null) {
								onDestroy.Invoke(script, null);
							}
						} catch (TargetInvocationException e) {
							Console.WriteLine(e.InnerException);
						}
					}
					part.destroyed = true;
					scene.Remove(part);
				}
				gameObject.transform.parent = null;
			}
		}
	}
}
