/*
 * Keeps one wrapper object per long key, where DataKey derives the key from the data. Two maps are
 * held in step: Data.DictContainer stores the raw data, and DictObjects stores the wrappers.
 * Adding writes the raw data first, then updates the existing wrapper or creates one, while
 * removal and clearing touch both maps. Reading the list-based Objects logs an error.
 */
using System.Collections.Generic;
using Tornelia.Stone.Extensions;
using Questland;

namespace Tornelia.Stone.Network
{
    public abstract class DictionaryMultiDataContainer<TObject, TData> : MultiDataContainer<TObject, TData>
        where TObject : DataObject<TData>
        where TData : class, new()
    {
        protected readonly Dictionary<long, TObject> DictObjects = new Dictionary<long, TObject>();

        protected override List<TObject> Objects
        {
            get
            {
                GLog.Error("using objects instead of dictobjects");
                return base.Objects;
            }
        }
        
        protected override void Recreate()
        {
            
        }
        
        protected abstract long DataKey(TData data);
        
        /// <summary>
        /// Returns true only when a new wrapper is created. Example: adding data with key 7 twice
        /// creates the wrapper on the first call and returns true; on the second call it overwrites
        /// the stored data, updates that same wrapper and returns false.
        /// </summary>
        protected override bool AddOrUpdate(TData dataValue)
        {
                
            if (dataValue == null)
            {
                return false;
            }     
          

            long key = DataKey(dataValue);
                
            // update data if exists
            Data.DictContainer[key] = dataValue;
                
            TObject obj;
            if (DictObjects.TryGetValue(key, out obj))
            {
                obj.UpdateData(dataValue);
                return false;
            }
            
            // create dataobject and add it to container
            DictObjects[key] = Create(dataValue);
                
            return true;
        }
        
        protected override void AddData(TData data)
        {
            if (data == null)
            {
                return;
            }
            
            AddToContainer(data, AddOrUpdate);
        }
        
        public override bool RemoveObject(TObject value)
        {
            if (value == null)
            {
                return false;
            }
            
            // The key is recomputed from the wrapper's current data, so this removes whatever
            // entry holds that key.
            return RemoveData(value.Data);
        }
        
        protected bool RemoveData(TData data)
        {
            return RemoveByKey(DataKey(data));
        }
            
        protected bool RemoveByKey(long key)
        {
            DictObjects.Remove(key);
            // The result reflects only the raw-data map; the wrapper is dropped from DictObjects
            // either way.
            return Data.DictContainer.Remove(key);
        }

        public override void RemoveAllObjects()
        {
            Data.DictContainer.Clear();
            DictObjects.Clear();
        }

        public override void Clean()
        {
            // Both maps are emptied before the base reset runs.
            RemoveAllObjects();
            base.Clean();
        }
    }
}
