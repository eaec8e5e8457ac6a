using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	/// <summary>
	/// The chest shop screen: one chest panel for each standard chest the shop sells, each panel
	/// opening or buying its own chest. Tells the tutorial once the chests are laid out.
	/// </summary>
	public class QLChestShopPanelBehaviour : GenericPanel
	{
		[SerializeField] private Transform _chestsParent;
		[SerializeField] private QLChestBehaviour _chestTemplate;

		private readonly List<QLChestBehaviour> _chests = new List<QLChestBehaviour>();

		protected override void Awake()
		{
			ListenToEvents(GameEventType.NewChests);
			base.Awake();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			Setup();
			GameMaster.Events.Rise(GameEventType.ChestShopLoaded);
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			if (gameEvent.Type == GameEventType.NewChests && gameObject.activeInHierarchy)
			{
				Setup();
			}

			base.OnGameEvent(gameEvent);
		}

		private void Setup()
		{
			var chests = GameMaster.World.ChestShop.GetStandardChests() ?? new List<Chest>();
			for (int i = 0; i < chests.Count; i++)
			{
				if (_chests.Count <= i)
				{
					_chests.Add(Instantiate(_chestTemplate, _chestsParent, false));
				}

				_chests[i].ChestKind = chests[i].Kind;
				// Shown again so that the panel looks its chest up by the new kind.
				_chests[i].gameObject.SetActive(false);
				_chests[i].gameObject.SetActive(true);
			}

			for (int i = chests.Count; i < _chests.Count; i++)
			{
				_chests[i].gameObject.SetActive(false);
			}
		}
	}
}
