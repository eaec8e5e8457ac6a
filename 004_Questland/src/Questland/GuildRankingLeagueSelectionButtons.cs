/*
 * Drives the row of league buttons. Setup names and images them from the league settings,
 * SelectLeague raises the serialized UnityEvent with an index, and OnLeagueSelected marks which
 * button is current.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

namespace Questland
{
    public class GuildRankingLeagueSelectionButtons : MonoBehaviour
    {
        [Serializable]
        public class LeagueSelected : UnityEvent<int> { }
        
        [SerializeField]
        private GuildRankingLeagueSelectionButton[] _buttons;

        [SerializeField]
        private LeagueSelected _onLeagueSelected = new ();
        
        /// <summary>
        /// Only raises the event; the listeners attached to the serialized event decide what
        /// selecting a league does.
        /// </summary>
        public void SelectLeague(int index)
        {
            _onLeagueSelected.Invoke(index);
        }

        /// <summary>
        /// Button i is matched to league index i. With index 1, button 1 is made non-interactable
        /// with a black label, and every other button is interactable with a white one.
        /// </summary>
        public void OnLeagueSelected(int index)
        {
            // disable clicked buttons
            // enable other buttons
            for (int i = 0; i < _buttons.Length; i++)
            {
                var isSelected = i == index;
                _buttons[i].Button.interactable = !isSelected;
                _buttons[i].SetLabelColor(isSelected ? Color.black : Color.white);
            }
        }
        
        public void Setup(GuildLeaguesSettings settings)
        {
            for (var i = 0; i < _buttons.Length; i++)
            {
                // Buttons beyond the number of leagues are hidden, and so is any button whose
                // index matches no league ID.
                if (settings.Leagues.Length <= i)
                {
                    _buttons[i].gameObject.SetActive(false);
                    continue;
                }
                
                var league = settings.Leagues.FirstOrDefault(x => x.ID == i);
                
                if (league == null)
                {
                    GLog.Warning("Could not find league with ID: " + i);
                    _buttons[i].gameObject.SetActive(false);
                    continue;
                }

                _buttons[i].SetText(Lexicon.GetByTextTag(league.Name));
                _buttons[i].SetImage(league.ButtonImage);
            }
        }
    }
}
