/*
 * Filters the wrapped data's special-offer IDs and then opens either the special-offer screen or
 * the starter-pack popup. Both public methods start from GetValidOffersOrNull, which drops offers
 * that can't show or whose store product has run out. It returns null when none are left or the
 * first survivor equals GameplaySettings.LastSpecialOfferID, so writing that ID blocks an
 * immediate repeat.
 */
using Tornelia.Stone.Network;
using System;
using System.Collections.Generic;

namespace Questland {
	public class HeroWelcomeOffer : DataObject<HeroWelcomeOfferData> {
		public List<int> OfferGroup {
			get {
				return Data.SpecialOfferGroup;
			}
		}

		public bool TryDisplaySpecialOfferPanel(float delay = 0) {
			List<int> group = GetValidOffersOrNull();
			if (group is null) {
				return false;
			}
			// Nothing is scheduled while a rewards popup is open or when the player just came from
			// the special-offer screen.
			if (PopupManager.Instance.IsPopupVisible(PopupType.ClaimRewards)) {
				return false;
			}
			if (GameMaster.Switcher.PreviousScreen == SceneSwitcher.GameplayScreen.SpecialOffer) {
				return false;
			}
			// The switch runs after the delay on the captured list. One offer stores its ID and
			// opens the panel; several open the world screen and leave LastSpecialOfferID
			// untouched.
			GameMaster.Jobs.AddJob(Job.CreateDelayedSec(delay, () => {
				if (group.Count == 0) {
					GameMaster.Switcher.ShowExploreScreen();
				} else if (group.Count == 1) {
					GameplaySettings.LastSpecialOfferID = group[0];
					QLSpecialOfferPanelBehaviour.OfferID = group[0];
					GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.SpecialOffer);
				} else if (group.Count > 1) {
					GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.World);
				} else {
					GameMaster.Switcher.ShowExploreScreen();
				}
			}));
			return true;
		}

		private List<int> GetValidOffersOrNull() {
			// Works on a copy, so removals never alter Data.SpecialOfferGroup.
			List<int> group = new List<int>(OfferGroup);
			if (group.Count == 0) {
				return null;
			}
			if (QLTutorialManager.Instance.IsAnyTutorialActive()) {
				return null;
			}
			// Walks backwards so RemoveAt doesn't shift indices not yet visited; an offer stays
			// only if CanShowOffer passes and its product hasn't ended.
			for (int i = group.Count - 1; i >= 0; i--) {
				int currentOfferID = group[i];
				if (QLSpecialOfferPanelBehaviour.CanShowOffer(currentOfferID)) {
					if (!HasAnyOfferEnded(new List<int>() { currentOfferID })) {
						continue;
					}
				}
				group.RemoveAt(i);
			}
			if (group.Count == 0) {
				return null;
			}
			// Example: with survivors [7, 9] and last shown 7, null is returned even though 9 is
			// valid.
			if (group[0] == GameplaySettings.LastSpecialOfferID) {
				return null;
			}
			return group;
		}

		public void TryDisplayStarterPack(Action onFinished) {
			List<int> offers = GetValidOffersOrNull();
			// Fewer than two valid offers skips the popup and calls onFinished at once, so the
			// caller still continues.
			if (offers is null || offers.Count < 2) {
				onFinished();
				return;
			}
			GameplaySettings.LastSpecialOfferID = offers[0];
			PopupManager.Instance.ShowPopup(PopupType.StarterPack, offers, null, onFinished);
		}

		/// <summary>
		/// Returns true for a null list. Products missing from the store count as not ended, and
		/// any product with zero or fewer seconds left counts as ended.
		/// </summary>
		private bool HasAnyOfferEnded(List<int> ids) {
			if (ids is null) {
				return true;
			}
			for (int i = 0; i < ids.Count; i++) {
				PremiumStoreProduct product = GameMaster.World.PremiumStore.GetProductWithID(ids[i]);
				if (product is null) {
					continue;
				}
				if (product.GetSecondsLeft() <= 0) {
					return true;
				}
			}
			return false;
		}
	}
}
