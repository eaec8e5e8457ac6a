/*
 * Renders hero avatar textures on demand and delivers them to callers through callbacks, keeping
 * at most one live request per hero ID. GetAvatarForProfile registers the caller's callback by ID
 * and merges repeat requests into it. It then either reserves a free
 * RuntimeAvatarGeneratorBehaviour or queues the request. A reserved generator waits while the
 * config's barber-shop body-part graphics load, tracked by a per-ID countdown, and then blits them
 * with any extra textures. When rendering ends, the generator is released, the next queued request
 * is started on a later update, and OnAvatarLoaded hands the texture to the merged callbacks and
 * drops the request.
 */
using System;
using System.Collections.Generic;
using DataEntity;
using Tornelia.Stone.Extensions;
using Questland;
using UnityEngine;

namespace Questland
{
    public class AvatarsManager : MonoBehaviour
    {
        /// <summary>
        /// Queue entry whose equality and hash depend only on Config.ID. LinkedList.Contains and
        /// Remove therefore match any entry for the same hero, even a freshly built one as in
        /// RemoveRequest.
        /// </summary>
        private class RenderRequest
        {
            public HeroAvatarGetter.Config Config;

            public override bool Equals(object obj)
            {
                var other = obj as RenderRequest;
                return other != null && other.Config.ID == Config.ID;
            }

            public override int GetHashCode() => Config.ID.GetHashCode() * 397;
        }

        /// <summary>
        /// Both tiers are set to 1, so GetPossibleAvatarsGenerator yields a single generator slot
        /// on every device and renders run one at a time.
        /// </summary>
        private const int LOW_MEMORY_EFFICIENCY_AVATAR_GENERATORS_COUNT = 1;
        private const int HIGH_MEMORY_EFFICIENCY_AVATAR_GENERATORS_COUNT = 1;
        /// <summary>
        /// GetGenerator puts slot i at x = Y_POSITION and y = X_OFFSET * i, so slot 0 sits at
        /// (1000, 0) and slot 2 at (1000, 10).
        /// </summary>
        private const int Y_POSITION = 1000;
        private const int X_OFFSET = 5;

        /// <summary>
        /// Set by the first Awake; GetAvatarForProfile, AddToQueue and OnAvatarLoaded check it for
        /// null before use.
        /// </summary>
        public static AvatarsManager Instance { private set; get; }

        [SerializeField] private RuntimeAvatarGeneratorBehaviour _avatarGenerator;

        /// <summary>
        /// Generators created lazily and keyed by slot index, then reused for the manager's
        /// lifetime.
        /// </summary>
        private readonly Dictionary<int, RuntimeAvatarGeneratorBehaviour> _spawnedAvatarGeneratorBehaviours = 
            new Dictionary<int, RuntimeAvatarGeneratorBehaviour>();

        /// <summary>
        /// One combined callback per hero ID. An entry exists from registration until delivery or
        /// RemoveRequest, and its presence is what marks a request as still wanted.
        /// </summary>
        private readonly Dictionary<long, Action<Texture2D>> _heroIdToRequest = 
            new Dictionary<long, Action<Texture2D>>();

        /// <summary>
        /// Requests waiting for a free generator, served first in, first out by ProcessNextInQueue;
        /// AddToQueue keeps at most one entry per ID.
        /// </summary>
        private readonly LinkedList<RenderRequest> _queue = new LinkedList<RenderRequest>();

        
        /// <summary>
        /// Number of body-part graphics still loading per profile ID; the entry is removed either
        /// on completion or on the first failed load.
        /// </summary>
        private readonly Dictionary<long, int> _leftToLoadForProfileId = new Dictionary<long, int>();

        /// <summary>
        /// Generators claimed by a request from the start of its graphics load until its render
        /// finishes or it is abandoned, so GetFreeGeneratorIfAvailable skips them during the
        /// asynchronous load.
        /// </summary>
        private readonly HashSet<RuntimeAvatarGeneratorBehaviour> _reservedGenerators =
            new HashSet<RuntimeAvatarGeneratorBehaviour>();

        /// <summary>
        /// Extra textures of queued requests, kept by ID until ProcessNextInQueue restarts them.
        /// </summary>
        private readonly Dictionary<long, Texture2D[]> _queuedAdditionalGraphics =
            new Dictionary<long, Texture2D[]>();

        /// <summary>
        /// Keeps a single instance: a later copy destroys its own GameObject before touching
        /// Instance, and the survivor persists across scene loads.
        /// </summary>
        private void Awake()
        {
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;

            DontDestroyOnLoad(this);

            PrepareAvatarGenerators();
        }

