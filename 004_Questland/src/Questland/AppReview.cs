/*
 * Tracks per-session signals that decide whether the app review popup may appear, and sends
 * analytics for the popup's buttons. Session state (best reward potential, level-up seen, purchase
 * progress) lives in fields and only moves forward. The test group and the popup and analytics
 * flags persist in CrossRegionSettings. IsAbleToBeDisplayed combines global flags with the
 * configuration of the player's test group, and AppReviewTestGroupConfiguration evaluates that by
 * reading these session properties back.
 */
using System;
using Tornelia.Stone;

namespace Questland
{
    public class AppReview : IAppReview
    {
        /// <summary>
        /// The steps of a purchase in this session, in the order <see cref="SetPaymentStatus"/> takes them.
        /// A finished purchase counts as done once the player has left the shop screens or the world panel
        /// has checked for the review popup.
        /// </summary>
        public static class PaymentStatus
        {
            public const int Initied = 1;
            public const int Finished = 2;
            public const int Distracted = 3;
            public const int REVIEW_DISPLAYED = 3;
        }

        private int _bestLegendaryRewardPotential;
        private bool _levelUpWasShown;
        private int _paymentReceivedInThisSession;

        public int BestRewardPotential
        {
            get => _bestLegendaryRewardPotential;
            // Keeps the largest value ever set: with 40 stored, setting 30 leaves 40, and setting
            // 55 stores 55.
            set => _bestLegendaryRewardPotential = Math.Max(_bestLegendaryRewardPotential, value);
        }

        /// <summary>
        /// Latches to true: passing false never clears it; only Reset does.
        /// </summary>
        public void SetLevelUpStatus(bool value)
        {
            if (value)
            {
                _levelUpWasShown = true;
            }
        }

        public bool IsPlayerLeveledUp
        {
            get => _levelUpWasShown;
        }

        /// <summary>
        /// Advances one step at a time from 0 through 1 and 2 to 3. A value that is not the next
        /// step, or is outside 1 to 3, is ignored. Example: passing 2 while at 0 leaves 0, so a
        /// finish without a recorded start never counts.
        /// </summary>
        public void SetPaymentStatus(int value)
        {
            switch (value)
            {
                case 1:
                    if (_paymentReceivedInThisSession == 0)
                    {
                        _paymentReceivedInThisSession = 1;
                    }

                    break;
                case 2:
                    if (_paymentReceivedInThisSession == 1)
                    {
                        _paymentReceivedInThisSession = 2;
                    }

                    break;
                case 3:
                    if (_paymentReceivedInThisSession == 2)
                    {
                        _paymentReceivedInThisSession = 3;
                    }

                    break;
            }
        }

        public bool PaymentDone
        {
            get => _paymentReceivedInThisSession == 3;
        }
        
        /// <summary>
        /// Picks a group once and stores it, so later calls and later sessions return the same
        /// number. The upper bound passed to RandomInt is the config count plus one, or 2 when
        /// Configs or its list is null.
        /// </summary>
        public int TestGroup()
        {
            int currentTestGroupNr;
            if (!CrossRegionSettings.AppReviewTestGroupNumber.Exists())
            {
                currentTestGroupNr = GMath.RandomInt(1, Configs?.Configs?.Count + 1 ?? 2);
                CrossRegionSettings.AppReviewTestGroupNumber.Set(currentTestGroupNr);
            }
            else
            {
                currentTestGroupNr = CrossRegionSettings.AppReviewTestGroupNumber.Get();
            }

            return currentTestGroupNr;
        }

        public AppReviewConfigs Configs { get; private set; }

        public void SetConfigs(AppReviewConfigs config)
        {
            this.Configs = config;
        }

        public bool IsAbleToBeDisplayed()
        {
            if (!GameMaster.Flags.IsUsingNewRateApp)
            {
                return false;
            }

            // Once the popup has been shown, it never qualifies again.
            if (CrossRegionSettings.AppReviewPopupShowed.Get())
            {
                return false;
            }

            if (Configs == null)
            {
                GLog.Warning("Configs for app review testing is null");
                return false;
            }

            return Configs.IsMeetingRequirementToShowPopup(TestGroup());
        }

        public bool IsButtonOnLeftSide()
        {
            return Configs != null && Configs.IsButtonOnLeftSide(TestGroup());
        }

        /// <summary>
        /// All three click handlers share one persisted flag, so only the first click ever sends an
        /// event. Rating sends twice the group number: group 3 sends 6, declining sends 5, and the
        /// exit button sends 999.
        /// </summary>
        public void OnClickRateApp()
        {
            if (CrossRegionSettings.AppReviewAnalyticWasSent.Get())
            {
                return;
            }
            CrossRegionSettings.AppReviewAnalyticWasSent.Set(true);
            GameMaster.Analytics.Event("rate_app",2 * TestGroup());
        }

        public void OnClickDontRateApp()
        {
            if (CrossRegionSettings.AppReviewAnalyticWasSent.Get())
            {
                return;
            }
            CrossRegionSettings.AppReviewAnalyticWasSent.Set(true);
            GameMaster.Analytics.Event("rate_app",2 * TestGroup() - 1);
        }

        public void OnClickExitButton()
        {
            if (CrossRegionSettings.AppReviewAnalyticWasSent.Get())
            {
                return;
            }
            CrossRegionSettings.AppReviewAnalyticWasSent.Set(true);
            GameMaster.Analytics.Event("rate_app", 999);
        }

        /// <summary>
        /// Does nothing in production. Elsewhere it clears the session fields but leaves the
        /// persisted test group and flags alone.
        /// </summary>
        public void Reset()
        {
            if (GameplaySettings.IsProd())
            {
                return;
            }

            _paymentReceivedInThisSession = 0;
            _levelUpWasShown = false;
            _bestLegendaryRewardPotential = 0;
        }
    }
}
