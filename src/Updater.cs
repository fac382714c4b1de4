using System.Collections.Generic;
using System.Text;
using BoplFixedMath;
using UnityEngine;

/// <summary>
/// Steps the deterministic simulation. Online and replay games are ticked by Host; otherwise a
/// hidden instance ticks from the frame loop at the fixed step.
/// </summary>
public class Updater : MonoBehaviour
{
	public static List<MonoUpdatable> updatables = new List<MonoUpdatable>(1024);
	public static IComparer<MonoUpdatable> updateComparer = Comparer<MonoUpdatable>.Create((a, b) => a.HierarchyNumber.CompareTo(b.HierarchyNumber));
	public static readonly Fix standardFixedDeltaTime = GameTime.FixedTimeStep;

	public static int SimulationTicks { get; private set; }
	public static Fix SimTimeSinceLevelLoaded { get; private set; }
	public static bool LoadedALevelThisUpdate { get; set; }
	public static bool gameHasStopped;

	// Registered since the last tick; they get Init and join updatables at the start of the next one.
	private static List<MonoUpdatable> toInit = new List<MonoUpdatable>(256);
	private static List<MonoUpdatable> prefabRegistrations = new List<MonoUpdatable>(64);
	private static int prefabDepth;
	private static int nextHierarchyNumber;
	private static int hitStopTicksLeft;
	private static ulong randomState;
	private static Updater driver;
	private static float timePassed;

	public static void RegisterUpdatable(MonoUpdatable updatable)
	{
		if (driver == null)
		{
			GameObject go = new GameObject("Updater");
			DontDestroyOnLoad(go);
			driver = go.AddComponent<Updater>();
		}
		if (prefabDepth > 0)
		{
			prefabRegistrations.Add(updatable);
		}
		else if (updatable.HierarchyNumber >= nextHierarchyNumber)
		{
			nextHierarchyNumber = updatable.HierarchyNumber + 1;
		}
		toInit.Add(updatable);
	}

	public static void BeginRegisterPrefab()
	{
		prefabDepth++;
	}

	/// <summary>
	/// The updatables registered inside the outermost bracket are numbered after everything already
	/// numbered, in the order of the numbers they were saved with, so a spawn gets the same numbers
	/// on every machine.
	/// </summary>
	public static void EndRegisterPrefab()
	{
		prefabDepth--;
		if (prefabDepth > 0)
		{
			return;
		}
		List<MonoUpdatable> sorted = new List<MonoUpdatable>(prefabRegistrations.Count);
		for (int i = 0; i < prefabRegistrations.Count; i++)
		{
			InsertSorted(sorted, prefabRegistrations[i]);
		}
		for (int i = 0; i < sorted.Count; i++)
		{
			sorted[i].HierarchyNumber = nextHierarchyNumber++;
		}
		prefabRegistrations.Clear();
	}

	private static void InsertSorted(List<MonoUpdatable> list, MonoUpdatable updatable)
	{
		int lo = 0;
		int hi = list.Count;
		while (lo < hi)
		{
			int mid = (lo + hi) / 2;
			if (list[mid].HierarchyNumber <= updatable.HierarchyNumber)
			{
				lo = mid + 1;
			}
			else
			{
				hi = mid;
			}
		}
		list.Insert(lo, updatable);
	}

	private static bool IsGone(MonoUpdatable updatable)
	{
		return updatable == null || updatable.IsDestroyed;
	}

	private static void InitNewUpdatables()
	{
		List<MonoUpdatable> sorted = new List<MonoUpdatable>(toInit.Count);
		for (int i = 0; i < toInit.Count; i++)
		{
			if (!IsGone(toInit[i]))
			{
				InsertSorted(sorted, toInit[i]);
			}
		}
		toInit.Clear();
		for (int i = 0; i < sorted.Count; i++)
		{
			InsertSorted(updatables, sorted[i]);
		}
		for (int i = 0; i < sorted.Count; i++)
		{
			if (!IsGone(sorted[i]))
			{
				sorted[i].Init();
			}
		}
	}

	public static void TickSimulation(Fix deltaTime)
	{
		updatables.RemoveAll(IsGone);
		InitNewUpdatables();
		if (hitStopTicksLeft > 0)
		{
			hitStopTicksLeft--;
			SimulationTicks++;
			return;
		}
		List<Player> players = PlayerHandler.Get().PlayerList();
		for (int i = 0; i < players.Count; i++)
		{
			players[i].UpdateFRAMEDependentInputs();
			players[i].UpdatePlayer(deltaTime);
		}
		// Indexed loops: a level load inside UpdateSim empties the list, and new registrations
		// wait in toInit, so the list never grows while it is walked.
		for (int i = 0; i < updatables.Count; i++)
		{
			MonoUpdatable updatable = updatables[i];
			if (!IsGone(updatable) && updatable.IsEnabled())
			{
				updatable.UpdateSim(deltaTime);
			}
		}
		MagnetGun.StaticUpdate();
		DetPhysics physics = DetPhysics.Get();
		if (physics != null)
		{
			physics.Simulate(deltaTime);
		}
		for (int i = 0; i < updatables.Count; i++)
		{
			MonoUpdatable updatable = updatables[i];
			if (!IsGone(updatable) && updatable.IsEnabled())
			{
				updatable.LateUpdateSim(deltaTime);
			}
		}
		physics = DetPhysics.Get();
		if (physics != null)
		{
			physics.UpdateDuplicatedObjects();
			physics.VeryLateRopeUpdate();
		}
		updatables.RemoveAll(IsGone);
		SimulationTicks++;
		SimTimeSinceLevelLoaded += deltaTime;
	}

