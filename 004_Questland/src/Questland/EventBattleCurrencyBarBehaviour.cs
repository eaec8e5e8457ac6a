/*
 * Each time the bar is enabled, it switches on every guild boss currency object. It then fills the
 * inspector-listed currency slots, passing each its template id and optional custom sprite.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
    public class EventBattleCurrencyBarBehaviour : MonoBehaviour
    {
        [SerializeField] private List<CurrencySetup> _currencies;
        [SerializeField] private GameObject[] _guildBossCurrencies;

        private void OnEnable()
        {
            for (int i = 0; i < _guildBossCurrencies.Length; i++)
            {
                // Every enable forces these objects active before the slots are set up.
                _guildBossCurrencies[i].ChangeActive(true);
            }
            SetupCurrencies();
        }

        private void SetupCurrencies()
        {
            for (int i = 0, cnt = _currencies.Count; i < cnt; i++)
            {
                var currency = _currencies[i];
                currency.CurrencySlot.SetTemplateId(currency.TemplateId, currency.CustomGraphic);
            }
        }

        /// <summary>
        /// Inspector pairing of a slot with the template id it should show. A null CustomGraphic
        /// makes the slot draw the item icon instead.
        /// </summary>
        [System.Serializable]
        private struct CurrencySetup
        {
            public CurrencySlotBehaviour CurrencySlot;
            public Sprite CustomGraphic;
            public uint TemplateId;
        }
    }
}
