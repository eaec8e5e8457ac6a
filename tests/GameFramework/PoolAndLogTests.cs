/*
 * Runs the object pool and the log's routing inside the engine. PoolsManager is built from three
 * delegates: one parks a returned object under "pool parking", one destroys an object and records
 * it, and one builds a new one from the template while counting builds. The pool test takes three
 * objects, gives them back with one repeated, and checks which are kept, which is destroyed and
 * the order of reuse. The log test points each GLog sink at a list and checks where each message
 * level ends up, with verbose mode off and then on.
 */
using System.Collections.Generic;
using Questland;
using Tornelia.Stone;
using Tornelia.Stone.PoolingSystem;
using Tornelia.Stone.Threading;
using UnityEngine;
using Xunit;

namespace GameFramework.Tests
{
    /// <summary>
    /// The component the pool hands out. It counts OnParentIsAboutToDestroy calls in
    /// ParentDestroyNotices.
    /// </summary>
    public class PooledMarker : MonoBehaviour, IPoolObject
    {
        public int ParentDestroyNotices;

        public void OnParentIsAboutToDestroy()
        {
            ParentDestroyNotices++;
        }
    }

    /// <summary>
    /// Sharing this collection keeps these tests from running in parallel with the other tests that
    /// drive engine frames.
    /// </summary>
    [Collection("Framework engine frames")]
    public class PoolAndLogTests
    {
        [Fact]
        public void ObjectsAreTakenFromAPoolGivenBackAndReused()
        {
            var parking = new GameObject("pool parking");
            var made = 0;
            var destroyed = new List<IPoolObject>();
            var pools = new PoolsManager(
                o => ((MonoBehaviour)o).transform.SetParent(parking.transform),
                o => { destroyed.Add(o); Object.Destroy(((MonoBehaviour)o).gameObject); },
                template => { made++; return (IPoolObject)Object.Instantiate(((MonoBehaviour)template).gameObject).GetComponent(typeof(PooledMarker)); });
            var template = new GameObject("icon").AddComponent<PooledMarker>();

            // The pool is set up with 2. After three takes the build delegate has run three times,
            // and the first object already sits under the parking object.
            pools.InitializePool("icons", template, 2);
            var first = pools.GetPrefab<PooledMarker>("icons");
            var second = pools.GetPrefab<PooledMarker>("icons");
            var third = pools.GetPrefab<PooledMarker>("icons");

            Assert.Equal(3, made);
            Assert.Same(parking.transform, first.transform.parent);
            Assert.NotSame(first, second);

            pools.ReturnToPool("icons", first);
            // Returning the same object twice is not stored twice. With two slots, first and
            // second are kept and third is the only one destroyed.
            pools.ReturnToPool("icons", first);
            pools.ReturnToPool("icons", second);
            pools.ReturnToPool("icons", third);

            Assert.Equal(new IPoolObject[] { third }, destroyed);
            // Objects come back last in, first out: second, then first. No new build runs.
            Assert.Same(second, pools.GetPrefab<PooledMarker>("icons"));
            Assert.Same(first, pools.GetPrefab<PooledMarker>("icons"));
            Assert.Equal(3, made);
            // An unknown pool name gives null.
            Assert.Null(pools.GetPrefab<PooledMarker>("no such pool"));
        }

        [Fact]
        public void TheLogSendsEachLevelToItsSinkAndKeepsTheRestOutsideVerboseMode()
        {
            var infos = new List<string>();
            var warnings = new List<string>();
            var errors = new List<string>();
            var stored = new List<string>();
            var stats = new List<string>();
            var verbose = false;
            Dispatcher.InitializeOnMainThread();
            GLog.Initialize(new GLog.Config
            {
                LogInfo = m => infos.Add(m.ToString()),
                LogWarning = m => warnings.Add(m.ToString()),
                LogError = m => errors.Add(m.ToString()),
                ErrorLogger = (m, withPrevious) => stored.Add(m),
                StatLogger = (m, withLogs) => stats.Add(m + (withLogs ? " with logs" : "")),
                IsVerboseMode = () => verbose,
                MaxServerResponseMessage = 5,
            });

            // The parts are joined into "loading 3 bundles".
            Log.Message(MessageType.Debug, "loading ", 3, " bundles");
            Log.Message(MessageType.Info, "ready");
            Log.Message(MessageType.Warning, "slow frame");
            Log.Message(MessageType.Error, "no bundle");
            GLog.Stat("battle won");
            // With verbose mode off, a 200 response is kept only by the error logger, cut to five
            // characters.
            Log.ServerResponse("http://127.0.0.1/user", "0123456789", 200);
            verbose = true;
            Log.Message(MessageType.Debug, "verbose now");
            Log.ServerResponse("http://127.0.0.1/user", "0123456789", 200);

            // Outside verbose mode only warnings and worse reach the console; the rest is kept by the
            // error logger, with long server answers cut.
            Assert.Equal(3, stored.Count);
            Assert.EndsWith("loading 3 bundles", stored[0]);
            Assert.EndsWith("ready", stored[1]);
            Assert.EndsWith("message:\n01234", stored[2]);
            // Once verbose is on, Debug goes to LogInfo and the server response is shown whole.
            Assert.Equal(2, infos.Count);
            Assert.EndsWith("verbose now", infos[0]);
            Assert.EndsWith("message:\n0123456789", infos[1]);
            Assert.EndsWith("slow frame", Assert.Single(warnings));
            Assert.EndsWith("no bundle", Assert.Single(errors));
            // Stat reaches the StatLogger with withLogs set to true.
            Assert.Equal(new[] { "battle won with logs" }, stats);
        }
    }
}
