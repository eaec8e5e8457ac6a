using System.Collections;
using Zenject;

namespace Tornelia.Stone.Utils
{
    /// <summary>
    /// Default implementation for CoroutineRunner
    /// </summary>
    public class CouroutineRunnerDefault : ICouroutineRunner
    {
        /// <summary>
        /// The default ctor with inject
        /// </summary>
        [Inject]
        public CouroutineRunnerDefault()
        {
        }

        /// <summary>
        /// Run the given coroutine
        /// </summary>
        /// <param name="coroutine">the couroutine to run</param>
        public void Run(IEnumerator coroutine)
        {
            // Forwards to CoroutineRunner; this class keeps no state of its own, so every injected
            // instance behaves the same.
            CoroutineRunner.Run(coroutine);
        }
    }
}
