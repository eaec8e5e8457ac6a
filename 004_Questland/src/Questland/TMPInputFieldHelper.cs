/*
 * Raises SendMessageEvent when the user finishes editing a TextMeshPro input field, unless editing
 * was cancelled or focus was lost. Awake spawns a hidden overlay from Resources under the canvas
 * root and wires a click on it to a focus-lost flag. Update shows the overlay while the touch
 * keyboard is open and hides it a few frames after the keyboard closes. End of edit stores the
 * text and runs Submit's checks five frames later, and OnDestroy removes the overlay and any
 * pending jobs this component created.
 */
using System;
using Tornelia.Stone.Extensions;
using TMPro;
using UnityEngine;

namespace Questland
{
    [RequireComponent(typeof(TMP_InputField))]
    public class TMPInputFieldHelper : MonoBehaviour
    {
        private TMP_InputField _tmpInputField;

        public TMP_InputField TmpInputField
        {
            get
            {
                if (_tmpInputField == null)
                    _tmpInputField = GetComponent<TMP_InputField>();

                return _tmpInputField;
            }
        }

        public string Text { get; private set; }

        public event EventHandler SendMessageEvent = delegate { };

        private const string OVERLAY_OBJECT_PATH = "Prefabs/GUI/General/KeyboardHelper";
        private KeyboardHelper _overlayObject;

        private bool _hasLostFocus;
        private bool _coroutineStarted;

        private void Awake()
        {
            var prefab = Resources.Load<GameObject>(OVERLAY_OBJECT_PATH);
            // The overlay is spawned under the canvas root rather than under this object, so
            // OnDestroy has to destroy it explicitly.
            var spawned = Instantiate(prefab, CanvasRootBehaviour.RectTransform, true);
            spawned.SetActive(false);
            var spawnedRect = (RectTransform)spawned.transform;
            spawnedRect.localScale = Vector3.one;
            spawnedRect.sizeDelta = Vector2.zero;
            spawnedRect.anchoredPosition = Vector2.zero;
            _overlayObject = spawned.GetComponent<KeyboardHelper>();
            _overlayObject.FocusLostEvent += OverlayObjectOnFocusLostEvent;
            
            TmpInputField.onEndEdit.AddListener(TmpOnEndEdit);
        }

        private void TmpOnEndEdit(string message)
        {
            Text = message;
            Submit();
        }

        private void OverlayObjectOnFocusLostEvent(object sender, EventArgs eventArgs)
        {
            _hasLostFocus = true;
        }

        public void Update()
        {
            if (TmpInputField.Keyboard != null)
            {
                if (!_overlayObject.gameObject.activeSelf)
                {
                    // A newly opened keyboard starts a fresh session: earlier overlay clicks no
                    // longer block sending, and a new hide may be scheduled.
                    _hasLostFocus = false;
                    _coroutineStarted = false;
                    _overlayObject.gameObject.SetActive(true);
                }
            }
            else if (_overlayObject.gameObject.activeSelf == true && TmpInputField.Keyboard == null && !_coroutineStarted)
            {
                // Set before scheduling, so only one hide job is queued per closed keyboard; it is
                // cleared again when a keyboard opens.
                _coroutineStarted = true;
                GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(5, () =>
                {
                    if (this != null && !this.Destroyed())
                    {
                        _overlayObject.gameObject.SetActive(false);
                    }
                }, this));
            }
        }

        private void Submit()
        {
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(5, () =>
            {
                // These are checked after the delay, so an overlay click registered within those
                // five frames still stops the send. On Android the keyboard must also report Done.
                if (this != null && TmpInputField != null && !TmpInputField.wasCanceled && !_hasLostFocus && IsDone(TmpInputField))
                {
                    SendMessageEvent(this, EventArgs.Empty);
                }
            }, this));
        }

        private bool IsDone(TMP_InputField tmp)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                return tmp.KeyboarStatus == TouchScreenKeyboard.Status.Done;
            }

            return true;
        }

        private void OnDestroy()
        {
            if (_overlayObject != null)
            {
                Destroy(_overlayObject.gameObject);
            }

            GameMaster.Jobs.RemoveDelayedJobByCreator(this);
        }

        public void SetText(string text)
        {
            // Setting text here does not update Text, which changes only when editing ends.
            if (this == null || this.Destroyed() || TmpInputField == null)
            {
                return;
            }

            TmpInputField.text = text;
        }
    }
}
