/*
 * Sets up the battle scene's fog and weather effect, and hides or restores the decoration on
 * request. Awake writes the fog settings into RenderSettings and subscribes to
 * HideBattleDecoration and ShowBattleDecoration. Start moves the weather effect under
 * WeatherParent and turns it off when the optimization settings disable environment particles. On
 * hide, the weather effect and every active child are switched off and remembered; on show, only
 * those are switched back on, so children that were already inactive stay inactive. OnDisable
 * turns fog off again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
    public class BattleDecorationBehaviour : ExtendedMonoBehaviour
    {
        public GameObject weatherFx;
        public bool useWeatherFx;
        public Transform WeatherParent;
        public Color clearColor = Color.black;
        public Color fogColor = Color.white;
        public int fogStart = 1;
        public int fogEnd = 9;

        [SerializeField] private bool _fogEnabled = true;
        private List<Transform> _enabledChildren;
        private bool _watherWasEnabled;

        protected override void Awake()
        {
            RenderSettings.fog = _fogEnabled;
            RenderSettings.fogColor = fogColor;
            RenderSettings.fogStartDistance = fogStart;
            RenderSettings.fogEndDistance = fogEnd;

            ListenToEvents(GameEventType.HideBattleDecoration, GameEventType.ShowBattleDecoration);
            base.Awake();
        }

        protected void Start()
        {
            if (useWeatherFx && weatherFx != null && WeatherParent != null)
            {
                weatherFx.transform.SetParent(WeatherParent);
                // Places the effect 1.7 units above WeatherParent.
                weatherFx.transform.position = new Vector3(WeatherParent.position.x,
                    WeatherParent.position.y + 1.7f, WeatherParent.position.z);

                // Deactivates the children as well as the root, so they stay off even if the root
                // is activated again later.
                if (!GameMaster.Optimization.Current.Questbattle.ShowEnvParticles)
                {
                    weatherFx.SetActive(false);
                    foreach (Transform child in weatherFx.transform)
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            RenderSettings.fog = false;
        }

        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.HideBattleDecoration:
                    {
                        if (weatherFx != null && weatherFx.gameObject.activeSelf)
                        {
                            // Set here and never cleared, so after any hide that found the effect
                            // active, every later show turns it on.
                            _watherWasEnabled = true;
                            weatherFx.gameObject.SetActive(false);
                        }

                        // A fresh list on each hide; a second hide before a show finds the first
                        // batch already inactive, so that batch is not recorded and stays off
                        // after the show.
                        _enabledChildren = new List<Transform>();
                        foreach (Transform child in transform)
                        {
                            if (child.gameObject.activeSelf)
                            {
                                _enabledChildren.Add(child);
                                child.gameObject.SetActive(false);
                            }
                        }
                        break;
                    }
                case GameEventType.ShowBattleDecoration:
                    {
                        if (_enabledChildren != null)
                        {
                            for (var i = 0; i < _enabledChildren.Count; i++)
                            {
                                _enabledChildren[i].gameObject.SetActive(true);
                            }
                            // Cleared so a repeated show leaves the children alone.
                            _enabledChildren = null;
                        }

                        if (_watherWasEnabled && weatherFx != null)
                        {
                            weatherFx.gameObject.SetActive(true);
                        }
                        break;
                    }
            }

            base.OnGameEvent(gameEvent);
        }
    }
}
