using UnityEngine.SceneManagement;

namespace Questland.Tools
{
    /// <summary>
    /// The developers' scene that plays monster animations one by one, opened from the console.
    /// </summary>
    public static class MonsterAnimation
    {
        public const string SCENE_NAME = "MonsterAnimation";

        public static void LoadMonsterAnimationScene()
        {
            SceneManager.LoadScene(SCENE_NAME);
        }
    }
}
