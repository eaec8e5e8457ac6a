/*
 * Asks the player to rate the app, using three panels. The main panel asks the question, the input
 * panel collects written feedback, and the native panel offers the store link. Show loads two NPC
 * characters into the main-panel anchors and resets the stored reminder timestamp to zero. "No"
 * moves the NPCs to the input-panel anchors, and "Yes" swaps to the native panel. The No, Send,
 * Rate and No thanks paths set a persistent "already shown" flag, while Remind stores the current
 * timestamp instead. Hide destroys both NPCs, so each later Show loads them again.
 */
using Tornelia.Questland;
using Tornelia.Stone;
using UnityEngine;

namespace Questland
{
	public class QLAppReviewPopup : GenericPopupBehaviour
	{
		#region Fields

		public static int MIN_HERO_LEVEL = 21;
		
		[Header("Main panel")]
		[SerializeField]
		private GameObject _mainPanel;
		[SerializeField]
		private CanvasGroup _npcCanvasGroup;
		[SerializeField]
		private Transform _npcTaraParent;
		[SerializeField]
		private Transform _npcWeaselParent;

		[Header("Input panel")]
		[SerializeField]
		private GameObject _inputPanel;
		[SerializeField]
		private Transform _npcTaraSecondParent;
		[SerializeField]
		private Transform _npcWeaselSecondParent;
		[SerializeField]
		private TMPro.TMP_InputField _inputMessage;
		[SerializeField]
		private TMPro.TMP_InputField _inputEmail;
		[SerializeField]
		private QLButtonLoader _buttonSend;

		[Header("Native panel")]
		[SerializeField]
		private GameObject _nativePanel;

		private const string APPSTORE_URI = "itms-apps://itunes.apple.com/app/id<APP_STORE_ID>";

		private GameObject _npcTaraObj;
		private GameObject _npcWeaselObj;
		private NpcCharacter _npcTara;
		private NpcCharacter _npcWeasel;

		private TweenBase _npcAnimation;

		#endregion
		
		#region Methods

		/// <summary>
		/// Only the message field is watched, so the send button depends on the message and not on
		/// the email.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
			_inputMessage.onValueChanged.AddListener(OnInputChanged);
		}

		/// <summary>
		/// The parameter is ignored. Showing always runs the same setup.
		/// </summary>
		public override TweenBase Show(object parameter)
		{
			Show();

			return ShowAnimation();
		}

		/// <summary>
		/// Because Unity reports destroyed objects as null, the next LoadNPC sees the cached fields
		/// as empty and instantiates the NPCs again.
		/// </summary>
		public override TweenBase Hide()
		{
			RemoveNPC();
			return HideAnimation();
		}

		protected override void OnDisable()
		{
			// Returns without calling the base OnDisable when no GameMaster instance exists.
			if (!GameMaster.IsInstanceCreated())
			{
				return;
			}

			if(enabled)
			{
				// Removes the NPC fade tween, which was created with this as its Creator.
				TweensManager.RemoveAllAnimationsByCreator(this);
			}

			base.OnDisable();
		}

		#endregion

		#region Public API

		public void Show()
		{
			LoadNPC(NPCType.Tara, ref _npcTaraObj, ref _npcTara, NPC.ExpressionType.Happy_2, _npcTaraParent);
			LoadNPC(NPCType.Weasel, ref _npcWeaselObj, ref _npcWeasel, NPC.ExpressionType.Happy, _npcWeaselParent);

			// Send stays disabled until OnInputChanged sees a long enough message.
			_buttonSend.IsEnabled = false;
			CrossRegionSettings.AppReviewPopupTimestamp.Set(0d);
		}

		#endregion

		#region Private API

		/// <summary>
		/// Moves both NPCs between the main and input anchors. It resets localPosition so they sit
		/// at the new anchor's origin, and swaps their expressions. Closing the input panel also
		/// clears both fields.
		/// </summary>
		private void ShowInputPanel(bool show)
		{
			_inputPanel.SetActive(show); 
			
			// If either NPC component failed to load, only the panel is toggled.
			if (_npcTara == null || _npcWeasel == null)
			{
				return;
			}
			
			_npcTaraObj.transform.SetParent(show ? _npcTaraSecondParent : _npcTaraParent);
			_npcWeaselObj.transform.SetParent(show ? _npcWeaselSecondParent : _npcWeaselParent);
			
			_npcTaraObj.transform.localPosition = Vector3.zero;
			_npcWeaselObj.transform.localPosition = Vector3.zero;
			
			_npcTara.SetExpression(show ? NPC.GetExpressionString(NPC.ExpressionType.Surprised) : NPC.GetExpressionString(NPC.ExpressionType.Happy_2));
			_npcWeasel.SetExpression(show ? NPC.GetExpressionString(NPC.ExpressionType.Surprised) : NPC.GetExpressionString(NPC.ExpressionType.Happy));
			
			if (!show)
			{
				ClearInputs();
			}
		}

		private void ShowNativePanel(bool show)
		{
			// The native panel replaces the main panel rather than sitting over it.
			_mainPanel.SetActive(!show);
			_nativePanel.SetActive(show);
		}

		private void SaveAndDoNotOpenAgain()
		{
			CrossRegionSettings.AppReviewPopupShowed.Set(true);
		}

		#endregion

		#region Callbacks

