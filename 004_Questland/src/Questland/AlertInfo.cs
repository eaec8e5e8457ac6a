using System;

namespace Questland
{
    /// <summary>
    /// The button of an alert popup that was pressed, counted from the left.
    /// </summary>
    public enum AlertButtonType
    {
        Button1 = 0,
        Button2,
        Button3
    }

    /// <summary>
    /// The kind of an alert; Info is a plain message with its buttons.
    /// </summary>
    public enum AlertType
    {
        Info
    }

    /// <summary>
    /// Called once with the button that closed the alert.
    /// </summary>
    public delegate void AlertDelegate(AlertButtonType button);

    /// <summary>
    /// What an alert popup shows: a title, a message and one label per button; the popup queue keeps
    /// these until the alert before them is closed.
    /// </summary>
    public class AlertInfo
    {
        public string Title;
        public string Message;
        public AlertType Type;

        /// <summary>
        /// Button labels in order; null hides every button.
        /// </summary>
        public string[] Buttons;

        /// <summary>
        /// Palette colours of the buttons, index for index with <see cref="Buttons"/>.
        /// </summary>
        public PaletteColors[] ButtonColors;

        /// <summary>
        /// Button styles, index for index with <see cref="Buttons"/>; extra entries are ignored.
        /// </summary>
        public QLButtonColor[] QLButtonColors;

        public AlertDelegate AlertDelegate;

        /// <summary>
        /// Runs each time the alert is put on screen.
        /// </summary>
        public Action ShowAction;
    }
}
