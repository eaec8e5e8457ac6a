/*
 * Builds a guild banner from part behaviours that each show one sprite. Set resolves each template
 * id into a banner part type and bundle id, then compares the result with the parts already shown
 * in _current. Parts no longer present go back to the pool, and new or changed bundles load their
 * sprites asynchronously. LoadedGraphics fills each part with behaviours taken from _pool or
 * instantiated from _template, tints them with _colors and reorders the siblings by SortingOrder.
 * The stick sprite lives under the Unknown key: the comparison never removes it, and HideBanner
 * keeps it. Set must assign _colors before any load callback runs.
 */
using System.Collections.Generic;
using System.Linq;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Utils;
using UnityEngine;


namespace Questland
{
    public class GuildBannerBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GuildBannerPartBehaviour _template;

        [SerializeField]
        private Sprite _stick;
        
        /// <summary>
        /// Maps each banner part type to its bundle id and the behaviours currently showing it; the
        /// Unknown key is reserved for the stick.
        /// </summary>
        private readonly Dictionary<GearItem.BannerPart, Parts> _current = new Dictionary<GearItem.BannerPart, Parts>();
        /// <summary>
        /// Hidden behaviours waiting for reuse; GetImage takes from the end and
        /// ReturnElementsToPool appends.
        /// </summary>
        private readonly List<GuildBannerPartBehaviour> _pool = new List<GuildBannerPartBehaviour>();
        /// <summary>
        /// Computed from the templates on every Set call and handed to each part's SetColor.
        /// </summary>
        private Color[] _colors;

        #region PUBLIC METHODS

        public void Set(Guild guild)
        {
            // A null guild hides everything except the stick and leaves _colors as it was.
            if (guild == null)
            {
                GLog.Warning("no guild given for banner elements");   
                HideBanner();
                return;
            }
            Set(guild.BannerTemplateIDs);
        }
        
        
        /// <summary>
        /// Loads the stick only once and builds newItems from the templates, keeping the last
        /// bundle when two templates share a part type. For each existing non-stick part: if it is
        /// absent from newItems it is pooled; if its bundle changed it is updated in place and
        /// reloaded; if it is unchanged it is dropped from newItems so it is not reloaded. Example:
        /// current {A:5, B:7} and new {A:5, B:8, C:9} keeps A, reloads B with 8 and loads C.
        /// </summary>
        public void Set(List<int> bannerItems)
        {
            _colors = Guild.GetBannerColorsFromTemplates(bannerItems);
            
            // The stick is added synchronously from the serialized sprite, and later calls skip
            // this step because HideBanner keeps the key.
            if (!_current.ContainsKey(GearItem.BannerPart.Unknown))
            {
                LoadedGraphics(GearItem.BannerPart.Unknown, new List<TextureGraphic>
                {
                    new TextureGraphic { Sprite = _stick, Name = _stick.name }
                });
            }

            //keep all banner parts type & id from banner items
            var newItems = new Dictionary<GearItem.BannerPart, Parts>();
            for (int i = 0; i < bannerItems.Count; i++)
            {
                GearItem.BannerPart part;
                var bundleId = Guild.GetBannerBundleFromTemplate(bannerItems[i], out part);
                // Templates that resolve to Unknown are skipped so they cannot overwrite the stick
                // entry.
                if (part == GearItem.BannerPart.Unknown)
                    continue;

                newItems[part] = new Parts { BundleID = bundleId };
            }
            
            //empty list to remove later
            var bannersToBeRemoved = new List<GearItem.BannerPart>();

            //foreach current banner items check if new banners items contains the same bundle
            foreach (var currentItemsPair in _current.Each())
            {
                if (currentItemsPair.Key == GearItem.BannerPart.Unknown)
                    continue;

                Parts newGBannerItem;
                if (!newItems.TryGetValue(currentItemsPair.Key, out newGBannerItem))
                {
                    bannersToBeRemoved.Add(currentItemsPair.Key);
                    continue;
                }
                
                // The existing Parts object keeps its behaviours, so LoadedGraphics reuses them by
                // index when the new sprites arrive.
                if (newGBannerItem.BundleID != currentItemsPair.Value.BundleID)
                {
                    currentItemsPair.Value.BundleID = newGBannerItem.BundleID;
                    continue;
                }

                //if equels remove it from new set
                newItems.Remove(currentItemsPair.Key);
            }

            //remove unused
            for (int i = 0; i < bannersToBeRemoved.Count; i++)
            {
                Parts removed;
                // Pooling uses the stored ShowedParts before the entry leaves the map, otherwise
                // the behaviours would stay visible and never be reused.
                _current.TryGetValue(bannersToBeRemoved[i], out removed);
                if (removed != null)
                    ReturnElementsToPool(removed.ShowedParts);

                _current.Remove(bannersToBeRemoved[i]);
            }

            //load new banner sprites
            foreach (var nextBannerItem in newItems)
            {
                // A bundle id of zero or below triggers no load.
                if (nextBannerItem.Value.BundleID <= 0)
                    continue;
                
                // The part key is copied into a local that the asynchronous callback captures.
                var part = nextBannerItem.Key;
                ResourceLoader.LoadGuildBannerSprites(nextBannerItem.Value.BundleID,
                    textureGraphics =>
                    {
                        // The load can finish after this component is destroyed; Unity's
                        // overloaded null check catches that case.
                        if (this == null || this.Destroyed())
                            return;
                        LoadedGraphics(part, textureGraphics);
                    });
            }

            // Recolors the behaviours already shown with the new _colors; behaviours that arrive
            // later are tinted inside LoadedGraphics.
            SetColor();
        }

