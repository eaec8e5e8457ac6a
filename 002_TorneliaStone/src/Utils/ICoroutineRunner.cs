/*
 * Declares a single method that runs a caller-supplied IEnumerator as a coroutine.
 */
using System.Collections;
using JetBrains.Annotations;

namespace Tornelia.Stone.Utils {
    [PublicAPI]
    public interface ICoroutineRunner {
        void Run(IEnumerator coroutine);
    }
}
