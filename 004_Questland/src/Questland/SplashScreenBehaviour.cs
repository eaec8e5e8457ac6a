/*
 * Adds up frame time each Update until DelaySec seconds have passed, then loads the Preloader
 * scene once; _loadInitiated stops any further counting or loading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Questland
{
    public class SplashScreenBehaviour : MonoBehaviour {

        public int DelaySec = 5;
        private double _delayCounter;
        private bool _loadInitiated;

	    void Update ()
        {
            if(_loadInitiated)
            {
                return;
            }

            _delayCounter = _delayCounter + Time.deltaTime;
            if(_delayCounter >= DelaySec)
            {
                _loadInitiated = true;
                SceneManager.LoadScene((int) SceneList.Preloader);
            }
	    }
    }
}
