using System;

namespace Tornelia.Stone.Utils
{
    /// <summary>
    /// A small storage that can hold some value and perform some operations with it like Read, Write, Modify, etc.
    /// </summary>
    public interface ISetting<T> : ISetting, IEquatable<Setting>
    {
        /// <summary>
        /// Get the data stored by this setting. May create the default value if none exists.
        /// </summary>
        public T Get();

        /// <summary>
        /// Store the new [value] in the storage.
        /// </summary>
        public bool Set(T value);

        /// <summary>
        /// Modify the object in an safe way
        /// <para>Will be executed on the calling thread</para>
        /// </summary>
        public void Modify(Func<T, T> execute);

        /// <summary>
        /// Delete from the storage
        /// </summary>
        public void Delete();

        /// <summary>
        /// Is there currently a value set on the storage
        /// </summary>
        public bool Exists();

        /// <summary>
        /// Will store the settings to disk
        /// </summary>
        public void StoreImmediately();

        /// <summary>
        /// Override default value
        /// </summary>
        public void OverrideDefault(T value);

        /// <summary>
        /// Replaces how this setting's value is turned into bytes; values already stored must still
        /// be readable by the new serializer.
        /// </summary>
        public void SetSerializer(ISettingSerializer serializer);
    }
}
