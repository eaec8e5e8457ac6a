/*
 * Holds the enemy and hero prefabs assigned in the inspector, exposed read-only, plus a public
 * flag about spawning the enemy template on the HP bar.
 */
using UnityEngine;

namespace Questland {

    public class QLPassiveEffectResourceBehaviour : MonoBehaviour
    {

        [SerializeField]
        private GameObject _enemyTemplate = null;
		[SerializeField]
		private GameObject _heroTemplate = null;

		public bool SpawnEnemyTemplateOnHPBar = false;

		public GameObject EnemyTemplate
		{
			get
			{
				return _enemyTemplate;
			}
		}

		public GameObject HeroTemplate
		{
			get
			{
				return _heroTemplate;
			}
		}
	}
}