        private void PrepareAvatarGenerators()
        {
            // Creating every slot during Awake means later GetGenerator calls only hit the cache,
            // unless instantiation failed here.
            var possibleAvatarsGenerator = GetPossibleAvatarsGenerator();
            
            for (var i = 0; i < possibleAvatarsGenerator; i++)
            {
                PrepareSlot(i);
            }
        }

        private void PrepareSlot(int i)
        {
            var generator = GetGenerator(i);

            if (generator == null)
            {
                GLog.Error("Can't prepare generator for avatars");
            }
        }

        private RuntimeAvatarGeneratorBehaviour GetGenerator(int i)
        {
            RuntimeAvatarGeneratorBehaviour spawnedGenerator;

            if (_spawnedAvatarGeneratorBehaviours.TryGetValue(i, out spawnedGenerator))
            {
                return spawnedGenerator;
            }

            // Instantiated under this manager with worldPositionStays false, then moved to its
            // slot position.
            spawnedGenerator = Instantiate(_avatarGenerator, transform, false);

            if (spawnedGenerator == null)
            {
                GLog.Warning("Cannot instantiate Avatar Generator");
                return null;
            }

            spawnedGenerator.transform.position = new Vector3(Y_POSITION, X_OFFSET * i);

            _spawnedAvatarGeneratorBehaviours[i] = spawnedGenerator;

            return spawnedGenerator;
        }

        private int GetPossibleAvatarsGenerator()
        {
            switch (Device.GetMemoryEfficiency())
            {
                case Device.MemoryEfficiency.Low:
                case Device.MemoryEfficiency.Medium:
                    return LOW_MEMORY_EFFICIENCY_AVATAR_GENERATORS_COUNT;
                case Device.MemoryEfficiency.High:
                    return HIGH_MEMORY_EFFICIENCY_AVATAR_GENERATORS_COUNT;
                default:
                    return LOW_MEMORY_EFFICIENCY_AVATAR_GENERATORS_COUNT;
            }
        }

        /// <summary>
        /// Does nothing when the callback is null. A null Instance or config answers with null at
        /// once. The additionalGraphics array is read only when a generator renders the request,
        /// and it must then be non-null.
        /// </summary>
        public static void GetAvatarForProfile(HeroAvatarGetter.Config config, Action<Texture2D> onAvatarLoaded,
            Texture2D[] additionalGraphics)
        {
            if (onAvatarLoaded == null)
            {
                GLog.Error("OnAvatarLoaded is not provided");
                return;
            }

            if (Instance == null)
            {
                GLog.Error("Instance of avatars manager is null");
                onAvatarLoaded(null);
                return;
            }

            if (config == null)
            {
                GLog.Error("Given config is null");
                onAvatarLoaded(null);
                return;
            }

            // A pending request for the same ID absorbs this callback, so one render serves all
            // callers; this call's additionalGraphics are then ignored.
            if (Instance.TryAddToExistingRequest(config, onAvatarLoaded))
            {
                GLog.Info("Added callback to already existing request in avatars queue.");
                return;
            }

            // Routes through OnAvatarLoaded rather than onAvatarLoaded, so the result reaches the
            // whole callback chain registered for the ID at completion, including callbacks merged
            // in while loading.
            Action<Texture2D> onRendered = avatar => OnAvatarLoaded(config, avatar);

            // Registered before the generator check, so queued requests also merge later callers
            // and ProcessNextInQueue can find the callback.
            Instance._heroIdToRequest[config.ID] = onAvatarLoaded;
            
            GLog.Info("Avatar Manager: request for hero profile registered, requested hero profile: " + config.ID);

            var generator = Instance.GetFreeGeneratorIfAvailable();

            if (generator == null)
            {
                GLog.Info("Adding hero profile to avatar render queue", "Hero profile Id: " + config.ID);
                Instance._queuedAdditionalGraphics[config.ID] = additionalGraphics;
                AddToQueue(config);
                return;
            }

            // Reserved before the asynchronous load starts, so a request arriving meanwhile cannot
            // take the same generator.
            Instance._reservedGenerators.Add(generator);

            GetTextureGraphicsForLookElements(config, graphics =>
            {
                var request = new RenderRequest {Config = config};

                // The request is still wanted if its callback is registered or it sits in the
                // queue. Otherwise RemoveRequest cancelled it during loading, and the generator is
                // freed without rendering or calling back.
                if (!Instance._heroIdToRequest.ContainsKey(config.ID) &&
                    !Instance._queue.Contains(request))
                {
                    GLog.Info(
                        "profile Id is not exisiting any more in reqested profiles probably was removed from queue");
                    Instance.ReleaseGenerator(generator);
                    return;
                }

                // A failed or empty load still frees the generator and answers every merged caller
                // with null.
                if (graphics == null || graphics.Count == 0)
                {
                    Instance.ReleaseGenerator(generator);
                    onRendered(null);
                    return;
                }

                // Extra textures are appended after the body parts and named after their assets;
                // the final layering comes from the generator's sort by sorting order, not from
                // append order.
                for (var i = 0; i < additionalGraphics.Length; i++)
                {
                    graphics.Add(new TextureGraphic() {Name = additionalGraphics[i].name, Texture2D = additionalGraphics[i]});
                }

                generator.RenderAvatar(graphics,
                    HeroBody.GetHairColor(config.HairColorIndex),
                    HeroBody.GetBodyColor(config.BodyColorIndex),
                    avatar =>
                    {
                        // The slot is freed and the queue rescheduled before the callbacks run.
                        Instance.ReleaseGenerator(generator);
                        onRendered(avatar);
                    });
            });
        }

