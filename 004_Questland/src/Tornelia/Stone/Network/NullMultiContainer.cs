/*
 * Gives a container with no working identity and no objects: AreSame never matches, so AddOrUpdate
 * always appends and RemoveObject never finds an entry, and Create returns null.
 */
using System.Runtime.Serialization;

namespace Tornelia.Stone.Network
{
    public class NullMultiContainer : MultiDataContainer<NullRevertible, NullData>
    {
        public NullMultiContainer()
        {
        }

        protected override bool AreSame(NullData a, NullData b)
        {
            return false;
        }

        protected override NullRevertible Create(NullData data)
        {
            return null;
        }
    }

    public class NullData : ISerializable
    {
        public NullData()
        {
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new System.NotImplementedException();
        }
    }

    public class NullRevertible : DataObject<NullData> 
    {
    }
}
