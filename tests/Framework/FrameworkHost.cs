using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tornelia.Stone;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Threading;
using UnityEngine;
using Xunit;

namespace GameTests.Framework
{
	[CollectionDefinition("Framework", DisableParallelization = true)]
	public class FrameworkCollection
	{
	}

	/// <summary>
	/// What the program's start-up does for the framework, once per test run: storage under a
	/// folder of this run, the log with sinks the tests read, the main thread named. Each test
	/// then starts the engine's scene afresh and pumps frames the way GameMaster.Update does.
	/// </summary>
	public static class FrameworkHost
	{
		public static readonly List<string> Infos = new List<string>();
		public static readonly List<string> Warnings = new List<string>();
		public static readonly List<string> Errors = new List<string>();
		public static readonly List<string> ErrorLogged = new List<string>();
		public static readonly List<string> Stats = new List<string>();
		public static bool Verbose;

		private static bool _started;

		public static void Start()
		{
			if (!_started)
			{
				_started = true;
				FileStorage.Initialize(Path.Combine(Path.GetTempPath(), "framework_tests_" + Guid.NewGuid().ToString("N")));
			}

			GLog.Initialize(new GLog.Config
			{
				ErrorLogger = (message, storeLogs) => Add(ErrorLogged, message),
				StatLogger = (message, withLogs) => Add(Stats, message),
				IsVerboseMode = () => Verbose,
				LogInfo = m => Add(Infos, m.ToString()),
				LogWarning = m => Add(Warnings, m.ToString()),
				LogError = m => Add(Errors, m.ToString()),
				MaxServerResponseMessage = 10000
			});

			Dispatcher.InitializeOnMainThread();
			EngineLoop.Reset();
			EngineLoop.FrameTime = 0.02f;
			Verbose = false;
			lock (Infos)
			{
				Infos.Clear();
				Warnings.Clear();
				Errors.Clear();
				ErrorLogged.Clear();
				Stats.Clear();
			}
		}

		private static void Add(List<string> list, string message)
		{
			lock (Infos)
				list.Add(message);
		}

		public static bool Logged(List<string> list, string part)
		{
			lock (Infos)
				return list.Exists(m => m.Contains(part));
		}

		/// <summary>
		/// One frame as the game runs it: queued main-thread work, the engine's frame, the
		/// resources tick. Worker threads get a moment between frames.
		/// </summary>
		public static bool PumpUntil(Func<bool> condition, int maxFrames = 1500, ResourcesManager resources = null)
		{
			for (int i = 0; i < maxFrames; i++)
			{
				if (condition())
					return true;
				Dispatcher.TickOnMainThread();
				EngineLoop.RunFrame();
				resources?.Tick();
				Thread.Sleep(2);
			}
			return condition();
		}
	}

	/// <summary>
	/// A small HTTP server on 127.0.0.1 (free port) answering from a handler the test gives:
	/// path and body in, status and bytes out.
	/// </summary>
	public sealed class TestHttpServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly Func<string, byte[], KeyValuePair<int, byte[]>> _handler;
		public readonly List<string> Requests = new List<string>();

		public string Root { get; }

		public TestHttpServer(Func<string, byte[], KeyValuePair<int, byte[]>> handler)
		{
			_handler = handler;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			var port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Root = "http://127.0.0.1:" + port + "/";
			_listener.Prefixes.Add(Root);
			_listener.Start();
			new Thread(Serve) { IsBackground = true }.Start();
		}

		public static KeyValuePair<int, byte[]> Answer(int status, byte[] body)
		{
			return new KeyValuePair<int, byte[]>(status, body);
		}

		public static KeyValuePair<int, byte[]> Answer(int status, string body)
		{
			return Answer(status, Encoding.UTF8.GetBytes(body));
		}

		private void Serve()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch
				{
					return;
				}

				try
				{
					var body = new MemoryStream();
					context.Request.InputStream.CopyTo(body);
					var path = context.Request.Url.AbsolutePath;
					lock (Requests)
						Requests.Add(path);
					var answer = _handler(path, body.ToArray());
					context.Response.StatusCode = answer.Key;
					context.Response.ContentLength64 = answer.Value.Length;
					context.Response.OutputStream.Write(answer.Value, 0, answer.Value.Length);
					context.Response.Close();
				}
				catch (Exception e) when (e is InvalidOperationException || e is HttpListenerException || e is IOException)
				{
					// The test closed the server, or the client went away, while the request was answered.
				}
			}
		}

		public int Count(string path)
		{
			lock (Requests)
				return Requests.FindAll(r => r == path).Count;
		}

		public void Dispose()
		{
			_listener.Close();
		}
	}
}