        /// <summary>
        /// Schedules ProcessNextInQueue through Invoke with zero delay, so queued work starts on a
        /// later update rather than inside the callback that released the generator.
        /// </summary>
        private void ReleaseGenerator(RuntimeAvatarGeneratorBehaviour generator)
        {
            _reservedGenerators.Remove(generator);
            Invoke(nameof(ProcessNextInQueue), 0f);
        }

        /// <summary>
        /// Each started request reserves its generator synchronously inside GetAvatarForProfile, so
        /// with one slot this loop starts at most one request per call.
        /// </summary>
        private void ProcessNextInQueue()
        {
            while (_queue.Count > 0 && GetFreeGeneratorIfAvailable() != null)
            {
                var config = _queue.First.Value.Config;
                _queue.RemoveFirst();

                Texture2D[] additionalGraphics;
                _queuedAdditionalGraphics.TryGetValue(config.ID, out additionalGraphics);
                _queuedAdditionalGraphics.Remove(config.ID);

                Action<Texture2D> callback;
                // Entries whose callback was dropped by RemoveRequest are discarded here.
                if (!_heroIdToRequest.TryGetValue(config.ID, out callback))
                {
                    continue;
                }

                // The callback entry must go first; otherwise TryAddToExistingRequest would find
                // it, merge the callback into itself and return without rendering.
                _heroIdToRequest.Remove(config.ID);
                GetAvatarForProfile(config, callback, additionalGraphics);
            }
        }

        /// <summary>
        /// Resolves each positive body-part ID in config.Body to its barber-shop entry, male shop
        /// first and then female, and loads all their graphic infos. onLoad is called once, with
        /// the full list, or with null when nothing resolves or any load fails.
        /// </summary>
        private static void GetTextureGraphicsForLookElements(HeroAvatarGetter.Config config,
            Action<List<TextureGraphic>> onLoad)
        {
            var allTextures = new List<TextureGraphic>();

            var elements = new List<BodyPartGraphicInfo>();

            foreach (var element in config.Body.Each())
            {
                // Non-positive IDs are skipped without a lookup.
                if (element.Value <= 0)
                {
                    continue;
                }

                var elementID = element.Value;

                var barberShopElement = GameMaster.World.BarberShop.GetBodyPartByID(elementID) ??
                                        GameMaster.World.FemaleBarberShop.GetBodyPartByID(elementID);

                if (barberShopElement == null)
                {
                    GLog.Warning("Can't find barber shop element for id", $"Was looking for barbershop element with ID{elementID}");
                    continue;
                }

                elements.AddRange(barberShopElement.GetBodyPartGraphicInfo());
            }

            if (elements.Count == 0)
            {
                onLoad(null);
                GLog.Info("Elements to load are equal zero. Can't generate avatar.", config.ID);
                return;
            }

            // The countdown is seeded with the element count. For example, 3 elements start at 3,
            // and the third successful load brings it to 0 and fires onLoad.
            Instance._leftToLoadForProfileId[config.ID] = elements.Count;

            for (int i = 0, count = elements.Count; i < count; i++)
            {
                var element = elements[i];
                element.Load(graphic =>
                {
                    // A missing entry means an earlier element of this profile already failed, so
                    // later results are ignored and onLoad is not called again.
                    if (!Instance._leftToLoadForProfileId.ContainsKey(config.ID))
                    {
                        return;
                    }
                    
                    if (graphic == null || graphic.Texture2D == null)
                    {
                        GLog.Warning("cannot load hero avatar element", element.Name);
                        
                        // The first failure removes the countdown and reports null once.
                        Instance._leftToLoadForProfileId.Remove(config.ID);
                        allTextures.Clear();
                        onLoad(null);
                        return;
                    }

                    allTextures.Add(graphic);

                    CheckAllLoadedForProfile(config.ID, allTextures, onLoad);
                });
            }
        }

