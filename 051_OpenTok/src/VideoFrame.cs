using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenTok
{
    /// <summary>
    /// Represents a video frame that can be rendered by Vonage Video API.
    /// </summary>
    /// @ingroup video
    public class VideoFrame : IDisposable
    {
        /// <summary>
        /// Creates a 4:2:0 planar YUV frame from the specified planes and strides.
        /// </summary>
        /// <param name="sourceFormat"> The source format. Supported formats are 4:2:0 planar YUV (formats
        /// #OTC_PIXEL_FORMAT_I420 and #OTC_PIXEL_FORMAT_YV12). </param>
        /// <param name="width"> The width of the buffer in pixels. </param>
        /// <param name="height"> The height of the buffer in pixels. </param>
        /// <param name="planes"> The buffers containing the image data, one for each plane. </param>
        /// <param name="strides"> The row stride for each plane, in bytes. </param>
        /// <returns> The VideoFrame. </returns>
        public static VideoFrame CreateYuv420pFrameFromBuffer(PixelFormat sourceFormat, int width, int height, IntPtr[] planes,
                                                            int[] strides)
        {
            // The native call returns a null handle when it cannot build a frame from these
            // arguments. That is its only failure signal, so it surfaces as an ArgumentException
            // with no detail.
            IntPtr frame = NativeMethods.otc_video_frame_new_I420_from_planes_with_format((int)sourceFormat, width, height, planes, strides);
            if (frame == IntPtr.Zero)
            {
                throw new ArgumentException();
            }
            // The handle was just created and nothing else holds it. It is wrapped without copying
            // and deleted when this wrapper is disposed.
            return new VideoFrame(frame, false, true, false);
        }

        /// <summary>
        /// Creates a frame from the specified planes of data and strides.
        /// </summary>
        /// <param name="format"> The format. </param>
        /// <param name="width"> The width. </param>
        /// <param name="height"> The height. </param>
        /// <param name="planes"> The planes. </param>
        /// <param name="strides"> The strides. </param>
        /// <returns> The VideoFrame. </returns>
        public static VideoFrame CreateFrameFromBuffer(PixelFormat format, int width, int height, IntPtr[] planes, int[] strides)
        {
            IntPtr frame = NativeMethods.otc_video_frame_new_from_planes((int)format, width, height, planes, strides);
            // A null handle is the only failure signal here too.
            if (frame == IntPtr.Zero)
            {
                throw new ArgumentException();
            }

            // Same ownership as the other factories: no copy, and deleted on dispose.
            return new VideoFrame(frame, false, true, false);
        }

        /// <summary>
        /// Creates a frame from a buffer in the specified format.
        /// </summary>
        /// <param name="format"> The format. </param>
        /// <param name="width"> The width. </param>
        /// <param name="height"> The height. </param>
        /// <param name="buffer"> The buffer. </param>
        /// <returns> The VideoFrame. </returns>
        public static VideoFrame CreateFrameFromBuffer(PixelFormat format, int width, int height, IntPtr buffer)
        {
            IntPtr frame = NativeMethods.otc_video_frame_new((int)format, width, height, buffer);
            if (frame == IntPtr.Zero)
            {
                throw new ArgumentException();
            }

            // Same ownership as the other factories: no copy, and deleted on dispose.
            return new VideoFrame(frame, false, true, false);
        }

        /// <summary>
        /// Creates a 4:2:0 planar YUV frame from the specified bitmap.
        /// </summary>
        /// <param name="bitmap"> Bitmap to copy. </param>
        /// <returns> The VideoFrame. </returns>
        public static VideoFrame CreateYuv420pFrameFromBitmap(Bitmap bitmap)
        {
            // The whole bitmap is locked. LockBits with Format32bppArgb hands back 32-bit ARGB
            // pixels whatever format the bitmap is stored in.
            System.Drawing.Rectangle rect = new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height);
            System.Drawing.Imaging.BitmapData bmpData = bitmap.LockBits(rect,
                System.Drawing.Imaging.ImageLockMode.ReadOnly, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            // Packed 32-bit ARGB fits in one plane, so one pointer and one stride describe it.
            // Stride is the byte length of a row including any padding, for example at least 2560
            // for 640 pixels. It is negative for bottom-up bitmaps and is passed on unchanged.
            var planes = new IntPtr[1];
            planes[0] = bmpData.Scan0;
            var strides = new int[1];
            strides[0] = bmpData.Stride;
            // Scan0 points at valid pixels only while the bits are locked, so the native call has
            // to run before UnlockBits. Width and height come from the locked data and equal the
            // bitmap size, because rect covers the whole image.
            IntPtr frame = NativeMethods.otc_video_frame_new_I420_from_planes_with_format((int)PixelFormat.FormatArgb32,
                                                                                bmpData.Width,
                                                                                bmpData.Height,
                                                                                planes,
                                                                                strides);
            // Unlocking comes before the null check, so the bitmap is released whether or not a
            // frame was built.
            bitmap.UnlockBits(bmpData);
            if (frame == IntPtr.Zero)
            {
                throw new ArgumentException();
            }
            return new VideoFrame(frame, false, true, false);
        }

        /// <summary>
        /// Native frame handle. It is internal so other types in this assembly can reach it.
        /// </summary>
        internal IntPtr frame;
        /// <summary>
        /// When false, the wrapper only borrows the frame, and Dispose leaves it for its owner to
        /// delete.
        /// </summary>
        internal bool deleteInternalReferenceOnDispose;
        internal VideoFrame(IntPtr frame, bool copy = true, bool deleteInternalReferenceOnDispose = true, bool isMirrored = false)
        {
            this.deleteInternalReferenceOnDispose = deleteInternalReferenceOnDispose;
            IsMirrored = isMirrored;
            // With copy set, the wrapper gets its own native duplicate, and the caller's handle
            // can be released separately. With copy cleared, the caller's handle is used as it is,
            // and it has to outlive this wrapper.
            if (copy)
            {
                this.frame = NativeMethods.otc_video_frame_copy(frame);
            }
            else
            {
                this.frame = frame;
            }
        }
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The flag is set before the native delete, so repeated calls never delete the
                // same handle twice, even when the delete fails.
                disposedValue = true;
                try
                {
                    // The native frame is unmanaged memory the garbage collector cannot reclaim.
                    // It is deleted on both the Dispose and the finalizer path.
                    if (deleteInternalReferenceOnDispose)
                    {
                        int result = NativeMethods.otc_video_frame_delete(frame);
                        // A nonzero result is only logged, so disposal goes on without raising.
                        if (result != 0)
                        {
                            Logger.Warn("VideoFrame", "Dispose", "Error deleting frame [{0}]", result);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any exception is logged and swallowed, because this code can run on the
                    // finalizer thread.
                    Logger.Info("VideoFrame", "Dispose", "Error: {0}", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Finalizes this <see cref="VideoFrame"/> object, releasing unmanaged resources.
        /// </summary>
        ~VideoFrame()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by this <see cref="VideoFrame"/> object.
        /// </summary>
        /// <seealso cref="IDisposable.Dispose"/>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // The native frame is already handled, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Gets the width of this frame, in pixels (not bytes).
        /// </summary>
        public Int32 Width { get { return NativeMethods.otc_video_frame_get_width(frame); } }

        /// <summary>
        /// Gets the height of this frame, in pixels (not bytes).
        /// </summary>
        public Int32 Height { get { return NativeMethods.otc_video_frame_get_height(frame); } }

        /// <summary>
        /// Gets the pixel format of this frame.
        /// </summary>
        public PixelFormat PixelFormat { get { return NativeMethods.otc_video_frame_get_format(frame); } }

        /// <summary>
        /// Gets whether this frame represents a mirrored video source.
        /// </summary>
        /// <remarks>
        /// <para> For video that is either sent with Publisher.VideoFrameSentHandler or
        /// received with Subscriber.VideoFrameReceivedHandler, ---this property will
        /// always be false!</para>
        /// <para> For video that is set with ICustomVideoCapturer.Publisher_VideoFrameCaptureHandler,
        /// a value of true IsMirrored means your video will be mirrored when published, while a false or
        /// undefined value means the video will not be mirrored when published.</para>
        /// <para> For video that is set with ICustomVideoCapturer.Subscriber_RenderHandler, a value of
        /// true IsMirrored means, your custom video renderer must mirror the video (if not, you will
        /// see reversed video). And, a value of false means your custom video renderer should not
        /// modify the video. </para>
        /// <para>Note that if you are using ICustomVideoCapturer.Publisher_VideoFrameCaptureHandler
        /// to resize and crop the video for your subscriber, it is important that all uses of this
        /// property be consistent, and propagate in all instances of VideoFrame.</para>
        /// </remarks>
        public bool IsMirrored { get; }

        /// <summary>
        /// Gets the number of planes in this frame. An image with 4:2:0 chroma subsampling
        /// will use three planes: a luminance plane, and two chroma planes (for color
        /// and color saturation).
        ///
        /// @see #get_plane_binary_data
        /// @see #get_plane_width
        /// @see #get_plane_stride
        /// </summary>
        public int NumberOfPlanes { get { return NativeMethods.otc_video_frame_get_number_of_planes(frame); } }

        /// <summary>
        /// Gets or sets a buffer of metadata that is not rendered, but is transmitted to any
        /// subscribers receiving this stream. This metadata is added to the stream, below the
        /// media layer and is sent with media packets as they are transmitted. 
        /// Be sure that the size of the buffer is a multiple of four. 
        ///
        /// The getter returns the metadata and it's size. If no metadata was set, null is returned.
        /// </summary>
        /// <remark>
        /// Following a call to this method with a non-NULL buffer,
        /// some subscribers may receive this video frame with the Subscriber.VideoFrameReceivedHandler
        /// (or Subscriber.DisableVideoRender event) and some may not, depending on several factors. In
        /// most cases, the probability of reception decreases with the size of the metadata buffer.
        /// It's known that the metadata will NOT be received if at least one of the following is true:
        /// - packet loss occurs
        /// - a subscriber is connected later
        /// - an experimental optimization is enabled in the server configuration.
        /// </remark>
        public byte[] Metadata
        {
            get
            {
                // The native call writes size. Its value means something only when a non-null
                // pointer comes back.
                UIntPtr size = new UIntPtr(0);
                IntPtr metadataBytes = NativeMethods.otc_video_frame_get_metadata(frame, ref size);
                if(metadataBytes == IntPtr.Zero)
                {
                    // A frame with no metadata reads as null, not as an empty array.
                    return null;
                }
                else
                {
                    // The bytes are copied into a new managed array. Changing the returned array
                    // does not change the frame's metadata.
                    byte[] result = new byte[size.ToUInt32()];
                    Marshal.Copy(metadataBytes, result, 0, (int)size.ToUInt32());
                    return result;
                }
            }
            set
            {
                // The array is pinned so the garbage collector cannot move it while native code
                // reads through the raw pointer.
                GCHandle pinnedArray = GCHandle.Alloc(value, GCHandleType.Pinned);
                try
                {
                    IntPtr pointerToValue = pinnedArray.AddrOfPinnedObject();
                    // The length is given in bytes. Per the property's contract it should be a
                    // multiple of four, such as 8 or 12. Any nonzero result is reported as
                    // ArgumentOutOfRangeException.
                    if(NativeMethods.otc_video_frame_set_metadata(frame, pointerToValue, new UIntPtr((uint)value.Length)) != 0)
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
                finally
                {
                    // Freed in finally, so the pin is released even when the exception above is
                    // thrown.
                    pinnedArray.Free();
                }
            }
        }

        /// <summary>
        ///  Returns a pointer to the binary data for a plane.
        ///
        ///  @param  frame An OpenTok video frame.
        ///  @param  index The index of the plane (starting with zero). To find
        ///  out how many planes a video frame has, check the num_planes property.
        ///  @return A pointer to the start of the plane data.
        /// </summary>
        public IntPtr GetPlane(int index)
        {
            // Valid indices run from 0 to NumberOfPlanes - 1, for example 0 to 2 for a three-plane
            // 4:2:0 frame. A bad index is rejected here, before it reaches native code.
            // NumberOfPlanes is queried from the native library on every call.
            if (index < 0 || index >= NumberOfPlanes) throw new ArgumentOutOfRangeException();
            return NativeMethods.otc_video_frame_get_plane_binary_data(frame, index);
        }

        /// <summary>
        ///  Returns the frame's plane stride, ie the number of addresses
        ///  for data needed to be stored in memory until we get to the
        ///  next row of pixels.
        ///
        ///  @param  frame An OpenTok video frame.
        ///  @param  index The index of the plane.
        ///  @return The number of addresses.
        /// </summary>
        public Int32 GetPlaneStride(int index)
        {
            // Same index range as GetPlane.
            if (index < 0 || index >= NumberOfPlanes) throw new ArgumentOutOfRangeException();
            return NativeMethods.otc_video_frame_get_plane_stride(frame, index);
        }

        /// <summary>
        ///  Returns the frame's plane size in bytes.
        ///
        ///  @param  frame An OpenTok video frame.
        ///  @param  index The index of the plane.
        ///  @return The plane size.
        /// </summary>
        public Int32 GetPlaneSize(int index)
        {
            // Same index range as GetPlane.
            if (index < 0 || index >= NumberOfPlanes) throw new ArgumentOutOfRangeException();
            return NativeMethods.otc_video_frame_get_plane_size(frame, index);
        }

        /// <summary>
        ///  Returns the frame's plane width in pixels, from 0 to width
        ///  of the image.
        ///
        ///  @param  frame An OpenTok video frame.
        ///  @param  index The index of the plane.
        ///  @return The plane's width in pixels.
        /// </summary>
        public Int32 GetPlaneWidth(int index)
        {
            // Same index range as GetPlane.
            if (index < 0 || index >= NumberOfPlanes) throw new ArgumentOutOfRangeException();
            return NativeMethods.otc_video_frame_get_plane_width(frame, index);
        }

        /// <summary>
        ///  Returns the frame's plane height in pixels, from 0 to height
        ///  of the image.
        ///
        ///  @param  frame An OpenTok video frame.
        ///  @param  index The index of the plane.
        ///  @return The plane's height in pixels.
        /// </summary>
        public Int32 GetPlaneHeight(int index)
        {
            // Same index range as GetPlane.
            if (index < 0 || index >= NumberOfPlanes) throw new ArgumentOutOfRangeException();
            return NativeMethods.otc_video_frame_get_plane_height(frame, index);
        }

        /// <summary>
        ///  Converts the in-memory format of the VideoFrame to the specified format. This involves converting to and from the native memory buffer arrangement of a VideoFrame. Since the memory layout of a VideoFrame is highly-varied, the returned value may have only a single memory plane; and may not exactly match the destination_planes you provided.
        /// Use this function to convert video frames to a known memory format accessed directly by user code.
        ///  @param  destinationFormat Format to convert to.
        ///  @param  destinationPlanes The planar memory buffer to output.
        ///  @param  destinationStrides The stride of each plane.
        /// </summary>
        public void ConvertInPlace(PixelFormat destinationFormat, IntPtr[] planes, Int32[] strides)
        {
            // planes and strides describe memory the caller supplies, and the frame handle comes
            // last in the native argument order.
            int res = NativeMethods.otc_video_frame_convert_inplace((int)destinationFormat, planes, strides, frame);
            // Result code 2 gets its own message for an unsupported destination format. Any other
            // nonzero code is wrapped as it is.
            if (res != 0 && res == 2)
            {
                throw new OpenTokException("Destination Format not supported.");
            }
            else if (res != 0)
            {
                throw new OpenTokException(res);
            }
        }

        /// <summary>
        /// Every entry point binds to the native "opentok" library with the C calling convention.
        /// The frame handle is passed through as a raw pointer.
        /// </summary>
        static private class NativeMethods
        {
            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern PixelFormat otc_video_frame_get_format(IntPtr frame);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_frame_get_width(IntPtr frame);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_frame_get_height(IntPtr frame);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_frame_convert_inplace(int format, IntPtr[] planes, Int32[] strides, IntPtr frame);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_video_frame_copy(IntPtr frame);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_frame_delete(IntPtr frame);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_video_frame_new_I420_from_planes_with_format(int format, int width, int height, IntPtr[] planes,
                                                                                            Int32[] strides);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_video_frame_new_from_planes(int format, int width, int height, IntPtr[] planes, Int32[] strides);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_video_frame_new(int format, int width, int height, IntPtr buffer);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_video_frame_get_plane_binary_data(IntPtr frame, Int32 index);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int32 otc_video_frame_get_plane_stride(IntPtr frame, Int32 index);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int32 otc_video_frame_get_plane_width(IntPtr frame, Int32 index);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int32 otc_video_frame_get_plane_height(IntPtr frame, Int32 index);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int32 otc_video_frame_get_number_of_planes(IntPtr frame);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern Int32 otc_video_frame_get_plane_size(IntPtr frame, Int32 index);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern IntPtr otc_video_frame_get_metadata(IntPtr frame, ref UIntPtr size);

            [DllImport("opentok", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
            internal static extern int otc_video_frame_set_metadata(IntPtr frame, IntPtr metadata, UIntPtr size);
        }
    }
}
