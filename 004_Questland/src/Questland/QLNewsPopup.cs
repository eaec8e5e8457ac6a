/*
 * Builds and runs the news popup: a looping carousel of featured items across the top and a
 * scrollable feed of news links below, which opens an article panel when a link is chosen.
 * SetupComponents runs from Awake. It refreshes both data sources, fills the feed grid, and lays
 * out the carousel with one wrap-around clone at each end. The snap component's drag and snap
 * events keep the view on a real item and update the "new" markers. OpenNewsInPanel renders an
 * article from its line-based text into a container, and every tween goes through SafePlayAnim so
 * that ClearAnims can find it.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using SRF;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Questland
{
    public class QLNewsPopup : GenericPopupBehaviour
    {
        /// <summary>
        /// Fade-in duration, in seconds, of the article panel's canvas group.
        /// </summary>
        private const float SHOW_NEWS_PANEL_TIME = 0.1f;
        /// <summary>
        /// Duration, in seconds, of the carousel slide tween started by RotateCarouselToPosition.
        /// </summary>
        private const float ROTATE_TO_NEXT_TIME = 0.2f;
        private const string T_NEWS_SPOT = "T_NEWS_SPOT";
        /// <summary>
        /// An article text line that starts with this prefix is rendered as an image instead of a
        /// paragraph.
        /// </summary>
        private const string TAG_IMG = "<img";
        /// <summary>
        /// A paragraph that starts with this prefix carries a target between the prefix's next
        /// character and the first '&gt;'.
        /// </summary>
        private const string TAG_LINK = "<link";
        private const string TAG_DATE_SEPARATOR = "    ";
        /// <summary>
        /// Height added to _bigContainer when at least one carousel item exists.
        /// </summary>
        private const float TOP_HEIGHT = 420;

        [SerializeField] private TextMeshProUGUI _titleLabel;

        [Header("Carousel")]
        [SerializeField] private RectTransform _carouselParent;
        [SerializeField] private Transform[] _dotButtons;
        [SerializeField] private Transform _carouselNextButton;
        [SerializeField] private Transform _carouselPrevButton;
        [SerializeField] private Color _colorDotOthers;
        [SerializeField] private ScrollRect _carouselScroll;
        [SerializeField] private ScrollRectSnap _carouselSnap;
        [SerializeField] private GameObject[] disableWhenNoTops;
        [SerializeField] private Color _newTopArrowColor;
        [SerializeField] private Color _stdTopArrowColor;
        [SerializeField] private TextMeshProUGUI _leftNewLabel;
        [SerializeField] private TextMeshProUGUI _rightNewLabel;
        [SerializeField] private Image _carouselNextBtnImage;
        [SerializeField] private Image _carouselPrevBtnImage;

        [Header("NewsFeed")]
        [SerializeField] private QLGrid _newsFeedGrid;

        [Header("Prefabs")]
        [SerializeField] private QLNewsLink _shortNewsLinkPrefab;
        [SerializeField] private QLNewsLink _longNewsLinkPrefab;
        [SerializeField] private QLVipPerkInfoLabelBehaviour _inNewsTagAndDatePrefab;
        [SerializeField] private QLVipPerkInfoLabelBehaviour _inNewsTitlePrefab;
        [SerializeField] private QLNewsParagraphContainer _inNewsParagraphPrefab;
        [SerializeField] private QLNewsArticleImage _inNewsImagePrefab;
        [SerializeField] private QLNewsTopView _carouselImagePrefab;
        
        [Header("NewsView")]
        [SerializeField] private RectTransform _newsOpenPanel;
        [SerializeField] private CanvasGroup _newsOpenPanelCanvasGroup;
        [SerializeField] private RectTransform _renderedNewsContainer;
        [SerializeField] private QLNewsArticleImage _newsBigImg;
        [SerializeField] private ScrollRect _newsScroll;
        [SerializeField] private GameObject _noNewsInfo;
        
        [Header("big")]
        [SerializeField] private RectTransform _bigContainer;

        /// <summary>
        /// Only declared here; nothing in this class reads or writes it.
        /// </summary>
        private float _rightScrollWillBeVisibleFor { get; set; }

        //Cache
        private float _carouselOneElementWidth { get; set; }
        /// <summary>
        /// Screen index recorded on drag start or end, on a previous-button or dot click, and
        /// compared in HandleSnapEnd.
        /// </summary>
        private int _carouselPosition { get; set; }
        /// <summary>
        /// Initial size of the article container, restored each time a text article is opened,
        /// because a graphics-only article resizes the container to its image.
        /// </summary>
        private Vector2 _renderedNewsContainerSize { get; set; }
        /// <summary>
        /// Tweens started through SafePlayAnim. Each one removes itself when it finishes, and
        /// ClearAnims uses the list to stop or drop tweens.
        /// </summary>
        private List<TweenBase> anims { get; set; }
        private QLNewsLink _defaultNewsLinkPrefab
        {
            get
            {
                return _shortNewsLinkPrefab;
            }
        }

        /// <summary>
        /// The container size is captured before SetupComponents builds any content. Base.Awake
        /// runs last.
        /// </summary>
        protected override void Awake()
        {
            ListenToEvents(GameEventType.LocalizationChanged, GameEventType.ScreenChanged);
            anims = new List<TweenBase>();
            _renderedNewsContainerSize = _renderedNewsContainer.sizeDelta;
            SetupComponents();
            base.Awake();
        }

        /// <summary>
        /// A screen change closes the popup. A language change reloads the title.
        /// </summary>
        protected override void OnGameEvent(GameEvent gameEvent)
        {
            switch (gameEvent.Type)
            {
                case GameEventType.LocalizationChanged:
                    UpdateLocalization();
                    break;

                case GameEventType.ScreenChanged:
                    CloseSelf();
                    break;
            }

            base.OnGameEvent(gameEvent);
        }

        /// <summary>
        /// Snap events are subscribed only while the popup is enabled and unsubscribed in
        /// OnDisable, so a disabled popup does not react to carousel movement.
        /// </summary>
        protected override void OnEnable()
        {
            _carouselSnap.OnSnapEndEvent += HandleSnapEnd;
            _carouselSnap.OnDragStartEvent += HandleStartDrag;
            _carouselSnap.OnDragEndIndexEvent += HandleEndDrag;
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            _carouselSnap.OnSnapEndEvent -= HandleSnapEnd;
            _carouselSnap.OnDragStartEvent -= HandleStartDrag;
            _carouselSnap.OnDragEndIndexEvent -= HandleEndDrag;
            base.OnDisable();
        }

        protected override void UpdateLocalization()
        {
            _titleLabel.text = Lexicon.GetByTextTag(T_NEWS_SPOT);
            base.UpdateLocalization();
        }

        /// <summary>
        /// Records the screen where a drag begins and, on screen 1, snaps there again.
        /// </summary>
        private void HandleStartDrag()
        {
            _carouselPosition = _carouselSnap.GetCurrentIndex();
            if((_carouselPosition == 1 || _carouselPosition == _carouselSnap.GetCurrentIndex() - 2))
            _carouselSnap.Snap(_carouselPosition, true);
        }

        /// <summary>
        /// Keeps the loop seamless. Landing on the clone at either end moves to the matching real
        /// item. With 3 items there are 5 screens, and screen 0 (the clone of the last item) leads
        /// to screen 3, while screen 4 (the clone of the first item) leads to screen 1.
        /// </summary>
        private void HandleEndDrag(int index)
        {
            _carouselPosition = _carouselSnap.GetCurrentIndex();
            if(_carouselPosition == 0)
            {
                _carouselSnap.Snap(_carouselSnap.GetScreensCount()-1, true);
                _carouselSnap.Snap(_carouselSnap.GetScreensCount()-2, false);

            }
            else if (_carouselPosition == _carouselSnap.GetScreensCount() - 1)
            {
                _carouselSnap.Snap(0, true);
                _carouselSnap.Snap(1, false);
            }
        }

        public void OnClickNextCarouselButton()
        {
            _carouselSnap.NextTarget();
        }

        /// <summary>
        /// On screen 0 the view first jumps to the last screen, so that stepping back lands on the
        /// real last item instead of running off the start.
        /// </summary>
        public void OnClickPreviousCarouselButton()
        {
            _carouselPosition = _carouselSnap.GetCurrentIndex();
            if(_carouselSnap.GetCurrentIndex() == 0)
            {
                _carouselSnap.Snap(_carouselSnap.GetScreensCount() - 1, true);
            }
            _carouselSnap.PreviousTarget();
        }

        /// <summary>
        /// Fixes the view when it settles on a clone. Otherwise it updates the markers. Screen s
        /// shows item s-1. Item s-1, if new, is marked seen and its dot is recolored. New items
        /// before it light the left label and arrow, and new items after it light the right ones.
        /// For example, on screen 2 a new item 0 lights the left side.
        /// </summary>
        private void HandleSnapEnd()
        {
            if (_carouselSnap.GetCurrentIndex() == 0 && _carouselPosition == 1)
            {
                _carouselSnap.Snap(_carouselSnap.GetScreensCount() - 2, true);
            }
            else if (_carouselSnap.GetCurrentIndex() == _carouselSnap.GetScreensCount() -1)
            {
                _carouselSnap.Snap(1, true);
            }
            else
            {
                _leftNewLabel.enabled = false;
                _rightNewLabel.enabled = false;
                _carouselNextBtnImage.color = _stdTopArrowColor;
                _carouselPrevBtnImage.color = _stdTopArrowColor;

                // The labels and arrow colors were reset above, so only the items that are still
                // new can turn them back on.
                for (int i = 0; i < GameMaster.World.NewsCarousel.ObtainTops.Count; ++i)
                {
                    var top = GameMaster.World.NewsCarousel.ObtainTops[i];
                    if(i < _carouselSnap.GetCurrentIndex()-1 && top.IsNew)
                    {
                        _leftNewLabel.enabled = true;
                        _carouselPrevBtnImage.color = _newTopArrowColor;
                    }
                    else if (i == _carouselSnap.GetCurrentIndex()-1 && top.IsNew)
                    {
                        top.MarkSeen();
                        _dotButtons[i].GetComponent<Image>().color = _colorDotOthers;
                    }
                    else if(i > _carouselSnap.GetCurrentIndex()-1 && top.IsNew)
                    {
                        _rightNewLabel.enabled = true;
                        _carouselNextBtnImage.color = _newTopArrowColor;
                    }

                }
            }
        }

        /// <summary>
        /// The index is stored and the parent is tweened straight to it, without going through the
        /// snap component.
        /// </summary>
        public void OnClickDotCarouselButton(int index)
        {
            _carouselPosition = index;
            RotateCarouselToPosition(index);
        }

        public void OnClickBackOnNewsPanel()
        {
            ClosePanel();
        }

        /// <summary>
        /// Refreshes the carousel and feed data and builds both views. With no carousel items, the
        /// objects in disableWhenNoTops are turned off, and the final HandleSnapEnd call only
        /// resets the labels and arrows.
        /// </summary>
        public void SetupComponents()
        {
            GameMaster.World.NewsCarousel.Refresh();
            GameMaster.World.NewsFeed.Refresh();
            
            _carouselOneElementWidth = _carouselParent.rect.width;
            int topCount = GameMaster.World.NewsCarousel.ObtainTops.Count;

            if (GameMaster.World.NewsCarousel.ObtainTops.Count == 0)
            {
                for (int i = 0; i < disableWhenNoTops.Length; ++i)
                {
                    disableWhenNoTops[i].Deactivate();
                }
            }

            // The refresh calls above may outlive this object, so work stops if it has been
            // destroyed.
            if (this == null || this.Destroyed())
                return;

            if(GameMaster.World.NewsFeed.ObtainNews.Count > 0)
            {
                _noNewsInfo.Deactivate();
            }

            // Old links are removed from the grid's bookkeeping and destroyed as objects before
            // the feed is rebuilt.
            _newsFeedGrid.RemoveAllChilds();
            _newsFeedGrid.transform.DestroyChildren();
            for (int i = 0; i < GameMaster.World.NewsFeed.ObtainNews.Count; i++)
            {
                var item = GameMaster.World.NewsFeed.ObtainNews[i];
                var newsLink = UnityEngine.Object.Instantiate(GetPrefabForNews(item));
                newsLink.SetupContent(i, this, item, true);
                _newsFeedGrid.AddChild(newsLink.transform);
            }

            // The grid's size is read on the next line, so it is repositioned before that read.
            _newsFeedGrid.Reposition(false);

            // For example, with one or more items and a grid 900 units tall, the container becomes
            // 420 + 900 = 1320 tall. With no items it equals the grid height.
            _bigContainer.sizeDelta = new Vector2(_bigContainer.sizeDelta.x, (topCount == 0 ? 0 : TOP_HEIGHT) + _newsFeedGrid.GetComponent<RectTransform>().sizeDelta.y);

            if (topCount > 0)
            {
                // With a single item, the arrows and drag scrolling are disabled.
                _carouselPrevButton.gameObject.SetActive(topCount > 1);
                _carouselNextButton.gameObject.SetActive(topCount > 1);
                _carouselScroll.enabled = topCount > 1;

                // Child 0 is a clone of the last item, children 1 to N are the items in order, and
                // child N+1 is a clone of the first item. This gives the wrap-around screens used
                // by the snap handlers.
                var instantiatedNewsTopView = Instantiate(_carouselImagePrefab);
                instantiatedNewsTopView.transform.SetParent(_carouselParent.transform, false);
                instantiatedNewsTopView.SetContent(GameMaster.World.NewsCarousel.ObtainTops[topCount - 1]);

                for (int i = 0; i < topCount; ++i)
                {
                    instantiatedNewsTopView = Instantiate(_carouselImagePrefab);
                    instantiatedNewsTopView.transform.SetParent(_carouselParent.transform, false);
                    instantiatedNewsTopView.SetContent(GameMaster.World.NewsCarousel.ObtainTops[i]);
                }

                instantiatedNewsTopView = Instantiate(_carouselImagePrefab);
                instantiatedNewsTopView.transform.SetParent(_carouselParent.transform, false);
                instantiatedNewsTopView.SetContent(GameMaster.World.NewsCarousel.ObtainTops[0]);

                // N items need N+2 screens. For example, 3 items at a width of 600 give 3000
                // units.
                _carouselParent.sizeDelta = new Vector2((_carouselOneElementWidth) * (2 + GameMaster.World.NewsCarousel.ObtainTops.Count), _carouselParent.rect.height);

                // Dot i follows child i+1, the real screen of item i. The first dot also follows
                // the trailing clone and the last dot the leading clone, so a dot can react while
                // a clone is shown. Dots beyond the item count are hidden.
                for (int i = 0; i < _dotButtons.Length; i++)
                {
                    if (i < topCount)
                    {
                        var qlDotHelper = _dotButtons[i].GetComponent<QLDotHelper>();
                        qlDotHelper.SingleComponentWidth = _carouselOneElementWidth;
                        qlDotHelper.spyOn = _carouselParent.GetChild(i+1) as RectTransform;
                        qlDotHelper.spyOnTop = GameMaster.World.NewsCarousel.ObtainTops[i];
                        if (i == 0)
                            qlDotHelper.spyOnClone = _carouselParent.GetChild(_carouselParent.childCount - 1) as RectTransform;
                        else if (i == topCount - 1)
                            qlDotHelper.spyOnClone = _carouselParent.GetChild(0) as RectTransform;
                        // A dot takes the "new" arrow color while its item is still unseen.
                        qlDotHelper.GetComponent<Image>().color = qlDotHelper.spyOnTop.IsNew ? _newTopArrowColor : _colorDotOthers;
                    }
                    _dotButtons[i].gameObject.SetActive(i < topCount);
                }

                // Screen 1 is the first real item, not its clone.
                _carouselSnap.Snap(1, true);
            }
            else
            {
                (_newsFeedGrid.transform as RectTransform).anchoredPosition = Vector2.one;
            }

            HandleSnapEnd();
        }

        /// <summary>
        /// A null item does nothing. The big image comes from the big image if there is one,
        /// otherwise from the inside image. A graphics-only article loads one prefab into the
        /// container. Any other article is built as a tag-and-date line, a title, and then one
        /// element per non-empty text line.
        /// </summary>
        public void OpenNewsInPanel(News news)
        {
            if (news == null)
            {
                return;
            }

            _renderedNewsContainer.transform.DestroyChildren();
            if(news.HasBigImg)
            {
                _newsBigImg.Load(news.BigImgUrl, true);
            }
            else if(news.HasInsideImg)
            {
                _newsBigImg.Load(news.InsideImgUrl, true);
            }

            if (news.IsGraphicsOnly)
            {
                AddAll(news.InsideImgUrl);
            }
            else
            {
                _newsScroll.content = _renderedNewsContainer;
                _renderedNewsContainer.sizeDelta = _renderedNewsContainerSize;
                CreateTagDateElement(news).transform.SetParent(_renderedNewsContainer, false);
                CreateTitleElement(news).transform.SetParent(_renderedNewsContainer, false);

                // Empty entries are dropped, so blank lines between paragraphs create no elements.
                var separetedTexts = news.InsideText.Split(new[] { "\n" }, StringSplitOptions.RemoveEmptyEntries);

                for (int i = 0; i < separetedTexts.Length; ++i)
                {
                    if (separetedTexts[i].StartsWith(TAG_IMG))
                    {
                        var img = CreateImageElement(news, separetedTexts[i]);
                        // An image line whose number is out of range, or that has no asset, is
                        // skipped instead of being added.
                        if (img != null)
                        {
                            img.transform.SetParent(_renderedNewsContainer, false);
                        }
                        continue;
                    }

                    CreateParagraphElement(separetedTexts[i]).transform.SetParent(_renderedNewsContainer, false);
                }
            }

            // The scroll reset waits two frames. The first frame lets the new children exist and
            // forces a canvas layout pass, and the second sets the scroll once the content sizes
            // are final. A normalized vertical position of 1 is the top.
            GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
            {
                if (_renderedNewsContainer)
                {
                    Canvas.ForceUpdateCanvases();
                    GameMaster.Jobs.AddJob(Job.CreateDelayedFrames(1, () =>
                    {
                        _newsScroll.verticalNormalizedPosition = 1f;
                        _newsScroll.horizontalNormalizedPosition = 1f;
                    }, this));
                }
            }, this));

            OpenPanel();
        }

        /// <summary>
        /// Items with an avatar get the short link, items with only a big image get the long link,
        /// and items with neither log a warning and fall back to the short link.
        /// </summary>
        private QLNewsLink GetPrefabForNews(News news)
        {
            if (news.HasAvatarImg)
            {
                return _shortNewsLinkPrefab;
            }
            if (news.HasBigImg)
            {
                return _longNewsLinkPrefab;
            }

            Log.Message(MessageType.Warning, $"News with ID {news.Id} has no avatar image and no big image");
            return _defaultNewsLinkPrefab;
        }

        /// <summary>
        /// The feed is hidden while the article panel is shown, and the panel fades in from alpha
        /// 0.
        /// </summary>
        private void OpenPanel()
        {
            _newsFeedGrid.gameObject.SetActive(false);
            _newsOpenPanelCanvasGroup.alpha = 0;
            _newsOpenPanel.gameObject.Activate();
            var tb = new TweenCanvasGroupAlpha(_newsOpenPanelCanvasGroup, 0f, 1f);
            tb.Time = SHOW_NEWS_PANEL_TIME;
            SafePlayAnim(tb);
        }

        private void ClosePanel()
        {
            _newsFeedGrid.gameObject.SetActive(true);
            _newsOpenPanel.gameObject.Deactivate();
        }

        private GameObject CreateTagDateElement(News news)
        {
            var tagElem = Instantiate(_inNewsTagAndDatePrefab);
            // The tag and the start date (day.month.year) are joined by four spaces.
            StartCoroutine(tagElem.Setup(news.NewsTag + TAG_DATE_SEPARATOR + StringFormatter.Date(Timer.DateFromTimestamp(news.StartTime), "dd.MM.yyyy"), TextAlignmentOptions.TopLeft));
            return tagElem.gameObject;
        }

        private GameObject CreateTitleElement(News news)
        {
            var titleElem = Instantiate(_inNewsTitlePrefab);
            StartCoroutine(titleElem.Setup(news.Header, TextAlignmentOptions.TopLeft));
            return titleElem.gameObject;
        }

        /// <summary>
        /// For a line that begins with the link prefix followed by a character and then a target up
        /// to the first '&gt;', only an "http" target makes the text clickable. Other targets
        /// disable the link component. The whole line is still passed to Setup.
        /// </summary>
        private GameObject CreateParagraphElement(string text)
        {
            var paragraphElem = Instantiate(_inNewsParagraphPrefab);
            if(text.StartsWith(TAG_LINK))
            {
                var closeTag = text.IndexOf('>');
                // The start skips the prefix plus one character, and the length runs up to the
                // '>'. For example, "<link=X>" gives start 6 and length 7 - 5 - 1 = 1, which is
                // "X".
                var link = text.Substring(TAG_LINK.Length + 1, closeTag - TAG_LINK.Length - 1);

                if(link.StartsWith("http"))
                {
                    paragraphElem.GetComponent<TextMeshProUGUI>().raycastTarget = true;
                    paragraphElem.GetComponent<QLLink>().OnClick = () => { Application.OpenURL(link); };
                }
                else
                {
                    paragraphElem.GetComponent<QLLink>().enabled = false;
                }
            }

            StartCoroutine(paragraphElem.Setup(text));
            return paragraphElem.gameObject;
        }

        /// <summary>
        /// Reads an optional one-digit image number right after the prefix. For "&lt;img2 ...&gt;",
        /// nr is 2 and index is 5. With no digit, nr stays 0 and index stays 4. A second
        /// space-separated token, stripped of '&gt;' and '\r', becomes a click target when it
        /// starts with "http".
        /// </summary>
        private GameObject CreateImageElement(News news, string paragraphText)
        {
            var index = TAG_IMG.Length;
            int nr = 0;
            if(Int32.TryParse(paragraphText[index].ToString(), out nr))
            {
                ++index;
            }

            if (news.InsideImgCount < nr)
            {
                Log.Message(MessageType.Warning, "Couldn't show img in news", news.Header, nr.ToString());
                return null;
            }

            var assetInfo = news.GetInsideImg(nr);
            if (assetInfo == null)
            {
                return null;
            }

            var imgElem = CreateImageElement(assetInfo);

            // The token parsing runs only when the line continues past the number.
            if(paragraphText.Length > 1 + index)
            {
                var tokens = paragraphText.Split(new[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                if(tokens.Length > 1)
                {
                    var link = tokens[1].TrimEnd(new[] { '>', '\r' });

                    if (link.StartsWith("http"))
                    {
                      imgElem.GetComponent<QLNewsArticleImage>().OnClick = () => { Application.OpenURL(link); };
                    }
                }
            }

            return imgElem;
        }

        private GameObject CreateImageElement(AssetBundleInfo info)
        {
            var img = Instantiate(_inNewsImagePrefab);
            img.Load(info, false);
            return img.gameObject;
        }


        /// <summary>
        /// The graphics-only article's object loads asynchronously. When it arrives, the container
        /// is resized to the object, and the object becomes the scroll content instead of the
        /// container.
        /// </summary>
        private void AddAll(AssetBundleInfo info)
        {
            ResourceLoader.LoadGameObjectFromBundle(info, (g) =>
            {
                if (g)
                {
                    var img = Instantiate(g);
                    img.transform.SetParent(_renderedNewsContainer, false);
                    _renderedNewsContainer.sizeDelta = img.GetComponent<RectTransform>().sizeDelta;
                    _newsScroll.content = img.GetComponent<RectTransform>();
                }
            });
        }

        /// <summary>
        /// Running move tweens are dropped from the list before the new one starts. The target puts
        /// the wrapped index at x = -(index + 0.5) * width. For example, index 2 at width 600 gives
        /// -1500.
        /// </summary>
        private void RotateCarouselToPosition(int position)
        {
            ClearAnims(true);

            int topsCount = GameMaster.World.NewsCarousel.ObtainTops.Count;
            int index = SafeIndex(position, topsCount);
            var from = _carouselParent.anchoredPosition;
            var to = new Vector2(-(index) * _carouselOneElementWidth - 0.5f * _carouselOneElementWidth, _carouselParent.anchoredPosition.y);
            var tb = new TweenAnchoredPosition(_carouselParent, from, to);
            tb.Time = ROTATE_TO_NEXT_TIME;
            SafePlayAnim(tb);
        }

        /// <summary>
        /// Wraps negative indices by adding count. For example, -1 with 3 items becomes 2. The
        /// modulo needs a positive count.
        /// </summary>
        private int SafeIndex(int index, int count)
        {
            while (index < 0) index += count;
            return index % count;
        }

        /// <summary>
        /// The finish handler checks that the popup still exists before removing the tween from the
        /// list.
        /// </summary>
        private void SafePlayAnim(TweenBase tb)
        {
            anims.Add(tb);
            tb.OnFinish += () =>
            {
                if (this == null || this.Destroyed())
                    return;

                anims.Remove(tb);
            };
            tb.Play();
        }

        /// <summary>
        /// With onlyMove, position tweens are only removed from the list and are not stopped.
        /// Otherwise every tween is stopped and removed, oldest first.
        /// </summary>
        private void ClearAnims(bool onlyMove = false)
        {
            if (onlyMove)
            {
                for (int i = anims.Count - 1; i >= 0; --i)
                {
                    if (anims[i] is TweenAnchoredPosition)
                    {
                        anims.RemoveAt(i);
                    }
                }
            }
            else
            {
                while (anims.Count > 0)
                {
                    anims[0].Stop();
                    anims.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// All tweens are stopped before the base close.
        /// </summary>
        public override void CloseSelf()
        {
            ClearAnims(false);
            base.CloseSelf();
        }

    }
}
