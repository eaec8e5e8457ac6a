/*
 * Declares a single hook for handing an action to a background thread.
 */
using System;

namespace Tornelia.Stone.Threading
{
    public interface IBackgroundWorker
    {
        void ExecuteOnBackgroundThread(Action action);
    }
}
