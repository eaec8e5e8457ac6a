// Stand-in for the Spine runtime's skeleton model: skeleton, slots, bones, skins, attachments,
// animations and their setup data. Nothing is drawn; the objects hold what is set on them.
using System.Collections;
using System.Collections.Generic;

namespace Spine
{
    /// <summary>A list whose backing array is open to callers, as the Spine runtime's is.</summary>
    public class ExposedList<T> : IEnumerable<T>
    {
        public T[] Items = new T[0];
        public int Count;

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
            {
                yield return Items[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BoneData
    {
        public string Name;
    }

    public class Bone
    {
        public BoneData Data;
    }

    public class SlotData
    {
        public string Name;
        public string AttachmentName;
    }

    public class Slot
    {
        public SlotData Data;
        public Bone Bone;
        public Attachment Attachment;
        public float R = 1, G = 1, B = 1, A = 1;
    }

    public abstract class Attachment
    {
    }

    public class RegionAttachment : Attachment
    {
        public float X, Y, Rotation;
    }

    public class Skin
    {
        // Attachments by slot index, then by attachment name.
        readonly Dictionary<int, Dictionary<string, Attachment>> _attachments = new Dictionary<int, Dictionary<string, Attachment>>();

        /// <summary>Adds every attachment this skin holds for the slot to the list.</summary>
        public void FindAttachmentsForSlot(int slotIndex, List<Attachment> attachments)
        {
            if (_attachments.TryGetValue(slotIndex, out Dictionary<string, Attachment> bySlot))
            {
                attachments.AddRange(bySlot.Values);
            }
        }
    }

    public class Animation
    {
        public string Name;
        /// <summary>Seconds; a blank animation lasts no time.</summary>
        public float Duration;
        /// <summary>The keys of the animation's event timeline.</summary>
        public List<Event> Events = new List<Event>();
    }

    public class SkeletonData
    {
        public Skin DefaultSkin;
        public ExposedList<Animation> Animations = new ExposedList<Animation>();

        /// <summary>Null when no animation has the name.</summary>
        public Animation FindAnimation(string animationName)
        {
            foreach (Animation a in Animations)
            {
                if (a.Name == animationName) return a;
            }

            return null;
        }
    }

    public class Skeleton
    {
        public SkeletonData Data;
        public ExposedList<Slot> Slots = new ExposedList<Slot>();
        public float R = 1, G = 1, B = 1, A = 1;

        /// <summary>-1 when no slot has the name.</summary>
        public int FindSlotIndex(string slotName)
        {
            for (int i = 0; i < Slots.Count; i++)
            {
                if (Slots.Items[i].Data.Name == slotName)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>Null when no slot has the name.</summary>
        public Slot FindSlot(string slotName)
        {
            int index = FindSlotIndex(slotName);
            return index < 0 ? null : Slots.Items[index];
        }
    }

    /// <summary>A key of an animation's event timeline.</summary>
    public class Event
    {
        public string String;
        /// <summary>Seconds into the animation.</summary>
        public float Time;
    }
}
