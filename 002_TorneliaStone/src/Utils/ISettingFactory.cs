namespace Tornelia.Stone.Utils
{
    /// <summary>
    /// Creates settings and saves, clears or dumps them as one bundle.
    /// </summary>
    public interface ISettingFactory
    {
        /// <summary>
        /// Create a setting that lazy instantiates the [Setting], retrieves (or set if default) the [T] value as <see cref="ISetting{T}" />. Will not work on MultiThreaded
        /// </summary>
        public ISetting<T> Create<T>(string name, T defaultValue = default);

        /// <summary>
        /// Store the whole bundle of setting
        /// </summary>
        public void Store();

        /// <summary>
        /// Clear all settings
        /// </summary>
        public void Clear();

        /// <summary>
        /// Dump all existing settings
        /// </summary>
        /// <returns>A string representation of the current settings</returns>
        public string Dump();
    }
}
