/*
 * Unity component exposing one BoostSet and one BigBoostSet as serialized fields.
 */
using UnityEngine;

namespace Questland
{
    public class BoostSettingsBehaviour : MonoBehaviour
    {
        public BoostSet BoostSettings;
        public BigBoostSet BoostBigSettings;
    }
}
