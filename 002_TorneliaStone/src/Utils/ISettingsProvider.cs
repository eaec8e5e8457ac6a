/*
 * Gives access to an ISettings instance through a single property.
 */
namespace Tornelia.Stone.Utils
{
    public interface ISettingsProvider
    {
        public ISettings Instance { get; }
    }
}
