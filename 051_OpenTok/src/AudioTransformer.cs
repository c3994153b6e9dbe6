/*
 * Wraps a native audio transformer of one of two kinds: a built-in one chosen by name and property
 * string, or a custom one that routes each audio block back into managed code. For the custom
 * kind, the ICustomAudioTransformer is held through a GCHandle whose pointer goes to native code
 * as user data. AudioTransformCallbacks turns that pointer back into the object and calls
 * Transform. Dispose deletes the native transformer and then frees the handle, and the finalizer
 * takes the same path if Dispose is never called.
 */
using System;
using System.Runtime.InteropServices;   // DLLImport

namespace OpenTok
{
    // AudioTransformCallbacks, handles the audio data transform calls from
    //  native layer.
    internal static class AudioTransformCallbacks
    {
        /// <summary>
        /// Called from native code with the user data given at creation. If the handle's target is
        /// not an ICustomAudioTransformer, the cast yields null and Transform is not called.
        /// </summary>
        internal static void AudioTransformOnTransform(IntPtr userData, AudioData audioData)
        {

            var customTransformer = IntPtrHelper.FromIntPtr<ICustomAudioTransformer>(userData);
            if (customTransformer == null) return;

            customTransformer.Transform(audioData);
        }

    }

    public class AudioTransformer : IDisposable
    {
        internal System.IntPtr NativeTransformer { get; set; }

        public AudioTransformer(string name, string properties)
        {
            _ = name ?? throw new ArgumentNullException(nameof(name));
            _ = properties ?? throw new ArgumentNullException(nameof(properties));

            type = MediaTransformerType.Vonage;
            nativeCustomTransformCallback = null;
            customAudioTransformer = null;
            userData = IntPtr.Zero;

            // Built-in kind: native code gets no callback and zero user data. A zero result means
            // creation failed, and error holds the code that is raised.
            NativeTransformer = NativeMethods.otc_audio_transformer_create_with_error(
                type, name, properties, nativeCustomTransformCallback, userData,
                out int error);

            if (NativeTransformer == IntPtr.Zero)
            {
                throw new OpenTokException(error);
            }
        }

        public AudioTransformer(string name, ICustomAudioTransformer transformer)
        {
            _ = name ?? throw new ArgumentNullException(nameof(name));
            _ = transformer ?? throw new ArgumentNullException(nameof(transformer));

            type = MediaTransformerType.Custom;
            nativeCustomTransformCallback = AudioTransformCallbacks.AudioTransformOnTransform;
            customAudioTransformer = transformer;
            // Allocates a GCHandle that keeps the transformer reachable. It must be freed exactly
            // once, either below on failure or in Dispose.
            userData = IntPtrHelper.ToIntPtr(transformer);

            NativeTransformer = NativeMethods.otc_audio_transformer_create_with_error(
                type, name, null, nativeCustomTransformCallback, userData,
                out int error);

            if (NativeTransformer == IntPtr.Zero)
            {
                // Frees the handle at once and zeroes userData, so the finalizer's Dispose does
                // not free it a second time.
                GCHandle.FromIntPtr(userData).Free();
                userData = IntPtr.Zero;
                throw new OpenTokException(error);
            }
        }

        #region Destruction logic
        ~AudioTransformer()
        {
            Dispose(false);
        }

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (disposedValue == false)
            {
                // Set before the release steps so that any later call, including the finalizer's,
                // does nothing.
                disposedValue = true;
                try
                {
                    if (NativeTransformer != IntPtr.Zero)
                    {
                        // The native transformer is deleted before its user-data handle is freed,
                        // so the handle stays valid for as long as the native object holds it.
                        NativeMethods.otc_audio_transformer_delete(NativeTransformer);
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
                    // Release errors are logged rather than rethrown, so neither Dispose nor the
                    // finalizer passes them on.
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
        on_publisher_audio_data_transform_delegate nativeCustomTransformCallback;
        MediaTransformerType type;
        ICustomAudioTransformer customAudioTransformer;
        System.IntPtr userData;

        static class NativeMethods
        {
            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern IntPtr otc_audio_transformer_create(MediaTransformerType type,
                [MarshalAs(UnmanagedType.LPStr)] string name,
                [MarshalAs(UnmanagedType.LPStr)] string properties,
                on_publisher_audio_data_transform_delegate transformer,
                IntPtr userData);

            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern IntPtr otc_audio_transformer_create_with_error(MediaTransformerType type,
                [MarshalAs(UnmanagedType.LPStr)] string name,
                [MarshalAs(UnmanagedType.LPStr)] string properties,
                on_publisher_audio_data_transform_delegate transformer,
                IntPtr userData, out int error);

            [DllImport("opentok", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false)]
            internal static extern int otc_audio_transformer_delete(IntPtr audio_transformer);
        }
    }
}
