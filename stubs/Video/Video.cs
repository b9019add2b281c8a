// Stands in for MonoGame's Video, VideoPlayer and video content reader (DesktopGL throws
// NotImplementedException from new VideoPlayer()): a video "plays" for its duration and shows a
// blank frame of its size. Video .xnb files name VideoStandInReader as their reader.
using System;
using System.Diagnostics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Video
    {
        internal GraphicsDevice Device;
        public TimeSpan Duration { get; internal set; }
        public int Width { get; internal set; }
        public int Height { get; internal set; }

        public void Dispose() { }
    }

    public sealed class VideoPlayer
    {
        readonly Stopwatch clock = new Stopwatch();
        Texture2D frame;

        public Video Video { get; private set; }
        public bool IsLooped { get; set; }
        public float Volume { get; set; } = 1f;

        public TimeSpan PlayPosition
        {
            get
            {
                long t = clock.Elapsed.Ticks, d = Video?.Duration.Ticks ?? 0;
                return new TimeSpan(IsLooped && d > 0 ? t % d : Math.Min(t, d));
            }
        }

        public MediaState State => clock.IsRunning && (IsLooped || clock.Elapsed < Video.Duration) ? MediaState.Playing : MediaState.Stopped;

        public void Play(Video video)
        {
            Video = video;
            clock.Restart();
        }

        public void Stop() => clock.Reset();

        /// <summary>
        /// A transparent frame of the video's size, made on the drawing thread that asks for it.
        /// </summary>
        public Texture2D GetTexture()
        {
            Video video = Video ?? throw new InvalidOperationException("No video is playing");
            if (frame == null || frame.Width != video.Width || frame.Height != video.Height)
            {
                frame?.Dispose();
                frame = new Texture2D(video.Device, video.Width, video.Height);
                frame.SetData(new Color[video.Width * video.Height]);
            }
            return frame;
        }
    }

    /// <summary>
    /// Reads a video .xnb's payload: file name, duration (ms), width, height, frames per second and
    /// soundtrack type, each as a typed object.
    /// </summary>
    class VideoStandInReader : ContentTypeReader<Video>
    {
        protected override Video Read(ContentReader input, Video existingInstance)
        {
            input.ReadString();
            var video = new Video { Duration = TimeSpan.FromMilliseconds(input.ReadInt32()) };
            video.Width = input.ReadInt32();
            video.Height = input.ReadInt32();
            input.ReadSingle();
            input.ReadInt32();
            video.Device = ((IGraphicsDeviceService)input.ContentManager.ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
            return video;
        }
    }
}
