// Stand-in for the engine's scene loading (UnityEngine.SceneManagement): the host registers a builder
// for each scene index; loading destroys what is not DontDestroyOnLoad, builds the new scene, wakes
// its objects, then sends OnLevelWasLoaded(index).
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded { get { return buildIndex >= 0; } }
	}

	public static class SceneManager
	{
		static readonly Dictionary<int, (string name, Action build)> scenes = new Dictionary<int, (string, Action)>();
		static Scene active = new Scene { name = "", buildIndex = -1 };
		static readonly List<(int index, AsyncOperation op)> pending = new List<(int, AsyncOperation)>();

		/// <summary>Host side: the scene at that build index and the code that builds it.</summary>
		public static void Register(int index, string name, Action build) { scenes[index] = (name, build); }
		public static int sceneCountInBuildSettings { get { return scenes.Count; } }
		public static Scene GetActiveScene() { return active; }

		static int IndexOf(string name)
		{
			foreach (var s in scenes) if (s.Value.name == name) return s.Key;
			throw new ArgumentException("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
		}

		public static void LoadScene(int sceneBuildIndex) { pending.Add((sceneBuildIndex, new AsyncOperation())); }
		public static void LoadScene(string sceneName) { LoadScene(IndexOf(sceneName)); }
		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			var op = new AsyncOperation();
			pending.Add((sceneBuildIndex, op));
			return op;
		}
		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(IndexOf(sceneName)); }

		/// <summary>Drops the loads still waiting (a fresh process).</summary>
		internal static void Forget() { pending.Clear(); }

		/// <summary>Loads now (the host's start and the end of each frame).</summary>
		public static void Load(int index)
		{
			if (!scenes.TryGetValue(index, out var scene)) throw new ArgumentException("Scene " + index + " is not in the build settings");
			Engine.ClearScene();
			active = new Scene { name = scene.name, buildIndex = index };
			Engine.building = true;
			try { scene.build(); }
			finally { Engine.building = false; }
			foreach (GameObject root in new List<GameObject>(Engine.roots)) if (root.activeInHierarchy) Engine.Activate(root);
			Engine.SendToAll("OnLevelWasLoaded", index);
		}

		internal static void ApplyPending()
		{
			if (pending.Count == 0) return;
			var (index, op) = pending[0];
			if (!op.allowSceneActivation) return;
			pending.Clear();
			Load(index);
			op.isDone = true;
		}
	}
}
