// Stand-in machinery (no engine counterpart): the player loop the launcher and tests drive, one RunFrame per frame.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		// Where Debug.Log and print write, one call per message.
		public static Action<string> Log = line => Console.Out.WriteLine(line);

		// Set by Application.Quit.
		public static bool QuitRequested { get; set; }

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly List<ScriptableObject> pendingAssets = new List<ScriptableObject>();
		internal static int deferDepth;
		internal static int prefabDepth;
		internal static bool inFrame;

		sealed class Scope : IDisposable
		{
			Action close;

			public Scope(Action close)
			{
				this.close = close;
			}

			public void Dispose()
			{
				close?.Invoke();
				close = null;
			}
		}

		// Objects made inside are scene content whose Awake/OnEnable wait for the scope's end, as a scene builder's do.
		public static IDisposable LoadingScope()
		{
			deferDepth++;
			return new Scope(() =>
			{
				if (--deferDepth == 0)
				{
					FlushDeferred();
				}
			});
		}

		// GameObjects made inside are prefabs: no lifecycle calls, not found by Find*, kept by scene loads. ScriptableObjects
		// made inside get their Awake/OnEnable when the scope ends, as loaded assets do.
		public static IDisposable PrefabScope()
		{
			prefabDepth++;
			return new Scope(() =>
			{
				if (--prefabDepth == 0)
				{
					ScriptableObject[] assets = pendingAssets.ToArray();
					pendingAssets.Clear();
					foreach (ScriptableObject so in assets)
					{
						SendAssetLoad(so);
					}
				}
			});
		}

		public static void RunFrame(float deltaTime)
		{
			inFrame = true;
			Time.frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Time.timeSinceLevelLoad += deltaTime;
			UnityEngine.InputSystem.InputSystem.Update();
			StartPending();
			SendToStarted(m => m.Update);
			int n = coroutines.Count;
			for (int i = 0; i < n; i++)
			{
				Coroutine c = coroutines[i];
				if (!c.done && c.lastStepFrame < Time.frameCount && Time.time >= c.resumeTime)
				{
					Step(c);
				}
			}
			SendToStarted(m => m.LateUpdate);
			DestroyDue();
			SceneManager.ApplyPending();
			Compact();
			inFrame = false;
		}

		// A per-frame message to the enabled scripts that had Start; scripts added meanwhile wait for the next frame.
		static void SendToStarted(Func<Messages, Action<object>> message)
		{
			int n = behaviours.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = behaviours[i];
				if (mb.started && mb.onEnableCalled)
				{
					Call(message(mb.Messages), mb);
				}
			}
		}

		// Applies the destroys whose time has come: at the end of a frame, and right after a scene load.
		internal static void DestroyDue()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				List<Object> due = new List<Object>();
				pendingDestroys.RemoveAll(p =>
				{
					if (p.Value > Time.time)
					{
						return false;
					}
					due.Add(p.Key);
					return true;
				});
				if (due.Count == 0)
				{
					break;
				}
				foreach (Object obj in due)
				{
					DestroyNow(obj);
				}
			}
		}

		// Destroys every object, prefabs and DontDestroyOnLoad ones included, and clears the loop, the clock and the scene.
		public static void Reset()
		{
			DestroyAll();
			gameObjects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			pendingDestroys.Clear();
			pendingAssets.Clear();
			deferDepth = 0;
			prefabDepth = 0;
			inFrame = false;
			QuitRequested = false;
			SceneManager.ResetState();
			Time.deltaTime = 0f;
			Time.time = 0f;
			Time.timeSinceLevelLoad = 0f;
			Time.frameCount = 0;
		}

		// What the engine does on exit: OnApplicationQuit to every script, then every object destroyed.
		public static void Quit()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.awoken && !mb.destroyed)
				{
					Call(mb.Messages.OnApplicationQuit, mb);
				}
			}
			DestroyAll();
			Compact();
		}

		static void DestroyAll()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.destroyed && go.transform.parent == null)
				{
					DestroyGameObject(go);
				}
			}
		}

		internal static void Call(Action<object> message, object target)
		{
			if (message == null)
			{
				return;
			}
			try
			{
				message(target);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		internal static bool IsLiveSceneObject(GameObject go)
		{
			return !go.destroyed && !go.isPrefab;
		}

		internal static IEnumerable<Component> SceneComponents(Type type)
		{
			for (int i = 0; i < gameObjects.Count; i++)
			{
				GameObject go = gameObjects[i];
				if (IsLiveSceneObject(go) && go.activeInHierarchy)
				{
					foreach (Component c in go.components)
					{
						if (!c.destroyed && type.IsInstanceOfType(c))
						{
							yield return c;
						}
					}
				}
			}
		}

		// Awake when due, then OnEnable when enabled, for a script whose object is active in a live scene.
		internal static void Activate(MonoBehaviour mb)
		{
			GameObject go = mb.m_GameObject;
			if (deferDepth > 0 || mb.destroyed || go.isPrefab || !go.activeInHierarchy)
			{
				return;
			}
			if (!mb.awoken)
			{
				mb.awoken = true;
				Call(mb.Messages.Awake, mb);
				if (mb.destroyed || !go.activeInHierarchy)
				{
					return;
				}
			}
			if (mb.m_Enabled && !mb.onEnableCalled)
			{
				mb.onEnableCalled = true;
				Call(mb.Messages.OnEnable, mb);
			}
		}

		internal static void Deactivate(MonoBehaviour mb)
		{
			if (mb.onEnableCalled)
			{
				mb.onEnableCalled = false;
				Call(mb.Messages.OnDisable, mb);
			}
		}

		internal static void ActivateTree(GameObject go)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Activate(mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				ActivateTree(child.gameObject);
			}
		}

		// OnDisable for the scripts of an object that stopped being active, and its coroutines stopped.
		internal static void DeactivateTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb)
				{
					Deactivate(mb);
					mb.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				DeactivateTree(child.gameObject);
			}
		}

		static void FlushDeferred()
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				Activate(mb);
			}
		}

		static void StartPending()
		{
			for (int pass = 0; pass < 10; pass++)
			{
				bool any = false;
				int n = behaviours.Count;
				for (int i = 0; i < n; i++)
				{
					MonoBehaviour mb = behaviours[i];
					if (!mb.started && mb.onEnableCalled)
					{
						mb.started = true;
						any = true;
						Call(mb.Messages.Start, mb);
					}
				}
				if (!any)
				{
					break;
				}
			}
		}

		internal static void Step(Coroutine c)
		{
			c.lastStepFrame = Time.frameCount;
			bool more;
			try
			{
				more = c.routine.MoveNext();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				c.done = true;
				return;
			}
			c.resumeTime = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0f;
		}

		internal static void ScheduleDestroy(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed)
			{
				return;
			}
			if (obj is GameObject go)
			{
				DestroyGameObject(go);
			}
			else if (obj is Transform t)
			{
				Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
			}
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					Deactivate(mb);
					mb.StopAllCoroutines();
					if (mb.awoken)
					{
						Call(mb.Messages.OnDestroy, mb);
					}
				}
				c.destroyed = true;
				c.m_GameObject.components.Remove(c);
			}
			else
			{
				obj.destroyed = true;
			}
		}

		static void DestroyGameObject(GameObject go)
		{
			if (go.destroying || go.destroyed)
			{
				return;
			}
			bool wasActive = go.activeInHierarchy;
			go.destroying = true;
			if (wasActive)
			{
				DeactivateTree(go);
			}
			SendDestroy(go);
			MarkDestroyed(go);
			go.transform.Link(null);
		}

		// OnDestroy on an object's scripts, then on the children it still has afterwards.
		static void SendDestroy(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed)
				{
					Call(mb.Messages.OnDestroy, mb);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				SendDestroy(child.gameObject);
			}
		}

		static void MarkDestroyed(GameObject go)
		{
			go.destroyed = true;
			foreach (Component c in go.components)
			{
				c.destroyed = true;
			}
			foreach (Transform child in go.transform.children)
			{
				MarkDestroyed(child.gameObject);
			}
		}

		// A single scene load: every scene object goes except prefabs and DontDestroyOnLoad roots.
		internal static void DestroySceneObjects()
		{
			foreach (GameObject go in gameObjects.ToArray())
			{
				if (!go.destroyed && go.transform.parent == null && !go.isPrefab && !go.dontDestroyOnLoad)
				{
					DestroyGameObject(go);
				}
			}
		}

		internal static void RunBuilder(Action builder)
		{
			using (LoadingScope())
			{
				try
				{
					builder();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		internal static void SendLevelWasLoaded(int level)
		{
			foreach (MonoBehaviour mb in behaviours.ToArray())
			{
				if (mb.awoken && !mb.destroyed && mb.m_GameObject.activeInHierarchy)
				{
					Action<object, int> m = mb.Messages.OnLevelWasLoaded;
					if (m != null)
					{
						Call(target => m(target, level), mb);
					}
				}
			}
		}

		internal static void Loaded(ScriptableObject so)
		{
			if (prefabDepth > 0)
			{
				pendingAssets.Add(so);
			}
			else
			{
				SendAssetLoad(so);
			}
		}

		static void SendAssetLoad(ScriptableObject so)
		{
			Messages m = Messages.For(so.GetType());
			Call(m.Awake, so);
			Call(m.OnEnable, so);
		}

		static void Compact()
		{
			gameObjects.RemoveAll(go => go.destroyed);
			behaviours.RemoveAll(mb => mb.destroyed);
			coroutines.RemoveAll(c => c.done);
		}
	}
}
