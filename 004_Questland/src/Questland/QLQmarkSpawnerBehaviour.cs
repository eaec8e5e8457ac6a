/*
 * Spawns an info button under its own transform at Start and forwards the qmark identity to it. A
 * qmark is identified either by a type or by a name. UpdateQmarkType and UpdateQmarkString each
 * set one of them, reset the other to Unknown or empty, and pass both to the spawned button if it
 * exists. If neither is set at Start, the object logs a warning, deactivates itself and spawns
 * nothing.
 */
using Questland;
using UnityEngine;

namespace Questland
{
    public class QLQmarkSpawnerBehaviour : MonoBehaviour
    {
        [SerializeField]
        private QmarkType _qmarkType;
        [SerializeField]
        private string _qmarkName;

        private QLQmarkButtonBehaviour _infoButtonInstance;
        protected void Start()
        {
            if(_qmarkType == QmarkType.Unknown && string.IsNullOrEmpty(_qmarkName))
            {
                Log.Message(MessageType.Warning, "Qmark type is unknown in game object");
                gameObject.SetActive(false);
                return;
            }

            SpawnInfoButton();
        }

        protected void SpawnInfoButton()
        {
            // SpawnButton returns null after logging a warning, so the instance field stays unset
            // and later updates only change the fields.
            var infoButton = SpawnButton(transform, ResourceLoader.CustomButtons.Info);
            if(infoButton == null)
                return;

            _infoButtonInstance = infoButton;
            _infoButtonInstance.SetupType(_qmarkType, _qmarkName);
        }

        /// <summary>
        /// Loads the button prefab, instantiates it, copies this object's layer, parents it, resets
        /// its local transform and returns its qmark button component. Each failing step logs a
        /// warning naming this object and the button type, then returns null.
        /// </summary>
        protected QLQmarkButtonBehaviour SpawnButton(Transform parentTransform, ResourceLoader.CustomButtons type)
        {
            if (parentTransform == null)
            {
                Log.Message(MessageType.Warning, "no parent for " + type + " button in gameObject  : " + gameObject.name);
                return null;
            }

            GameObject go = ResourceLoader.LoadPopupButton(type, true);
            if(go == null)
            {
                Log.Message(MessageType.Warning, "button to spawn null, in gameObject  : " + gameObject.name + ", button type: " + type);
                return null;
            }

            var button = GameObject.Instantiate<GameObject>(go);
            if(button == null)
            {
                Log.Message(MessageType.Warning, "spawned button is null, in gameObject  : " + gameObject.name + ", button type: " + type);
                return null;
            }
            ResourceLoader.SetLayer(button.transform, gameObject.layer);
            // SetParent keeps the world position by default, so the local position, scale and
            // rotation are reset next to put the button at the parent's origin at unit scale.
            button.transform.SetParent(parentTransform);

            button.transform.localPosition = Vector3.zero;
            button.transform.localScale = Vector3.one;
            button.transform.localEulerAngles = Vector3.zero;

            QLQmarkButtonBehaviour qmarkButtonBehaviour = button.GetComponent<QLQmarkButtonBehaviour>();
            if (qmarkButtonBehaviour == null)
            {
                Log.Message(MessageType.Warning, "QmarkButton component is null, in gameObject  : " + gameObject.name + ", button type: " + type);
                return null;
            }

            return qmarkButtonBehaviour;
        }

        public QmarkType GetQmarkType()
        {
            return _qmarkType;
        }

        /// <summary>
        /// When this is called before Start, the button does not exist yet, so only the fields
        /// change and Start spawns the button with them.
        /// </summary>
        public void UpdateQmarkType(QmarkType type)
        {
            _qmarkName = string.Empty;
            _qmarkType = type;

            if (_infoButtonInstance != null)
            {
                _infoButtonInstance.SetupType(_qmarkType, _qmarkName);
            }
        }

        /// <summary>
        /// The string is stored as the qmark name, and the type is reset to Unknown so the name
        /// alone identifies the qmark.
        /// </summary>
        public void UpdateQmarkString(string type)
        {
            _qmarkType = QmarkType.Unknown;
            _qmarkName = type;

            if (_infoButtonInstance != null)
            {
                _infoButtonInstance.SetupType(_qmarkType, _qmarkName);
            }
        }
    }
}
