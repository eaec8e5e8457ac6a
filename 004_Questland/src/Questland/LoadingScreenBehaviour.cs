/*
 * Starts an asynchronous load of the Start scene as soon as this object starts, and logs load
 * progress until Unity reports the operation done.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{
    public class LoadingScreenBehaviour : MonoBehaviour
    {
        void Start()
        {
            StartCoroutine(Load());
        }

        IEnumerator Load()
        {
            AsyncOperation loading = SceneManager.LoadSceneAsync((int) SceneList.Start);
            while (!loading.isDone)
            {
                Debug.Log(loading.progress);
                // Yielding the AsyncOperation resumes the coroutine only after the load finishes,
                // so the loop usually logs progress a single time.
                yield return loading;
            }
        }
    }
}