        /// <summary>
        /// Decrements the countdown for each successful load; at zero it removes the entry and
        /// calls onLoad with the collected graphics.
        /// </summary>
        private static void CheckAllLoadedForProfile(long profileId, List<TextureGraphic> allTextures, Action<List<TextureGraphic>> onLoad)
        {
            if (!Instance._leftToLoadForProfileId.ContainsKey(profileId))
            {
                onLoad(allTextures);
                return;
            }

            Instance._leftToLoadForProfileId[profileId]--;

            if (Instance._leftToLoadForProfileId[profileId] <= 0)
            {
                Instance._leftToLoadForProfileId.Remove(profileId);
                onLoad(allTextures);
            }
        }

        /// <summary>
        /// Appends to the back of the queue unless an entry with the same ID is already waiting.
        /// </summary>
        private static void AddToQueue(HeroAvatarGetter.Config config)
        {
            if (Instance == null)
            {
                GLog.Error("Instance of avatars manager is null cant call requests");
                return;
            }

            var queueElement = new RenderRequest {Config = config};

            if (Instance._queue.Contains(queueElement))
            {
                GLog.Info("Queue already contains this hero ID: " + config.ID);
                return;
            }

            Instance._queue.AddLast(queueElement);
        }

        /// <summary>
        /// Cancels by ID by dropping the queue entry and the callback. A render already in progress
        /// still finishes, but OnAvatarLoaded then finds no callback; a request still loading
        /// graphics releases its generator instead.
        /// </summary>
        public static void RemoveRequest(int heroID)
        {
            var queueElement = new RenderRequest {Config = new HeroAvatarGetter.Config() {ID = heroID}};

            Instance._queue.Remove(queueElement);

            Instance._heroIdToRequest.Remove(heroID);
        }

        private static void OnAvatarLoaded(HeroAvatarGetter.Config config, Texture2D avatar)
        {
            if (Instance == null)
            {
                GLog.Error("Instance of avatars manager is null cant call requests");
                return;
            }
            Action<Texture2D> getHeroAvatarCallback;

            if (!Instance._heroIdToRequest.TryGetValue(config.ID, out getHeroAvatarCallback))
            {
                GLog.Info("No request found for profileId");
                return;
            }

            // Removed before invoking, so a callback that requests the same hero again starts a
            // new request instead of merging into this one; RemoveRequest afterwards also drops
            // any queue entry for the ID.
            Instance._heroIdToRequest.Remove(config.ID);

            getHeroAvatarCallback?.Invoke(avatar);

            RemoveRequest(config.ID);
        }

        private bool TryAddToExistingRequest(HeroAvatarGetter.Config config, Action<Texture2D> onAvatarLoaded)
        {
            if (onAvatarLoaded == null)
            {
                GLog.Error("OnAvatarLoaded is not provided");
                return false;
            }

            if (config == null)
            {
                GLog.Error("Given config is null");
                onAvatarLoaded(null);
                return false;
            }

            Action<Texture2D> callback;

            // Combining delegates builds one multicast callback that calls each merged caller in
            // the order they were added.
            if (_heroIdToRequest.TryGetValue(config.ID, out callback))
            {
                callback += onAvatarLoaded;
                _heroIdToRequest[config.ID] = callback;
                return true;
            }

            return false;
        }

        private RuntimeAvatarGeneratorBehaviour GetFreeGeneratorIfAvailable()
        {
            // Slots are scanned from 0 upward, and GetGenerator creates any slot that is missing.
            int count = GetPossibleAvatarsGenerator();
            
            for (var i = 0; i < count; i++)
            {
                var generator = GetGenerator(i);

                // The first generator neither rendering nor reserved by a pending request is used;
                // null means the request has to be queued.
                if (generator.IsRendering || _reservedGenerators.Contains(generator))
                {
                    continue;
                }

                return generator;
            }

            return null;
        }
    }
}
