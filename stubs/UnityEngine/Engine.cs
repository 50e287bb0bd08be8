// Stand-in for the engine's player loop: the scene's objects, the messages sent to them each frame,
// coroutines, timed invokes, deferred destruction, scene loading and work handed to the main thread.
// The example host and the tests drive it through Engine.Frame / Engine.Run.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace UnityEngine
{
	public class YieldInstruction { }
	public class CustomYieldInstruction : YieldInstruction { public virtual bool keepWaiting { get { return false; } } }
	public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
	public class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float until;
		public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
		public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		/// <summary>
		/// Progress takes fixed values here, unlike Unity, which reports the load's real progress.
		/// </summary>
		public float progress { get { return isDone ? 1f : allowSceneActivation ? 0.5f : 0.9f; } }
		public bool allowSceneActivation { get; set; } = true;
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal readonly IEnumerator root;
		internal object waitingOn;
		internal float waitUntil;
		internal bool stopped, done;
		internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; root = routine; stack.Push(routine); }
	}

	public static class Engine
	{
		internal class Timer { public float due, repeat; public object owner; public string method; public Action action; }

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Timer> timers = new List<Timer>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
		static readonly List<Action<float>> fixedSteps = new List<Action<float>>();
		static float fixedAccumulator;
		internal static bool building;
		public static int MainThreadId { get; private set; } = Thread.CurrentThread.ManagedThreadId;
		/// <summary>Set by Application.Quit; the host ends its loop.</summary>
		public static bool QuitRequested { get; internal set; }
		/// <summary>Called by the host's loop each frame before the game's own messages (typed commands).</summary>
		public static event Action BeforeFrame;

		internal static IEnumerable<GameObject> SceneObjects()
		{
			var all = new List<GameObject>();
			foreach (GameObject r in roots.ToList()) Walk(r.transform, all);
			return all;
		}
		static void Walk(Transform t, List<GameObject> all)
		{
			if (t.gameObject.destroyed) return;
			all.Add(t.gameObject);
			foreach (Transform c in t.children.ToList()) Walk(c, all);
		}

		/// <summary>Runs an action on the main thread at the start of the next frame (thread safe).</summary>
		public static void Post(Action action) { mainThread.Enqueue(action); }
		internal static void OnFixedStep(Action<float> step) { fixedSteps.Add(step); }

		/// <summary>Awake for every active component below the object, the first time it becomes active.</summary>
		internal static void Activate(GameObject go)
		{
			foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(false).ToList())
				Awaken(b);
		}
		internal static void Awaken(Component c)
		{
			if (!building && c is MonoBehaviour m && !m.awoken && m.gameObject.activeInHierarchy)
			{
				m.awoken = true;
				// Only Awake is sent; Unity also sends OnEnable to each enabled behaviour.
				Messages.Send(m, "Awake", null);
			}
		}
		internal static void Deactivate(GameObject go)
		{
			foreach (Coroutine c in coroutines.Where(c => c.owner.gameObject != null && !c.owner.gameObject.activeInHierarchy)) c.stopped = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var c = new Coroutine(owner, routine);
			if (!owner.isActiveAndEnabled && !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				c.done = true;
				return c;
			}
			coroutines.Add(c);
			Step(c);
			return c;
		}
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner && c.root == routine) c.stopped = true;
		}
		internal static void StopCoroutines(Component owner)
		{
			foreach (Coroutine c in coroutines) if (c.owner == (object)owner) c.stopped = true;
		}

		static bool Waiting(Coroutine c, bool endOfFrame)
		{
			object w = c.waitingOn;
			switch (w)
			{
				case null: return false;
				case WaitForSeconds _: return Time.time < c.waitUntil;
				case WaitForEndOfFrame _: return !endOfFrame;
				case Coroutine inner: return !inner.done;
				case CustomYieldInstruction custom: return custom.keepWaiting;
				case AsyncOperation op: return !op.isDone;
				case WWW www: return !www.isDone;
				// WaitForFixedUpdate falls here and resumes in the pass after Update, unlike
				// Unity, which resumes after the fixed step.
				default: return false;
			}
		}

		static void Step(Coroutine c)
		{
			c.waitingOn = null;
			while (!c.stopped && c.stack.Count > 0)
			{
				IEnumerator top = c.stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); c.stopped = true; break; }
				if (!more) { c.stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
				c.waitingOn = y;
				if (y is WaitForSeconds s) c.waitUntil = Time.time + s.seconds;
				return;
			}
			c.done = true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in coroutines.ToList())
			{
				if (c.stopped || c.owner.destroyed) { c.done = true; continue; }
				if (endOfFrame != c.waitingOn is WaitForEndOfFrame) continue;
				if (!Waiting(c, endOfFrame)) Step(c);
			}
			coroutines.RemoveAll(c => c.done);
		}

		static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			return SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).ToList();
		}

		static void Broadcast(string message, object arg)
		{
			foreach (MonoBehaviour m in LiveBehaviours()) if (m.isActiveAndEnabled) Messages.Send(m, message, arg);
		}
		public static void SendToAll(string message, object arg) { Broadcast(message, arg); }

		/// <summary>Awake and Start for what came since, so a behaviour made in a fixed step starts before its first FixedUpdate.</summary>
		static void StartPending()
		{
			foreach (MonoBehaviour m in LiveBehaviours())
			{
				if (!m.awoken) Awaken(m);
				if (!m.started && m.isActiveAndEnabled) { m.started = true; Messages.Send(m, "Start", null); }
			}
		}

		/// <summary>One frame of the player loop.</summary>
		public static void Frame()
		{
			Time.BeginFrame();
			while (mainThread.TryDequeue(out Action a))
			{
				try { a(); } catch (Exception e) { Debug.LogException(e); }
			}
			BeforeFrame?.Invoke();
			StartPending();
			if (Time.timeScale > 0)
			{
				fixedAccumulator += Time.deltaTime;
				// The number of fixed steps in one frame has no cap here, unlike Unity, which
				// bounds a frame's catch-up by Time.maximumDeltaTime.
				while (fixedAccumulator >= Time.fixedDeltaTime)
				{
					fixedAccumulator -= Time.fixedDeltaTime;
					StartPending();
					Broadcast("FixedUpdate", null);
					foreach (var step in fixedSteps.ToList()) step(Time.fixedDeltaTime);
				}
			}
			foreach (Timer t in timers.Where(t => Time.time >= t.due).ToList())
			{
				if (t.owner is MonoBehaviour mb && (mb.destroyed || !mb.gameObject.activeInHierarchy) && t.repeat <= 0) { timers.Remove(t); continue; }
				if (t.repeat > 0) t.due += t.repeat; else timers.Remove(t);
				try { t.action(); } catch (Exception e) { Debug.LogException(e); }
			}
			Broadcast("Update", null);
			RunCoroutines(false);
			foreach (Animator a in Object.FindObjectsOfType<Animator>()) if (a.isActiveAndEnabled) a.Tick();
			Broadcast("LateUpdate", null);
			RunCoroutines(true);
			SceneManagement.SceneManager.ApplyPending();
			foreach (Object o in destroyQueue.ToList()) Object.DestroyImmediate(o);
			destroyQueue.Clear();
		}

		/// <summary>Runs frames, paced at the target frame rate, for that many seconds of real time.</summary>
		public static void Run(float seconds, Func<bool> until = null)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (clock.Elapsed.TotalSeconds < seconds && !QuitRequested)
			{
				var frame = System.Diagnostics.Stopwatch.StartNew();
				Frame();
				if (until != null && until()) return;
				int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				int left = (int)(1000.0 / rate - frame.Elapsed.TotalMilliseconds);
				if (left > 0) Thread.Sleep(left);
			}
		}

		/// <summary>Clears every object, timer and coroutine (a fresh process, for tests).</summary>
		public static void Reset()
		{
			foreach (GameObject g in roots.ToList()) g.DestroyTree();
			roots.Clear(); timers.Clear(); coroutines.Clear(); destroyQueue.Clear(); fixedSteps.Clear();
			while (mainThread.TryDequeue(out _)) { }
			QuitRequested = false;
			Physics.Forget();
			SceneManagement.SceneManager.Forget();
			MainThreadId = Thread.CurrentThread.ManagedThreadId;
			Time.Reset();
		}

		/// <summary>Destroys every root object not marked DontDestroyOnLoad (a scene change).</summary>
		internal static void ClearScene()
		{
			foreach (GameObject g in roots.Where(r => !r.dontDestroy).ToList()) g.DestroyTree();
			timers.RemoveAll(t => t.owner is Object o && !o);
		}

		/// <summary>Makes a prefab: an object outside any scene, receiving no messages and found by no search.</summary>
		public static GameObject Prefab(string name)
		{
			return new GameObject(name, true);
		}
	}
}
