/*
 * Turns a server reply into calls on registered parsers. Interpret checks the reply's status,
 * extracts its data section and passes it to InterpretData, which walks the top-level keys and
 * hands each value to the parser registered for that key. Parsers are registered by tag as types,
 * created on first use with one instance per parser type, and reused for later replies. After
 * every key is processed, each parser used is notified and FinishedParsing becomes true again.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Utils;

namespace Tornelia.Stone.Network
{

    public class ResponseInterpretter
    {
        public enum Status
        {
            Success,
            ServerError,
            UnknownError,
            Exception
        }

        private static class Tags
        {
            internal const string Status = "status";
            internal const string Data = "data";
        }

        readonly Dictionary<string, Type> _parsers = new Dictionary<string, Type>();
        readonly Dictionary<Type, IParser> _createdParsers = new Dictionary<Type, IParser>();

        /// <summary>
        /// Keys still to process for the current reply, consumed from the front by ParseNextTag.
        /// </summary>
        List<string> _keysToParse = null;
        Dictionary<string, object> _dataToParse = null;

        /// <summary>
        /// Parsers used in the current pass, one entry per key, so a parser serving two tags is
        /// notified twice.
        /// </summary>
        List<IParser> _usedParsers = new List<IParser>();

        public ResponseInterpretter()
        {
            FinishedParsing = true;
        }

        public bool FinishedParsing
        {
            get;
            private set;
        }

        /// <summary>
        /// Interprets the data.
        /// </summary>
        /// <param name="data">Data.</param>
        public void Interpret(Dictionary<string, object> data)
        {
            if (data == null)
            {
                return;
            }

            var requestStatus = CheckRequestStatus(data);

            // Only the ok status continues; error, any other string and a missing status all stop
            // here without parsing.
            if (requestStatus != Status.Success)
            {
                return;
            }

            var pData = ParseData(data);
            InterpretData(pData);
        }

        private void ParsingFinished()
        {
            for (var i = 0; i < _usedParsers.Count; i++)
            {
                _usedParsers[i].NotifyFinished();
            }

            FinishedParsing = true;
        }

        private bool ParseNextTag()
        {
            if (_keysToParse == null || _keysToParse.Count == 0 || _dataToParse == null)
                return false;

            // The key is removed before the parser lookup, so a key without a parser is dropped
            // and the loop still advances.
            var key = _keysToParse[0];
            _keysToParse.RemoveAt(0);

            IParser parser = GetParser(key);

            if (parser == null)
            {
                return true;
            }

            using (var performanceMeasuring = ProfilerFactory.GetAndStartProfiler("parser__" + key, false))
            {
                _usedParsers.Add(parser);

                // A dictionary value goes to ParseSingle, a list goes to ParseMutliple, and
                // anything else goes to ParseCustom.
                Dictionary<string, object> tmp_dict = Converter.ConvertDictValueTo<Dictionary<string, object>>(key, _dataToParse);
                if (tmp_dict != null)
                {
                    parser.ParseSingle(tmp_dict);
                }
                else
                {
                    List<object> tmp_list = Converter.ConvertDictValueTo<List<object>>(key, _dataToParse);
                    if (tmp_list != null)
                    {
                        parser.ParseMutliple(tmp_list);
                    }
                    else
                    {
                        parser.ParseCustom(_dataToParse[key]);
                    }
                }
            }

            return true;
        }

        public void InterpretData(object data)
        {
            _dataToParse = data as Dictionary<string, object>;
            // A list data section stops here, leaving FinishedParsing and the used-parser list as
            // they were.
            if (_dataToParse == null)
            {
                return;
            }

            FinishedParsing = false;

            _usedParsers.Clear();

            // Works on a snapshot of the keys, taken in the dictionary's enumeration order.
            _keysToParse = new List<string>(_dataToParse.Keys);
            while (ParseNextTag())
            { }

            ParsingFinished();
        }

        /// <summary>
        /// Registers the parser.
        /// </summary>
        /// <param name="tag">Tag.</param>
        /// <typeparam name="TParser">The 1st type parameter.</typeparam>
        /// <typeparam name="TObject">The 2nd type parameter.</typeparam>
        /// <typeparam name="TData">The 3rd type parameter.</typeparam>
        public void RegisterParser<TParser, TObject, TData>(string tag)
            where TParser : Parser<TObject, TData>, new()
            where TObject : DataObject<TData>, new()
            where TData : class, new()
        {
            // Dictionary.Add throws ArgumentException if the tag is already registered.
            _parsers.Add(tag, typeof(TParser));
        }

        IParser GetParser(string tag)
        {
            if (!_parsers.ContainsKey(tag))
            {
                return null;
            }

            var parserType = _parsers[tag];

            if (!_createdParsers.ContainsKey(parserType))
            {
                // The new() constraint on RegisterParser guarantees a parameterless constructor.
                // The instance is cached, so its state carries across replies.
                _createdParsers[parserType] = (IParser)Activator.CreateInstance(parserType);
            }

            return _createdParsers[_parsers[tag]];
        }

        static Status CheckRequestStatus(Dictionary<string, object> data)
        {
            Status result = Status.UnknownError;
            var status = Converter.ConvertDictValueTo<string>(Tags.Status, data);
            if (status == RequestStatus.OK)
            {
                result = Status.Success;
            }
            else if (status == RequestStatus.ERROR)
            {
                result = Status.ServerError;
            }

            return result;
        }
      
        protected static object ParseData(Dictionary<string, object> data)
        {
            bool success;
            var dict = Converter.ConvertDictValueTo<Dictionary<string, object>>(Tags.Data, data, out success);
            // Tries the data section as a dictionary first and falls back to a list, returning
            // whatever the list conversion gives.
            return !success ? (object)Converter.ConvertDictValueTo<List<object>>(Tags.Data, data, out success) : dict;
        }
    }
}
