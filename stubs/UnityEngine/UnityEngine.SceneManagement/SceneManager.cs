// Stand-in for the engine's UnityEngine.SceneManagement.SceneManager: scenes are builders the launcher registers by name and index.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public static class SceneManager
	{
		sealed class Entry
		{
			public string name;
			public int buildIndex;
			public Action builder;
		}

		sealed class Pending
		{
			public Entry entry;
			public LoadSceneMode mode;
			public AsyncOperation operation;
		}

		static readonly List<Entry> registry = new List<Entry>();
		static readonly List<Pending> pending = new List<Pending>();
		static Scene activeScene = new Scene("", -1);
		static int loading;

		// Stand-in only: after each load, once the new objects had Awake/OnEnable and OnLevelWasLoaded went out.
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		// Stand-in only: the scene's content is made by builder, with Awake/OnEnable held until it returns.
		public static void RegisterScene(string name, int buildIndex, Action builder)
		{
			registry.RemoveAll(e => e.name == name);
			registry.Add(new Entry { name = name, buildIndex = buildIndex, builder = builder });
		}

		public static int sceneCountInBuildSettings
		{
			get
			{
				int count = 0;
				foreach (Entry e in registry)
				{
					// Unlike Unity, which counts the scenes listed in the build settings, this
					// stub reports the highest registered build index plus one, so gaps in the
					// indices are counted too.
					count = Math.Max(count, e.buildIndex + 1);
				}
				return count;
			}
		}

		public static Scene GetActiveScene()
		{
			return activeScene;
		}

		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Request(registry.Find(e => e.name == sceneName), "'" + sceneName + "'", mode, null);
		}

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single)
		{
			Request(registry.Find(e => e.buildIndex == sceneBuildIndex), "with build index " + sceneBuildIndex, mode, null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			AsyncOperation operation = new AsyncOperation { startFrame = Time.frameCount };
			return Request(registry.Find(e => e.name == sceneName), "'" + sceneName + "'", LoadSceneMode.Single, operation) ? operation : null;
		}

		// A load asked for inside a frame (or during another load) happens at the end of the frame; outside, at once.
		static bool Request(Entry entry, string what, LoadSceneMode mode, AsyncOperation operation)
		{
			if (entry == null)
			{
				Debug.LogError("Scene " + what + " couldn't be loaded because it has not been added to the build settings.");
				return false;
			}
			// In Unity, LoadScene finishes in the following frame, but in this stub a load asked
			// for during a frame completes when that same frame ends.
			if (operation == null && !EngineLoop.inFrame && loading == 0 && EngineLoop.deferDepth == 0)
			{
				Load(entry, mode);
			}
			else
			{
				pending.Add(new Pending { entry = entry, mode = mode, operation = operation });
			}
			return true;
		}

		internal static void ApplyPending()
		{
			foreach (Pending p in pending.ToArray())
			{
				AsyncOperation op = p.operation;
				if (op != null && (Time.frameCount <= op.startFrame || !op.allowSceneActivation))
				{
					continue;
				}
				pending.Remove(p);
				Load(p.entry, p.mode);
			}
		}

		static void Load(Entry entry, LoadSceneMode mode)
		{
			loading++;
			try
			{
				Scene scene = new Scene(entry.name, entry.buildIndex);
				if (mode == LoadSceneMode.Single)
				{
					EngineLoop.DestroySceneObjects();
					activeScene = scene;
					Time.timeSinceLevelLoad = 0f;
				}
				EngineLoop.RunBuilder(entry.builder);
				EngineLoop.DestroyDue();
				if (mode == LoadSceneMode.Single)
				{
					EngineLoop.SendLevelWasLoaded(entry.buildIndex);
				}
				sceneLoaded?.Invoke(scene, mode);
			}
			finally
			{
				loading--;
			}
		}

		internal static void ResetState()
		{
			pending.Clear();
			activeScene = new Scene("", -1);
			loading = 0;
		}
	}
}
