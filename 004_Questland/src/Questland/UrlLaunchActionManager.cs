/*
 * Maps path regexes to handlers and runs every handler whose regex matches a URI's absolute path.
 * Execute holds a lock on the dictionary for the whole dispatch. Register and unregister calls use
 * a non-blocking TryEnter, so a call made while another thread holds that lock is logged and
 * dropped, not queued.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Tornelia.Stone.Extensions;
using Tornelia.Stone.Threading;
using UnityEngine;
using Tornelia.Stone;

namespace Questland
{
    public class UrlLaunchActionManager
    {
        public delegate void ActionHandler(Uri uri, Match match);

        /// <summary>
        /// Regex does not override equality, so keys match by instance: unregistering needs the
        /// same Regex object that was registered.
        /// </summary>
        private readonly Dictionary<Regex, ActionHandler> _actions = new Dictionary<Regex, ActionHandler>();

        public Uri Url { get; set; }

        public void RegisterAction(Regex pathRegex, ActionHandler action)
        {
            if (pathRegex == null)
            {
                throw new ArgumentNullException("pathRegex");
            }

            if (action == null)
            {
                throw new ArgumentNullException("action");
            }

            // TryEnter without a timeout returns at once. A false result means the change is
            // discarded, not retried.
            if (!System.Threading.Monitor.TryEnter(_actions))
            {
                Log.Message(MessageType.Error, "Trying to register an action while actions are executed!");
                return;
            }

            _actions[pathRegex] = action;
            // Exit is reached only after a successful TryEnter, which keeps enters and exits
            // paired.
            System.Threading.Monitor.Exit(_actions);
        }

        public void UnregisterAction(Regex pathRegex)
        {
            if (pathRegex == null)
            {
                throw new ArgumentNullException("pathRegex");
            }

            if (!System.Threading.Monitor.TryEnter(_actions))
            {
                Log.Message(MessageType.Error, "Trying to unregister an action while actions are executed!");
                return;
            }

            if (_actions.ContainsKey(pathRegex))
            {
                _actions.Remove(pathRegex);
            }

            System.Threading.Monitor.Exit(_actions);
        }

        public void UnregisterAllActions()
        {
            if (!System.Threading.Monitor.TryEnter(_actions))
            {
                Log.Message(MessageType.Error, "Trying to unregister all actions while actions are executed!");
                return;
            }

            _actions.Clear();
            System.Threading.Monitor.Exit(_actions);
        }

        /// <summary>
        /// A null argument falls back to Url, and both null throw. Every matching handler runs, not
        /// just the first.
        /// </summary>
        public void Execute(Uri uri = null)
        {
            if (uri == null)
            {
                if (Url == null)
                {
                    throw new ArgumentNullException("uri");
                }

                uri = Url;
            }

            // AbsolutePath leaves out the query and fragment, so handlers must read those from the
            // uri they receive.
            var path = uri.AbsolutePath;

            lock (_actions)
            {
                foreach (var pair in _actions.Each())
                {
                    var match = pair.Key.Match(path);
                    if (!match.Success) continue;
                    // A throwing handler does not stop the rest. Its error is logged through
                    // Dispatcher.InvokeAsync, not inline.
                    try
                    {
                        pair.Value(uri, match);
                    }
                    catch (Exception error)
                    {
                        Dispatcher.InvokeAsync(() => GLog.Error(error.ToString()));
                    }
                }
            }
        }
    }
}
