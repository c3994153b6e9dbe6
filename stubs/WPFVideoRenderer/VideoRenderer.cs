// Stand-in for the WPF part of the OpenTok video-call SDK (outside code, not served as a package; its assembly is
// WPFVideoRendererNetCore): the renderer control the video chat view (105) places and the dispatcher its view model hands
// the SDK. Compiled into App, as it needs WPF. No video reaches the renderer here (the session stand-in sends none), so
// it shows nothing; the dispatcher raises the SDK's events on the application's UI thread.
using System;
using System.Windows.Controls;

namespace OpenTok
{
    public class VideoRenderer : ContentControl, IVideoRenderer
    {
    }

    public class WPFDispatcher : IDispatcher
    {
        public void DispatchEvent(object sender, EventHandler handler)
        {
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => handler?.Invoke(sender, EventArgs.Empty)));
        }

        public void DispatchEvent<T>(object sender, EventHandler<T> handler, T args) where T : EventArgs
        {
            System.Windows.Application.Current?.Dispatcher.BeginInvoke(new Action(() => handler?.Invoke(sender, args)));
        }

        public void Dispose()
        {
        }
    }
}
