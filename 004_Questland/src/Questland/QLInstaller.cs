/*
 * Unpacks bundles shipped inside streaming assets into a persistent storage folder, running as a
 * coroutine and calling back when done. A listing text file names the group files. Each group is
 * opened from disk or, for URL-style paths, fetched with a web request. It is then split into
 * records, each written to storage under its own name. Failures are logged per group and
 * installation moves on, so a partial install is possible, and the finished callback still runs
 * when nothing was installed.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Tornelia.Stone;
using Tornelia.Stone.Logging;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using UnityEngine.Networking;

namespace Questland
{
    public static class QLInstaller
    {
        public const string BUNDLES_DIRECTORY = "IncludedBundles";
        public const string LISTING_FILE_NAME = "included_bundles.txt";
        public const string LOG_CATEGORY = "[Installer] ";
        public const string BUNDLES_GROUP_EXTENSION = ".bundlesgroup";
        
        /// <summary>
        /// Returns at once; the work runs on the coroutine runner, and finished is invoked from
        /// that coroutine.
        /// </summary>
        public static void Install(Action finished)
        {
            CoroutineRunner.Run(COR_TryInstall(finished));
        }
		
		/// <summary>
		/// Times the whole installation and then calls finished. Early exits inside the
		/// installation only end that inner coroutine, so this one still logs and calls back.
		/// </summary>
		private static IEnumerator COR_TryInstall(Action finished)
        {
            var sw = Stopwatch.StartNew();
            yield return COR_PerformInstallation();
            sw.Stop();
            LogInfo("Installation took: " + sw.Elapsed.TotalSeconds + " s");
            GLog.Stat(LOG_CATEGORY + "Installation finished");
            finished();
        }

        /// <summary>
        /// Carries the file list and the streaming assets root, both captured before installation
        /// starts, into InstallCoroutine.
        /// </summary>
        private class QLInstallerThreadParams
        {
            public string[] FilesToInstall;
            public string StreamingAssetPath;
        }
        
		private static IEnumerator COR_PerformInstallation()
        {
            var listingFilePath = BUNDLES_DIRECTORY + "/" + LISTING_FILE_NAME;
            var listing = string.Empty;
            
            // If the loader delivers nothing, listing stays empty and the check below stops the
            // installation.
            yield return ResourceLoader.LoadTextFromStreamingAssets(listingFilePath, x => listing = x);
            
            
            // An empty listing is expected in the editor and only logged as info; elsewhere it is
            // an error. In both cases nothing is installed.
            if(string.IsNullOrEmpty(listing))
            {
                if (Application.isEditor)
                {
                    LogInfo("Is editor and listing is empty - skipping installation");
                    yield break;
                }
                GLog.Error("Installation could not start: listing is empty");
                yield break;
            }

            // Example: "a.bundlesgroup\r\nb.bundlesgroup\r\n" trims to two lines. Splitting on
            // '\n' leaves "a.bundlesgroup\r" and "b.bundlesgroup", and the per-line trim drops the
            // '\r', giving two names.
            var files = listing.Trim().Split('\n').Where(x => !string.IsNullOrEmpty(x)).Select(x => x.Trim('\n', '\r', '\n')).ToArray();
                
            LogInfo("Files to install count: '" + files.Length + "' First line: " + files[0]);
            
            var threadParams = new QLInstallerThreadParams
            {
                FilesToInstall = files,
                StreamingAssetPath = Application.streamingAssetsPath,
            };

            LogInfo("Starting install coroutine...");
            yield return InstallCoroutine(threadParams);
            LogInfo("Installation finished");
        }

        /// <summary>
        /// Holder for a result, since a coroutine cannot return a value; Stream stays null when
        /// opening fails.
        /// </summary>
        private class StreamResult
        {
            public Stream Stream;
        }
        
		private static IEnumerator InstallCoroutine(QLInstallerThreadParams param)
        {
            LogInfo("Install thread started");
            var files = param.FilesToInstall;
            if (files == null)
            {
                GLog.Error("Installation failed: files param is null");
                yield break;
            }
            LogInfo("Starting bundles installation to directory: " + GetBundlesStorageDirectory());
            int successCount = 0;
            using (var logger = new AggregateLogger("Files installation progress"))
            {
                logger.Info(LOG_CATEGORY);
                try
                {
                    // The storage directory must exist before any record is written. If it cannot
                    // be created, the whole installation stops before any group is opened.
                    Directory.CreateDirectory(GetBundlesStorageDirectory());
                }
                catch (Exception e)
                {
                    GLog.Error("Installation failed: cannot create storage directory. Exception: \n" + e);
                    yield break;
                }
                // Groups are processed in listing order. A later record with the same name
                // overwrites an earlier one, because each write uses FileMode.Create.
                for (int i = 0; i < files.Length; i++)
                {
                    string fileName = files[i];
                    var pathToFileInStreamingAssets = BUNDLES_DIRECTORY + "/" + fileName;
                    var result = new StreamResult();
                    yield return OpenFileFromStreamingAssets(param.StreamingAssetPath, fileName, result);


                    // The using block closes the stream at the end of each iteration, including
                    // the null-stream and exception paths.
                    using (var fs = result.Stream)
                    {
                        if (fs == null)
                        {
                            logger.Warning("Cannot install file: stream is null. Path: " + pathToFileInStreamingAssets);
                            continue;
                        }

                        try
                        {
                        using (var reader = new BinaryReader(fs))
                        {
                            // Each group file is a run of records read until the stream ends: a
                            // length-prefixed name, a 32-bit length, then that many bytes. A
                            // truncated tail makes a read throw, and the rest of that group is
                            // skipped with a warning.
                            while (reader.BaseStream.Position != reader.BaseStream.Length)
                            {
                                string name = reader.ReadString();
                                string bundlePath = Path.Combine(GetBundlesStorageDirectory(), name);
                                int len = reader.ReadInt32();
                                byte[] read = reader.ReadBytes(len);
                                // Records written before a failing read stay on disk.
                                using (var fileStream = File.Open(bundlePath, FileMode.Create, FileAccess.Write))
                                {
                                    fileStream.Write(read, 0, read.Length);
                                    // Counts written bundle records, not group files, so one group
                                    // can add many.
                                    successCount++;
                                }
                            }
                        }
                        }
                        catch (Exception e)
                        {
                            logger.Warning("Cannot install file: " + pathToFileInStreamingAssets + " exception: \n" + e);
                        }
                    }
                }
            }

            // Zero written records is reported as an error, but the finished callback still
            // follows in the outer coroutine.
            if (successCount == 0)
            {
                GLog.Error("Installation finished, but installed zero files!");
            }
            else
            {
                LogInfo(LOG_CATEGORY + "Installation successful. Installed files count: " + successCount);
            }
        }

        /// <summary>
        /// Recomputed on each call from FileStorage's persistent data path plus a fixed storage
        /// subfolder.
        /// </summary>
        public static string GetBundlesStorageDirectory()
        {
            return Path.Combine(FileStorage.Default.PersistentDataPath, "storage");
        }

        private static IEnumerator OpenFileFromStreamingAssets(string streamingAssetsPath, string fileName, [NotNull] StreamResult streamResult)
        {
            
            if (string.IsNullOrEmpty(fileName))
            {
                yield break;
            }

            // Builds streamingAssetsPath/IncludedBundles/fileName. An empty name returns earlier
            // and leaves the result stream null.
            var url = Path.Combine(Path.Combine(streamingAssetsPath, BUNDLES_DIRECTORY), fileName);

            if (url.Contains("://") || url.Contains(":///"))
            {
                // on WebGL platform Application.streamingAssetsPath has protocol in form of '://', '/' delimeter and need WebRequest to access the resource file at the path
                var www = UnityWebRequest.Get(url);
                yield return www.SendWebRequest();
                // The downloaded bytes are held fully in memory. A null body leaves the stream
                // unset, and the caller logs that group as skipped.
                var data = www.downloadHandler.data;
                if (data == null)
                {
                    LogInfo("Bundles returned data is null. Path: " + url);
                    yield break;
                }
                //Reading Bytes from downloaded Bundle data.
                MemoryStream ms = new MemoryStream(data);
                streamResult.Stream = ms;
            }
            else
            {
                // local files can be accessed with File class directly
                try
                {
                    // An open failure is only logged as info here; the caller then warns that the
                    // group could not be installed.
                    streamResult.Stream = File.OpenRead(url);
                }
                catch (Exception e)
                {
                    LogInfo("Exception while opening file to ready. Path: " + url + " exception: \n" + e);
                    yield break;
                }
            }
        }

        public static void LogInfo(string message)
        {
            GLog.Info(LOG_CATEGORY + message);
        }
        
    }
}
