/*
 * Draws the console on screen and serves as the IConsoleDelegate that Console prints through. Each
 * message is wrapped in a TextMeshPro color tag for its type, stored in a list and shown by
 * reusing pooled text slots. Key presses and buttons copy the input field into
 * Console.CurrentCommandLineText, call Execute, Autocompletion or a history step, and copy the
 * result back into the field. Showing the console blocks other input through InputBlocker until it
 * is hidden again.
 */
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Tornelia.Stone.Extensions;

namespace Questland
{
    public class ConsoleUI : ExtendedMonoBehaviour, IConsoleDelegate
    {
        private const int MAX_CHARS = 10000;

        private readonly List<string> _history = new List<string>();
        private readonly List<GameObject> _created = new List<GameObject>();

        public Transform Content;

        public TMP_InputField Input;

        public GameObject Template;

        public Color DebugTextColor;
        public Color InfoTextColor;
        public Color WarningTextColor;
        public Color ErrorTextColor;
        public Color AssertTextColor;
        public Color ExceptionTextColor;
        public Color CommandTextColor;

        /// <summary>
        /// When the console is disabled the object removes itself. Otherwise it registers as the
        /// console's delegate and starts hidden.
        /// </summary>
        protected void Start()
        {
            if (!GameMaster.ConsoleEnabled)
            {
                gameObject.SetActive(false);
                Destroy(gameObject);
                return;
            }

            GameMaster.Console.Delegate = this;
            Hide();
        }

        /// <summary>
        /// Slot i shows message i. Existing slots are reused, missing ones are made from Template,
        /// and slots beyond the message count are deactivated rather than destroyed.
        /// </summary>
        private void ShowMessages()
        {
            for (var i = 0; i < _history.Count; ++i)
            {
                GameObject item;

                if (i < _created.Count)
                {
                    item = _created[i];
                }
                else
                {
                    item = Instantiate(Template, Content, false);
                    if (item == null)
                    {
                        continue;
                    }

                    _created.Add(item);
                }

                item.Activate();
                var textItem = item.GetComponent<ConsoleTextSlotBehaviour>();
                textItem.SetMessage(_history[i]);
            }

            for (var i = _history.Count; i < _created.Count; ++i)
            {
                _created[i].Deactivate();
            }
        }

        /// <summary>
        /// Each type gets its own color; commands are also prefixed with "&gt; ", and unhandled
        /// types get a plain "type : " prefix. The stack trace is not shown. Slots are rebuilt only
        /// while the object is active, and OnEnable catches up otherwise.
        /// </summary>
        public void OutputHandler(MessageType type, string message, string stackTrace)
        {
            switch (type)
            {
                case MessageType.Debug:
                    message = ColorizeMessage(message, DebugTextColor);
                    break;

                case MessageType.Info:
                    message = ColorizeMessage(message, InfoTextColor);
                    break;

                case MessageType.Warning:
                    message = ColorizeMessage(message, WarningTextColor);
                    break;

                case MessageType.Error:
                    message = ColorizeMessage(message, ErrorTextColor);
                    break;

                case MessageType.Assert:
                    message = ColorizeMessage(message, AssertTextColor);
                    break;

                case MessageType.Exception:
                    message = ColorizeMessage(message, ExceptionTextColor);
                    break;

                case MessageType.Command:
                    message = ColorizeMessage("> " + message, CommandTextColor);
                    break;
                default:
                    message = type + " : " + message;
                    break;
            }

            _history.Add(message);

            if (gameObject.activeSelf)
            {
                ShowMessages();
            }
        }

        public void OutputHandler(MessageType type, string message)
        {
            OutputHandler(type, message, null);
        }

        /// <summary>
        /// Selects the input field so typing goes straight into it.
        /// </summary>
        public void Show()
        {
            InputBlocker.StartBlocking(BlockGroup.Console);

            gameObject.SetActive(true);

            EventSystem.current.SetSelectedGameObject(Input.gameObject);
        }

        public void Hide()
        {            
            gameObject.SetActive(false);

            InputBlocker.EndBlocking(BlockGroup.Console);
        }

        public void ClearHistory()
        {
            _history.Clear();
            ShowMessages();
        }

        public void PickColor(Color initilColor, ColorPickedDelegate colorPicked, bool showConsoleOnFinish)
        {
        }

        public bool IsConsoleVisible()
        {
            return gameObject.activeSelf;
        }

