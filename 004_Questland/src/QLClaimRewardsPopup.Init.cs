using System.Collections.Generic;
using Questland;
using Tornelia.Stone.Extensions;

public partial class QLClaimRewardsPopup
{
	/// <summary>
	/// Takes the popup's items: a missing config or item queue becomes an empty one, so the popup
	/// closes at the first reward. The item icons are cached first (the preloading marker shows
	/// meanwhile), then the first item is shown.
	/// </summary>
	private void Init(Config config)
	{
		_config = config ?? new Config();
		if (_config.Items == null)
		{
			_config.Items = new Queue<IItemModel>();
		}

		_isClosing = false;
		ResetColors();

		if (_preloadingItems != null)
		{
			_preloadingItems.Activate();
		}

		LoadAllIcons(() =>
		{
			if (_preloadingItems != null)
			{
				_preloadingItems.Deactivate();
			}

			ShowReward();
		});
	}
}
