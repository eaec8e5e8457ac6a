/*
 * Wraps server records of heroes tied to the player and manages the choice between this device's
 * hero and an older linked one. PlayerHero exposes a record's ID, PlayerID and Token. PlayerHeroes
 * keeps these records and treats its first entry, or the cached record when it is empty, as the
 * old hero. The choice is stored in gameplay settings as the active device token plus an unwanted
 * token. When no old hero exists, the stored user ID may instead be sent to the server for
 * linking.
 */
using System;
using Tornelia.Stone.Network;

namespace Questland
{
    public class PlayerHero : DataObject<PlayerHeroData>
    {
        public uint ID
        {
            get { return Data.ID; }
        }

        public string PlayerID
        {
            get { return Data.PlayerID; }
        }

        public string Token
        {
            get { return Data.Token; }
        }
    }

    public class PlayerHeroes : Tornelia.Stone.Network.MultiDataContainer<PlayerHero, PlayerHeroData>
    {
        public PlayerHeroData CashedPlayerHero;
        /// <summary>
        /// Records with equal ID count as the same hero.
        /// </summary>
        protected override bool AreSame(PlayerHeroData a, PlayerHeroData b)
        {
            return a.ID == b.ID;
        }

        protected override PlayerHero Create(PlayerHeroData data)
        {
            return DataObject<PlayerHeroData>.Create<PlayerHero>(data);
        }

        public PlayerHero GetOldHero()
        {
            // When the container is empty, the cached record is added first so that Objects[0]
            // exists; with neither, null is returned.
            if (Objects == null || Objects.Count < 1)
            {
                if (CashedPlayerHero != null)
                {
                    AddOrUpdate(CashedPlayerHero);
                }
                else
                {
                    return null;
                }
            }

            return Objects[0];
        }

        public bool ChooseOldHero()
        {
            PlayerHero oldHero = GetOldHero();

            if (oldHero == null)
            {
                return false;
            }

            // The token being left is stored as unwanted, then the old hero's token becomes the
            // device token.
            GameplaySettings.UnwantedDeviceToken.Set(GameplaySettings.DeviceToken.Get());
            GameplaySettings.DeviceToken.Set(oldHero.Token);
            GameplaySettings.HeroCreated.Set(true);
            return true;
        }

        public bool ChooseCurrentHero()
        {
            PlayerHero oldHero = GetOldHero();

            if (oldHero == null)
            {
                return false;
            }
            // Marking the old hero's token as unwanted makes ShowHeroesToChoose skip the popup for
            // that hero later.
            GameplaySettings.UnwantedDeviceToken.Set(oldHero.Token);
            return true;
        }

        public void ShowHeroesToChoose()
        {
            PlayerHero oldHero = GameMaster.World.PlayerHeroes.GetOldHero();
            // The popup opens only for an old hero whose token was not rejected and only when it
            // is not already showing; an old hero that was rejected leads to neither branch.
            if (oldHero != null && GameplaySettings.UnwantedDeviceToken.Get() != oldHero.Token &&
                    !PopupManager.Instance.IsPopupVisible(PopupType.HeroChoice))
            {
                QLTutorialManager.BreakTutorial();
                PopupManager.Instance.ShowPopup(PopupType.HeroChoice,
                        QLHeroChoicePopup.Mode.Load);
            }
            else if (oldHero == null)
            {
                AssignGameCenterToSingleAccount();
            }
        }

        public bool AssignGameCenterToSingleAccount()
        {
            if (GameMaster.World.PlayerHeroes.GetOldHero() != null)
            {
                return false;
            }

            // The user ID is sent only when it exists and differs from the server's player ID.
            if (!GameplaySettings.UserID.Exists() ||
                    GameplaySettings.ServerPlayerID.Get() == GameplaySettings.UserID.Get())
            {
                return false;
            }

            GameMaster.Network.SendRequest(new UserSetGameCenterIDRequest(GameplaySettings.UserID.Get()));
            return true;
        }

        public bool IsCurrentGameCenterHero()
        {
            return GameplaySettings.UserID.Exists() &&
                    GameplaySettings.ServerPlayerID.Get() == GameplaySettings.UserID.Get();
        }

        public bool OldHeroIsGameCenterHero()
        {
            PlayerHero oldHero = GameMaster.World.PlayerHeroes.GetOldHero();

            if (oldHero == null)
            {
                return false;
            }

            return !String.IsNullOrEmpty(oldHero.PlayerID);
        }
    }
}