        /// <summary>
        /// Always returns cyan color tags, which PrintAllCommands uses to highlight command names.
        /// </summary>
        public bool GetBoldTags(out string begin, out string end)
        {
            begin = "<color=#" + ColorToHex(Color.cyan) + ">";
            end = "</color>";
            return true;
        }

        private string ColorizeMessage(string message, Color color)
        {
            return "<color=#" + ColorToHex(color) + ">" + message + "</color>";
        }

        /// <summary>
        /// Appends one hex digit for a value from 0 to 15; other values append nothing.
        /// </summary>
        private static void GetHexFromInt(StringBuilder stringBuilder, int digit)
        {
            const string HEX_CODE = "0123456789ABCDEF";
            if (digit >= 0 && digit < HEX_CODE.Length)
            {
                stringBuilder.Append(HEX_CODE[digit]);
            }
        }

        /// <summary>
        /// Scales each channel to 0-255 and writes two hex digits per channel; for example, cyan
        /// (0, 1, 1) gives 00FFFF.
        /// </summary>
        private static string ColorToHex(Color color)
        {
            float red = color.r * 255f, green = color.g * 255f, blue = color.b * 255f;
            var stringBuilder = new StringBuilder();
            GetHexFromInt(stringBuilder, Mathf.FloorToInt(red / 16f));
            GetHexFromInt(stringBuilder, Mathf.RoundToInt(red) % 16);
            GetHexFromInt(stringBuilder, Mathf.FloorToInt(green / 16f));
            GetHexFromInt(stringBuilder, Mathf.RoundToInt(green) % 16);
            GetHexFromInt(stringBuilder, Mathf.FloorToInt(blue / 16f));
            GetHexFromInt(stringBuilder, Mathf.RoundToInt(blue) % 16);
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Copies the field into the console, runs completion, then writes the result back with the
        /// caret at the end.
        /// </summary>
        public void TabPressed()
        {
            TextChanged();
            
            GameMaster.Console.Autocompletion();
            Input.text = GameMaster.Console.CurrentCommandLineText;
            Input.MoveTextEnd(false);
        }

        public void PrevPressed()
        {
            TextChanged();
            GameMaster.Console.HistoryPrevious();
            Input.text = GameMaster.Console.CurrentCommandLineText;
            Input.MoveTextEnd(false);
        }

        public void NextPressed()
        {
            TextChanged();
            GameMaster.Console.HistoryNext();
            Input.text = GameMaster.Console.CurrentCommandLineText;
            Input.MoveTextEnd(false);
        }

        public void ClosePressed()
        {
            Hide();
        }

        public void SendPressed()
        {
            TextChanged();

            GameMaster.Console.Execute();
            Input.text = GameMaster.Console.CurrentCommandLineText;
            Input.Select();
        }

        /// <summary>
        /// Lower-cases only the first character, so Help Me becomes help Me.
        /// </summary>
        public void TextChanged()
        {
            GameMaster.Console.CurrentCommandLineText = LowerFirst(Input.text);
        }

        protected void Update()
        {
            if (UnityEngine.Input.GetKeyDown(KeyCode.Tab))
            {
                TabPressed();
            }

            if (UnityEngine.Input.GetKeyDown(KeyCode.UpArrow))
            {
                PrevPressed();
            }

            if (UnityEngine.Input.GetKeyDown(KeyCode.DownArrow))
            {
                NextPressed();
            }

            if (UnityEngine.Input.GetKeyDown(KeyCode.BackQuote))
            {
                ClosePressed();
            }

            // GetKey is true on every frame the key is held. After the first send the line is
            // empty, so Execute does nothing on later frames.
            if (UnityEngine.Input.GetKey(KeyCode.Return))
            {
                SendPressed();
            }
        }

        /// <summary>
        /// Refreshes the slots for messages that arrived while the console was hidden.
        /// </summary>
        protected override void OnEnable()
        {
            base.OnEnable();
            ShowMessages();
        }

        private string LowerFirst(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            return char.ToLower(text[0]) + (text.Length > 1 ? text.Substring(1) : string.Empty);
        }

        /// <summary>
        /// Detaches only if this instance is still the console's delegate, so a newer console UI is
        /// left registered.
        /// </summary>
        private void OnDestroy()
        {
            if (GameMaster.IsInstanceCreated() &&
                ReferenceEquals(GameMaster.Console?.Delegate, this))
            {
                GameMaster.Console.Delegate = null;
                Application.logMessageReceived -= GameMaster.Console.HandleDebugLog;
            }
        }
    }
}
