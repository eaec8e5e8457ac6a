/*
 * Declares a pausable source that fetches bytes from a full or partial URI. It hands them to a
 * callback with a separate length, and reports progress as a long and a float.
 */
using System;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Resources.Internal
{
    internal delegate void ObtainDataCallback(byte[] data, int dataLength);

    internal interface IRemoteDataProvider
    {
        bool IsPaused { get; set; }

        void ObtainData(string uri, ObtainDataCallback callback, Action<long, float> progress,
            StaticBuffer buffer = null, bool retryOnFail = true);

        void ObtainStaticData(string partialUri, ObtainDataCallback callback, Action<long, float> progress,
            StaticBuffer buffer, bool retryOnFail = true);
    }
}
