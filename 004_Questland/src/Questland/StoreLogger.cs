/*
 * Buffers store transaction log lines in a lazily created singleton while the store logger flag is
 * on. It also remembers whether any line was an error or warning. SendStatIfContainingError either
 * discards the buffer or sends every line joined by CRLF as one stat, then clears the lines.
 */
using System.Collections.Generic;

namespace Questland
{
    public class StoreLogger
    {
        private static bool IsEnabled
        {
            get
            {
                return GameMaster.Flags.IsStoreLoggerEnabled;
            }
        }

        private static StoreLogger _logger;
        private static StoreLogger Instance
        {
            get
            {
                return _logger ?? ( _logger = new StoreLogger() );
            }
        }

        /// <summary>
        /// Stays true once set, because nothing in this class clears it, so every later
        /// SendStatIfContainingError call sends.
        /// </summary>
        private bool _isContainingError = false;
        private readonly List< string > _logs = new List< string >();

        public static void Log( string msg, bool errorOrWarning )
        {
            // While disabled, messages are dropped, not buffered for later.
            if ( !IsEnabled )
            {
                return;
            }

            if ( errorOrWarning )
            {
                Instance._isContainingError = true;
            }

            Instance._logs.Add( string.Format("Transactions Logger: {0}", msg) );
        }

        public static void SendStatIfContainingError()
        {
            if ( !IsEnabled )
            {
                return;
            }

            // Without an error, the buffered lines are discarded rather than kept for the next
            // send.
            if ( !Instance._isContainingError )
            {
                Instance._logs.Clear();
                return;
            }

            string logs = string.Empty;
            for( int i = 0, n = Instance._logs.Count; i < n; ++i )
            {
                logs += ( Instance._logs[ i ] + "\r\n" );
            }
            
            GLog.Stat( "ERROR IN PAYMENT VERIFICATION", logs );

            Instance._logs.Clear();
        }
    }
}
