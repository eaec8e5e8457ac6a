/*
 * Shows one guild in a popup. On each Show the parameter is cast to Guild and used to fill the
 * content before the base popup show runs. The preview component is created under the content
 * transform on the first Show only and is reused after that.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

public class QLGuildPreviewPopupBehaviour : GenericPopupBehaviour
{
    [SerializeField] private GameObject _guildPreviewPrefab;

    [SerializeField] private Transform _content;
    [SerializeField] private Transform _rankingWinnersRibbon;

    private QLGuildPreviewBehaviour _guildPreview;

    public override TweenBase Show(object parameter)
    {
        Setup(parameter as Guild);

        return base.Show(parameter);
    }

    private void Setup(Guild guild)
    {
        if (_guildPreview == null)
        {
            GameObject inst = Instantiate(_guildPreviewPrefab, _content, false);
            _guildPreview = inst.GetComponent<QLGuildPreviewBehaviour>();
        }

        // The ribbon keeps its last state when no ribbon is assigned or the winner ID is zero or
        // below. Otherwise it is active only for the winning guild.
        if (_rankingWinnersRibbon != null && GameMaster.World.BattleEvent.EventGuildRankingWinnerID > 0)
        {
	        _rankingWinnersRibbon.gameObject.ChangeActive(guild.ID == GameMaster.World.BattleEvent.EventGuildRankingWinnerID);

        }

        _guildPreview.Setup(guild);
    }
}
