/*
 * Language picker popup. Show reads the saved language code and checks the matching toggle. Each
 * SetLanguageX handler unchecks every toggle through SelectLanguage, checks its own toggle and
 * stores a pending code. The confirm button applies that code through SetLanguage, which sets the
 * lexicon, hides the popup, switches to the empty screen and, one frame later, deletes the static
 * data, sets BootUp and loads the loading screen.
 */
using Tornelia.Stone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
	public class QLLanguagesPopupBehaviour : GenericPopupBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI _selectLanguageLabel;

		[SerializeField]
		private ToggleButton _checkboxEnglish;

		[SerializeField]
		private ToggleButton _checkboxGerman;

		[SerializeField]
		private ToggleButton _checkboxFrench;

		[SerializeField]
		private ToggleButton _checkboxSpanish;

		[SerializeField]
		private ToggleButton _checkboxPortuguese;

		[SerializeField]
		private ToggleButton _checkboxItalian;

		[SerializeField]
		private ToggleButton _checkboxPolish;

		[SerializeField]
		private ToggleButton _checkboxRussian;

		[SerializeField]
		private ToggleButton _checkboxChineseTraditional;

		[SerializeField]
		private ToggleButton _checkboxChineseSimplified;

		/// <summary>
		/// The pending code. It is applied only when OnClickSelectButtom is clicked.
		/// </summary>
		private string _languageSelected;

		protected override void Awake()
		{
			ListenToEvents( GameEventType.LocalizationChanged );
			
			base.Awake();
		}
		
		protected override void OnDisable()
		{
			// Drops the tweens this popup created, so none keep running after it is disabled.
			TweensManager.RemoveAllAnimationsByCreator(this);
			
			base.OnDisable();
		}

		public override TweenBase Show(object parameter)
		{
			_languageSelected = GameplaySettings.LanguageCode.Get();
			SetupButtons();
			
			return base.Show(parameter);
		}

		public override TweenBase Hide()
		{
			// Returns null instead of the base hide tween.
			return null;
		}

		private void SetupButtons()
		{
			// Only the English toggle is null-checked, so the others are expected to be assigned
			// with it. A code matching no toggle leaves all of them unchecked.
			if (_checkboxEnglish == null)
			{
				return;
			}

			_checkboxEnglish.Toggle( _languageSelected == "en" );
			_checkboxGerman.Toggle( _languageSelected == "de" );
			_checkboxFrench.Toggle( _languageSelected == "fr" );
			_checkboxSpanish.Toggle( _languageSelected == "es" );
			_checkboxPortuguese.Toggle( _languageSelected == "pt" );
			_checkboxItalian.Toggle(_languageSelected == "it");
			_checkboxPolish.Toggle(_languageSelected == "pl");
			_checkboxRussian.Toggle(_languageSelected == "ru");
			_checkboxChineseTraditional.Toggle(_languageSelected == "cm");
			_checkboxChineseSimplified.Toggle(_languageSelected == "zh");
		}
		
		protected override void UpdateLocalization()
		{
			if (_selectLanguageLabel != null)
			{
				_selectLanguageLabel.text = Lexicon.GetByTextTag("T_SELECT_LANGUAGE");
			}
			
			base.UpdateLocalization();
		}

		private void SetLanguage( string langCode )
		{
			// Ignores an empty code or one equal to the active language, so confirming the current
			// choice does not reload the game.
			if (string.IsNullOrEmpty(langCode) || langCode == GameplaySettings.LanguageCode.Get())
			{
				return;
			}
			Lexicon.SetLanguage(langCode);
			PopupManager.Instance.HidePopup(PopupType.Languages);
			SetupButtons();
			
			GameMaster.Switcher.ShowScreen(
				SceneSwitcher.GameplayScreen.Empty,
				null,
				() =>
				{
					// Waits one frame after the empty screen is shown before deleting the static
					// data and starting the loading screen.
					GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
					{
						GameMaster.World.StaticData.Delete();
						GameplaySettings.BootUp = true;
					
						GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Loading, null, GameMaster.CleanGUIElements, true);
					}));
				}
				);
		}

		public void SelectLanguage( string langCode )
		{
			// Unchecks every toggle but does not check the chosen one; each SetLanguageX caller
			// does that right after.
			_checkboxEnglish.Toggle(false);
			_checkboxGerman.Toggle(false);
			_checkboxFrench.Toggle(false);
			_checkboxSpanish.Toggle(false);
			_checkboxPortuguese.Toggle(false);
			_checkboxItalian.Toggle(false);
			_checkboxPolish.Toggle(false);
			_checkboxRussian.Toggle(false);
			_checkboxChineseTraditional.Toggle(false);
			_checkboxChineseSimplified.Toggle(false);
			
			_languageSelected = langCode;
		}

		public void OnClickSelectButtom()
		{
			SetLanguage( _languageSelected );
		}

		/// <summary>
		/// Every SetLanguageX handler follows this pattern and does nothing if its toggle is not
		/// assigned.
		/// </summary>
		public void SetLanguageGerman()
		{
			if (_checkboxGerman != null)
			{
				SelectLanguage("de");
				_checkboxGerman.Toggle(true);
			}
			
		}
		
		public void SetLanguageEnglish()
		{
			if (_checkboxEnglish != null)
			{
				SelectLanguage("en");
				_checkboxEnglish.Toggle(true);
			}
		}

		public void SetLanguageChineseSimplified()
		{
			if (_checkboxChineseSimplified != null)
			{
				SelectLanguage("zh");
				_checkboxChineseSimplified.Toggle(true);
			}
		}

		public void SetLanguageChineseTraditional()
		{
			if (_checkboxChineseTraditional != null)
			{
				SelectLanguage("cm");
				_checkboxChineseTraditional.Toggle(true);
			}
		}

		public void SetLanguageRussian()
		{
			if (_checkboxRussian != null)
			{
				SelectLanguage("ru");
				_checkboxRussian.Toggle(true);
			}
		}
		
		public void SetLanguageItalian()
		{
			if (_checkboxItalian != null)
			{
				SelectLanguage("it");
				_checkboxItalian.Toggle(true);
			}
		}
		
		public void SetLanguageSpanish()
		{
			if (_checkboxSpanish != null)
			{
				SelectLanguage("es");
				_checkboxSpanish.Toggle(true);
			}
		}
		
		public void SetLanguagePortuguese()
		{
			if (_checkboxPortuguese != null)
			{
				SelectLanguage("pt");
				_checkboxPortuguese.Toggle(true);
			}
		}
		
		public void SetLanguagePolish()
		{
			if (_checkboxPolish != null)
			{
				SelectLanguage("pl");
				_checkboxPolish.Toggle(true);
			}
		}

		public void SetLanguageFrench()
		{
			if (_checkboxFrench != null)
			{
				SelectLanguage("fr");
				_checkboxFrench.Toggle(true);
			}
		}
	}
}
