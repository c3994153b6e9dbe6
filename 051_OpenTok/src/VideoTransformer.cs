/*
 * Wraps a native video transformer of one of two kinds: a built-in one chosen by name and property
 * string, or a custom one whose frames come back into managed code. The custom
 * ICustomVideoTransformer is held through a GCHandle whose pointer goes to native code as user
 * data. The nested VideoTransformCallbacks turns that pointer back into the transformer and calls
 * Transform with each frame. Dispose deletes the native transformer before freeing the handle, and
 * the finalizer takes the same path if Dispose is never called.
 */
using System;
using System.Runtime.InteropServices;   // DLLImport

namespace OpenTok
{
    public class VideoTransformer : IDisposable
    {
        internal System.IntPtr NativeTransformer { get; set; }

        public VideoTransformer(string name, string properties)
        {
            _ = name ?? throw new ArgumentNullException(nameof(name));
            _ = properties ?? throw new ArgumentNullException(nameof(properties));

            type = MediaTransformerType.Vonage;
            nativeCustomTransformCallback = null;
            customVideoTransformer = null;
            userData = IntPtr.Zero;

            // Built-in kind: native code gets no callback and zero user data. A zero result means
            // failure, and error holds the code that is raised.
            NativeTransformer = NativeMethods.otc_video_transformer_create_with_error(
                type, name, properties, nativeCustomTransformCallback, userData,
                out int error);

            if (NativeTransformer == IntPtr.Zero)
            {
                throw new OpenTokException(error);
            }
        }

        public VideoTransformer(string name, ICustomVideoTransformer transformer)
        {
            _ = name ?? throw new ArgumentNullException(nameof(name));
            _ = transformer ?? throw new ArgumentNullException(nameof(transformer));

            type = MediaTransformerType.Custom;
            nativeCustomTransformCallback = VideoTransformCallbacks.VideoTransformOnTransform;
            customVideoTransformer = transformer;
            // Allocates the GCHandle that keeps the transformer reachable while native code holds
            // its pointer.
            userData = IntPtrHelper.ToIntPtr(transformer);

            NativeTransformer = NativeMethods.otc_video_transformer_create_with_error(
                type, name, null, nativeCustomTransformCallback, userData,
                out int error);

            // On failure the handle is left in userData, so the finalizer's Dispose frees it once
            // the object is collected.
            if (NativeTransformer == IntPtr.Zero)
            {
                throw new OpenTokException(error);
            }
        }

        #region Destruction logic
        ~VideoTransformer()
        {
            Dispose(false);
        }

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue == false)
            {
                // Set first so that later calls, including the finalizer's, skip the release
                // steps.
                disposedValue = true;
                try
                {
                    if (NativeTransformer != IntPtr.Zero)
                    {
                        // The native transformer is deleted before its user-data handle, so the
                        // handle stays valid while the native object still holds it.
                        NativeMethods.otc_video_transformer_delete(NativeTransformer);
                        NativeTransformer = IntPtr.Zero;
                    }
                    if (userData != IntPtr.Zero)
                    {
                        GCHandle.FromIntPtr(userData).Free();
                        userData = IntPtr.Zero;
                    }
                }
                catch (Exception ex)
                {
                    // Release failures are logged rather than rethrown, so Dispose and the
                    // finalizer do not pass them on.
                    OpenTok.Logger.Info("Connection", "Dispose", "Error: {0}", ex.ToString());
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
        /// Keeps the callback delegate reachable for this object's lifetime. A delegate marshaled
        /// to native code must not be collected while native code can still call it.
        /// </summary>
        on_publisher_video_frame_transform_delegate nativeCustomTransformCallback;
        MediaTransformerType type;
        ICustomVideoTransformer customVideoTransformer;
        System.IntPtr userData;

        // VideoTransformCallbacks, handles the video frame transform calls from
        //  native layer.
        internal static class VideoTransformCallbacks
        {
            /// <summary>
            /// Called from native code for each frame with the user data given at creation. If the
            /// target is not an ICustomVideoTransformer, the cast yields null and Transform is not
            /// called.
            /// </summary>
            internal static void VideoTransformOnTransform(IntPtr userData, IntPtr frame)
            {

                var customTransformer = IntPtrHelper.FromIntPtr<ICustomVideoTransformer>(userData);
                if (customTransformer == null) return;

                // Wraps the native frame pointer in a VideoFrame, which this callback does not
                // dispose.
                var videoFrame = new VideoFrame(frame, false, false, false);

                customTransformer.Transform(videoFrame);
            }

        }

        static class NativeMethods
        {
            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern IntPtr otc_video_transformer_create(MediaTransformerType type,
                [MarshalAs(UnmanagedType.LPStr)] string name,
                [MarshalAs(UnmanagedType.LPStr)] string properties,
                on_publisher_video_frame_transform_delegate transformer,
                IntPtr userData);

            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern IntPtr otc_video_transformer_create_with_error(MediaTransformerType type,
                [MarshalAs(UnmanagedType.LPStr)] string name,
                [MarshalAs(UnmanagedType.LPStr)] string properties,
                on_publisher_video_frame_transform_delegate transformer,
                IntPtr userData, out int error);

            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern int otc_video_transformer_delete(IntPtr video_transformer);
        }
    }
}
