/*
 * Holds the resource subsystem's shared services and builds the dependency container that connects
 * them. Recreate disposes the current services, creates storage, the remote provider, the tracker
 * and the session config directly, then calls InitializeContainer. That method binds those
 * instances, registers the remaining types as singletons, resolves several of them back into
 * fields, and publishes the container on ResourcesManager.Container. Initialize points
 * FileStorage.Default at this object and Config and needs Config set first. The object also relays
 * internal errors and raises one-shot reload and repeated quit events.
 */
using System;
using System.Threading;
using Tornelia.Stone.Internal;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources.AssetsDownloading;
using Tornelia.Stone.Resources.AssetsDownloading.Internal;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using Zenject;

namespace Tornelia.Stone.Resources.Internal
{
    internal class SharedObjects : IDisposable, ISharedObjects
    {
        /// <summary>
        /// Relative path handed to AssetBundleStorageProvider as its data location.
        /// </summary>
        private const string DATA_PATH = "storage";

        public string HostURI { get; set; }
        /// <summary>
        /// Set once in OnApplicationQuit and never cleared here.
        /// </summary>
        public bool HasApplicationExited { get; private set; }

        //internal references to dependencies between managers/providers
        public ResourcesManager.Config Config;

        public IAssetsListProcessor ListProcessor;
        public RemoteDataProvider Remote;
        public AssetsProgressTracker Tracker;
        public string Platform;

        public AssetBundleStorageProvider Storage;
        public AssetBundleManger BundleManger;

        public Action<string> OnInternalError;
        public AssetsDownloadingManager AssetsDownloadingManager;
        public SessionConfig SessionConfig;
        public IAssetsBulkDownloaderFactory AssetsBulkDownloaderFactory;
        public SingleBundleDownloaderFactory SingleBundleDownloaderFactory;

        public ResourcesManager.Config ResourceManagerConfig => Config;

        public void Initialize()
        {
            FileStorage.Default.SetSharedObjects(this);
            FileStorage.Default.SetTimestamper(Config.Timestamper);

            Threading.Future.ProduceSourceStack = Config.ProduceThreadedCallStacks;
        }

        /// <summary>
        /// Disposes the services but nulls only HostURI, Platform and AssetsDownloadingManager.
        /// Because Recreate calls this first, HostURI must be set again after Recreate before a
        /// list download builds its URI.
        /// </summary>
        public void Dispose()
        {
            Remote?.Dispose();
            Tracker?.Dispose();
            Storage?.Dispose();
            ListProcessor?.Dispose();
            BundleManger?.Dispose();

            HostURI = null;
            Platform = null;
            AssetsDownloadingManager = null;
        }

        public void Recreate(Action<RemoteDataProvider.DownloadException> onRemoteError, Action<string> onInternalError, Action<string> onLocalError)
        {
            Dispose();

            // Assigned before the storage is built because the storage constructor receives this
            // callback.
            OnInternalError = onInternalError;
            Storage = new AssetBundleStorageProvider(DATA_PATH, OnInternalError, FileStorage.Default);
            Remote = new RemoteDataProvider(onRemoteError, onLocalError, this);
            Tracker = new AssetsProgressTracker(this);
            ListProcessor?.Dispose();
            SessionConfig = new SessionConfig();

            // The returned container is not used here; it is reachable through
            // ResourcesManager.Container.
            InitializeContainer();
        }

        public IContainer InitializeContainer()
        {
            IContainer container = new ZenjectContainer();

            // Existing instances are bound before CreateObjectGraph, so singletons that depend on
            // them receive these objects. Storage and WebRequestFactory.Default are each bound
            // under both the concrete and the interface type, so both resolve to the same
            // instance.
            container.BindToInstance<ISharedObjects, SharedObjects>(this);
            container.BindInstance(this);

            container.BindInstance(Storage);
            container.BindToInstance<IAssetBundleStorageProvider, AssetBundleStorageProvider>(Storage);
            container.BindToInstance<IRemoteDataProvider, RemoteDataProvider>(Remote);
            container.BindInstance(SessionConfig);

            CreateObjectGraph(container);
            ResolveCachedObjects(container);

            // Replaces the static container on every call, including each Recreate.
            ResourcesManager.Container = container;
            return container;
        }

