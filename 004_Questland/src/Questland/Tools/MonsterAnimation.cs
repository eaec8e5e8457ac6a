using UnityEngine.SceneManagement;

namespace Questland.Tools
{
	/// <summary>
	/// The tool scene that previews the monsters' animations, opened from the console.
	/// </summary>
	public static class MonsterAnimation
	{
		private const string SCENE_NAME = "MonsterAnimation";

		public static void LoadMonsterAnimationScene()
		{
			SceneManager.LoadScene(SCENE_NAME);
		}
	}
}
