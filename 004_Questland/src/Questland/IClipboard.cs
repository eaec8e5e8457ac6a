/*
 * Clipboard contract that exports a string and imports one back.
 */
namespace Questland
{
    public interface IClipBoard
    {
        void ExportString( string s );

        string ImportString();
    }
}
