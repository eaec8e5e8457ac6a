/*
 * Opens the inspector-set URL through Application.OpenURL whenever OnClick is invoked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLUrlButtonBehaviour : MonoBehaviour
    {
        [SerializeField]
        private string _url;

        public void OnClick()
        {
            Application.OpenURL(_url);
        }
    }
}
