/*
 * Shows the privacy policy popup in one of two modes chosen by the Config. In the must-accept mode
 * the popup cannot be closed until acceptance is set. In the can-accept mode it closes freely.
 * Acceptance is stored in the persisted CrossRegionSettings flag. The toggle, accept and decline
 * paths all change that flag and then go through CloseSelf, which runs the caller's callback
 * before the base close.
 */
using System;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using UnityEngine;

namespace Questland
{
	public class QLPrivacyPolicyAcceptPopupBehaviour : GenericPopupBehaviour
	{
		public class Config
		{
			public Action OnPolicyAccepted;
			public PrivacyPolicyCheckType PrivacyPolicyCheckType;
		}

		[SerializeField]
		private GameObject _policyAcceptedMark;

		[SerializeField]
		private GameObject _userMustAcceptGroup;

		[SerializeField]
		private GameObject _userCanAcceptGroup;

		[SerializeField]
		private QLButtonLoader _canAcceptButton;

		private Config _config;

		private bool _userMustAccept;

		public override TweenBase Show(object parameter)
		{
			_config = parameter as Config;
			Setup();
			return base.Show(parameter);
		}

		private void Setup()
		{
			if (_config == null)
			{
				CloseSelf();
				return;
			}
			// Any check type other than UserMustAccept uses the can-accept layout.
			_userMustAccept = _config.PrivacyPolicyCheckType == PrivacyPolicyCheckType.UserMustAccept;
			_userCanAcceptGroup.ChangeActive(!_userMustAccept);
			_userMustAcceptGroup.ChangeActive(_userMustAccept);
			UpdatePolicyMark();
		}

		public override void CloseSelf()
		{
			// In the must-accept mode, close is refused while the flag is false, so the popup
			// stays open.
			if (_config == null || (_userMustAccept && !CrossRegionSettings.PrivacyPolicyAccepted.Get()))
			{
				return;
			}
			if (_config.OnPolicyAccepted != null)
			{
				// The callback runs on every close that passes the guard. In the can-accept mode
				// this includes the decline path, which has just cleared the flag.
				_config.OnPolicyAccepted();
			}
			base.CloseSelf();
		}

		public void OnButtonCloseTapped()
		{
			PopupManager.Instance.ShowPopup(PopupType.Info, new QLInfoPopup.InfoPopupSetup
			{
				AlertInfo = new AlertInfo
				{
					Title = Lexicon.GetByTextTag("T_PRIVACY_POLICY_CLOSE_TITLE"),
					Message = Lexicon.GetByTextTag("I_PRIVACY_POLICY_CLOSE_MESSAGE"),
					Buttons = new string[2]
					{
						Lexicon.GetByTextTag("B_PRIVACY_POLICY_CONFIRM_BACK"),
						Lexicon.GetByTextTag("B_PRIVACY_POLICY_CONFIRM_DECLAIN")
					},
					QLButtonColors = new QLButtonColor[2]
					{
						QLButtonColor.Blue,
						QLButtonColor.Blue
					},
					AlertDelegate = delegate(AlertButtonType button)
					{
						// The second button clears acceptance and then tries to close. In the
						// must-accept mode that close is refused.
						if (button == AlertButtonType.Button2)
						{
							CrossRegionSettings.PrivacyPolicyAccepted.Set(false);
							CloseSelf();
						}
					}
				}
			}, null, null);
		}

		public void TogglePolicyAcceptance()
		{
			// This flips the stored flag, so the choice persists beyond this popup.
			CrossRegionSettings.PrivacyPolicyAccepted.Set(!CrossRegionSettings.PrivacyPolicyAccepted.Get());
			UpdatePolicyMark();
		}

		private void UpdatePolicyMark()
		{
			_policyAcceptedMark.ChangeActive(CrossRegionSettings.PrivacyPolicyAccepted.Get());
			// The accept button in the can-accept group is enabled only while the flag is true.
			_canAcceptButton.IsEnabled = CrossRegionSettings.PrivacyPolicyAccepted.Get();
		}

		public void OnClickAccepted()
		{
			// In the must-accept mode, tapping accept sets the flag, which lets the following
			// CloseSelf pass its guard.
			if (_userMustAccept)
			{
				CrossRegionSettings.PrivacyPolicyAccepted.Set(true);
			}
			CloseSelf();
		}

		public void GoToPrivacyPolicy()
		{
			Application.OpenURL(Lexicon.GetPrivacyPolicyURL());
		}

		public void GoToTermsOfService()
		{
			Application.OpenURL(Lexicon.GetTermsOfServiceURL());
		}
	}
}
