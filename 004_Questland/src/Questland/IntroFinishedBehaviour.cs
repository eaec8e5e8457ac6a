/*
 * Called when the intro animation completes: it stops the animator's playback and loads Main as a
 * single scene, replacing the current ones.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{
    public class IntroFinishedBehaviour : MonoBehaviour
    {
        #region const fields
        
        private const string MAIN_SCENE_NAME = "Main";
        
        #endregion
        
        [SerializeField]
        Animator _animator;
        
        public void IntroFinished()
        {
            _animator.StopPlayback();
            SceneManager.LoadScene(MAIN_SCENE_NAME);
        }
    }
}
