/*
 * Shows one guild academy attribute as a card: its localized name, the guild's level in it and a
 * progress bar built from tribute amounts. Each card looks up the hero's own guild once in Awake
 * and switches to the world screen when there is none. Clicking a card raises OnSkillCardSelected
 * with its attribute; each card receiving the event highlights itself only if the attribute
 * matches its own, then refreshes.
 */
namespace Questland
{
	using System.Collections.Generic;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class QLGuildSkillCard : ExtendedMonoBehaviour
	{
		[Header("Inputs")]
		[SerializeField] private TextMeshProUGUI _textStatName;
		[SerializeField] private TextMeshProUGUI _textStatLevel;
		[SerializeField] QLProgressBar _progressBar = null;

		[Header("Components")]
		[SerializeField] private GameObject _hoverObj;
		[SerializeField] private CanvasGroup _canvasGroup;
		[SerializeField] private Image _imageStatIcon;
		[SerializeField] private Animator _animator;

		[Header("Sprite icons")]
		[SerializeField] private Sprite _spriteActive;
		[SerializeField] private Sprite _spriteInactive;

		[SerializeField] private string _attribute;

		private GuildAcademyBonuses _bonuses;
		private Guilds _guilds;

		private Guild _guild;

		protected override void Awake()
		{
			ListenToEvents(GameEventType.OnSkillCardSelected);

			Di.TryResolve(ref _bonuses);
			Di.TryResolve(ref _guilds);

			_guild = _guilds.GetMyGuild();

			if (_guild == null)
			{
				Log.Message(MessageType.Warning, " Can't get guild for hero with id: " + GameMaster.Hero.ID);
				GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
				return;
			}

			Set();

			base.Awake();
		}

		protected override void OnGameEvent(GameEvent gameEvent)
		{
			switch (gameEvent.Type)
			{
				case GameEventType.OnSkillCardSelected:
					string attribute = (string)gameEvent.Parameter;
					Highlight(attribute == _attribute);
					Set();
					break;
				case GameEventType.HeroStatsChanged:
					Set();
					break;
			}

			base.OnGameEvent(gameEvent);
		}

		public void Set()
		{
			if (_guild == null)
			{
				gameObject.SetActive(false);
				return;
			}

			_textStatName.text = Lexicon.GetGuildAttribute(_attribute).ToUpperInvariant();
			_textStatLevel.text = Lexicon.GetByTextTag("T_LEADERBOARD_PANEL_LEVEL", _guild.GetAttributeLevel(_attribute));
			_progressBar.Value = GetProgress();
		}

		private void Highlight(bool show)
		{
			// Unselected cards are dimmed to half opacity; only the selected one triggers Bump.
			_canvasGroup.alpha = show ? 1f : 0.5f;
			_hoverObj.SetActive(show);
			_imageStatIcon.sprite = show ? _spriteActive : _spriteInactive;

			if (show)
				_animator.SetTrigger("Bump");
		}

		/// <summary>
		/// Averages inserted/required over each tribute entry whose required amount is non-zero,
		/// pairing entries by position. Example: required 100, 0, 50 and inserted 50, 0, 50 give
		/// (0.5 + 1.0) / 2 = 0.75. Lists of different length log a warning and return 0.
		/// </summary>
		private float GetProgress()
		{
			var bonus = _bonuses.Get(_attribute, _guild.GetAttributeLevel(_attribute));

			if (bonus == null)
				return 0f;

			List<int> requiredAmounts = new List<int>();
			var bonusInfo = bonus.GetTributeInfo();

			for (int i = 0; i < bonusInfo.Count; i++)
				requiredAmounts.Add(bonusInfo[i].Required);

			var insertedAmounts = _guild.GetTributeAmounts(_attribute);

			if (requiredAmounts.Count != insertedAmounts.Count)
			{
				Log.Message(MessageType.Warning, "requiredAmounts count != insertedAmounts count");
				return 0f;
			}

			float percent = 0f;
			float amountCounted = 0f;

			for (int i = 0; i < insertedAmounts.Count; i++)
			{
				if (requiredAmounts[i] == 0)
					continue;

				int total = requiredAmounts[i];
				int inserted = insertedAmounts[i];

				percent += ((float)inserted / (float)total);
				amountCounted += 1;
			}

			return percent / amountCounted;
		}

		public void OnClick()
		{
			GameMaster.Events.Rise(GameEventType.OnSkillCardSelected, _attribute);
		}
	}
}
