// Stand-in for the Spine runtime's AnimationState: one track that plays an animation of the
// skeleton data. Nothing is drawn; time runs on as the component updates it, the animation's events
// fire as their time is passed, and at the animation's end Complete fires, then End (the track is
// cleared) unless it loops.
namespace Spine
{
    public class AnimationState
    {
        public delegate void StartEndDelegate(AnimationState state, int trackIndex);

        public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

        public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

        public event StartEndDelegate Start;
        public event StartEndDelegate End;
        public event EventDelegate Event;
        public event CompleteDelegate Complete;

        Animation current;
        bool loop;
        float time;
        int loops;

        public void SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            current = animation;
            this.loop = loop;
            time = 0;
            loops = 0;
            if (current != null && Start != null) Start(this, 0);
        }

        /// <summary>Moves the track's time on by delta seconds.</summary>
        public void Update(float delta)
        {
            if (current == null) return;
            float last = time;
            time += delta;
            Animation playing = current;
            foreach (Event e in playing.Events)
            {
                if (e.Time >= last && (e.Time < time || e.Time == 0 && last == 0) && Event != null) Event(this, 0, e);
                if (current != playing) return;
            }
            if (time < playing.Duration) return;
            loops++;
            if (Complete != null) Complete(this, 0, loops);
            if (current != playing) return;
            if (loop)
            {
                time = 0;
                return;
            }
            current = null;
            if (End != null) End(this, 0);
        }
    }
}
