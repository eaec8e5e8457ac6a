/*
 * Keeps a list of TObject wrappers in step with the TData entries in Data.Container. Every add,
 * update or removal edits the data list first and then calls Recreate. Recreate drops objects
 * whose data is gone, updates matching ones through UpdateData and builds missing ones with
 * Create, with AreSame deciding which entries match. Between MultiDataAddStart and
 * MultiDataAddEnd, Recreate is skipped and then runs once at the end.
 */
using System.Collections.Generic;
using Questland;

namespace Tornelia.Stone.Network
{
    public abstract class MultiDataContainer<TObject, TData> : DataObject<MultiData<TData>>
        where TObject : DataObject<TData>
        where TData : class, new()
    {
        /// <summary>
        /// While true, Recreate returns at once; MultiDataAddEnd clears it.
        /// </summary>
        protected bool MultiDataAdding;
        readonly List<TObject> _objects = new List<TObject>();

        protected MultiDataContainer()
        {
            
        }

        protected virtual List<TObject> Objects
        {
            get { return _objects; }
        }

        public void MultiDataAddStart()
        {
            MultiDataAdding = true;
        }

        public void MultiDataAddEnd()
        {
            // Recreate runs only when a batch was actually open, so an End without a matching
            // Start does nothing.
            var wasAdding = MultiDataAdding;
            MultiDataAdding = false;
            if (wasAdding)
            {
                Recreate();
            }
        }

        public override void Clean()
        {
            base.Clean();
            Recreate();
        }

        /// <summary>
        /// Example: data [A, B] and objects for [A, C]. C's object is removed, A's object is
        /// updated with the stored A, and an object for B is created and appended.
        /// </summary>
        protected virtual void Recreate()
        {
            if (MultiDataAdding)
            {
                return;
            }

            for (int i = Objects.Count - 1; i >= 0; i--)
            {
                bool found = false;
                for (int j = 0; j < Data.Container.Count; j++)
                {
                    if (AreSame(Data.Container[j], Objects[i].Data))
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Objects.RemoveAt(i);
                }
            }

            for (int i = 0; i < Data.Container.Count; i++)
            {
                bool found = false;
                for (int j = 0; j < Objects.Count; j++)
                {
                    if (AreSame(Data.Container[i], Objects[j].Data))
                    {
                        Objects[j].UpdateData(Data.Container[i]);
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Objects.Add(Create(Data.Container[i]));
                }
            }
        }

        protected abstract bool AreSame(TData a, TData b);

        /// <summary>
        /// Replaces a matching entry at the same index and returns false, or appends the value and
        /// returns true; null returns false and changes nothing.
        /// </summary>
        protected virtual bool AddOrUpdate(TData dataValue)
        {
            if (dataValue == null)
            {
                return false;
            }

            for (var i = 0; i < Data.Container.Count; i++)
            {
                if (AreSame(dataValue, Data.Container[i]))
                {
                    Data.Container.RemoveAt(i);
                    Data.Container.Insert(i, dataValue);
                    Recreate();
                    return false;
                }
            }
            Data.Container.Add(dataValue);
            Recreate();
            return true;
        }

        protected virtual void AddData(TData data)
        {
            if (data == null)
            {
                return;
            }

            AddToContainer(data, AddOrUpdate);
            Recreate();
        }

        protected abstract TObject Create(TData data);

        /// <summary>
        /// Only the object's Data is stored. The object held afterwards is the one Create builds,
        /// or an existing match updated in place.
        /// </summary>
        public virtual void AddObject(TObject value)
        {
            if (value == null)
            {
                Log.Message(MessageType.Warning, "trying to add null object: " + GetType());
                return;
            }
            
            AddData(value.Data);
        }

        /// <summary>
        /// Removes only the first matching entry and returns whether one was found.
        /// </summary>
        public virtual bool RemoveObject(TObject value)
        {
            if (value == null)
            {
                return false;
            }
            
            var data = value.Data;
            for (int i = 0; i < Data.Container.Count; i++)
            {
                if (AreSame(data, Data.Container[i]))
                {
                    Data.Container.RemoveAt(i);
                    Recreate();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Clears both lists directly, without calling Recreate.
        /// </summary>
        public virtual void RemoveAllObjects()
        {
            Data.Container.Clear();
            Objects.Clear();
        }
    }
}
