/*
 * Lists capture devices and their native formats, picks the format nearest a requested size and
 * frame rate, and drives a native capturer that feeds frames to a consumer. A VideoDevice comes
 * from EnumerateDevices, and its ListFormats links each VideoFormat back to it.
 * CreateVideoCapturer then builds a VideoCapturer bound to the device Id and one format. Init must
 * run before Start: it resolves the device's native API, creates the native capturer with the
 * frame callback, and retries while the camera cannot be accessed. Start, Stop and Destroy do
 * nothing until Init has created the native capturer.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Runtime.InteropServices; // GCHandle

namespace OpenTok
{
    public class VideoCapturer : IVideoCapturer, IDisposable
    {
        public class VideoDevice : IDisposable
        {
            public String Name { get; }
            public String Id { get; }
            internal int Index;

            internal VideoDevice(int index, String name, String id)
            {
                this.Index = index;
                Name = name;
                Id = id;
            }

            public IList<VideoFormat> ListFormats()
            {
                // Formats come from the native enumerator keyed by this device's Id. Each call
                // links the returned formats back to this device so that
                // CreateVideoCapturer(VideoFormat) can check where a format came from.
                var formats = NativeCapturerFormatEnumerator.ListFormats(this.Id);
                for(int i = 0; i < formats.Count; i++)
                {
                    // link the device to the format
                    formats[i].device = this;
                }
                // The cast requires the enumerator's result to be a List<VideoFormat>; callers
                // receive a read-only wrapper.
                return ((List<VideoFormat>)formats).AsReadOnly();
            }

            public VideoCapturer CreateVideoCapturer(VideoFormat format)
            {
                // A reference check: only a format returned by this device's ListFormats passes,
                // and any other raises ArgumentException.
                if(format.device != this)
                {
                    throw new ArgumentException();
                }
                return new VideoCapturer(Id, format);
            }

            public VideoCapturer CreateVideoCapturer(int width, int height, int fps = 30)
            {
                IList<VideoFormat> formats = this.ListFormats();
                // With no formats there is no capturer, so null is returned instead of throwing.
                if (formats.Count == 0)
                {
                    return null;
                }

                VideoCapturer.VideoFormat bestCandidateFormat = formats[0];

                // The request is always scored as YUV420p, so among formats that are otherwise
                // equal, the one whose pixel format value is nearest YUV420p wins.
                long bestCandidateDist = bestCandidateFormat.CalculateDistance(width, height, fps, PixelFormat.FormatYuv420p);

                foreach (VideoCapturer.VideoFormat format in formats)
                {
                    long dist = format.CalculateDistance(width, height, fps, PixelFormat.FormatYuv420p);
                    // The strict comparison keeps the earliest listed format when two distances
                    // tie.
                    if (dist < bestCandidateDist)
                    {
                        bestCandidateDist = dist;
                        bestCandidateFormat = format;
                    }
                }
                return new VideoCapturer(Id, bestCandidateFormat);
            }

            /// <summary>
            /// Maps a preset to fixed dimensions and then defers to the nearest-format search. For
            /// example, Medium with Fps15 becomes 640x480 at 15 fps.
            /// </summary>
            public VideoCapturer CreateVideoCapturer(VideoCapturer.Resolution resolution = VideoCapturer.Resolution.Medium, VideoCapturer.FrameRate frameRate = VideoCapturer.FrameRate.Fps30)
            {
                int width, height;
                switch (resolution)
                {
                    case VideoCapturer.Resolution.Low:
                        width = 320;
                        height = 240;
                        break;

                    case VideoCapturer.Resolution.Medium:
                        width = 640;
                        height = 480;
                        break;

                    case VideoCapturer.Resolution.High:
                        width = 1280;
                        height = 720;
                        break;

                    case VideoCapturer.Resolution.High1080p:
                        width = 1920;
                        height = 1080;
                        break;

                    default:
                        // Only the four listed presets are mapped; any other value cast to
                        // Resolution is rejected.
                        throw new ArgumentOutOfRangeException();
                }

                // FrameRate values are the frame counts themselves, so the cast gives 7 for Fps7.
                int fps = (int)frameRate;

                return this.CreateVideoCapturer(width, height, fps);
            }

            #region IDisposable Support
            private bool disposedValue = false;
            /// <summary>
            /// A device holds nothing native, so disposal only sets the flag.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    disposedValue = true;
                    try
                    {

                    }
                    catch (Exception ex)
                    {
                        OpenTok.Logger.Info("VideoDevice", "Dispose", "Error: {0}", ex.ToString());
                    }
                }
            }

            ~VideoDevice()
            {
                Dispose(false);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }
            #endregion
        }

        public class VideoFormat {
            internal VideoDevice device;
            internal int index;
            public int Width { get; internal set; }
            public int Height { get; internal set; }
            public int Fps { get; internal set; }
            public PixelFormat PixelFormat { get; internal set; }

            internal long CalculateDistance(int width, int height, int fps, PixelFormat pixelFormat)
            {
                // Packs each format into one long: height from bit 44 up, width from bit 24, fps
                // from bit 8, and pixel format in the low byte. A height difference therefore
                // outweighs any width difference, width outweighs fps, and fps outweighs pixel
                // format, as long as width stays under 2^20 and fps under 2^16.
                long d1 = ((long)this.Height << 44) + ((long)this.Width << (8 * 3)) + ((long)this.Fps << 8) + ((int)this.PixelFormat);
                long d2 = ((long)height << 44) + ((long)width << (8 * 3)) + ((long)fps << 8) + ((int)pixelFormat);

                // Example: a request for 640x480 at 30 fps against a 640x480 format at 15 fps,
                // with the same pixel format, gives 15 << 8 = 3840. A 1280x720 format at 30 fps
                // differs by (240 << 44) + (640 << 24), which is far larger.
                return Math.Abs(d1 - d2);
            }
        }

        public static IList<VideoDevice> EnumerateDevices()
        {
            List<VideoDevice> devices = new List<VideoDevice>();

            foreach (var kvp in NativeCapturerDeviceEnumerator.EnumerateDevicesByAPI())
            {
                // Item1 of each pair is the native API behind the device; only the device objects
                // are returned.
                devices.Add(kvp.Item2);
            }

            return devices.AsReadOnly();
        }

        private String deviceId;
        private IVideoFrameConsumer frameConsumer = null;
        /// <summary>
        /// Roots the frame delegate. It is allocated in the constructor and freed only in Dispose.
        /// </summary>
        private GCHandle gch;
        private VideoFormat selectedFormat;
        private NativeCapturer nativeCapturer;
        private VideoContentHint videoContentHint;

        internal VideoCapturer(String id, VideoFormat format)
        {
            this.deviceId = id;
            this.selectedFormat = format;
            // The OnFrame delegate is rooted by a GCHandle so it stays valid while the native
            // capturer, created later in Init, may call it.
            CapturerOnFrame onFrame = new CapturerOnFrame(OnFrame);
            this.gch = GCHandle.Alloc(onFrame);
        }

        private void OnFrame(IntPtr frame)
        {
            // The frame is disposed right after Consume returns, so a consumer must copy anything
            // it needs beyond that call.
            var vFrame = new VideoFrame(frame, true, true, false);
            frameConsumer?.Consume(vFrame);
            vFrame.Dispose();
        }

        private NativeAPI GetNativeAPI(String deviceId)
        {
            // Enumerates the devices again and matches by Id. A device that has gone since the
            // VideoDevice was created is therefore reported as PublisherCannotAccessCamera, and
            // this lookup sits outside Init's retry loop.
            var nativeDevices = NativeCapturerDeviceEnumerator.EnumerateDevicesByAPI();
            foreach (var p in nativeDevices)
            {
                if (p.Item2.Id.Equals(deviceId))
                {
                    return p.Item1;
                }
            }
            throw new OpenTokException(ErrorCode.PublisherCannotAccessCamera);
        }

        public void Init(IVideoFrameConsumer frameConsumer)
        {
            if (frameConsumer != null)
            {
                this.frameConsumer = frameConsumer;
            }
            else
            {
                throw new System.ArgumentNullException(nameof(frameConsumer));
            }

            INativeCapturer plugin = NativeCapturerFactory.CreateCapturer(this.GetNativeAPI(this.deviceId));

            // Each PublisherCannotAccessCamera failure decrements this count before a retry after
            // 100 ms. At most ten attempts are made, and the tenth failure is rethrown; any other
            // error is rethrown at once.
            int attempts = 10;

            // The loop is skipped if a native capturer already exists from an earlier Init.
            while (this.nativeCapturer == null && attempts > 0) {
                try {
                    this.nativeCapturer = new NativeCapturer(plugin, this.deviceId, (CapturerOnFrame) gch.Target);
                }
                catch (OpenTokException ex) {
                    if (ex.ErrorCode == ErrorCode.PublisherCannotAccessCamera && --attempts > 0) {
                        Logger.Warn("VideoCapturer", "Init", "Could not access camera. Retrying...");
                        // Blocks the calling thread for the delay.
                        Task.Delay(100).Wait();
                        continue;
                    }
                    throw;
                }
            }

            // Passes on a hint set before Init, because SetVideoContentHint had no consumer to
            // reach at that time.
            frameConsumer.SetVideoContentHint(this.videoContentHint);
        }

        public void SetVideoContentHint(VideoContentHint contentHint)
        {
            this.videoContentHint = contentHint;
            this.frameConsumer?.SetVideoContentHint(this.videoContentHint);
        }

        public VideoContentHint GetVideoContentHint()
        {
            return this.videoContentHint;
        }

        public void Start()
        {
            if (this.nativeCapturer != null)
            {
                // Starts native capture with the index of the format chosen at creation. A nonzero
                // return is logged and raised as CameraFailed.
                int ret = this.nativeCapturer.StartCapturer(this.selectedFormat.index);
                if (ret != 0)
                {
                    Logger.Error("VideoCapturer", "Start", "Error [{0}]", ret);
                    throw new OpenTokException(ErrorCode.CameraFailed);
                }
            }

        }
        public void Stop()
        {
            if (this.nativeCapturer != null)
            {
                // Unlike in Start, a nonzero result here is only logged as a warning.
                int ret = this.nativeCapturer.StopCapturer();
                if (ret != 0)
                {
                    Logger.Warn("VideoCapturer", "Stop", "Error [{0}]", ret);
                }
            }

        }
        public void Destroy()
        {
            if (this.nativeCapturer != null)
            {
                this.nativeCapturer.DestroyCapturer();
                // Cleared so that a later Destroy or Dispose does not destroy the native capturer
                // a second time.
                this.nativeCapturer = null;
            }
        }

        public VideoCaptureSettings GetCaptureSettings()
        {
            var settings = new VideoCaptureSettings()
            {
                PixelFormat = this.selectedFormat.PixelFormat,
                Fps = this.selectedFormat.Fps,
                Height = this.selectedFormat.Height,
                Width = this.selectedFormat.Width,
                MirrorOnLocalRender = true
            };

            return settings;
        }

        #region Destruction logic
        ~VideoCapturer()
        {
            Dispose(false);
        }

        private bool disposedValue = false;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                Logger.Info("VideoCapturer", "Dispose", "Disposing [{0}]", disposing);
                // Set before the release steps so that repeated calls do nothing.
                disposedValue = true;
                try
                {
                    if(this.nativeCapturer != null)
                    {
                        this.nativeCapturer.DestroyCapturer();
                        this.nativeCapturer = null;
                    }
                    // Frees the delegate handle only after the native capturer is destroyed, so
                    // the callback is not released while that capturer exists.
                    this.gch.Free();
                }
                catch (Exception ex)
                {
                    // Release errors are logged, not rethrown, so neither Dispose nor the
                    // finalizer passes them on.
                    OpenTok.Logger.Info("VideoCapturer", "Dispose", "Error: {0}", ex.ToString());
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// The values are frames per second and are used directly by the preset overload.
        /// </summary>
        public enum FrameRate
        {
            Fps30 = 30,
            Fps15 = 15,
            Fps7 = 7,
            Fps1 = 1,
        }

        /// <summary>
        /// Each preset is turned into fixed dimensions by CreateVideoCapturer(Resolution,
        /// FrameRate).
        /// </summary>
        public enum Resolution
        {
            Low,
            Medium,
            High,
            High1080p
        }
    }
}
