/*
 * Base for objects that wrap one data value of type T. Each instance registers a weak reference
 * with RevertableHolder in its constructor and removes it in its finalizer, so the holder does not
 * keep the object alive. Derived containers add data through AddToContainer with their own
 * add-or-update delegate.
 */
using System;
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Newtonsoft.Json;
using Questland;

namespace Tornelia.Stone.Network
{
    [Serializable]
    public abstract class DataObject<T> : IDisposable, IRevertable
        where T : new()
    {
        protected delegate bool AddOrUpdateDelegate<in TData>(TData data);

        private T _data = new T();

        public T Data
        {
            get { return _data; }
            private set { _data = value; }
        }

        private readonly WeakReference _weakReference;

        protected DataObject()
        {
            Data = new T();
            _weakReference = new WeakReference(this);
            RevertableHolder.Add(_weakReference);
        }

        /// <summary>
        /// Builds the derived type through Activator, which needs a public parameterless
        /// constructor, then replaces the fresh T from that constructor with the given data; null
        /// data gives null.
        /// </summary>
        public static TDerived Create<TDerived>(T data)
            where TDerived : DataObject<T>
        {
            if (data == null)
            {
                return null;
            }
            DataObject<T> dataObject = (DataObject<T>)Activator.CreateInstance(typeof(TDerived));
            dataObject._data = data;
            return (TDerived)dataObject;
        }

        /// <summary>
        /// Wraps data of another kind in its own data object type, as the data's Create extension
        /// does; null data gives null.
        /// </summary>
        public static TDerived Create<TDerived>(object data)
            where TDerived : class
        {
            return data.Create<TDerived>();
        }

        ~DataObject()
        {
            RevertableHolder.Remove(_weakReference);
        }

        public void Dispose()
        {
        }

        public void UpdateData(T data)
        {
            Data = data;
        }

        public virtual void Clean()
        {
            Data = new T();
        }

        /// <summary>
        /// Logs an error and adds nothing when either the data or the delegate is null; otherwise
        /// the delegate's result is ignored.
        /// </summary>
        protected static void AddToContainer<TData>(TData data, AddOrUpdateDelegate<TData> addDelegate)
        {
            if (data == null)
            {
                Log.Message(MessageType.Error, "trying to null data");
                return;
            }

            if (addDelegate == null)
            {
                Log.Message(MessageType.Error, "no add delegate");
                return;
            }

            addDelegate(data);
        }
        
        /// <summary>
        /// Returns a deep copy made by a JSON round trip, so only members Json.NET serializes are
        /// carried over.
        /// </summary>
        public T CloneData()
        {
            string serialized = JsonConvert.SerializeObject(Data);

            return JsonConvert.DeserializeObject<T>(serialized);
        }
    }
}
