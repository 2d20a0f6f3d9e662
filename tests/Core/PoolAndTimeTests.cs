/*
 * Tests name lookup in asset pools, the PreDefaultTime singleton and PlayMode's application state.
 * Pools are components whose items lists the tests fill, and Pool<T>.Get searches the pools of
 * asset type T that exist at the time of the call. The singleton and PlayMode tests change
 * process-wide state, such as the quit request and the application state. They therefore run
 * Loop.Fresh again in finally, so the next test starts in play.
 */
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using ZALRAZO.Unity;

namespace ZALRAZO.Tests.Core
{
	/// <summary>
	/// Part 004: the asset pools, the time singletons and PlayMode.
	/// </summary>
	public class PoolAndTimeTests
	{
		/// <summary>
		/// Each prefab is a child of an inactive holder, so it stays asleep like an asset before it
		/// is added to the pool's items.
		/// </summary>
		static GameObject Prefab(PrefabPool pool, GameObject holder, string name)
		{
			GameObject prefab = Loop.Child(holder, name);
			pool.items.Add(prefab);
			return prefab;
		}

		[Fact]
		public void APoolGivesThePrefabOfThatNameElseTheFirstContainingItElseNullWithAWarning()
		{
			Loop.Fresh();
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			PrefabPool pool = new GameObject("Pools").AddComponent<PrefabPool>();
			GameObject big = Prefab(pool, prefabs, "BoomBig");
			GameObject boom = Prefab(pool, prefabs, "Boom");

			Assert.Same(boom, Pool<GameObject>.Get("Boom"));
			// No item is named "Big", so the lookup falls back to the first item whose name
			// contains it. That is "BoomBig", which was added before "Boom".
			Assert.Same(big, Pool<GameObject>.Get("Big"));
			// The variable starts non-null, so Assert.Null proves that Get really returned null.
			GameObject missing = big;
			string console = Loop.Console(() => missing = Pool<GameObject>.Get("Crate"));
			Assert.Null(missing);
			Assert.Contains("Warning: Object Crate not found in any pool", console);
		}

		[Fact]
		public void PoolsAreSearchedPerAssetTypeExactNamesFirstAndOnlyWhileTheyExist()
		{
			Loop.Fresh();
			GameObject prefabs = new GameObject("Prefabs");
			prefabs.SetActive(false);
			PrefabPool first = new GameObject("First").AddComponent<PrefabPool>();
			PrefabPool second = new GameObject("Second").AddComponent<PrefabPool>();
			// "DoorFrame" in the first pool contains "Door", but the exact name in the second pool
			// still wins across pools.
			Prefab(first, prefabs, "DoorFrame");
			GameObject door = Prefab(second, prefabs, "Door");
			AudioClip clip = AudioClip.Create("Door", 10, 1, 1000, false);
			new GameObject("Sounds").AddComponent<AudioClipPool>().items.Add(clip);

			Assert.Same(door, Pool<GameObject>.Get("Door"));
			// The AudioClip pool is searched on its own, so the same name finds a different asset
			// per type.
			Assert.Same(clip, Pool<AudioClip>.Get("Door"));
			// Once its object is destroyed, the second pool is no longer searched, and only the
			// containing match is left.
			Object.DestroyImmediate(second.gameObject);
			Assert.Equal("DoorFrame", Pool<GameObject>.Get("Door").name);
		}

		[Fact]
		public void ATimeSingletonOfTheSceneIsKeptAndNoneIsMadeOnceTheApplicationQuits()
		{
			Loop.Fresh();
			try
			{
				PreDefaultTime placed = new GameObject("Clock").AddComponent<PreDefaultTime>();
				Assert.Same(placed, PreDefaultTime.instance);
				Object.DestroyImmediate(placed.gameObject);
				// Asking again after the placed clock is destroyed makes a new instance.
				Assert.NotNull(PreDefaultTime.instance);

				PlayMode.Quit();

				Assert.True(PlayerLoop.quitRequested);
				Assert.True(PreDefaultTime.applicationQuit);
				// After the quit, destroying the instance and asking again gives null, and no
				// replacement object is created.
				Object.DestroyImmediate(PreDefaultTime.instance.gameObject);
				Assert.Null(PreDefaultTime.instance);
				Assert.Empty(Object.FindObjectsOfType<PreDefaultTime>());
			}
			finally
			{
				Loop.Fresh();
			}
		}

		[Fact]
		public void PlayModeIsPlayingOnceInitialisedAndKnowsItsMainThread()
		{
			Loop.Fresh();
			var changes = new List<string>();
			// The listener also records the application's state at the moment the event fires. The
			// expected strings show that this is still the old state.
			System.Action<PlayMode.State, PlayMode.State> listener = (from, to) => changes.Add(from + ">" + to + ":" + PlayMode.application.state);
			bool workerIsMain = true;
			Thread worker = new Thread(() => workerIsMain = PlayMode.isMainThread);
			worker.Start();
			worker.Join();

			Assert.True(PlayMode.application.isPlaying);
			Assert.True(PlayMode.isMainThread);
			Assert.False(workerIsMain);
			Assert.False(PlayMode.isEditor);
			PlayMode.application.StateChanged += listener;
			try
			{
				PlayMode.EditorFinalize();
				// The second call raises no further change, so only one Playing>Stopped entry is
				// recorded.
				PlayMode.EditorFinalize();
				Assert.True(PlayMode.application.isStopped);
				// Running the initializers again puts the application back in play and raises
				// Stopped>Playing.
				PlayerLoop.RunInitializers(typeof(PlayMode).Assembly);
				Assert.Equal(new[] { "Playing>Stopped:Playing", "Stopped>Playing:Stopped" }, changes);
			}
			finally
			{
				PlayMode.application.StateChanged -= listener;
				Loop.Fresh();
			}
		}
	}
}
