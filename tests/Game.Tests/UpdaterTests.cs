/*
 * These tests check the Updater's fixed-step simulation: physics bodies landing and repeating the
 * same way from one seed, update order by HierarchyNumber, Init deferred to the next tick,
 * immediate destruction, and the seeded random helpers. Recorder registers itself in Awake and
 * writes init and update lines to a static log that Reset clears along with TestGame state.
 * BuildLevel draws the start heights from the seed, creates the objects between
 * BeginRegisterPrefab and EndRegisterPrefab, then runs one tick before pinning the platform.
 */
using System;
using System.Collections.Generic;
using BoplFixedMath;
using UnityEngine;
using Xunit;

public class UpdaterTests
{
	// An updatable that writes what happens to it into a shared log.
	public class Recorder : MonoUpdatable
	{
		/// <summary>
		/// Static, so every Recorder in every test writes here; only Reset clears it.
		/// </summary>
		public static List<string> log = new List<string>();
		/// <summary>
		/// Lets a test run its own code inside UpdateSim, after the update line is logged.
		/// </summary>
		public Action<Recorder> onUpdate;
		public int destroyedCalls;

		void Awake()
		{
			// Registering in Awake means creating the component is enough for the next tick to
			// pick it up.
			Updater.RegisterUpdatable(this);
		}

		public override void Init()
		{
			log.Add("init " + name);
		}

		public override void UpdateSim(Fix SimDeltaTime)
		{
			log.Add("update " + name);
			onUpdate?.Invoke(this);
		}

		public override void OnDestroyUpdatable()
		{
			destroyedCalls++;
		}
	}

	static void Reset()
	{
		TestGame.Reset();
		Recorder.log.Clear();
	}

	static Recorder MakeRecorder(string name, int hierarchyNumber = 0)
	{
		using (EngineLoop.LoadingScope())
		{
			Recorder r = new GameObject(name).AddComponent<Recorder>();
			// HierarchyNumber is set before any tick runs, so it is already in place when update
			// order is decided.
			r.HierarchyNumber = hierarchyNumber;
			return r;
		}
	}

	static BoplBody MakeBody<T>(string name, Action<T> setup) where T : Component
	{
		GameObject go = new GameObject(name);
		go.AddComponent<FixTransform>();
		setup(go.AddComponent<T>());
		return go.AddComponent<BoplBody>();
	}

	// A level as the launcher builds one: the physics world, a wide platform at y = 0 and three balls
	// dropped from random heights.
	static List<BoplBody> BuildLevel(uint seed)
	{
		Reset();
		Updater.InitSeed(seed);
		List<Vec2> starts = new List<Vec2>();
		for (int i = 0; i < 3; i++)
		{
			// x comes out as -3, 0 and 3; the heights come from RandomFix right after InitSeed, so
			// the same seed gives the same starts.
			starts.Add(new Vec2(i * 3 - 3, Updater.RandomFix(3, 6)));
		}
		List<BoplBody> balls = new List<BoplBody>();
		BoplBody platform;
		Updater.BeginRegisterPrefab();
		using (EngineLoop.LoadingScope())
		{
			new GameObject("DetPhysics").AddComponent<DetPhysics>();
			platform = MakeBody<DPhysicsRoundedRect>("platform", rr =>
			{
				rr.SetExtents(new Vec2(10, (Fix)0.5));
				rr.radius = (Fix)0.1;
			});
			// A zero gravity scale keeps the platform from falling during the first tick, before
			// its mass is zeroed.
			platform.gravityScale = Fix.Zero;
			platform.momentOfInertia = Fix.Zero;
			for (int i = 0; i < starts.Count; i++)
			{
				balls.Add(MakeBody<DPhysicsCircle>("ball" + i, c => c.radius = (Fix)0.5));
			}
		}
		Updater.EndRegisterPrefab();
		for (int i = 0; i < balls.Count; i++)
		{
			balls[i].position = starts[i];
		}
		// The bodies join the world in the first tick; then the platform is pinned in place.
		Updater.TickSimulation(GameTime.FixedTimeStep);
		platform.InverseMass = Fix.Zero;
		return balls;
	}

