/*
 * Callback that receives the future itself, so handlers read its State, Value or Error.
 */
namespace Tornelia.Stone.Threading
{
    public delegate void FutureCallback<T>(IFuture<T> future);
}
