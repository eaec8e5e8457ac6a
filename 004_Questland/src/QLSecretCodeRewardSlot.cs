/*
 * Shows one secret-code reward tier: Setup fills in the name, tier number, required code count and
 * icon, and decides whether a claim button or a claimed label appears. Setup stores the reward for
 * the two claim methods. Each claim method blocks loading input and sends a request carrying the
 * tier's RequiredPoints. When the response arrives, it raises NewSecretCodeRewards on the next
 * frame and unblocks input.
 */
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Questland;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class QLSecretCodeRewardSlot: MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _rewardName;
    [SerializeField] private TextMeshProUGUI _rewardNumber;
    [SerializeField] private TextMeshProUGUI _requiredPoints;
    [SerializeField] private GameObject _rewardItemIconContainer;
    [SerializeField] private QLButtonLoader _buttonClaim;
    [SerializeField] private TextMeshProUGUI _buttonClaimed;
    [SerializeField] private GameObject _slotHover;

    private QLItemIcon _itemIcon;
    private SecretCodeReward _reward;
    
    /// <summary>
    /// On a null reward, or a reward with no inner Reward, Setup returns before caching it, so
    /// _reward keeps whatever an earlier Setup stored and the claim methods still use that. The
    /// code count is read from the hero's own codes for MyCode and from codes by others for any
    /// other type.
    /// </summary>
    public void Setup(SecretCodeReward reward, int index, SecretCodeType type)
    {
        bool isTrue = true;
        
        if (reward == null || reward.Reward == null)
        {
            Log.Message(MessageType.Warning, "Reward object in SecretCodePriceList is equal null");
            return;
        }

        int heroCodes = type == SecretCodeType.MyCode ? GameMaster.Hero.Data.SecretCodesByMe : GameMaster.Hero.Data.SecretCodesByOthers;
        _reward = reward;

        _rewardName.text = GetRewardName(reward);
        _rewardNumber.text = Lexicon.Get(LexiconTags.T_SECRET_CODES_REWARD_X, index.ToString());
        _requiredPoints.text = Lexicon.Get(LexiconTags.T_X_CODES, reward.RequiredPoints.ToString());
        
        _buttonClaim.UpdateContent(Lexicon.Get(LexiconTags.B_CLAIM));

        _buttonClaimed.gameObject.SetActive(reward.Reward.IsTaken == isTrue);
        _buttonClaim.gameObject.SetActive(!reward.Reward.IsTaken);
        // The button shows for every untaken tier but is clickable only when the hero has enough
        // codes: with 4 codes and 5 required it is visible and disabled.
        _buttonClaim.IsEnabled = !reward.Reward.IsTaken && heroCodes >= reward.RequiredPoints;

        _slotHover.SetActive(reward.Reward.IsTaken == isTrue);

        // CreateIcon must run first because SetItemIcon calls Set on _itemIcon without a null
        // check; the icon is built once and reused across Setup calls.
        CreateIcon();
        SetItemIcon(reward);
    }
    
    string GetRewardName(SecretCodeReward reward)
    {
        // For gold or premium rewards a positive gem count wins over gold: 0 gems and 500 gold
        // reads as the gold text plus " x500", while 20 gems reads as the gems text plus " x20".
        if (reward.Reward.Type == Reward.RewardType.Gold || reward.Reward.Type == Reward.RewardType.Premium)
        {
            int gold = reward.Reward.GoldReward;
            int gems = reward.Reward.PremiumReward;
            
            return $"{(gems > 0 ? Lexicon.Get(LexiconTags.T_GEMS) : Lexicon.Get(LexiconTags.T_GOLD))} x{(gems > 0 ? gems : gold)}";
        }
        
        if (reward.Reward.Type == Reward.RewardType.Items)
        {
            List<GearItem> items = reward.Reward.AllItems();

            if (items == null || items.Count == 0)
            {
                return string.Empty;
            }
            
            // Only the first item names the tier; other reward types fall back to the upper-cased
            // enum name below.
            return items[0].Name.ToUpper();
        }

        return reward.Reward.Type.ToString().ToUpper();
    }
    
    void SetItemIcon(SecretCodeReward reward)
    {
        if (reward == null)
        {
            return;
        }
        
        List<IItemModel> items = reward.Reward.GetAllItemsIncludingCurrencies();

        if (items == null || items.Count == 0)
        {
            _rewardItemIconContainer.SetActive(false);
            return;
        }

        _rewardItemIconContainer.SetActive(true);

        // The first entry may be a currency; the as-cast then gives a null Item rather than
        // throwing.
        QLItemIcon.Config config = new QLItemIcon.Config {Item = items[0] as GearItem, IconSize = 100 };
        _itemIcon.Set(config);
    }
    
    void CreateIcon()
    {
        if (_itemIcon == null)
        {
            _itemIcon = ResourceLoader.CreateIcon(_rewardItemIconContainer.transform);
        }
    }
    
    
    public void ClaimMyCodesReward()
    {
        if (_reward == null)
        {
            Log.Message(MessageType.Warning, "Cached reward in secretcode reward slot is null");
            return;
        }

        InputBlocker.StartBlocking(BlockGroup.Loading);
        
        GameMaster.Network.SendRequest(new SecretCodeGetRewardsByOthers(_reward.RequiredPoints), request => {
            GameMaster.Events.RiseNextFrame(GameEventType.NewSecretCodeRewards);
            InputBlocker.EndBlocking(BlockGroup.Loading);
        });
    }
    
    public void ClaimOtherCodesReward()
    {
        if (_reward == null)
        {
            Log.Message(MessageType.Warning, "Cached reward in secretcode reward slot is null");
            return;
        }
        
        InputBlocker.StartBlocking(BlockGroup.Loading);
        
        GameMaster.Network.SendRequest(new SecretCodeGetRewardsByMe(_reward.RequiredPoints), request => {
            GameMaster.Events.RiseNextFrame(GameEventType.NewSecretCodeRewards);
            InputBlocker.EndBlocking(BlockGroup.Loading);
        });
    }
}
