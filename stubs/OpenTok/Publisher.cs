// Stand-in for the publishing, subscribing and audio-device side of the OpenTok video-call SDK (outside code, not served as
// a package): the members the video chat of the global views (105) calls. No audio or video is sent or received here: a
// publisher and a subscriber keep what they were built with and the switches set on them, and no audio device is listed.
using System;
using System.Collections.Generic;

namespace OpenTok
{
    /// <summary>What shows the video of a publisher or subscriber; no video reaches it here.</summary>
    public interface IVideoRenderer
    {
    }

    public partial class Publisher : IDisposable
    {
        private Publisher(Context context, bool hasAudioTrack, bool hasVideoTrack, IVideoRenderer renderer, IVideoCapturer capturer)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            HasAudioTrack = hasAudioTrack;
            HasVideoTrack = hasVideoTrack;
            Renderer = renderer;
            Capturer = capturer;
        }

        public Context Context { get; }

        public bool HasAudioTrack { get; }

        public bool HasVideoTrack { get; }

        public IVideoRenderer Renderer { get; }

        public IVideoCapturer Capturer { get; }

        public bool PublishAudio { get; set; }

        public bool PublishVideo { get; set; }

        public IList<VideoTransformer> VideoTransformers { get; set; }

        public event EventHandler<ErrorEventArgs> Error;

        public void Dispose()
        {
            Error = null;
        }

        public class Builder
        {
            private readonly Context _context;

            public Builder(Context context)
            {
                _context = context;
            }

            public bool HasAudioTrack { get; set; } = true;

            public bool HasVideoTrack { get; set; } = true;

            public IVideoRenderer Renderer { get; set; }

            public IVideoCapturer Capturer { get; set; }

            public Publisher Build()
            {
                return new Publisher(_context, HasAudioTrack, HasVideoTrack, Renderer, Capturer);
            }
        }

        public class ErrorEventArgs : EventArgs
        {
            public ErrorEventArgs(ErrorCode errorCode, string errorDescription)
            {
                ErrorCode = errorCode;
                ErrorDescription = errorDescription;
            }

            public ErrorCode ErrorCode { get; }

            public string ErrorDescription { get; }
        }
    }

    public partial class Subscriber : IDisposable
    {
        private Subscriber(Context context, Stream stream, IVideoRenderer renderer)
        {
            Context = context ?? throw new ArgumentNullException(nameof(context));
            Stream = stream ?? throw new ArgumentNullException(nameof(stream));
            Renderer = renderer;
        }

        public Context Context { get; }

        public Stream Stream { get; }

        public IVideoRenderer Renderer { get; }

        public void Dispose()
        {
        }

        public class Builder
        {
            private readonly Context _context;
            private readonly Stream _stream;

            public Builder(Context context, Stream stream)
            {
                _context = context;
                _stream = stream;
            }

            public IVideoRenderer Renderer { get; set; }

            public Subscriber Build()
            {
                return new Subscriber(_context, _stream, Renderer);
            }
        }
    }

    /// <summary>The audio devices the SDK lists and the ones it uses; no audio device is listed here.</summary>
    public static class AudioDevice
    {
        public static InputAudioDevice CurrentInputAudioDevice { get; private set; }

        public static OutputAudioDevice CurrentOutputAudioDevice { get; private set; }

        public static IList<InputAudioDevice> EnumerateInputAudioDevices()
        {
            return new List<InputAudioDevice>();
        }

        public static IList<OutputAudioDevice> EnumerateOutputAudioDevices()
        {
            return new List<OutputAudioDevice>();
        }

        public static void SetInputAudioDevice(InputAudioDevice device)
        {
            CurrentInputAudioDevice = device ?? throw new ArgumentNullException(nameof(device));
        }

        public static void SetOutputAudioDevice(OutputAudioDevice device)
        {
            CurrentOutputAudioDevice = device ?? throw new ArgumentNullException(nameof(device));
        }

        public class InputAudioDevice
        {
            public InputAudioDevice(string name, string id)
            {
                Name = name;
                Id = id;
            }

            public string Name { get; }

            public string Id { get; }
        }

        public class OutputAudioDevice
        {
            public OutputAudioDevice(string name, string id)
            {
                Name = name;
                Id = id;
            }

            public string Name { get; }

            public string Id { get; }
        }
    }
}
