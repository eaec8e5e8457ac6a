/*
 * Keeps a local cache of JSON static-data parts under a storage directory, with an MD5 per part
 * kept in a persisted settings entry, and brings that cache in line with the per-part checksums
 * the server supplies. CheckForNewData sends a check request whose callback runs Verify, which
 * downloads at most one out-of-date part at a time; each download's save callback re-enters
 * verification until every listed part matches. Parts the server no longer lists are then dropped.
 * A global checksum, the MD5 of the per-part checksums joined in sorted key order, is compared
 * with the server's value: a match runs the finish callback, and a mismatch rehashes all files and
 * retries. Repeated failures end in an alert and reload, and LoadStoredData pushes the cached
 * parts into the data root and the response interpreter.
 */
namespace Questland
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;

	using Tornelia.Stone;
	using Tornelia.Stone.Extensions;
	using Tornelia.Stone.FlowProfiler;
	using Tornelia.Stone.Resources;
	using Tornelia.Stone.Network;
	using Tornelia.Stone.Threading;
	using Tornelia.Stone.Utils;

	public class GameStaticData
	{
		public GameStaticData(IDataRoot dataRoot, ICdnResolver cdnResolver)
		{
			this._cdnResolver = cdnResolver;
			this._dataRoot = dataRoot;

			// The per-part checksum cache is backed by _settings, and the code below calls
			// _settings.Store() after changing it.
			this._crcCache = new Setting<Dictionary<string, string>>(this._settings, "sd_crc_cache");

			// With the flag on, the global checksum comes straight from the persisted per-part
			// checksums and no files are read here; otherwise every file is read and parsed now.
			if (GameMaster.Flags.StaticDataCrcCache)
			{
				RecalculateGlobalDetailsCRC();
				this._crcKeys = this._crcCache.Get();
			}
			else
			{
				LoadSavedContent();
			}

			// The server value starts out equal to the local one, so the global comparisons pass
			// until UpdateCRCDetailsGlobal supplies a real server value. On the else path,
			// LoadSavedContent runs while this field is still null, so its own comparison is
			// skipped.
			_serverCRCDetailsGlobal = CalculatedGlobalDetailsCrc;
		}

		public bool IsUpdateRequired
		{
			get
			{
				return this._isUpdateRequired;
			}
			// Only a change to true is logged.
			private set
			{
				this._isUpdateRequired = value;
				if (this._isUpdateRequired)
				{
					LogInternal("update required");
				}
			}
		}
		public bool IsDownloading { get; private set; }
		public string CalculatedGlobalDetailsCrc { get; private set; }
		public HTTPResponseInfo LastResponseInfo { get; private set; }

		/// <summary>
		/// Rebuilds _deserialized and _crcKeys from the files on disk. A file that is empty or
		/// parses neither as a JSON object nor as an array is deleted, its cached checksum is
		/// dropped and _dataCorrupted is set. A checksum missing from the cache is computed from
		/// the text and written back. The global checksum is then recomputed and compared with any
		/// known server value.
		/// </summary>
		private void LoadSavedContent()
		{
			// With the flag off, the persisted cache is discarded, so every checksum below is
			// computed from the file text.
			if (!GameMaster.Flags.StaticDataCrcCache)
			{
				this._crcCache.Delete();
				this._settings.Store();
			}

			HashSet<string> files = new HashSet<string>(FileStorage.Default.GetFilesForDirectory(DATA_DIR));

			this._deserialized.Clear();

			bool storeSettings = false;

			this._dataCorrupted = false;
			this._crcKeys.Clear();
			foreach (string @file in files)
			{
				string savedTxt = FileStorage.Default.LoadText(System.IO.Path.Combine(DATA_DIR, file), false);
				if (string.IsNullOrEmpty(savedTxt))
				{
					this.RemoveStaticDataDetail(file, savedTxt);
					storeSettings = true;
					this._dataCorrupted = true;
					continue;
				}

				// An object is tried first and an array second; either shape is accepted.
				object saved = JsonHelper.Deserialize<Dictionary<string, object>>(savedTxt, false);
				if (saved == null)
				{
					saved = JsonHelper.Deserialize<List<object>>(savedTxt, false);
				}

				if (saved == null)
				{
					this.RemoveStaticDataDetail(@file, savedTxt);
					storeSettings = true;
					this._dataCorrupted = true;
					continue;
				}

				this._deserialized[@file] = saved;

				string cachedCrc;
				// The cached checksum is reused when present and non-empty; otherwise it is
				// computed here and persisted.
				if (!this._crcCache.Get().TryGetValue(@file, out cachedCrc) || string.IsNullOrEmpty(cachedCrc))
				{
					cachedCrc = Crypto.GenerateMD5(savedTxt);
					string key = @file;
					this._crcCache.ModifyInPlace(stored => { stored[key] = cachedCrc; });
					storeSettings = true;
				}

				this._crcKeys[@file] = cachedCrc;
			}

			// Settings are stored once after the loop, not once per file.
			if (storeSettings)
			{
				this._settings.Store();
			}

			RecalculateGlobalDetailsCRC();

			// Skipped while no server value is known, such as during construction on the non-cache
			// path.
			if (!string.IsNullOrEmpty(this._serverCRCDetailsGlobal) &&
				this.CalculatedGlobalDetailsCrc != this._serverCRCDetailsGlobal)
			{
				this.IsUpdateRequired = true;
			}
		}

		/// <summary>
		/// Replaces the persisted cache with the MD5 of every non-empty file. Unlike
		/// LoadSavedContent, it does not parse the files and leaves _crcKeys and _deserialized
		/// untouched.
		/// </summary>
		private void RecalculateAllDetailedCRC()
		{
			HashSet<string> files = new HashSet<string>(FileStorage.Default.GetFilesForDirectory(DATA_DIR));

			this._crcCache.Set(new Dictionary<string, string>());

			foreach (string @file in files)
			{
				string content = FileStorage.Default.LoadText(System.IO.Path.Combine(DATA_DIR, file), false);
				if (string.IsNullOrEmpty(content))
				{
					continue;
				}

				this._crcCache.ModifyInPlace(saved => { saved[@file] = Crypto.GenerateMD5(content); });
			}

			this._settings.Store();
		}

		/// <summary>
		/// Deletes the file and its cached checksum but does not store settings; the caller does
		/// that. The warning fires only for non-empty content, meaning a file that failed to parse.
		/// </summary>
		private void RemoveStaticDataDetail(string file, string loadedContent)
		{
			if (!string.IsNullOrEmpty(loadedContent))
			{
				GLog.Warning("removing one corrupted static data file", file);
			}

			FileStorage.Default.RemoveFile(System.IO.Path.Combine(DATA_DIR, file));
			this._crcCache.ModifyInPlace(stored => { stored.Remove(file); });
		}

		public void SetDetailsUri(string uri)
		{
			LogInternal("set server details uri: " + (uri ?? "null"));

			this._uriDetails = uri;
		}

		/// <summary>
		/// Null becomes an empty dictionary. VerifyDetailedData then finds nothing to download, and
		/// every stored part counts as unlisted and is removed.
		/// </summary>
		public void SetDetailsCrc(Dictionary<string, string> detailsCrc)
		{
			if (detailsCrc == null)
			{
				detailsCrc = new Dictionary<string, string>();
			}

			LogInternal("set server crc details:\n" + (JsonHelper.Serialize(detailsCrc, false) ?? "null"));

			this._crcDetails = detailsCrc;
		}

		/// <summary>
		/// Keeps a timestamped in-memory log that is attached to the mismatch warnings below.
		/// </summary>
		private void LogInternal(string message)
		{
			if (string.IsNullOrEmpty(message))
			{
				return;
			}

			this._logs.AppendFormat("[{0}] {1}\n", RuntimeProfiler.ElapsedSeconds(), message);
			GLog.Info(message);
		}

		public string GetLogs()
		{
			return this._logs.ToString();
		}

		/// <summary>
		/// Writes a downloaded part only if it parses as a JSON object or array and the file save
		/// succeeds. It then records the content's MD5 in the persisted cache, _crcKeys and
		/// _deserialized, and recomputes the global checksum. On empty, unparsable or unsaved
		/// content it returns silently; VerifyDetailedData detects that by checking _crcKeys
		/// afterwards.
		/// </summary>
		private void CacheDetailedData(string key, string crc, string content)
		{
			if (string.IsNullOrEmpty(content))
			{
				return;
			}

			object valdiate = JsonHelper.Deserialize<Dictionary<string, object>>(content, true);
			if (valdiate == null)
			{
				valdiate = JsonHelper.Deserialize<List<object>>(content, true);
			}

			if (valdiate == null)
			{
				return;
			}

			if (
				!FileStorage.Default.SaveFile(
					System.IO.Path.Combine(DATA_DIR, key), content, null, true))
			{
				return;
			}

			string datatCRC = Crypto.GenerateMD5(content);

			this._crcCache.ModifyInPlace(stored => { stored[key] = datatCRC; });

			this._settings.Store();
			this._crcKeys[key] = datatCRC;
			this._deserialized[key] = valdiate;

			RecalculateGlobalDetailsCRC();

			// What is stored is the content's own checksum, so a differing expected value only
			// produces a warning.
			if (datatCRC != crc)
			{
				GLog.Warning("caching detailed static data with wrong crc", "\nkey: ", key, "\ngiven crc: ", crc, "\ncalculated crc: ", datatCRC);
			}
		}

		/// <summary>
		/// Clears disk, memory and the persisted cache. Both global checksums are nulled, so later
		/// global comparisons are skipped until a server value arrives.
		/// </summary>
		public void Delete()
		{
			FileStorage.Default.RemoveDirectory(DATA_DIR);

			this._deserialized.Clear();
			this._crcKeys.Clear();

			this._crcCache.Delete();
			this._settings.Store();

			this._serverCRCDetailsGlobal = null;
			this.CalculatedGlobalDetailsCrc = null;
		}

		/// <summary>
		/// Both retry counters restart at zero for each new check.
		/// </summary>
		public void CheckForNewData(Action onFinish)
		{
			this._onFinish = onFinish;

			this._singleDetailDownloadRetries = 0;
			this._allCrcDownloadRetries = 0;

			RequestCheckStaticData();
		}

		private void RequestCheckStaticData()
		{
			GameMaster.Network.SendRequest(new ClientCheckStaticDataRequest(), request => { this.Verify(); }, false);
		}

		/// <summary>
		/// The guard and the nulling make the callback fire at most once per check. ExitWithError
		/// clears it, so a failed check never calls it.
		/// </summary>
		private void Finish()
		{
			if (this._onFinish != null)
			{
				Flows.GetStartupProfiler().SetMilestone("static_data_finished");

				Action onFinish = this._onFinish;
				onFinish();

				this._onFinish = null;
			}
		}

		/// <summary>
		/// ForceStaticDataUpdate works once: it is reset before Delete wipes the local cache, so
		/// every listed part is downloaded again.
		/// </summary>
		private void Verify()
		{
			Flows.GetStartupProfiler().SetMilestone("static_data_verify");

			if(ForceStaticDataUpdate)
			{
				ForceStaticDataUpdate = false;
				this.Delete();
			}

			VerifyDetailedData();
		}

		/// <summary>
		/// The part keys are sorted before their checksums are joined, so the result does not
		/// depend on dictionary order. For example, parts "b" with "22" and "a" with "11" hash the
		/// string "1122". The source is the persisted cache when the flag is on, and _crcKeys
		/// otherwise.
		/// </summary>
		private void RecalculateGlobalDetailsCRC()
		{
			Dictionary<string, string> crcCache = GameMaster.Flags.StaticDataCrcCache ? this._crcCache.Get() : this._crcKeys;
			List<string> sortedCrcKeys = new List<string>(crcCache.Keys);
			sortedCrcKeys.Sort();

			StringBuilder concatHelper = new StringBuilder();
			for (int i = 0; i < sortedCrcKeys.Count; i++)
			{
				string crcValue = null;
				if (crcCache.TryGetValue(sortedCrcKeys[i], out crcValue))
				{
					concatHelper.Append(crcValue);
				}
				else
				{
					GLog.Warning("unable to find md5 key: ", sortedCrcKeys[i]);
				}
			}

			this.CalculatedGlobalDetailsCrc = Crypto.GenerateMD5(concatHelper.ToString());
		}

		/// <summary>
		/// The counter is incremented before the test. With MAX_RETRIES_BEFORE_ERROR at 5, failures
		/// one to five schedule a retry and the sixth resets the counter and exits with an error.
		/// </summary>
		private void Retry(string error, string description)
		{
			if (++this._singleDetailDownloadRetries > MAX_RETRIES_BEFORE_ERROR)
			{
				this._singleDetailDownloadRetries = 0;

				LogInternal("static data download retry, reason: " + (error ?? "null"));
				if (!string.IsNullOrEmpty(description))
				{
					GLog.Warning(error, description);
				}

				ExitWithError(HTTPRequest.ErrorType.DataError, error);
				return;
			}

			ScheduleRetry();
		}

		/// <summary>
		/// Same scheme for global-checksum mismatches, with its own counter.
		/// </summary>
		private void RetryAllDetails()
		{
			if (++this._allCrcDownloadRetries > MAX_RETRIES_BEFORE_ERROR)
			{
				this._allCrcDownloadRetries = 0;

				LogInternal("static data download retry, reason: error downloading all detailed static data");
				ExitWithError(HTTPRequest.ErrorType.DataError, "error downloading all detailed static data");
				return;
			}

			ScheduleRetry();
		}

		/// <summary>
		/// After one second, the check request is sent again on the dispatcher, which restarts
		/// verification from the first part.
		/// </summary>
		private void ScheduleRetry()
		{
			LogInternal("retrying static data download");

			GameMaster.Jobs.AddJob(Job.CreateDelayedSec(
				1, () => Dispatcher.InvokeAsync(this.RequestCheckStaticData), this));
		}

		/// <summary>
		/// Drops any pending download description and passes the HTTP code to NetworkSettings.
		/// </summary>
		private void ExecuteOnError(long httpCode)
		{
			this._info = null;

			NetworkSettings.ResetFromCdn(httpCode);
		}

		private static void LogServerRequest(IWebRequest webRequest)
		{
			Log.ServerRequest(webRequest.Uri, HTTPRequest.GetRequestHeaders(webRequest), null, true);
		}

		private static void LogServerResponse(IWebRequest webRequest)
		{
			Log.ServerResponse(webRequest.Uri, webRequest.Error, webRequest.ResponseCode);
		}

		/// <summary>
		/// Takes the pending DownloadInfo and clears it, so each description is used at most once.
		/// It picks a URL, sends a GET and classifies the result. Transport errors, bad responses
		/// and checksum mismatches all go through Retry, and only a body whose MD5 equals the
		/// expected value reaches OnSave.
		/// </summary>
		private IEnumerator DownloadStaticDataFile()
		{
			if (this._info == null)
			{
				LogInternal("no info for static data download");
				ExitWithError(HTTPRequest.ErrorType.DataError, "no info for static data download");
				yield break;
			}

			string uri               = this._info.Uri;
			string expectedCrc       = this._info.ExpectedCRC;
			GameStaticData.DownloadInfo.SaveDataDelegate onSave = this._info.OnSave;
			this._info               = null;

			bool mismatchFixApplied = false;

			// After a checksum mismatch on the previous attempt, this attempt uses the worker URL
			// when the flag allows, or else the CDN URL with a random parameter. The mismatch flag
			// is cleared below, so the change applies to one attempt only.
			string url;
			if (this._staticDataMismatch && GameMaster.Flags.UseWorkerOnStaticDataMismatch)
			{
				url = NetworkSettings.GetWorkerURL() + uri + HTTPProtocol.GenerateRandomUrlParam();
				mismatchFixApplied = true;
			}
			else
			{
				this._cdnResolver.ResolveCdn();
				// The coroutine yields frame by frame until the CDN is resolved.
				while (!this._cdnResolver.IsCdnResolved)
				{
					yield return null;
				}

				string cdnUrl = this._cdnResolver.GetCdn();
				this._cdnResolver.Setup(cdnUrl);
				url = cdnUrl + uri;

				if (this._staticDataMismatch)
				{
					url += HTTPProtocol.GenerateRandomUrlParam();
					mismatchFixApplied = true;
				}
			}

			this._staticDataMismatch = false;

			using (IWebRequest webWebRequest = WebRequestFactory.Default.Create(WebRequestMethod.GET, url))
			{
				LogInternal("downloading: " + webWebRequest.Uri);

				this.IsDownloading = true;
				GameStaticData.LogServerRequest(webWebRequest);
				yield return webWebRequest.Send().GetYielder();
				this.IsDownloading         = false;

				GameStaticData.LogServerResponse(webWebRequest);

				long httpCode = webWebRequest.ResponseCode;
				// A failure reported with code 0 or 409 counts as a communication error; together
				// with negative codes and 408 it retries without inspecting the body.
				bool communicationError = webWebRequest.HasFailed && (httpCode == 0 || httpCode == 409);
				Log.Message(MessageType.Debug, "http code: ", httpCode, " isDone: " + webWebRequest.IsDone + " hasFailed: " + webWebRequest.HasFailed);

				if (communicationError || httpCode < 0 || httpCode == 408)
				{
					this.LastResponseInfo = new HTTPResponseInfo(httpCode, webWebRequest.Error);

					this.ExecuteOnError(httpCode);
					this.Retry(webWebRequest.Error, null);
					yield break;
				}

				// This covers any other failure, such as a 404, or a 200 with an empty body.
				if (webWebRequest.HasFailed || !string.IsNullOrEmpty(webWebRequest.Error) ||
					(httpCode != 0 && httpCode != 200) || string.IsNullOrEmpty(webWebRequest.GetDownloadedText()))
				{
					this.LastResponseInfo = new HTTPResponseInfo(httpCode, webWebRequest.Error);

					this.ExecuteOnError(httpCode);
					this.Retry(webWebRequest.Error, null);
					yield break;
				}

				string downloadedText = webWebRequest.GetDownloadedText();
				string downloadedCRC = Crypto.GenerateMD5(downloadedText);

				if (downloadedCRC == expectedCrc)
				{
					if (mismatchFixApplied)
					{
						GLog.Stat(GameMaster.Flags.UseWorkerOnStaticDataMismatch ? "download from worker fixed static data crc mismatch" : "rand param fixed static data crc mismatch");
					}

					LogInternal(string.Format("downloaded crc is correct {0} for key {1}", downloadedCRC, uri));

					Log.Message(MessageType.Info, "static data downloaded: size = ", downloadedText.Length);

					onSave(downloadedText, downloadedCRC);
					this.LastResponseInfo = new HTTPResponseInfo(httpCode, null);
				}
				else
				{
					Dictionary<string, object> config;
					bool canDeserialize = JsonHelper.TryDeserialize<Dictionary<string, object>>(downloadedText, out config);

					LogInternal(string.Format("data corrupted\nhttp code: {0}\ncrc match: {1}\nproper json: {2}\nserver crc:{3}\ndownloaded crc: {4}\nurl: {5}", httpCode, false, canDeserialize, expectedCrc, downloadedCRC, webWebRequest.Uri));

					string error;
					string description = null;
					// A 200 whose body is valid JSON but hashes differently sets
					// _staticDataMismatch, so the next attempt changes its URL as described above.
					if (httpCode == 200)
					{
						if (!canDeserialize)
						{
							error = "cannot deserialize static data";
							this.LastResponseInfo = new HTTPResponseInfo(httpCode, error);
						}
						else
						{
							error = "static data crc mismatch";
							this.LastResponseInfo = new HTTPResponseInfo(httpCode, error);
							description = string.Format("server crc: {0}\ndownloaded crc: {1}\nurl: {2}\n------------ static data logs start ------------\n{3}\n------------ static data logs end ------------\ndownloaded data: \n{4}", expectedCrc, downloadedCRC, webWebRequest.Uri, GetLogs(), downloadedText);

							this._staticDataMismatch = true;
						}
					}
					else
					{
						error = "static data download error";
						this.LastResponseInfo = new HTTPResponseInfo(httpCode, error);
					}

					this.ExecuteOnError(httpCode);
					this.Retry(error, description);
				}
			}
		}

		/// <summary>
		/// Clearing _onFinish means Finish never runs after this error; the user sees an empty
		/// screen and an alert that reloads the game.
		/// </summary>
		private void ExitWithError(HTTPRequest.ErrorType errorType, string message)
		{
			this._onFinish = null;
			Log.Message(MessageType.Warning, "static data error: ", message);

			GameMaster.Switcher.ShowScreen(SceneSwitcher.GameplayScreen.Empty);
			NetworkManager.ShowAlertAndReload(errorType, message);
		}

		/// <summary>
		/// Returns false after showing a reload alert when any cached file was corrupt. Otherwise
		/// the data root is cleared and refilled with the parsed parts under the "data" key, and
		/// the same parts are interpreted.
		/// </summary>
		public bool LoadStoredData()
		{
			GameMaster.Resources.Setup(NetworkSettings.GetCdnURL(), Device.PlaformGraphicName);

			Flows.GetStartupProfiler().SetMilestone("static_data - revertable holder clean all");
			RevertableHolder.CleanAll();

			Flows.GetStartupProfiler().SetMilestone("static_data - getting content");
			this.LoadSavedContent();

			if (this._dataCorrupted)
			{
				NetworkManager.ShowAlertAndReload(
					Lexicon.GetByTextTag("T_STATIC_DATA_CORRUPTED_TITLE"),
					Lexicon.GetByTextTag("I_STATIC_DATA_CORRUPTED_MSG"),
					Lexicon.GetByTextTag("B_RELOAD"));
				return false;
			}

			Dictionary<string, object> deserialized = this._deserialized;
			if (deserialized != null)
			{
				Flows.GetStartupProfiler().SetMilestone("static_data - clean data entity");

				this._dataRoot.Instance.RemoveSelf();
				Flows.GetStartupProfiler().SetMilestone("static_data - updating data entity");
				this._dataRoot.Instance.Update(new Dictionary<string, object> { { "data", deserialized } });

				Flows.GetStartupProfiler().SetMilestone("static_data - interpreting data - start");
				GameMaster.Network.GetResponseInterpretter().InterpretData(deserialized);
				Flows.GetStartupProfiler().SetMilestone("static_data - interpreting data - end");
			}

			Flows.GetStartupProfiler().SetMilestone("static_data - loaded");
			return true;
		}

		/// <summary>
		/// Starts a download for the first server-listed part whose stored checksum is missing or
		/// different, then returns. The save callback calls this method again, so parts are fetched
		/// one by one. The URL template gets "_crc_" and "_key_" replaced; for example
		/// ".../_key_/_crc_" with key "items" and crc "ab" becomes ".../items/ab".
		/// </summary>
		private void VerifyDetailedData()
		{
			LogInternal("verify detailed data");

			foreach (KeyValuePair<string, string> kvp in this._crcDetails.Each())
			{
				string key = kvp.Key;
				string crc = kvp.Value;

				string storedCrc;
				if (this._crcKeys.TryGetValue(key, out storedCrc) && storedCrc == crc)
				{
					continue;
				}

				Log.Message(MessageType.Info, "download static data part: ", key);

				string fullDataUrl = this._uriDetails.Replace("_crc_", kvp.Value).Replace("_key_", key);

				this._info = new DownloadInfo
				{
					Uri = fullDataUrl, ExpectedCRC = crc, OnSave = (content, contentCrc) =>
					{
						LogInternal("updating static data part: " + key);

						// Only a part whose checksum matches is cached, and only when it is
						// stored is the per-file retry counter reset.
						if (crc == contentCrc)
						{
							CacheDetailedData(key, crc, content);
							string cachedCrc;
							if (!this._crcKeys.TryGetValue(key, out cachedCrc) || cachedCrc != crc)
							{
								// CacheDetailedData failed silently, so the part counts as a
								// failed attempt.
								Retry("static data part could not be stored", null);
								return;
							}
							this._singleDetailDownloadRetries = 0;
						}
						else
						{
							GLog.Warning("trying to store data with wrong crc");
							LogInternal("trying to store data with wrong crc");
						}

						// Re-entering verification picks the next mismatched part, or the same
						// part if it is still missing.
						VerifyDetailedData();
					}
				};

				// During a reload no download starts, and the return below leaves the check
				// unfinished.
				if (!NetworkManager.IsReloading)
				{
					CoroutineRunner.Run(this.DownloadStaticDataFile());
				}

				return;
			}

			// Every listed part matches. Keys are collected first and removed afterwards, because
			// a dictionary cannot change while it is being enumerated.
			LogInternal("all static data details match");

			HashSet<string> crcDetailsGlobalBuffer = new HashSet<string>();
			crcDetailsGlobalBuffer.Clear();
			foreach (KeyValuePair<string, string> kvp in this._crcKeys.Each())
			{
				if (!this._crcDetails.ContainsKey(kvp.Key))
				{
					crcDetailsGlobalBuffer.Add(kvp.Key);
				}
			}

			foreach (string key in crcDetailsGlobalBuffer.Each())
			{
				this._crcKeys.Remove(key);
				this._crcCache.ModifyInPlace(stored => { stored.Remove(key); });
			}

			this._settings.Store();

			RecalculateGlobalDetailsCRC();

			crcDetailsGlobalBuffer.Clear();
			foreach (KeyValuePair<string, object> kvp in this._deserialized.Each())
			{
				if (!this._crcDetails.ContainsKey(kvp.Key))
				{
					crcDetailsGlobalBuffer.Add(kvp.Key);
				}
			}

			foreach (string key in crcDetailsGlobalBuffer.Each())
			{
				this._deserialized.Remove(key);
				FileStorage.Default.RemoveFile(System.IO.Path.Combine(DATA_DIR, key));
			}

			// A global mismatch rehashes every file and restarts the whole check under the
			// all-details retry cap; a match clears IsUpdateRequired and finishes.
			if (!string.IsNullOrEmpty(this._serverCRCDetailsGlobal) && this._serverCRCDetailsGlobal != this.CalculatedGlobalDetailsCrc)
			{
				GLog.Warning("crc global details is different", "\nlocal  : ", this.CalculatedGlobalDetailsCrc, "\nserver : ", this._serverCRCDetailsGlobal, "\n------------ static data logs start ------------\n", GetLogs(), "\n------------ static data logs end ------------");
				LogInternal(string.Format("crc global details is different\nlocal  : {0}\nserver : {1}", this.CalculatedGlobalDetailsCrc, this._serverCRCDetailsGlobal));

				this.RecalculateAllDetailedCRC();
				this.RetryAllDetails();
			}
			else
			{
				LogInternal("global details crc match: " + this.CalculatedGlobalDetailsCrc);
				this.IsUpdateRequired = false;

				this.Finish();
			}
		}

		/// <summary>
		/// Only records the server value and flags an update; it does not start a download.
		/// </summary>
		public void UpdateCRCDetailsGlobal(string crc)
		{
			if (this.CalculatedGlobalDetailsCrc != crc)
			{
				this.IsUpdateRequired = true;
			}

			this._serverCRCDetailsGlobal = crc;
		}

		private const float  RETRY_DELAY_SEC           = 1f;
		private const int    MAX_RETRIES_BEFORE_ERROR  = 5;

		/// <summary>
		/// Describes the single pending download: where to fetch it, the checksum it must have and
		/// what to do with the body.
		/// </summary>
		private class DownloadInfo
		{
			public          string                              Uri;
			public          SaveDataDelegate                    OnSave;
			public          string                              ExpectedCRC;

			public delegate void SaveDataDelegate               (string content, string contentCrc);
		}

		public bool ForceStaticDataUpdate = false;

		private const string DATA_DIR = "static_data";

		private readonly StoredSettings _settings = StoredSettings.Custom("sd_crc_cache");

		/// <summary>
		/// Parsed JSON for each part, keyed by file name.
		/// </summary>
		private readonly Dictionary<string, object> _deserialized = new Dictionary<string, object>();

		private readonly Setting<Dictionary<string, string>>    	_crcCache;
		private readonly ICdnResolver      _cdnResolver;

		private          Action                                  _onFinish;

		/// <summary>
		/// In-memory checksums of the parts that count as present locally.
		/// </summary>
		private			Dictionary<string, string> _crcKeys = new Dictionary<string, string>();
		/// <summary>
		/// Per-part checksums from the server; this is what VerifyDetailedData walks.
		/// </summary>
		private           Dictionary<string, string> _crcDetails = new Dictionary<string, string>();

		private           int                                     _singleDetailDownloadRetries;
		private           int                                     _allCrcDownloadRetries;
		private    readonly IDataRoot                              _dataRoot;
		private           string                                  _serverCRCDetailsGlobal;

		private			  bool _isUpdateRequired;

		/// <summary>
		/// Set by a checksum mismatch on a 200 response and consumed by the next download attempt.
		/// </summary>
		private           bool                                    _staticDataMismatch;

		private    readonly StringBuilder                         _logs = new StringBuilder();

		private           DownloadInfo                            _info;

		private           string                                 _uriDetails;

		private           bool                                   _dataCorrupted;
	}
}
