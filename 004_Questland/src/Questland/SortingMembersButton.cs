/*
 * Inspector pairing of a member sort type with its highlight switch.
 */
using UnityEngine;

namespace Questland
{
    public class SortingMembersButton : MonoBehaviour
    {
        public HeroInfo.SortingType Type;
        public SwitchBehaviour IsActive;
    }
}