        private void CreateObjectGraph(IContainer container)
        {
            container.BindToAsSignle<ISettingsProvider, SettingsProvider>();
            container.BindAsSingle<AssetsDownloadingManager>();
            container.BindAsSingle<AssetsListDownloader>();
            container.BindToAsSignle<IAssetsBulkDownloaderFactory, AssetsBulkDownloaderFactory>();
            container.BindToAsSignle<IAssetsStorage, AssetsStorage>();
            container.BindToAsSignle<IBackgroundWorker, BackgroundWorker>();
            container.BindAsSingle<AssetBundleManger>();
            container.BindAsSingle<AssetsSaver>();
            container.BindToAsSignle<IAssetsListProcessor, AssetsListProcessor>();
            container.BindToAsSignle<IOldBundlesConverter, OldBundlesConverter>();
            container.BindAsSingle<Utils.Settings>();
            container.BindToAsSignle<IAssetsDownloadingProcessFactory, AssetsDownloadingProcessFactory>();
            container.BindToAsSignle<ISettingFactory, StoneSettingFactory>();
            container.BindToAsSignle<ICoroutineRunner, CoroutineRunnerDefault>();
            container.BindToAsSignle<IAssetsToDownloadGatherer, AssetsToDownloadGatherer>();
            container.BindAsSingle<LiteSingleBundleDownloader>();
            container.BindInstance(WebRequestFactory.Default);
            container.BindInstance<IWebRequestFactory>(WebRequestFactory.Default);
            container.BindAsSingle<BulkSingleBundleDownloader>();
            container.BindAsSingle<SingleBundleDownloaderFactory>();
        }

        private void ResolveCachedObjects(IContainer container)
        {
            // Resolving these creates the singletons and their dependencies. AssetsListProcessor,
            // for instance, is constructed with this object, Settings and AssetsListDownloader.
            AssetsDownloadingManager = container.Resolve<AssetsDownloadingManager>();
            AssetsBulkDownloaderFactory = container.Resolve<IAssetsBulkDownloaderFactory>();
            BundleManger = container.Resolve<AssetBundleManger>();
            ListProcessor = container.Resolve<IAssetsListProcessor>();
            // Also publishes the resolved settings through the static Utils.Settings.Instance.
            Utils.Settings.Instance = container.Resolve<Utils.Settings>();
            SingleBundleDownloaderFactory = container.Resolve<SingleBundleDownloaderFactory>();
        }

        /// <summary>
        /// Event that fires when ResourcesManager is about to get reloaded
        /// </summary>
        public event EventHandler OnReloadEvent = delegate { };

        void ISharedObjects.OnInternalError(string message, params object[] description)
        {
            // The description is logged only when extra arguments are passed; the message is
            // always forwarded to OnInternalError when one is set.
            if (description.Length > 0)
                GLog.Info("[Error description] ", description);
            OnInternalError?.Invoke(message);
        }

        public void OnReload()
        {
            OnReloadEvent(this, EventArgs.Empty);
            // Subscribers run once per reload and must subscribe again for the next one.
            OnReloadEvent = delegate { };
        }

        /// <summary>
        /// Event that fires when Application quits
        /// </summary>
        public event EventHandler OnApplicationQuitEvent = delegate { };

        public void OnApplicationQuit()
        {
            HasApplicationExited = true;
            // The flag is written and fenced before handlers run, so code they trigger sees
            // HasApplicationExited as true; unlike the reload event, this event is not reset.
            Thread.MemoryBarrier();
            OnApplicationQuitEvent(this, EventArgs.Empty);
        }
    }
}