        #endregion
        
        #region PRIVATE METHODS

        private void SetColor()
        {
            var images = GetAll();
            for (int i = 0; i < images.Count; i++)
            {
                images[i].SetColor(_colors);
            }
        }

        private void HideBanner()
        {
            // Pools every part but the stick, then clears the map; the stick entry is kept so the
            // next Set reuses it.
            foreach (var parts in _current)
            {
                if (parts.Key == GearItem.BannerPart.Unknown)
                    continue;
                
                ReturnElementsToPool(parts.Value.ShowedParts);
            }
            
            Parts stick;
            _current.TryGetValue(GearItem.BannerPart.Unknown, out stick);
            _current.Clear();
            if (stick != null)
                _current[GearItem.BannerPart.Unknown] = stick;
        }
 
        /// <summary>
        /// Hides each element and appends it to _pool, but leaves the caller's list untouched, so
        /// the caller must drop or clear its own references.
        /// </summary>
        private void ReturnElementsToPool(List<GuildBannerPartBehaviour> elements)
        {
            if (elements == null)
                return;

            for (int i = 0; i < elements.Count; i++)
            {
                var curElement = elements[i];
                curElement.Hide();
                _pool.Add(curElement);
            }
        }
 
        /// <summary>
        /// Reuses the most recently pooled behaviour, or instantiates the template as a child of
        /// this transform with worldPositionStays false.
        /// </summary>
        private GuildBannerPartBehaviour GetImage()
        {
            var lastIndex = _pool.Count - 1;
            if (lastIndex >= 0)
            {
                var last = _pool[lastIndex];
                _pool.RemoveAt(lastIndex);
                return last;
            }
            return Instantiate(_template, transform, false);
        }
        
        /// <summary>
        /// Matches graphics to the part's behaviours by index, creates the entry if needed and
        /// pools any surplus. Example: three behaviours shown and two graphics loaded means slots 0
        /// and 1 get the new sprites and slot 2 returns to the pool.
        /// </summary>
        private void LoadedGraphics(GearItem.BannerPart part, List<TextureGraphic> graphics)
        {
            Parts oldShowedParts;
            if (!_current.TryGetValue(part, out oldShowedParts))
            {
                oldShowedParts = new Parts();
                _current[part] = oldShowedParts;
            }
            
            for (int i = 0; i < graphics.Count; i++)
            {
                // The lowercased graphic name goes to Show together with the sprite.
                var name = graphics[i].Name.ToLower();
                GuildBannerPartBehaviour behaviour;
                if (i < oldShowedParts.ShowedParts.Count)
                {
                    behaviour = oldShowedParts.ShowedParts[i];
                }
                else
                {
                    behaviour = GetImage();
                    oldShowedParts.ShowedParts.Add(behaviour);
                }

                behaviour.Show(graphics[i].Sprite, name);
                behaviour.SetColor(_colors);
            }

            //remove unused
            while (oldShowedParts.ShowedParts.Count > graphics.Count)
            {
                // The surplus is trimmed from the end so the lower indices stay aligned with the
                // graphics.
                var lastIndex = oldShowedParts.ShowedParts.Count - 1;
                ReturnElementsToPool(new List<GuildBannerPartBehaviour> {oldShowedParts.ShowedParts[lastIndex]});
                oldShowedParts.ShowedParts.RemoveAt(lastIndex);
            }

            SortImages();
        }
 
        /// <summary>
        /// Flattens every part's behaviours, including the stick, into a new list.
        /// </summary>
        private List<GuildBannerPartBehaviour> GetAll()
        {
            var list = new List<GuildBannerPartBehaviour>();
            foreach (var parts in _current.Values)
            {
                for (int i = 0; i < parts.ShowedParts.Count; i++)
                {
                    list.Add(parts.ShowedParts[i]);
                }
            }
            return list;
        }

        /// <summary>
        /// Sibling order follows ascending SortingOrder; Unity UI draws later siblings over earlier
        /// ones, so higher orders appear in front.
        /// </summary>
        private void SortImages()
        {
            var all = GetAll();
            all.Sort((a, b) => a.SortingOrder.CompareTo(b.SortingOrder));
            for (int i = 0; i < all.Count; i++)
                all[i].transform.SetSiblingIndex(i);
        }
        
        #endregion

        /// <summary>
        /// Per-part state held in _current: the bundle id it was loaded from and the behaviours
        /// displaying its sprites.
        /// </summary>
        private class Parts
        {
            public int BundleID;
            public readonly List<GuildBannerPartBehaviour> ShowedParts = new List<GuildBannerPartBehaviour>();
        }
    }
}
