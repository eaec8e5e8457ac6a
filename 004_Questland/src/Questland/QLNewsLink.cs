/*
 * Renders one news entry in a list and routes taps on it. SetupContent fills the labels, mode
 * icons and new badge from a News object, optionally loads its image, and marks the entry seen.
 * The click action depends on the content: a non-empty outside URL opens externally; otherwise the
 * parent popup shows the article in a panel. A tap also hides the badge and marks the content as
 * seen.
 */
using Tornelia.Stone.Resources;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewsLink : ExtendedMonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private QLNewsArticleImage _newsImageNew;
        [SerializeField] private TextMeshProUGUI    _tagLabel;
        [SerializeField] private TextMeshProUGUI    _titleLabel;
        [SerializeField] private TextMeshProUGUI    _visibleSinceLabel;
        [SerializeField] private Image              _openAsLinkImage;
        [SerializeField] private Image              _openAsPanelImage;
        [SerializeField] private Image              _isNewBadge;
        
        
        protected News                 _content { get; set; }
        protected QLNewsPopup          _parentPopup { get; set; }
        
        protected GameObject _spawnedGameObject { get; set; }

        public enum NewsBehaviourType
        {
            Unknown,
            OpenInPanel,
            OpenForeignApp
        }

        /// <summary>
        /// Recomputed from the content on each read. Missing content logs a warning and yields
        /// Unknown, which the click handler only warns about.
        /// </summary>
        protected NewsBehaviourType ClickResult
        {
            get
            {
                if (_content == null)
                {
                    Log.Message(MessageType.Warning, "Tapped on News with no content...");
                    return NewsBehaviourType.Unknown;  
                }

                if (string.IsNullOrEmpty(_content.OutsideUrl))
                {
                    return NewsBehaviourType.OpenInPanel;
                }
                
                return NewsBehaviourType.OpenForeignApp;
            }
        }

        public void SetupContent(int id, QLNewsPopup parentPopup, News content, bool alsoLoadImage = true)
        {
            _content      = content;
            _parentPopup  = parentPopup;
            
            // content must be non-null here, because these lines use it directly.
            _tagLabel.text           = _content.NewsTag;
            _titleLabel.text         = _content.Header;
            _visibleSinceLabel.text  = StringFormatter.Date(Timer.UnixTimeStampToDateTime(_content.StartTime), "dd.MM.yyyy");
            // With content set, exactly one of the two mode icons is enabled.
            _openAsLinkImage.enabled = ClickResult == NewsBehaviourType.OpenForeignApp;
            _openAsPanelImage.enabled = ClickResult == NewsBehaviourType.OpenInPanel;

            // Three days is 86400 × 3 = 259200 seconds. An entry that started 200000 seconds ago
            // counts as new.
            var maxDaysForBadge = 3;
            var diff = Timer.Timestamp() - _content.StartTime;
            var time = 86400 * maxDaysForBadge;
            var isNew = diff < time;
            
            // The badge needs unseen content plus either id 0 or recency.
            _isNewBadge.enabled      = _content.IsContentNotSeen &&  (id == 0 || isNew);

            if (alsoLoadImage)
            {
                if (_content.HasAvatarImg || _content.HasBigImg)
                {
                    // DefaultImg is used whenever either image flag is set, and raycasting stays
                    // off on the spawned image.
                    _newsImageNew.Load(content.DefaultImg, false);
                }
            }

            // The badge state above is computed before this MarkSeen call. The tap handler
            // separately calls MarkContentAsSeen.
            _content.MarkSeen();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _isNewBadge.enabled = false;
            _content.MarkContentAsSeen();
            
            switch (ClickResult)
            {
                case NewsBehaviourType.OpenForeignApp:
                    Application.OpenURL(_content.OutsideUrl);
                    break;
                case NewsBehaviourType.OpenInPanel:
                    _parentPopup.OpenNewsInPanel(_content);
                    break;
                default:
                    Log.Message(MessageType.Warning, "Cannot open news!");
                    break;
            }
        }
    }
}