		/*

		Main panel

		*/
		
		public void OnClickYes()
		{
			ShowNativePanel(true);
		}

		public void OnClickNo()
		{
			// The flag is saved before the form opens, so the popup is marked as shown even if no
			// feedback is sent.
			SaveAndDoNotOpenAgain();
			ShowInputPanel(true);
		}

		/*

		Input panel

		*/

		public void OnClickSend()
		{
			// The flag is saved even when the message is empty. In that case the popup stays open
			// and nothing is sent.
			SaveAndDoNotOpenAgain();
			if (string.IsNullOrEmpty(_inputMessage.text))
			{
				return;
			}
			
			GameMaster.Network.SendRequest(new UserFeedbackRequest(_inputMessage.text, _inputEmail.text));
			CloseSelf();
		}

		/*

		Native panel

		*/

		public void OnClickRate()
		{
			// Order: the flag is saved first, then the store link opens, then the popup closes.
			SaveAndDoNotOpenAgain();
			GoToStore();
			CloseSelf();
		}

		private void GoToStore()
		{
			OpenURL("market://details?id=<APP_PACKAGE_ID>");
		}

		private void OpenURL(string url)
		{
			GLog.Info("Opening URL: " + url);
			Application.OpenURL(url);
		}
		
		/*
		
		Buttons	

		*/

		public void OnClickRemind()
		{
			// Stores the current time instead of the "shown" flag, so this path doesn't stop the
			// popup for good.
			CrossRegionSettings.AppReviewPopupTimestamp.Set(Timer.Timestamp());
			CloseSelf();
		}

		public void OnClickNoThanks()
		{
			SaveAndDoNotOpenAgain();
			CloseSelf();
		}
		
		/*

		Input

		*/

		private void ClearInputs()
		{
			_inputEmail.text = string.Empty;
			_inputMessage.text = string.Empty;
		}
		
		private void OnInputChanged(string s)
		{
			// Example: "abc" (length 3) keeps Send disabled, while "abcd" enables it.
			_buttonSend.IsEnabled = !string.IsNullOrEmpty(s) && s.Length > 3;
		}

		/*

		NPC

		*/

		#region NPC

		private void AnimateNPC()
		{
			// Stops a fade that is still playing, then fades the NPC group from 0 to 1 over 0.5 s
			// of unscaled time. Creator = this lets OnDisable remove it.
			if (_npcAnimation != null && _npcAnimation.IsPlaying())
			{
				_npcAnimation.Stop();
			}

			_npcAnimation = new TweenCanvasGroupAlpha(_npcCanvasGroup, 0f, 1f)
			{
				Creator = this,
				Time = 0.5f,
				UnscaledTime = true,
				Easing = { Method = EasingType.EaseOut, TimeRate = 4f }
			};
			_npcAnimation.Play();
		}

		/// <summary>
		/// Used as the load callback for each NPC, and called directly when both are already
		/// cached. It only goes on once both objects exist.
		/// </summary>
		private void OnNPCLoaded()
		{
			if (_npcTaraObj == null || _npcWeaselObj == null)
			{
				return;
			}

			// wait till anims has been updated, or there is markPose
			GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(2, AnimateNPC, this));
		}

		/// <summary>
		/// The ref parameters write straight into the cached fields for the NPC being loaded. The
		/// early return checks both NPC fields, not just this one, so the first of the two calls
		/// from Show still loads.
		/// </summary>
		private void LoadNPC(NPCType type, ref GameObject cachedObject, ref NpcCharacter cachedComponent, NPC.ExpressionType expression, Transform parent)
		{
			// already loaded
			if (_npcTaraObj != null && _npcWeaselObj != null)
			{
				OnNPCLoaded();
				return;
			}
			
			GameObject npcPrefab = ResourceLoader.LoadNPCPrefab();
			if (npcPrefab == null)
			{
				Log.Message(MessageType.Warning, "npc prefab is null");
				return;
			}

			// The clone's transform is reset so it sits at the anchor origin with unit scale.
			GameObject cloned = Instantiate(npcPrefab, parent);
			if (cloned == null)
			{
				Log.Message(MessageType.Warning, "cant instantiate npc");
				return;
			}

			cloned.transform.localEulerAngles = Vector3.zero;
			cloned.transform.localPosition = Vector3.zero;
			cloned.transform.localScale = Vector3.one;

			// The object is cached before the component check, so RemoveNPC still destroys it if
			// the component is missing.
			cachedObject = cloned;

			NpcCharacter character = cloned.GetComponent<NpcCharacter>();
			if (character == null)
			{
				Log.Message(MessageType.Warning, "can't get npc character component from loaded npc");
				return;
			}

			cachedComponent = character;
			// Loading completes through OnNPCLoaded. The color, scale and expression calls follow
			// right away on the same component.
			character.LoadNpc(type, OnNPCLoaded);
			character.SetNPCColor(true);
			character.SetScale(1f, 1f);
			character.SetExpression(NPC.GetExpressionString(expression));
			character.SetQuestScale();
		}

		private void RemoveNPC()
		{
			if (_npcTaraObj != null)
			{
				Destroy(_npcTaraObj);
			}
			
			if (_npcWeaselObj != null)
			{
				Destroy(_npcWeaselObj);
			}
		}

		#endregion
		
		#endregion
	}
}
