/*
 * Exposes a result's state, value and error. Each registration method returns the future, so
 * callbacks can be chained.
 */
using System;

namespace Tornelia.Stone.Threading
{
    public interface IFuture<T>
    {
        FutureState State { get; }
        T Value { get; }
        Exception Error { get; }

        IFuture<T> OnSuccess(FutureCallback<T> callback);
        IFuture<T> OnError(FutureCallback<T> callback);
        IFuture<T> OnComplete(FutureCallback<T> callback);
    }
}
