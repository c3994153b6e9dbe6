// Stand-in for the types of the OpenTok video-call SDK (outside code, not served as a package) that the SDK's
// wrapper files in part 051 use. The video-call service is not rebuilt: this machine's capturer lists no camera,
// so a capturer for a camera cannot be made. It is compiled into Core, beside the wrapper's VideoFrame and
// VideoCapturer that its interfaces name.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace OpenTok
{
    public enum ErrorCode
    {
        Success = 0,
        Failure = 1,
        CameraFailed = 2,
        PublisherCannotAccessCamera = 3,
    }

    public class OpenTokException : Exception
    {
        public OpenTokException(ErrorCode errorCode)
            : base("OpenTok error " + errorCode)
        {
            ErrorCode = errorCode;
        }

        public OpenTokException(int errorCode)
            : this((ErrorCode)errorCode)
        {
        }

        public OpenTokException(string message)
            : base(message)
        {
            ErrorCode = ErrorCode.Failure;
        }

        public ErrorCode ErrorCode { get; }
    }

    public enum PixelFormat
    {
        FormatYuv420p = 0,
        FormatArgb32 = 1,
    }

    public enum VideoContentHint
    {
        None,
        Motion,
        Detail,
        Text,
    }

    public enum MediaTransformerType
    {
        Vonage,
        Custom,
    }

    public class VideoCaptureSettings
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public int Fps { get; set; }
        public PixelFormat PixelFormat { get; set; }
        public bool MirrorOnLocalRender { get; set; }
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void on_publisher_audio_data_transform_delegate(IntPtr userData, AudioData audioData);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void on_publisher_video_frame_transform_delegate(IntPtr userData, IntPtr frame);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void CapturerOnFrame(IntPtr frame);

    public interface ICustomAudioTransformer
    {
        void Transform(AudioData audioData);
    }

    public interface ICustomVideoTransformer
    {
        void Transform(VideoFrame frame);
    }

    public interface IVideoFrameConsumer
    {
        void Consume(VideoFrame frame);

        void SetVideoContentHint(VideoContentHint contentHint);
    }

    public interface IVideoCapturer
    {
        void Init(IVideoFrameConsumer frameConsumer);

        void Start();

        void Stop();

        void Destroy();

        VideoCaptureSettings GetCaptureSettings();
    }

    /// <summary>The capture interface of the operating system that lists a camera.</summary>
    public enum NativeAPI
    {
        Default,
    }

    public interface INativeCapturer
    {
    }

    public static class NativeCapturerDeviceEnumerator
    {
        /// <summary>No capture interface here lists a camera.</summary>
        public static IList<Tuple<NativeAPI, VideoCapturer.VideoDevice>> EnumerateDevicesByAPI()
        {
            return new List<Tuple<NativeAPI, VideoCapturer.VideoDevice>>();
        }
    }

    public static class NativeCapturerFormatEnumerator
    {
        public static IList<VideoCapturer.VideoFormat> ListFormats(string deviceId)
        {
            return new List<VideoCapturer.VideoFormat>();
        }
    }

    public static class NativeCapturerFactory
    {
        public static INativeCapturer CreateCapturer(NativeAPI api)
        {
            throw new OpenTokException(ErrorCode.PublisherCannotAccessCamera);
        }
    }

    public class NativeCapturer
    {
        public NativeCapturer(INativeCapturer plugin, string deviceId, CapturerOnFrame onFrame)
        {
            throw new OpenTokException(ErrorCode.PublisherCannotAccessCamera);
        }

        public int StartCapturer(int formatIndex)
        {
            return (int)ErrorCode.CameraFailed;
        }

        public int StopCapturer()
        {
            return 0;
        }

        public void DestroyCapturer()
        {
        }
    }
}
