// Stand-in for XNA's video playback (Microsoft.Xna.Framework.Media.Video and VideoPlayer), which
// MonoGame's DesktopGL does not have. A Video is a length and one frame, read from its .xnb by
// VideoReader; the player keeps real time and shows that frame while it plays.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal TimeSpan duration;
        internal Texture2D frame;
    }

    public class VideoReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            Video video = new Video();
            video.duration = TimeSpan.FromMilliseconds(input.ReadInt32());
            video.frame = input.ReadObject<Texture2D>();
            return video;
        }
    }

    public sealed class VideoPlayer
    {
        Video video;
        Stopwatch clock = new Stopwatch();

        public bool IsLooped { get; set; }

        public TimeSpan PlayPosition
        {
            get
            {
                if (video == null)
                {
                    return TimeSpan.Zero;
                }
                return clock.Elapsed < video.duration ? clock.Elapsed : video.duration;
            }
        }

        public MediaState State
        {
            get
            {
                // IsLooped is ignored here: past its length the video stays Stopped, where XNA's
                // VideoPlayer starts a looped video over.
                if (video == null || clock.Elapsed >= video.duration)
                {
                    return MediaState.Stopped;
                }
                return clock.IsRunning ? MediaState.Playing : MediaState.Paused;
            }
        }

        public void Play(Video video)
        {
            this.video = video;
            clock.Restart();
        }

        public void Pause()
        {
            clock.Stop();
        }

        public void Resume()
        {
            clock.Start();
        }

        public Texture2D GetTexture()
        {
            return video == null ? null : video.frame;
        }
    }
}
