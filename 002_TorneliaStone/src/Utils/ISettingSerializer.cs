/*
 * Converts setting objects to and from bytes, taking the encrypt or decrypt step from the caller.
 */
using System;

namespace Tornelia.Stone.Utils
{
    public interface ISettingSerializer
    {
        byte[] Serialize(object ob, Func<byte[], byte[]> encryptDecryptMethod);

        object Deserialize<T>(byte[] data, Func<byte[], byte[]> encryptDecryptMethod);
    }
}
