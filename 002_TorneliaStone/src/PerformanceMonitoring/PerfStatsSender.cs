using System;
using System.Diagnostics;
using Tornelia.Stone.Network;
using Tornelia.Stone.Resources;

namespace Tornelia.Stone.PerformanceMonitoring
{
	/// <summary>
	/// Every <see cref="Config.SendDelaySec"/> seconds saves what the logger holds and posts the
	/// oldest saved stats file to the stats url, one file at a time; a file is removed once the
	/// server took it. After <see cref="Config.MaxSendFailsToStopSending"/> failures in a row the
	/// sender stops for the rest of the session. A file without the header line is malformed and
	/// is removed when RemoveFileOnFormatError is set.
	/// </summary>
	internal class PerfStatsSender : IPerfStatsSender
	{
		public class Config
		{
			public bool Enabled;
			public string OutputPath;
			public FileStorage FileStorage;
			public int SendDelaySec = 10;
			public IWebRequestFactory RequestFactory;
			public Func<string> GetUrl;
			public int MaxSendFailsToStopSending = 10;
			public ITraceLogger Logger;
			public string DeviceID;
			public bool RemoveFileOnFormatError = true;
		}

		private readonly Config _config;
		private readonly Stopwatch _sinceLastSend = Stopwatch.StartNew();
		private IWebRequest _request;
		private string _sendingFile;
		private int _failsInRow;
		private long _sessionId;

		public int SentFiles { get; private set; }

		public bool IsStopped
		{
			get { return _failsInRow >= _config.MaxSendFailsToStopSending; }
		}

		public PerfStatsSender(Config config)
		{
			_config = config;
			if (_config.FileStorage == null)
				_config.FileStorage = FileStorage.Default;
		}

		public void SetCurrentSession(long sessionId)
		{
			_sessionId = sessionId;
		}

		public void Tick()
		{
			if (!_config.Enabled || IsStopped)
				return;

			if (_request != null)
			{
				if (_request.IsDone)
					FinishSending();
				return;
			}

			if (_sinceLastSend.Elapsed.TotalSeconds < _config.SendDelaySec)
				return;
			_sinceLastSend.Restart();
			StartSending();
		}

		private void StartSending()
		{
			var url = _config.GetUrl?.Invoke();
			if (string.IsNullOrEmpty(url) || _config.Logger == null)
				return;

			_config.Logger.ForceSave();
			var files = _config.Logger.GetSavedFiles();
			if (files.Count == 0)
				return;

			var file = files[0];
			var content = _config.FileStorage.LoadText(file);
			if (string.IsNullOrEmpty(content) || !content.StartsWith("{"))
			{
				GLog.Warning("Malformed stats file", file);
				if (_config.RemoveFileOnFormatError)
					_config.FileStorage.RemoveFile(file);
				return;
			}

			var form = new StoneWWWForm();
			form.AddField("device_id", _config.DeviceID ?? string.Empty);
			form.AddField("session", _sessionId);
			form.AddField("stats", content);
			_sendingFile = file;
			_request = _config.RequestFactory.Create(WebRequestMethod.Post, url, form);
			_request.Send();
		}

		private void FinishSending()
		{
			var request = _request;
			_request = null;
			if (request.HasFailed)
			{
				_failsInRow++;
				GLog.Info("Sending stats failed (" + _failsInRow + " in a row): " + request.Error);
			}
			else
			{
				_failsInRow = 0;
				SentFiles++;
				_config.FileStorage.RemoveFile(_sendingFile);
			}
			request.Dispose();
			_sendingFile = null;
		}
	}
}
