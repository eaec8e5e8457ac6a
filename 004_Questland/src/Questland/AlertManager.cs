/*
 * Shows short on-screen alert messages, one at a time, from a single scene-wide manager. Each Show
 * call hides and forgets every alert still listed, then spawns a new alert from the prefab under
 * the spawn point and starts its timed fade. The manager keeps the live alerts in a list. Each
 * alert removes itself from that list through its before-destroy callback.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using System.Collections.Generic;
using UnityEngine;

namespace Questland
{
	public class AlertManager : ExtendedMonoBehaviour
	{
		/// <summary>
		/// Set by the first AlertManager to awake; later instances never replace it.
		/// </summary>
		private static AlertManager _instance;
		/// <summary>
		/// Counts down once per spawned alert and is used in the spawned object's name; after
		/// reaching 0 it wraps back to 9999.
		/// </summary>
		private int _currentAlertNumber = 9999;
		private readonly List<QLAlertBehaviour> _alerts = new List<QLAlertBehaviour>();

		[SerializeField]
		private RectTransform _alertPrefab;

		[SerializeField]
		private RectTransform _spawnPoint;

		[SerializeField]
		private float timeTillFade;

		public static AlertManager Instance
		{
			get
			{
				// The accessor gives null before GameMaster exists, even if an instance has
				// already registered.
				if (!GameMaster.IsInstanceCreated())
					return null;

				if (_instance == null)
					return null;

				return _instance;
			}
		}

		protected override void Awake()
		{
			if (_instance == null)
				_instance = this;

			base.Awake();
		}

		private void ShowAlertWithMessage(string message)
		{
			if (string.IsNullOrEmpty(message))
			{
				GLog.Warning("Given message to warning is null or empty. Not doing anything.");
				return;
			}

			// Clears older alerts first, so only the newest message stays visible.
			ForceHideAll();

			QLAlertBehaviour alert = GetAlert();
			alert.Setup(message, timeTillFade);
			// Lets the alert drop itself from _alerts when its fade finishes and it is destroyed.
			alert.SetupBeforeDestroyCallback(() =>
			{
				_alerts.Remove(alert);
			});
		}

		public void ShowAlert(LexiconTags keyToShow)
		{
			ShowAlertWithMessage(Lexicon.Get(keyToShow));
		}

		public void ShowUntranslatedAlert(string text)
		{
			ShowAlertWithMessage(text);
		}

		public void ShowAlert(string lexiconKey)
		{
			ShowAlertWithMessage(Lexicon.GetByTextTag(lexiconKey));
		}

		public void ShowAlert(string lexiconKey, params object[] parameters)
		{
			ShowAlertWithMessage(Lexicon.GetByTextTag(lexiconKey, parameters));
		}

		public void ShowAlert(LexiconTags keyToShow, params object[] parameters)
		{
			ForceHideAll();

			QLAlertBehaviour alert = GetAlert();
			alert.Setup(Lexicon.Get(keyToShow, parameters), timeTillFade);
			alert.SetupBeforeDestroyCallback(() =>
			{
				_alerts.Remove(alert);
			});
		}

		public QLAlertBehaviour GetAlert()
		{
			// Reset position, rotation and scale so the instantiated copy sits exactly on the
			// spawn point, and put it last so it draws on top of siblings.
			RectTransform spawnedAlertSlot = Instantiate(_alertPrefab, _spawnPoint);

			if (spawnedAlertSlot == null)
			{
				GLog.Error("Spawned alert slot is null");
				return null;
			}

			spawnedAlertSlot.anchoredPosition = Vector3.zero;
			spawnedAlertSlot.localEulerAngles = Vector3.zero;
			spawnedAlertSlot.localScale = Vector3.one;
			spawnedAlertSlot.transform.SetAsLastSibling();
			string addedZeros = StringFormatter.AddLeadingZeros(_currentAlertNumber, 4);
			spawnedAlertSlot.name = addedZeros + _currentAlertNumber;
			_currentAlertNumber--;
			if (_currentAlertNumber <= 0)
				_currentAlertNumber = 9999;

			var alertController = spawnedAlertSlot.GetComponent<QLAlertBehaviour>();
			if (alertController == null)
			{
				Log.Message(MessageType.Error, "Spawned object does not have alert behaviour.");
				return null;
			}

			_alerts.Add(alertController);
			return alertController;
		}

		/// <summary>
		/// The list is cleared at once, while each alert's fade-out callback runs later; those
		/// later Remove calls find nothing and do nothing.
		/// </summary>
		private void ForceHideAll()
		{
			foreach (QLAlertBehaviour alert in _alerts.Each())
			{
				alert.ForceHide();
			}

			_alerts.Clear();
		}
	}
}
