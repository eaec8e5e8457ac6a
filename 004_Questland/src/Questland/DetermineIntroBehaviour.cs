/*
 * Picks the first real scene at start-up: once a hero has been created it loads Main, otherwise it
 * loads the intro scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{
	public class DetermineIntroBehaviour : MonoBehaviour
	{
		private const string SCENE_NAME_INTRO = "intro";
		private const string SCENE_NAME_MAIN = "Main";

		private void Awake()
		{
			if (GameplaySettings.HeroCreated.Get())
			{
				SceneManager.LoadScene(SCENE_NAME_MAIN);
			}
			else
			{
				SceneManager.LoadScene(SCENE_NAME_INTRO);
			}
		}
	}
}
