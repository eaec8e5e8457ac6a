/*
 * Logs a warning with the game object's name each time this component is enabled or disabled.
 */
namespace Questland
{
    
	public class LogDisabling : UnityEngine.MonoBehaviour
	{
        private void OnDisable()
        {
			UnityEngine.Debug.LogWarning("DISABLER: DISABLING OBJECT(" + gameObject.name + ")");
		}

		private void OnEnable()
		{
			UnityEngine.Debug.LogWarning("DISABLER: ENABLING OBJECT(" + gameObject.name + ")");
		}

	}
}
