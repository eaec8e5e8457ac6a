/*
 * Base for parsers that fill DataObject instances from decoded server data shaped as dictionaries
 * or lists. A single value goes through ParseSingle, which picks the target object and hands its
 * Data to the subclass's ParseData. A list of values goes through ParseMutliple, which builds one
 * object per element and adds it to the container from GetMultipleContainer. The object being
 * filled lives in TempObj between SetTargetObject and GetTargetObject. The static TryParse helpers
 * read a tagged dictionary value or an indexed list element and return false when the index is out
 * of range or the conversion reports failure.
 */
using System.Collections.Generic;
using Questland;

namespace Tornelia.Stone.Network
{
    /// <summary>
    /// Parser for mutliple object
    /// </summary>
    /// <typeparam name="TObject">Type of the object.</typeparam>
    /// <typeparam name="TData">Type of the data.</typeparam>
    public abstract class Parser<TObject, TData> : IParser
        where TObject : DataObject<TData>, new()
        where TData : class, new()
    {
        /// <summary>
        /// Subclass hook that copies fields from one dictionary into storage. Storage is null when
        /// ParseSingle finds no target object.
        /// </summary>
        protected abstract void ParseData(Dictionary<string, object> data, TData storage);

        /// <summary>
        /// Object currently being filled. ParseSingle fills it when set, so a caller that wants its
        /// own object filled must set it first.
        /// </summary>
        protected TObject TempObj;

        protected Parser() { }

        /// <summary>
        /// Called once per ParseMutliple run, after the container and null checks and before the
        /// add phase starts.
        /// </summary>
        protected virtual void BeforParseMultiple(){}

        protected static Dictionary<string, object> ConvertToDict(string tag, Dictionary<string, object> data)
        {
            return Utils.Converter.ConvertDictValueTo<Dictionary<string, object>>(tag, data);
        }

        protected static List<object> ConvertToList(string tag, Dictionary<string, object> data)
        {
            return Utils.Converter.ConvertDictValueTo<List<object>>(tag, data);
        }

        /// <summary>
        /// Index guard returns null for a null list, a negative index or one at or past Count; for
        /// example, index 3 on a three-element list gives null.
        /// </summary>
        protected static List<object> ConvertToList(int index, List<object> data)
        {
            if (data == null || 0 > index || index >= data.Count)
            {
                return null;
            }

            return Utils.Converter.ConvertToObject<List<object>>(data[index]);
        }

        protected static Dictionary<string, object> ConvertToDict(int index, List<object> data)
        {
            if (data == null || 0 > index || index >= data.Count)
            {
                return null;
            }

            return Utils.Converter.ConvertToObject<Dictionary<string, object>>(data[index]);
        }

        /// <summary>
        /// Returns false without touching value on a bad index; otherwise returns whatever the
        /// converter reports.
        /// </summary>
        protected static bool TryParseFromList<TValue>(int index, List<object> data, ref TValue value)
        {
            if (data == null || 0 > index || index >= data.Count)
            {
                return false;
            }
            return Utils.Converter.TryConvert(data[index], ref value);
        }

        protected static bool TryParseFromArray<TValue>(int index, string[] data, ref TValue value)
        {
            if (data == null || 0 > index || index >= data.Length)
            {
                return false;
            }
            return Utils.Converter.TryConvert<TValue>(data[index], ref value);
        }

        protected delegate TResult ConvertDelegate<out TResult>(string name);

        /// <summary>
        /// Reads the element as a string and maps it with converter. Unlike TryParseEnum, an empty
        /// string still reaches the converter here.
        /// </summary>
        protected static bool TryParseEnumFromList<TValue>(int index, List<object> data, ref TValue value, ConvertDelegate<TValue> converter) where TValue : struct, System.IConvertible
        {
            if (data == null || 0 > index || index >= data.Count)
            {
                return false;
            }

            string strVal = null;
            if (!Utils.Converter.TryConvert(data[index], ref strVal))
            {
                return false;
            }
            value = converter(strVal);
            return true;
        }

        protected static bool TryParseBoolFromIntInList(int index, List<object> data, ref bool value)
        {
            if (data == null || 0 > index || index >= data.Count)
            {
                return false;
            }

            int intVal = 0;
            if (!Utils.Converter.TryConvert(data[index], ref intVal))
            {
                return false;
            }
            // Any nonzero integer maps to true, with no warning, unlike TryParseBoolFromInt.
            value = intVal == 0 ? false : true;
            return true;
        }

        protected static bool TryParseType<TValue>(string tag, Dictionary<string, object> data, ref TValue value)
        {
            if (Utils.Converter.TryConvertDictValueTo(tag, data, ref value))
            {
                return true;
            }
            return false;
        }

        protected static bool TryParseBoolFromInt(string tag, Dictionary<string, object> data, ref bool value)
        {
            int intVal = 0;
            if (!Utils.Converter.TryConvertDictValueTo(tag, data, ref intVal))
            {
                return false;
            }

            // Values other than 0 and 1 are still accepted; for example, 2 logs a warning and
            // yields true.
            if (intVal != 0 && intVal != 1)
            {
                Log.Message(MessageType.Warning, "int value type is: " + intVal + " when casting to bool: " + (intVal == 0 ? false : true));
            }
            value = intVal == 0 ? false : true;
            return true;
        }

        /// <summary>
        /// Maps the tagged string to TValue with converter, then stores it as an int via
        /// Convert.ToInt32. A missing or empty string returns false and leaves value as it was.
        /// </summary>
        protected static bool TryParseEnumToInt<TValue>(string tag, Dictionary<string, object> data, ref int value, ConvertDelegate<TValue> converter) where TValue : struct, System.IConvertible
        {
            string strValue = null;
            if (!Utils.Converter.TryConvertDictValueTo(tag, data, ref strValue))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strValue))
            {
                return false;
            }
            TValue enumTypeValue = converter(strValue);
            value = System.Convert.ToInt32(enumTypeValue);
            return true;
        }

        protected static bool TryParseEnum<TValue>(string tag, Dictionary<string, object> data, ref TValue value, ConvertDelegate<TValue> converter) where TValue : struct, System.IConvertible
        {
            string strValue = null;
            if (!Utils.Converter.TryConvertDictValueTo(tag, data, ref strValue))
            {
                return false;
            }

            if (string.IsNullOrEmpty(strValue))
            {
                return false;
            }
            value = converter(strValue);
            return true;
        }

        /// <summary>
        /// The tag itself is the key. The converter turns the tag into TKey, the value under that
        /// tag becomes TValue, and an existing entry with the same key is overwritten.
        /// </summary>
        protected static bool TryParseEnumWithValueToDict<TKey, TValue>(string tag, Dictionary<string, object> data, Dictionary<TKey, TValue> storageDict, ConvertDelegate<TKey> converter)
            where TKey : struct
            where TValue : struct, System.IConvertible
        {
            if (string.IsNullOrEmpty(tag) || data == null || storageDict == null)
            {
                return false;
            }
            TKey dictKey = converter(tag);
            TValue dictVal = default(TValue);
            if (!TryParseType(tag, data, ref dictVal))
            {
                return false;
            }
            storageDict[dictKey] = dictVal;
            return true;
        }

        /// <summary>
        /// Default supplies no container, so ParseMutliple only logs a warning until a subclass
        /// overrides this.
        /// </summary>
        protected virtual MultiDataContainer<TObject, TData> GetMultipleContainer()
        {
            return null;
        }

        /// <summary>
        /// Reached for top-level values that are neither dictionary nor list, and for list elements
        /// of other types; the base version only logs.
        /// </summary>
        public virtual void ParseCustom(object data)
        {
            Log.Message(MessageType.Warning, "custom parsing not implemented: " + GetType());
        }

        //just a test for new type of object and base
        public object ParseToObject(Dictionary<string, object> data)
        {
            // Gives ParseSingle a fresh object to fill. If data is null or empty, ParseSingle
            // clears the target and this returns null.
            SetTargetObject(new TObject());
            ParseSingle(data);
            var result = GetTargetObject();
            SetTargetObject(null);
            return result;
        }

        //just a test for new type of object and base
        public object ParseToObject(List<object> data)
        {
            SetTargetObject(new TObject());
            ParseSingle(data);
            var result = GetTargetObject();
            SetTargetObject(null);
            return result;
        }

        //just a test for new type of object and base
        public void ParseToObject(Dictionary<string, object> data, object storage)
        {
            // Fills the caller's storage directly; storage of any other type is ignored without a
            // message.
            var storageCasted = storage as TData;
            if (storageCasted != null)
            {
                ParseData(data, storageCasted);
            }
        }

        public virtual void ParseSingle(Dictionary<string, object> data)
        {
            // Clearing the target on empty input is how ParseToObject and ParseMutliple learn that
            // nothing was parsed.
            if (data == null || data.Count == 0)
            {
                Log.Message(MessageType.Warning, "empty or null data: " + GetType());
                SetTargetObject(null);
                return;
            }

            // An object already set as target wins; the subclass hook is asked only when none is
            // set, and storage may still end up null.
            var obj = GetTargetObject() ?? GetTargetObject(data);
            ParseData(data, obj?.Data);
        }

        public virtual void ParseSingle(List<object> data)
        {
            if (data == null || data.Count == 0)
            {
                Log.Message(MessageType.Warning, "empty or null data: " + GetType());
                SetTargetObject(null);
                return;
            }

            var obj = GetTargetObject() ?? GetTargetObject(data);
            ParseData(data, obj?.Data);
        }

        /// <summary>
        /// Hook for choosing the object to fill for one item; null makes ParseMutliple create a new
        /// one.
        /// </summary>
        protected virtual TObject GetTargetObject(Dictionary<string, object> data)
        {
            return null;
        }

        protected virtual TObject GetTargetObject(List<object> data)
        {
            return null;
        }

        /// <summary>
        /// Receives the item's position in the list after it is parsed.
        /// </summary>
        protected virtual void DataListOrder(int order, TData storage)
        {

        }

        public virtual void ParseMutliple(List<object> data)
        {
            MultiDataContainer<TObject, TData> multipleContainer = GetMultipleContainer();
            if (multipleContainer == null)
            {
                Log.Message(MessageType.Warning, "no mutliple container for parser: " + GetType());
                return;
            }
            // A null list returns before BeforParseMultiple and MultiDataAddStart, so neither the
            // hook nor the add phase runs.
            if (data == null)
            {
                Log.Message(MessageType.Debug, "empty multiple data for parser: " + GetType());
                return;
            }

            BeforParseMultiple();

            // Every object added in this run is added between MultiDataAddStart and
            // MultiDataAddEnd.
            multipleContainer.MultiDataAddStart();

            for (int i = 0, dataCount = data.Count; i < dataCount; ++i)
            {
                var itemData = data[i] as Dictionary<string, object>;
                object rawItem = data[i];
                var itemDataList = data[i] as List<object>;
                // rawItem is just data[i], so this only catches null elements.
                if (itemData == null && itemDataList == null && rawItem == null)
                {
                    Log.Message(MessageType.Warning, "wrong item data type: " + data[i]?.GetType());
                    continue;
                }

                if (itemData != null || itemDataList != null)
                {
                    if (itemData != null)
                    {
                        // Dictionary items go through ParseSingle, which fills this object because
                        // it is already the target, and clears it when the item is empty.
                        SetTargetObject(GetTargetObject(itemData) ?? new TObject());
                        ParseSingle(itemData);
                    }
                    else if (itemDataList != null)
                    {
                        // List items call the list ParseData overload directly and skip
                        // ParseSingle's empty check; the base overload does nothing.
                        SetTargetObject(GetTargetObject(itemDataList) ?? new TObject());
                        ParseData(itemDataList, GetTargetObject().Data);
                    }

                    var singleData = GetTargetObject();
                    // Null here means ParseSingle rejected an empty dictionary item, so the item
                    // is neither ordered nor added.
                    if (singleData == null)
                    {
                        Log.Message(MessageType.Warning, "object item not parsed");
                        continue;
                    }
                    DataListOrder(i, singleData.Data);
                    // Clearing the target before adding keeps the next item from reusing this
                    // object.
                    SetTargetObject(null);
                    multipleContainer.AddObject(singleData);
                }
                else if (rawItem != null)
                {
                    // Elements of any other type, such as a number or string, are handed to
                    // ParseCustom one at a time.
                    ParseCustom(rawItem);
                }
            }
            multipleContainer.MultiDataAddEnd();
        }

        /// <summary>
        /// ResponseInterpretter calls this once per tag that used this parser, after every tag in a
        /// reply is processed.
        /// </summary>
        public virtual void NotifyFinished()
        {
            Log.Message(MessageType.Warning, "NotifyFinished not implemented for parser: " + GetType());
        }

        /// <summary>
        /// The base list overload ignores its input, so list items stay unfilled unless a subclass
        /// overrides it.
        /// </summary>
        protected virtual void ParseData(List<object> data, TData storage)
        {

        }

        public virtual TObject GetTargetObject()
        {
            return TempObj;
        }

        public virtual void SetTargetObject(TObject obj)
        {
            TempObj = obj;
        }



    }

    /// <summary>
    /// Exception that reports a supplied stack trace string in place of the one captured where it
    /// is thrown.
    /// </summary>
    public class ParserException : System.Exception
    {
        private readonly string _stackTrace;

        public ParserException(string message, string stackTrace)
            : base(message)
        {
            _stackTrace = stackTrace;
        }

        public override string StackTrace
        {
            get { return _stackTrace; }
        }
    }
}
