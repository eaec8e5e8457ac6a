/*
 * Loads PNG files from FileStorage into Texture2D objects and saves textures back as PNG, limiting
 * how much work runs at once in each direction. A load is only counted against a limit of 20, or
 * 10 on low-performance devices. That count is the number of loads started since the last
 * ResetLoadCounter, not the number in flight, so requests over the limit wait in _pendingLoads
 * until ResetLoadCounter replays them. Saves run on the main thread, skip file names already
 * queued or in progress, and run at most five at a time. Each finished save starts the next one,
 * and OnSaveFinishedOnce fires once both queues are empty.
 */
using Tornelia.Stone;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Threading;
using Tornelia.Stone.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Questland
{
    public class PngHelper
    {
        public bool UseMetaFiles = false;

        private const int MAX_CONCURRENT_LOADS = 20;
        private const int MAX_CONCURRENT_SAVES = 5;
        private readonly ConcurrentQueue<SaveRequest> _pendingSaves = new ConcurrentQueue<SaveRequest>();
        private readonly ConcurrentHashSet<string> _currentSaves = new ConcurrentHashSet<string>();
        private readonly Queue<LoadRequest> _pendingLoads = new Queue<LoadRequest>();
        private int _loadedCount;
        private long _currentSize;
        private int _currentLoading;

        class LoadRequest
        {
            public string FileName;
            public Action<Texture2D> OnLoaded;
        }

        class SaveRequest
        {
            public string FileName;
            public byte[] Data;
            public Vector2 Size;
            public bool MipMaps;
            public int Format;
            public int TTLSeconds;
        }

        public event Action OnSaveFinishedOnce = () => { };
        /// <summary>
        /// Counts loads still in flight plus those waiting for a ResetLoadCounter.
        /// </summary>
        public int CurrentLoadingCount() { return _currentLoading + _pendingLoads.Count; }

        public int PendingSavesCount() { return _pendingSaves.Count + _currentSaves.Count; }

        public bool LoadFromFile(string fileName, Action<Texture2D> onLoaded)
        {
            if (string.IsNullOrEmpty(fileName) || onLoaded == null || !FileStorage.Default.FileExistsRelativePath(fileName))
            {
                return false;
            }

            // Integer division gives 20 / 2 = 10 on low-performance devices. Requests over the
            // limit still return true because their callback will run later.
            if (_loadedCount >= MAX_CONCURRENT_LOADS/(Device.IsLowPerformanceDevice()? 2:1))
            {
                _pendingLoads.Enqueue(new LoadRequest()
                {
                    FileName = fileName,
                    OnLoaded = onLoaded
                });
                return true;
            }

            _loadedCount++;
            _currentLoading++;
            FileStorage.Default.LoadFileAsync(fileName, (data) =>
            {
                // The in-flight count drops in both the success and the error callback, and
                // DecreaseLoading keeps it from going below zero.
                DecreaseLoading();
                Texture2D textureTo = null;
                // On empty data or a decode exception, onLoaded still runs, with a null texture.
                if (data == null || data.Length == 0)
                {
                    GLog.Warning("cannot load data for png file: " + fileName);
                }
                else 
                    try
                    {
                        if (UseMetaFiles)
                        {
                            var meta = FileStorage.Default.GetMeta(fileName);
                            int width = ConvertStoredValue<int>(fileName, meta, "width");
                            int height = ConvertStoredValue<int>(fileName, meta, "height");
                            bool mipMaps = ConvertStoredValue<bool>(fileName, meta, "mipmaps");
                            int format = ConvertStoredValue<int>(fileName, meta, "format");
                            // Metadata written by PerformNextSave sets the size, format and
                            // mipmaps. Missing values fall back to default(T), which is 0 or
                            // false, through ConvertStoredValue.
                            textureTo = new Texture2D(width, height, (TextureFormat)format, mipMaps);
                        }
                        else
                            textureTo = new Texture2D(1, 1, TextureFormat.ARGB32, false);

                        textureTo.LoadImage(data);
                        textureTo.Apply(true);
                    }
                    catch (Exception e)
                    {
                        GLog.Error("cannot generate texture from png",
                            "file: " + fileName,
                            "\n", e.Message);
                    }

                onLoaded(textureTo);
                // Adds the new texture's memory to a running total, which asks ResourceLoader to
                // clean once it passes the sprite cache limit.
                CheckCacheSize(textureTo);
            }, false, (exception) =>
            {
                DecreaseLoading();
            }, UseMetaFiles);

            return true;
        }

        private T ConvertStoredValue<T>(string fileName, Dictionary<string, object> data, string key)
        {
            // A null meta dictionary or key returns default(T) silently; only a missing key logs a
            // warning.
            if (data == null || key == null)
                return default(T);

            object value;
            if (!data.TryGetValue(key, out value))
            {
                GLog.Warning("missing meta value",
                    "file: ", fileName,
                    "\nkey: " + key);
                return default(T);
            }

            return Converter.ConvertToObject<T>(value);
        }

        private void DecreaseLoading() { _currentLoading = Math.Max(0, _currentLoading - 1); }

        private void CheckCacheSize(Texture2D texture)
        {
            _currentSize += ResourceLoader.GetMemoryUsageBytes(texture);
            if (_currentSize > SpriteCache.GetMaxCacheSize())
            {
                // _currentSize is not reduced here; it keeps growing until OnMemoryCleaned sets it
                // back to zero.
                ResourceLoader.Clean(null, false, false);
            }
        }

        public void OnMemoryCleaned()
        {
            _currentSize = 0;
        }

        public void ResetLoadCounter()
        {
            _loadedCount = 0;
            // The queue is copied and cleared first because LoadFromFile may queue requests again.
            // With 25 waiting and a limit of 20, the first 20 start and the other 5 go back into
            // _pendingLoads.
            var waitingLoads = new Queue<LoadRequest>(_pendingLoads);
            _pendingLoads.Clear();
            while(waitingLoads.Count > 0)
            {
                var request = waitingLoads.Dequeue();
                LoadFromFile(request.FileName, request.OnLoaded);
            }
        }

        public void StoreToFile(string fileName, Texture2D texture, bool force, int ttlSeconds)
        {
            if (string.IsNullOrEmpty(fileName) || texture == null)
                return;

            // Without force, a file that already exists is never overwritten.
            if (!force && FileStorage.Default.FileExistsRelativePath(fileName))
            {
                return;
            }

            // Texture encoding has to run on Unity's main thread, so calls from other threads
            // resend the whole call through the dispatcher and return.
            if (!Dispatcher.IsMainThread)
            {
                Dispatcher.InvokeAsync(() => { StoreToFile(fileName, texture, force, ttlSeconds); });
                return;
            }

            byte[] rawData;
            try
            {
                rawData = texture.EncodeToPNG();
            }
            catch
            {
                // EncodeToPNG throws on textures it cannot read, such as non-readable ones, so the
                // pixels are copied through a render texture instead. A null result drops the
                // save.
                rawData = CopyTextureToPng(texture);
            }
            if (rawData == null)
                return;

            // Only one save per file name is allowed: a name that is already queued or being
            // written is dropped, even when force is set.
            var same = _pendingSaves.FirstOrDefault(item => item.FileName == fileName);
            if (same != null || _currentSaves.Contains(fileName))
                return;

            _pendingSaves.Enqueue(new SaveRequest()
            {
                FileName = fileName,
                Data = rawData,
                Size = new Vector2(texture.width, texture.height),
                MipMaps = texture.mipmapCount > 0,
                Format = (int) texture.format,
                TTLSeconds = ttlSeconds
            });
            
            PerformNextSave();
        }

        private void PerformNextSave()
        {
            // With nothing queued and nothing in flight, the handlers run once and are swapped for
            // a no-op. A handler added while idle waits for the next batch of saves to finish.
            if (_pendingSaves.Count == 0)
            {
                if (_currentSaves.Count == 0)
                {
                    OnSaveFinishedOnce();
                    OnSaveFinishedOnce = () => { };
                }
                return;
            }

            // Each call starts at most one save. FinishSave calls back here, so each save that
            // finishes lets the next queued one start.
            if (_currentSaves.Count >= MAX_CONCURRENT_SAVES)
                return;

            var request = _pendingSaves.Dequeue();
            _currentSaves.Add(request.FileName);
            var fileName = request.FileName;

            var meta = UseMetaFiles? new Dictionary<string, object>()
            {
                {"width", request.Size.x},
                {"height", request.Size.y},
                {"mipmaps", request.MipMaps},
                {"format", request.Format},
                {"ttl", request.TTLSeconds},
            } : null;
            FileStorage.Default.SaveFileAsync(fileName, request.Data, meta, () =>
            {
                FinishSave(fileName);
            }, false, UseMetaFiles, null);
        }

        private void FinishSave(string fileName)
        {
            // Removing the name and starting the next save on the main thread keeps this
            // bookkeeping on the same thread as StoreToFile.
            Dispatcher.InvokeAsync(() =>
            {
                _currentSaves.Remove(fileName);
                PerformNextSave();
            });
        }

        private static byte[] CopyTextureToPng(Texture2D texture)
        {
            RenderTexture tempRT = null;
            Texture2D texCopy = null;
            try
            {
                var originalFilter = texture.filterMode;
                // Point filtering on both textures keeps the same-size blit from blending pixels;
                // the original filter is put back after the read.
                texture.filterMode = FilterMode.Point;
                tempRT = RenderTexture.GetTemporary(texture.width, texture.height);
                tempRT.filterMode = FilterMode.Point;
                // ReadPixels reads from the active render texture, so tempRT must be active before
                // the read.
                RenderTexture.active = tempRT;
                Graphics.Blit(texture, tempRT);

                texCopy = new Texture2D(texture.width, texture.height, TextureFormat.ARGB32, false);
                texCopy.ReadPixels(new Rect(0, 0, texture.width, texture.height), 0, 0);
                texCopy.Apply();
                RenderTexture.active = null;
                texture.filterMode = originalFilter;
                return texCopy.EncodeToPNG();
            }
            catch (Exception e)
            {
                Log.Message(MessageType.Warning, "cannot copy icon texture", e.Message);
            }
            finally
            {
                // Both temporary objects are freed on every path, including after a failure, which
                // returns null.
                if (tempRT != null)
                    RenderTexture.ReleaseTemporary(tempRT);
                if (texCopy != null)
                    Object.Destroy(texCopy);
            }

            return null;
        }
    }
}
