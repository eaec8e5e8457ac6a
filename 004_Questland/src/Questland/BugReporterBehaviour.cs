/*
 * Runs the in-game bug reporter: it writes queued log lines to a numbered file on a background
 * thread, and on a double click it captures a screenshot and opens a form. Log() is the static
 * entry point that feeds the queue. On exit, OnApplicationQuit wakes the writer thread so it
 * flushes and closes the file. The form's send action gathers the current or all stored logs,
 * optional battle data, device details and the screenshot into one network request. It then resets
 * the form.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Resources;
using Tornelia.Stone.Utils;
using TMPro;
using UnityEngine;
using Time = UnityEngine.Time;
using UnityEngine.UI;
using Tornelia.Stone;

namespace Questland
{
    public class BugReporterBehaviour : MonoBehaviour
    {
        [SerializeField]
        private GameObject _popup;
        
        [SerializeField]
        private TMP_InputField _name;
        
        [SerializeField]
        private TMP_InputField _title;
        
        [SerializeField]
        private TMP_InputField _description;

        [SerializeField]
        private RawImage _screenshot;

        [SerializeField]
        private GameObject _includeBattleTick;

        [SerializeField]
        private GameObject _includeOldLogsTick;

        /// <summary>
        /// The screenshot is written under this name and read back from the persistent data folder.
        /// </summary>
        private const string SCREEN_FILE_NAME = "screenshot.png";
        private const string LOGS_DIRECTORY = "devLogs";
        /// <summary>
        /// Upper bound on files left in devLogs once the new log is created, counting the new one.
        /// </summary>
        private const int LOGS_TO_STORE = 5;

        private static         BugReporterBehaviour  _instance;
        /// <summary>
        /// Filled by Log from any thread and drained only by the IO thread, so message order is
        /// kept without locks.
        /// </summary>
        private readonly       ConcurrentQueue<string> _logsQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Only OnApplicationQuit signals this. Otherwise the IO thread wakes on its one-second
        /// timeout.
        /// </summary>
        private readonly       AutoResetEvent        _reporterIoThreadEvent = new AutoResetEvent(false);

        private Thread _reporterIoThread;
        
        /// <summary>
        /// Real time of the first click of a possible double click; 0 means no pending click.
        /// </summary>
        private float _firstClickTime;
        private const float MAX_DELAY = 1f;

        private bool _isSendingInfo;
        private bool _isApplicationExiting;

        private StoredSettings _settings;
        private Setting<string> _savedName;

        /// <summary>
        /// Set by the IO thread once its file is open. It stays null if log numbering failed, and
        /// OnClickSend then reports that the path is empty.
        /// </summary>
        private string _logFilePath;

        /// <summary>
        /// Startup: register the static instance so Log can reach it, load the saved reporter name,
        /// and start the single IO thread. DontDestroyOnLoad keeps this object, and so the thread
        /// and its open file, alive across scene loads.
        /// </summary>
        private void Awake()
        {
            _instance = this;
            _settings = StoredSettings.Custom("bug_reporter");
            _savedName = new Setting<string>(_settings, "name");

            // Battle data is opt-in: its tick starts off and is toggled by IncludeBattleTick.
            _includeBattleTick.Deactivate();
            
            DontDestroyOnLoad(gameObject);

            _reporterIoThread = new Thread(ReporterThreadMethod);
            _reporterIoThread.Name = "Bug Reporter IO";
            _reporterIoThread.Start();
        }

        /// <summary>
        /// Body of the IO thread. If the next log number cannot be worked out, the thread ends
        /// without opening any file. Any exception in the write loop ends the thread after a
        /// warning.
        /// </summary>
        private void ReporterThreadMethod()
        {
            int logNumber;
            try
            {
                logNumber = RemoveOldLogs();
            }
            catch (Exception e)
            {
                GLog.Stat($"Could not save log: Could not determine next file log number '{e.Message}'", e);
                return;
            }

            try
            {
                SaveToFileLoop(logNumber);
            }
            catch (Exception e)
            {
                GLog.Warning("Exception in BugReporter IO Thread", e);
            }
        }

        /// <summary>
        /// Creates devLogs/&lt;number&gt; and keeps it open for the whole session. Each pass waits
        /// up to one second, writes every queued line, then flushes, so a reader sees text up to
        /// the last flush. FileShare.ReadWrite|Delete lets OnClickSend read this file while it is
        /// open. It also lets the pruning in a later session remove it. The loop exits only after a
        /// pass that sees _isApplicationExiting, so lines queued before the quit signal are still
        /// written.
        /// </summary>
        private void SaveToFileLoop(int logNumer)
        {
            string logName = Path.Combine(LOGS_DIRECTORY, logNumer.ToString());
            string logPath = FileStorage.Default.GetAbsolutePath(logName);
            _logFilePath = logPath;

            GLog.Info("Saving log to file '" +  logPath + "'");
            
            Directory.CreateDirectory(Path.GetDirectoryName(logPath));
            using (FileStream fileStream = File.Open(logPath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete))
            {
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    // Flushing by hand once per batch, not per line, keeps disk writes to about
                    // one per second.
                    writer.AutoFlush = false;
                    writer.WriteLine("QUESTLAND LOG " + DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString());
                    writer.Flush();
                    while (true)
                    {
                        _reporterIoThreadEvent.WaitOne(1000);
                        while (_logsQueue.TryDequeue(out string log))
                        {
                            writer.WriteLine(log);
                        }

                        writer.Flush();
                        if (_isApplicationExiting)
                            return;
                    }
                }
            }
        }

        /// <summary>
        /// Only entries whose names parse as integers count as logs; they are sorted numerically
        /// and the oldest are removed to make room for the new one. Example: with logs 3..9 (7
        /// files), 7 - 5 + 1 = 3 deletions remove 3, 4 and 5, and the new log is 10, leaving five
        /// files. A failed delete is logged and skipped. The new number is still based on the
        /// highest existing number, even if that file was deleted. With no logs, numbering starts
        /// at 1.
        /// </summary>
        private int RemoveOldLogs()
        {
            HashSet<string> logsFiles = new HashSet<string>(FileStorage.Default.GetFilesForDirectory(LOGS_DIRECTORY));
            int[] existingLogs = logsFiles.Where(x => int.TryParse(x, out _))
                                          .Select(int.Parse)
                                          .OrderBy(x => x)
                                          .ToArray();

            int logsToDelete = (existingLogs.Length - LOGS_TO_STORE) + 1;
            int deletedFilecounter = 0;

            if (logsToDelete > 0)
            {
                for (int i = 0; i < logsToDelete; i++)
                {
                    int logNumber = existingLogs[i];
                    string path = Path.Combine(LOGS_DIRECTORY, logNumber.ToString());

                    try
                    {
                        if (FileStorage.Default.RemoveFile(path))
                        {
                            deletedFilecounter++;
                        }
                        else
                        {
                            GLog.Stat($"Could not delete log file '{path}'");
                        }
                    }
                    catch (Exception e)
                    {
                        GLog.Stat($"Could not delete log file '{path}': {e.Message}");
                        continue;
                    }
                }
            }

            GLog.Info($"Deleted {deletedFilecounter} old log files.");

            int newLogNumber = 1;
            if (existingLogs.Length > 0)
            {
                newLogNumber = existingLogs.Max() + 1;
            }

            return newLogNumber;
        }

        /// <summary>
        /// The flag is set before the final message is queued and the thread is woken. The woken
        /// pass then writes "APP EXITING", flushes and returns.
        /// </summary>
        private void OnApplicationQuit()
        {
            _isApplicationExiting = true;

            Log("APP EXITING");

            _reporterIoThreadEvent.Set();
        }

        /// <summary>
        /// Messages logged before Awake, or when the message is null or empty, are dropped without
        /// notice.
        /// </summary>
        public static void Log(string message)
        {
            if (_instance == null || string.IsNullOrEmpty(message))
            {
                return;
            }

            _instance._logsQueue.Enqueue(message);
        }

        /// <summary>
        /// Needs two clicks within MAX_DELAY seconds. Example: a click at 10.0 s is stored; a click
        /// at 10.6 s gives 0.6 ≤ 1 and starts a capture; a second click at 11.5 s instead gives 1.5
        /// &gt; 1 and only restarts the pair. _isSendingInfo blocks new captures until Reset.
        /// </summary>
        public void OnClickReport()
        {
            if(_isSendingInfo)
                return;

            float time = Time.realtimeSinceStartup;
            if (time - _firstClickTime > MAX_DELAY)
            {
                _firstClickTime = time;
                return;
            }

            _isSendingInfo = true;
            
            string screenshotPath = GetScreenshotPath();
            // The old file must go first. Otherwise WaitForScreenshot's existence check would
            // succeed at once on the previous screenshot.
            if (File.Exists(screenshotPath))
            {
                File.Delete(screenshotPath);
            }

            GLog.Info("requresting for screenshot, path: ", screenshotPath);
            // In the editor the full path is passed; elsewhere only the file name is passed to
            // ScreenCapture.
            string screenshotFile = Application.isEditor ? GetScreenshotPath() : SCREEN_FILE_NAME;
            ScreenCapture.CaptureScreenshot(screenshotFile);

            StartCoroutine(WaitForScreenshot());
        }

        private static string GetScreenshotPath()
        {
            string directory = FileStorage.Default.PersistentDataPath;
            return Path.Combine(directory, SCREEN_FILE_NAME);
        }
        
        /// <summary>
        /// Polls once per frame until the capture file appears. It then loads it into a texture
        /// (LoadImage resizes the texture to the image), and scales the preview so its width is
        /// about 200 units. For example, 1920 pixels gives a scale of about 0.104. Only then is the
        /// form shown, with the last saved name filled in.
        /// </summary>
        private IEnumerator WaitForScreenshot()
        {
            while (!File.Exists(GetScreenshotPath()))
                yield return null;

            Texture2D texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
            byte[] fileData = File.ReadAllBytes(GetScreenshotPath());
            texture.LoadImage(fileData);
            
            _screenshot.texture = texture;
            _screenshot.SetNativeSize();

            float scale = 200f / _screenshot.texture.width;
            _screenshot.rectTransform.localScale = new Vector3(scale, scale, 1);

            GLog.Info("screenshot created");
            
            _popup.Activate();
            _name.text = _savedName.Get();
        }

        /// <summary>
        /// Title is checked before name, so an empty form shows only the title alert. The name is
        /// stored for the next report before the request is built.
        /// </summary>
        public void OnClickSend()
        {
            if (string.IsNullOrEmpty(_title.text))
            {
                AlertManager.Instance.ShowUntranslatedAlert("TITLE REQUIRED");
                return;
            }
            
            if (string.IsNullOrEmpty(_name.text))
            {
                AlertManager.Instance.ShowUntranslatedAlert("NAME REQUIRED");
                return;
            }
            
            _savedName.Set(_name.text);
            
            string title = _title.text;
            string description = GenerateDescription();
            // Each tick's active state stands for its checkbox value.
            bool allLogs = _includeOldLogsTick.gameObject.activeSelf;
            
            StringBuilder logs = new StringBuilder();
            if (allLogs)
            {
                // Names are ordered as text, not as numbers. Every file is included, and a file
                // that cannot be read adds its exception text in its place.
                IOrderedEnumerable<string> logsFiles = FileStorage.Default.GetFilesForDirectory(LOGS_DIRECTORY).OrderByDescending(x => x);
                foreach (string log in logsFiles)
                {
                    try
                    {
                        string path = FileStorage.Default.GetAbsolutePath(Path.Combine(LOGS_DIRECTORY, log));
                        // Shared read and write access is needed because the IO thread keeps the
                        // current log open for writing.
                        using (FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                        {
                            using (StreamReader reader = new StreamReader(fileStream))
                            {
                                logs.AppendLine("----------------------- NEXT LOG -----------------------");
                                logs.AppendLine(reader.ReadToEnd());
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        logs.AppendLine("Exception while reading log: \n" + e);
                        continue;
                    }
                }
            }
            else if (_logFilePath != null)
            {
                try
                {
                    using (FileStream fileStream = File.Open(_logFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                    {
                        using (StreamReader reader = new StreamReader(fileStream))
                        {
                            logs.AppendLine(reader.ReadToEnd());
                        }
                    }
                }
                catch (Exception e)
                {
                    logs.AppendLine("Exception while reading log: \n" + e);
                }
            }
            else
            {
                logs.AppendLine("Logs file path is empty");
            }
            
            if (_includeBattleTick.activeSelf)
            {
                // During a live battle, moves are generated from the current battle data.
                // Otherwise the saved last_battle.json replay is added if it exists.
                if (GameMaster.World != null && GameMaster.World.CurrentBattleInfo != null && GameMaster.Switcher.GetCurrentPanel() is QLBattleBehaviour)
                {
                    BattlePlayerLog.GenerateBattleInfoMoves(GameMaster.World.CurrentBattleInfo);
                    logs.AppendLine("\nDURING BATTLE:\n" + BattlePlayerLog.GetBattleInfoDebug(GameMaster.World.CurrentBattleInfo));
                }
                else
                {
                    string battleInfoPath = BattlePlayerLog.FullReplayFilePath("last_battle.json");
                    if (FileStorage.Default.FileExistsRelativePath(battleInfoPath))
                    {
                        string info = FileStorage.Default.LoadText(battleInfoPath, true, true);
                        logs.AppendLine("\nLAST BATTLE:\n" + info);
                    }
                }
            }

            // The screenshot is optional; the request gets null when the file is gone.
            byte[] screenshot = null;
            string screenshotPath = GetScreenshotPath();
            if (File.Exists(screenshotPath))
            {
                screenshot = File.ReadAllBytes(screenshotPath);
            }

            ClientReportBugRequest request = new ClientReportBugRequest(title, description, logs.ToString(), screenshot);
            // The callback only shows a thank-you on success. Failures are not reported here.
            GameMaster.Network.SendRequest(request, (ClientReportBugRequest r) =>
            {
                if (r.IsSucces())
                {
                    AlertManager.Instance.ShowUntranslatedAlert("BUG REPORTED, THANKS!!!");
                }
            }, false, true);

            // The form is cleared right after sending, without waiting for the response.
            Reset();
        }

        public void IncludeBattleTick()
        {
            _includeBattleTick.ChangeActive(!_includeBattleTick.activeSelf);
        }

        public void IncludeOldLogsTick()
        {
            _includeOldLogsTick.ChangeActive(!_includeOldLogsTick.activeSelf);
        }

        /// <summary>
        /// Builds the header of the description text. The hero name line appears only when both
        /// World and Hero exist; the user's own text comes last.
        /// </summary>
        private string GenerateDescription()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("user name: " + _name.text);
            sb.AppendLine("hero id: " + GameplaySettings.LastHeroID.Get());
            if (GameMaster.World != null && GameMaster.Hero != null)
                sb.AppendLine("hero name: " + GameMaster.Hero.Stats.Name);
            sb.AppendLine("version: " + GameMaster.BundleVersion);
            sb.AppendLine("device: " + SystemInfo.deviceModel);
            sb.AppendLine("os: " + SystemInfo.operatingSystem);
            sb.AppendLine("server: " + GameplaySettings.StoredServerType.Get());
            sb.AppendLine("region: " + GameplaySettings.Region.Get());
            sb.AppendLine("description:");
            sb.AppendLine(_description.text);
            return sb.ToString();
        }

        public void OnClickCancel()
        {
            Reset();
        }

        /// <summary>
        /// Clears title and description but keeps the name. Resetting _firstClickTime means the
        /// next report again needs a fresh double click.
        /// </summary>
        private void Reset()
        {
            _title.text = string.Empty;
            _description.text = string.Empty;
            _popup.Deactivate();
            _isSendingInfo = false;
            _firstClickTime = 0;
        }
    }
}
