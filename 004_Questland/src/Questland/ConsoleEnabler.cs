/*
 * Opens the console when the back-quote key is pressed while it is hidden, and switches itself off
 * at Start when GameMaster reports the console is disabled.
 */
using UnityEngine;

namespace Questland
{
    public class ConsoleEnabler : MonoBehaviour
    {
        [SerializeField]
        private GameObject _consoleRootTemplate;

        protected void Start()
        {
            if (!GameMaster.ConsoleEnabled)
            {
                enabled = false;
            }
        }

        protected void Update()
        {
            if (Input.GetKeyDown(KeyCode.BackQuote) && GameMaster.ConsoleEnabled &&
                !GameMaster.Console.Delegate.IsConsoleVisible())
            {
                GameMaster.Console.Delegate.Show();
            }
        }
    }
}
