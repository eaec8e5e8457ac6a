/*
 * Lists quest group kinds, with Unknown as the zero default.
 */
namespace Questland
{
    public enum QuestsGroupType
    {
        Unknown = 0,
        Normal = 1,
        Daily = 2,
        Event = 3,
    }
}
