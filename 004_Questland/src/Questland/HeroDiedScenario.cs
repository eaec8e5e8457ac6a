/*
 * Runs the choice offered after the hero dies as a state machine over HeroDiedState and
 * HeroDiedCommand. Quit from HeroDead or CheckPremium exits and fires HeroDiedDelegate. BuySave
 * moves to CheckPremium, whose callback compares premium currency with the save price and issues
 * the next command itself. BuyingSave has a registered transition only for BoughtSuccessful, which
 * exits and fires HeroSavedDelegate.
 */
using strange.extensions.signal.impl;
using System;

namespace Questland {

    public class HeroDiedScenario : FiniteStateMachine<HeroDiedState, HeroDiedCommand>
    {
        public HeroDiedScenario()
        {
            AddTransition(HeroDiedState.HeroDead, HeroDiedCommand.Quit, HeroDiedState.Exit, HeroDiedCallback);
            AddTransition(HeroDiedState.HeroDead, HeroDiedCommand.BuySave, HeroDiedState.CheckPremium, CheckPremiumCallback);
            AddTransition(HeroDiedState.CheckPremium, HeroDiedCommand.BuySave, HeroDiedState.BuyingSave, BuySaveCallback);
            AddTransition(HeroDiedState.CheckPremium, HeroDiedCommand.Quit, HeroDiedState.Exit, HeroDiedCallback);
            AddTransition(HeroDiedState.BuyingSave, HeroDiedCommand.BoughtSuccessful, HeroDiedState.Exit, HeroSavedCallback);
        }

        private void HeroSavedCallback()
        {
            if (HeroSavedDelegate != null) {
                HeroSavedDelegate();
            }
        }

        public Action HeroSavedDelegate;

        private void HeroDiedCallback()
        {
            if (HeroDiedDelegate != null) {
                HeroDiedDelegate();
            }
        }

        private void CheckPremiumCallback() 
        {
            // The comparison is inclusive. With 40 premium and a price of 40, the machine moves on
            // to BuyingSave, while 39 leads to Quit.
            MoveNext((GameMaster.Hero.Stats.Money.Premium >= GameMaster.Hero.Stats.SaveFromDyingPricePremium) ?
                    HeroDiedCommand.BuySave : HeroDiedCommand.Quit);
        }

        private void BuySaveCallback() {
            // This issues BoughtFailed, a command for which no transition from BuyingSave is
            // registered in this constructor.
            MoveNext(HeroDiedCommand.BoughtFailed);
        }

        public Action HeroDiedDelegate;
    }
}