	[Fact]
	public void BodiesFallLandAndRestOnThePlatformTheSameWayFromOneSeed()
	{
		List<BoplBody> balls = BuildLevel(7);
		Fix startY = balls[0].position.y;
		// Thirty ticks is enough to see ball 0 drop below its start height.
		for (int i = 0; i < 30; i++)
		{
			Updater.TickSimulation(GameTime.FixedTimeStep);
		}
		Assert.True(balls[0].position.y < startY);
		// 30 + 570 = 600 ticks; the extra tick below makes 601, which the rebuilt level repeats so
		// the checksums compare equal tick counts.
		for (int i = 0; i < 570; i++)
		{
			Updater.TickSimulation(GameTime.FixedTimeStep);
		}
		List<Vec2> rest = new List<Vec2>();
		foreach (BoplBody ball in balls)
		{
			// Resting on top: platform top 0.6 plus the ball's radius.
			Assert.True(Fix.Abs(ball.position.y - (Fix)1.1) < (Fix)0.1, ball.name + " at " + ball.position);
			rest.Add(ball.position);
		}
		Updater.TickSimulation(GameTime.FixedTimeStep);
		for (int i = 0; i < balls.Count; i++)
		{
			// Once the balls are at rest, one more tick must move none of them by more than 0.01.
			Assert.True(Vec2.Distance(rest[i], balls[i].position) < (Fix)0.01);
		}
		ulong checksum = Updater.ComputeChecksum();

		BuildLevel(7);
		for (int i = 0; i < 601; i++)
		{
			Updater.TickSimulation(GameTime.FixedTimeStep);
		}
		Assert.Equal(checksum, Updater.ComputeChecksum());
	}

	[Fact]
	public void UpdatablesRunInHierarchyNumberOrder()
	{
		Reset();
		MakeRecorder("c", 3);
		MakeRecorder("a", 1);
		MakeRecorder("b", 2);
		Updater.TickSimulation(GameTime.FixedTimeStep);
		// The first tick also runs all three Inits, so only the update lines are compared; the
		// creation order c, a, b shows that HierarchyNumber sets the order.
		Recorder.log.RemoveAll(s => s.StartsWith("init"));
		Assert.Equal(new[] { "update a", "update b", "update c" }, Recorder.log);
	}

	[Fact]
	public void InitRunsAtTheStartOfTheTickAfterRegistration()
	{
		Reset();
		Recorder spawner = MakeRecorder("spawner");
		spawner.onUpdate = r =>
		{
			// Clearing the callback first means only one "late" recorder is spawned.
			r.onUpdate = null;
			MakeRecorder("late");
		};
		Updater.TickSimulation(GameTime.FixedTimeStep);
		Assert.Equal(new[] { "init spawner", "update spawner" }, Recorder.log);
		Recorder.log.Clear();
		Updater.TickSimulation(GameTime.FixedTimeStep);
		Assert.Equal(new[] { "init late", "update spawner", "update late" }, Recorder.log);
	}

	[Fact]
	public void DestroyFixDuringATickStopsTheObjectAtOnce()
	{
		Reset();
		Recorder killer = MakeRecorder("killer", 1);
		Recorder victim = MakeRecorder("victim", 2);
		// The killer has HierarchyNumber 1 and the victim 2, so the victim is destroyed in the
		// same tick before its own update.
		killer.onUpdate = r => Updater.DestroyFix(victim.gameObject);
		Updater.TickSimulation(GameTime.FixedTimeStep);
		Assert.DoesNotContain("update victim", Recorder.log);
		Assert.True(victim.IsDestroyed);
		Assert.Equal(1, victim.destroyedCalls);
		Assert.DoesNotContain(victim, Updater.updatables);
		Assert.Contains(killer, Updater.updatables);
	}

	[Fact]
	public void RandomFunctionsStayInTheirRanges()
	{
		Updater.InitSeed(12345);
		bool[] seen = new bool[3];
		for (int i = 0; i < 1000; i++)
		{
			// Bounds are 0 inclusive and 3 exclusive; 1000 draws are expected to hit 0, 1 and 2.
			int n = Updater.RandomInt(0, 3);
			Assert.InRange(n, 0, 2);
			seen[n] = true;
			Fix f = Updater.RandomFix(-2, 3);
			Assert.True(f >= -2 && f < 3);
			Assert.True(Fix.Abs(Vec2.Magnitude(Updater.RandomUnitVector()) - Fix.One) < (Fix)0.001);
			Assert.True(Vec2.SqrMagnitude(Updater.RandomInsideUnitCircle()) <= Fix.One);
		}
		Assert.All(seen, Assert.True);
		// With equal bounds the result is that bound.
		Assert.Equal(5, Updater.RandomInt(5, 5));

		// Reseeding with the same value must reproduce the same first draw.
		Updater.InitSeed(99);
		Fix first = Updater.RandomFix(0, 1);
		Updater.InitSeed(99);
		Assert.Equal(first, Updater.RandomFix(0, 1));
	}
}
