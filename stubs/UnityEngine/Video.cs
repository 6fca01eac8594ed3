// Stand-in for the Unity engine's video playback (UnityEngine.Video.VideoPlayer, VideoClip): own
// code written from the callers in src/, not the engine. Nothing is decoded or shown; a player
// only keeps time against its clip's length and raises its events.
namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        private double clipLength;

        // Host's side: the scenes make blank placeholder clips with a name and a length in seconds.
        public VideoClip(string name, double length)
        {
            this.name = name;
            clipLength = length;
        }

        public double length
        {
            get { return clipLength; }
        }
    }

    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;

        private VideoClip currentClip;
        private bool preparing;
        private int prepareFrame;   // the frame in which Prepare was asked for
        private bool playing;
        private double position;

        // Assigning another clip stops the player and drops what was prepared.
        public VideoClip clip
        {
            get { return currentClip; }
            set
            {
                if (value == currentClip)
                {
                    return;
                }
                Stop();
                currentClip = value;
            }
        }

        public bool isPlaying
        {
            get { return playing; }
        }

        public double time
        {
            get { return position; }
        }

        // prepareCompleted is raised on a later frame, never inside this call, so a handler
        // subscribed right after Prepare still hears it.
        public void Prepare()
        {
            if (currentClip != null)
            {
                preparing = true;
                prepareFrame = EngineHost.frameCount;
            }
        }

        public void Play()
        {
            if (currentClip == null || playing)
            {
                return;
            }
            playing = true;
            EngineHost.Report("video", this, currentClip.name);
        }

        public void Stop()
        {
            playing = false;
            preparing = false;
            position = 0;
        }

        internal override void EngineUpdate()
        {
            if (playing)
            {
                Advance(Time.unscaledDeltaTime);
            }
            if (preparing && EngineHost.frameCount > prepareFrame)
            {
                preparing = false;
                EventHandler handler = prepareCompleted;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }

        // At the clip's end the player stops and raises loopPointReached.
        private void Advance(float dt)
        {
            position += dt;
            double length = currentClip != null ? currentClip.length : 0;
            if (position < length)
            {
                return;
            }
            playing = false;
            position = 0;
            EventHandler handler = loopPointReached;
            if (handler != null)
            {
                handler(this);
            }
        }
    }
}