	/// <summary>
	/// Takes a GameObject (all its updatables and FixTransforms, children included) or a single
	/// component. They are marked destroyed at once and leave the update list at the end of the
	/// tick; the engine destroys the objects at the end of the frame.
	/// </summary>
	public static void DestroyFix(Object obj)
	{
		if (obj == null)
		{
			return;
		}
		GameObject gameObject = obj as GameObject;
		if (gameObject != null)
		{
			foreach (MonoUpdatable updatable in gameObject.GetComponentsInChildren<MonoUpdatable>(true))
			{
				MarkDestroyed(updatable);
			}
			foreach (FixTransform fixTrans in gameObject.GetComponentsInChildren<FixTransform>(true))
			{
				fixTrans.IsDestroyed = true;
			}
		}
		else if (obj is MonoUpdatable)
		{
			MarkDestroyed((MonoUpdatable)obj);
		}
		else if (obj is FixTransform)
		{
			((FixTransform)obj).IsDestroyed = true;
		}
		Destroy(obj);
	}

	private static void MarkDestroyed(MonoUpdatable updatable)
	{
		if (updatable.IsDestroyed)
		{
			return;
		}
		updatable.IsDestroyed = true;
		updatable.OnDestroyUpdatable();
	}

	/// <summary>
	/// The scene is about to be replaced: its updatables are dropped.
	/// </summary>
	public static void PreLevelLoad()
	{
		updatables.Clear();
		toInit.Clear();
		prefabRegistrations.Clear();
		nextHierarchyNumber = 0;
		hitStopTicksLeft = 0;
	}

	public static void PostLevelLoad()
	{
		SimTimeSinceLevelLoaded = Fix.Zero;
		LoadedALevelThisUpdate = true;
	}

	/// <summary>
	/// Resets the counters for a new match. The random state is left alone, as the seed may be set
	/// just before.
	/// </summary>
	public static void ReInit()
	{
		SimulationTicks = 0;
		SimTimeSinceLevelLoaded = Fix.Zero;
		hitStopTicksLeft = 0;
		timePassed = 0f;
	}

	public static void HitStop(int frames)
	{
		if (frames > hitStopTicksLeft)
		{
			hitStopTicksLeft = frames;
		}
	}

	public static bool InHitstop()
	{
		return hitStopTicksLeft > 0;
	}

	public static void InitSeed(uint seed)
	{
		randomState = seed;
	}

	// SplitMix64: integer only, so every machine draws the same sequence.
	private static ulong NextRandom()
	{
		randomState += 0x9E3779B97F4A7C15UL;
		ulong z = randomState;
		z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
		z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
		return z ^ (z >> 31);
	}

	/// <summary>
	/// A number from min up to, but not including, max.
	/// </summary>
	public static int RandomInt(int min, int max)
	{
		if (max <= min)
		{
			return min;
		}
		ulong range = (ulong)((long)max - min);
		return (int)(min + (long)(((NextRandom() >> 32) * range) >> 32));
	}

	public static Fix RandomFix(Fix min, Fix max)
	{
		return min + (max - min) * Fix.FromRaw((long)(NextRandom() >> 32));
	}

	public static Vec2 RandomUnitVector()
	{
		return new Vec2(RandomFix(Fix.Zero, Fix.PiTimes2));
	}

	public static Vec2 RandomInsideUnitCircle()
	{
		while (true)
		{
			Vec2 v = new Vec2(RandomFix(Fix.NegativeOne, Fix.One), RandomFix(Fix.NegativeOne, Fix.One));
			if (Vec2.SqrMagnitude(v) <= Fix.One)
			{
				return v;
			}
		}
	}

	public static ulong ComputeChecksum()
	{
		ulong checksum = 0;
		for (int i = 0; i < updatables.Count; i++)
		{
			if (IsGone(updatables[i]))
			{
				continue;
			}
			FixTransform fixTrans = updatables[i].GetComponent<FixTransform>();
			if (fixTrans != null)
			{
				checksum = unchecked(checksum + (ulong)fixTrans.ComputeCheckSum().rawValue);
			}
		}
		return checksum;
	}

	public static string SerializeState()
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("tick ").Append(SimulationTicks).Append('\n');
		for (int i = 0; i < updatables.Count; i++)
		{
			MonoUpdatable updatable = updatables[i];
			if (IsGone(updatable))
			{
				continue;
			}
			sb.Append(updatable.HierarchyNumber).Append(' ').Append(updatable.name).Append(' ').Append(updatable.GetType().Name);
			FixTransform fixTrans = updatable.GetComponent<FixTransform>();
			if (fixTrans != null)
			{
				sb.Append(' ').Append(fixTrans.position.ToString()).Append(' ').Append(fixTrans.rotation.ToString());
			}
			sb.Append('\n');
		}
		return sb.ToString();
	}

	private static bool HostIsTicking()
	{
		Host[] hosts = FindObjectsOfType<Host>();
		for (int i = 0; i < hosts.Length; i++)
		{
			if (hosts[i].hasBeenInitialized)
			{
				return true;
			}
		}
		return false;
	}

	private void Update()
	{
		if (HostIsTicking())
		{
			timePassed = 0f;
			return;
		}
		float step = (float)GameTime.FixedTimeStep;
		timePassed += Mathf.Min(Time.deltaTime, 8 * step);
		while (timePassed >= step && !LoadedALevelThisUpdate)
		{
			timePassed -= step;
			TickSimulation(GameTime.FixedTimeStep);
		}
		// After a level load the rest of the frame's steps are dropped, as Host does.
		if (LoadedALevelThisUpdate)
		{
			LoadedALevelThisUpdate = false;
			timePassed = 0f;
		}
	}

	private void OnLevelWasLoaded(int level)
	{
		SimTimeSinceLevelLoaded = Fix.Zero;
	}
}
