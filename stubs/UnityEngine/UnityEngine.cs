// Stand-in for the Unity engine, which can't be had here: the members that src/ calls, with the
// engine's part for them (objects, prefab copies, frames, coroutines, timers, scene loading) done plainly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
	public class Object
	{
		public string name;
		internal bool destroyed;

		// As in Unity, a destroyed object compares equal to null.
		public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
		public static bool operator !=(Object a, Object b) => !(a == b);

		/// <summary>
		/// Copies the object with its components and children into the scene; fields that point
		/// into the original point into the copy.
		/// </summary>
		public static Object Instantiate(Object original)
		{
			var map = new Dictionary<object, object>();
			Copy(original as GameObject ?? ((Component)original).gameObject, null, map);
			foreach (var c in map.Values.OfType<Component>())
				foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
					if (f.GetValue(c) is Object v && map.TryGetValue(v, out var copy))
						f.SetValue(c, copy);
			return (Object)map[original];
		}

		static void Copy(GameObject o, Transform parent, Dictionary<object, object> map)
		{
			var g = (GameObject)o.MemberwiseClone();
			map[o] = g;
			g.components = o.components.Select(c => { var k = (Component)c.MemberwiseClone(); k.gameObject = g; map[c] = k; return k; }).ToList();
			g.transform.children = new List<Transform>();
			g.transform.parent = parent;
			parent?.children.Add(g.transform);
			Engine.objects.Add(g);
			foreach (var t in o.transform.children)
				Copy(t.gameObject, g.transform, map);
		}

		/// <summary>
		/// Destroys the object at the end of the frame, or once that many seconds of game time have passed.
		/// </summary>
		public static void Destroy(Object obj, float t = 0f) => Engine.timers.Add((Time.time + t, null, obj.Kill));

		internal virtual void Kill() => destroyed = true;
	}

	public class GameObject : Object
	{
		internal bool active = true;
		internal List<Component> components = new List<Component>();

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
			Engine.objects.Add(this);
		}

		public Transform transform => (Transform)components[0];

		// A change is printed: the console is the screen.
		public void SetActive(bool value)
		{
			if (value != active)
				Console.WriteLine(name + (value ? " shown" : " hidden"));
			active = value;
		}

		public T GetComponent<T>() where T : Component => components.OfType<T>().FirstOrDefault();

		public T AddComponent<T>() where T : Component, new()
		{
			var c = new T { gameObject = this };
			components.Add(c);
			return c;
		}

		internal override void Kill()
		{
			if (destroyed)
				return;
			base.Kill();
			Engine.objects.Remove(this);
			foreach (var c in components)
				c.Kill();
			foreach (var t in transform.children)
				t.gameObject.Kill();
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		public Vector3 position, localScale = new Vector3(1f, 1f, 1f);
		internal Transform parent;
		internal List<Transform> children = new List<Transform>();

		public void SetParent(Transform p)
		{
			parent = p;
			p.children.Add(this);
		}
	}

	public class MonoBehaviour : Component
	{
		bool started;
		List<IEnumerator> routines;

		/// <summary>
		/// Steps the coroutine once a frame: null waits a frame and a WWW waits for its download.
		/// </summary>
		public void StartCoroutine(IEnumerator routine) => (routines ??= new List<IEnumerator>()).Add(routine);

		public void Invoke(string method, float time) => Engine.timers.Add((Time.time + time, this, () => Call(method)));

		internal void Tick()
		{
			if (!started)
			{
				started = true;
				Call("Start");
			}
			Call("Update");
			foreach (var r in routines?.ToArray() ?? new IEnumerator[0])
			{
				bool more = false;
				if (!destroyed && !(r.Current is WWW w && !w.isDone) && (!Logged(() => more = r.MoveNext()) || !more))
					routines.Remove(r);
			}
		}

		internal void Call(string method) => Logged(() => GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)?.Invoke(this, null));

		// An exception in a script is printed and the frames go on, as Unity logs it.
		static bool Logged(Action a)
		{
			try
			{
				a();
				return true;
			}
			catch (Exception e)
			{
				Debug.Log(e.InnerException ?? e);
				return false;
			}
		}

		internal override void Kill()
		{
			base.Kill();
			Call("OnDestroy");
		}
	}

	/// <summary>
	/// The player's loop, which Unity runs: the scene's objects, the timers and the frame step.
	/// </summary>
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		internal static List<(float at, Object owner, Action act)> timers = new List<(float, Object, Action)>();

		/// <summary>
		/// The scene that Application.LoadLevel asked for, till the player builds it.
		/// </summary>
		public static string next;

		/// <summary>
		/// Takes a prefab out of the scene: it runs only as an instantiated copy.
		/// </summary>
		public static GameObject Asset(GameObject g)
		{
			objects.Remove(g);
			foreach (var t in g.transform.children)
				Asset(t.gameObject);
			return g;
		}

		public static void Frame(float seconds)
		{
			Time.deltaTime = seconds * Time.timeScale;
			Time.time += Time.deltaTime;
			foreach (var g in objects.ToArray())
				foreach (var b in g.components.OfType<MonoBehaviour>().ToArray())
					if (g.active && !b.destroyed)
						b.Tick();
			foreach (var t in timers.Where(t => t.at <= Time.time).ToArray())
			{
				timers.Remove(t);
				if (t.owner?.destroyed != true)
					t.act();
			}
		}

		/// <summary>
		/// Ends the scene's objects, as loading another scene does.
		/// </summary>
		public static void Unload()
		{
			foreach (var g in objects.ToArray())
				g.Kill();
			timers.Clear();
			next = null;
		}
	}

	public static class Time
	{
		public static float time, deltaTime, timeScale = 1f;
	}

	public enum RuntimePlatform { LinuxPlayer, IPhonePlayer, Android }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;

		// The scenes of the build by index; the first is the login screen.
		static readonly string[] levels = { "login" };

		public static void LoadLevel(string name) => Engine.next = name;
		public static void LoadLevel(int index) => LoadLevel(levels[index]);

		// There is no browser here.
		public static void OpenURL(string url) => Console.WriteLine("open " + url);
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

		public static readonly Vector3 zero = new Vector3(0f, 0f, 0f), forward = new Vector3(0f, 0f, 1f);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => a + -1f * b;
		public static Vector3 operator *(float f, Vector3 a) => new Vector3(f * a.x, f * a.y, f * a.z);
		public static Vector3 operator *(Vector3 a, float f) => f * a;
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + Math.Clamp(t, 0f, 1f) * (b - a);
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

		public static readonly Color black = new Color(0f, 0f, 0f, 1f), white = new Color(1f, 1f, 1f, 1f);
	}

	public class Material : Object
	{
		public Color color;
	}

	public class Renderer : Component
	{
		Material own;

		// As in Unity, a renderer with no material set gets its own on first use.
		public Material material { get => own ??= new Material(); set => own = value; }
	}

	public class ParticleSystem : Component
	{
		public void Play(bool withChildren) { }
		public void Stop() { }
	}

	public class AudioSource : Component
	{
		// The console is the speaker.
		public void Play() => Console.WriteLine("sound: " + gameObject.name);
	}

	public class Camera : Component
	{
		public static Camera main;

		public Camera() => main = this;
	}

	public static class Random
	{
		static readonly System.Random random = new System.Random();

		public static int Range(int min, int max) => random.Next(min, max);
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
	}

	public class WWW
	{
		static readonly HttpClient http = new HttpClient();
		readonly Task<string> download;

		public WWW(string url) => download = http.GetStringAsync(url);

		public bool isDone => download.IsCompleted;
		public string text => download.IsCompletedSuccessfully ? download.Result : string.Empty;
		// Null unless the download failed.
		public string error => download.IsCanceled ? "cancelled" : download.Exception?.GetBaseException().Message;
	}

	/// <summary>
	/// Kept for the run.
	/// </summary>
	public static class PlayerPrefs
	{
		static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();

		static T Get<T>(string key, T defaultValue) => prefs.TryGetValue(key, out var v) ? (T)v : defaultValue;

		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static void SetFloat(string key, float value) => prefs[key] = value;
	}
}
