/*
 * Console window contract that takes typed log messages with an optional stack trace, controls
 * visibility and history, opens a color picker that answers through a ColorPickedDelegate, and
 * supplies bold markup tags through out parameters.
 */
using UnityEngine;

namespace Questland
{
    public interface IConsoleDelegate
    {
        void OutputHandler(MessageType type, string message, string stackTrace);
        void OutputHandler(MessageType type, string message);
        void Show();
        void Hide();
        void ClearHistory();
        void PickColor(Color initilColor, ColorPickedDelegate colorPicked, bool showConsoleOnFinish);
        bool IsConsoleVisible();
        bool GetBoldTags(out string begin, out string end);
    }
}
